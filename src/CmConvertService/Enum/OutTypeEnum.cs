/*
 * Output formats, with Pdf numbered 11, apart from the image formats.
 */
using System;

namespace CmConvertService.Enum
{
    public enum OutTypeEnum
    {
        Tiff = 0,
        Png = 1,
        Jpeg = 2,
        Bmp = 3,
        Pdf = 11,
    }
}
