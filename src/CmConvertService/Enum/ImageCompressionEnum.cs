/*
 * Compression levels; ConvertToPdf maps them to quality numbers 70, 90 and 50.
 */
using System;

namespace CmConvertService.Enum
{
    /// <summary>
    /// 影像压缩率
    /// </summary>
    public enum ImageCompressionEnum
    {
        Standard = 0,
        Low = 1,
        High = 2
    }
}
