/*
 * Contract for converting image lists to TIFF or PDF, cancelling a conversion, counting PDF pages
 * and rendering PDF pages to image files.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CmConvertService.Enum;

namespace CmConvertService
{
    /// <summary>
    /// 影像格式转换服务
    /// </summary>
    public interface ICmConvertService
    {
        int ConvertToTif(List<string> imageList, string dstPath, ConvertProcessCallBack.ProgressCallBack processCallBack);

        int ConvertToPdf(List<string> imageList, string dstPath, ImageCompressionEnum compression, ConvertProcessCallBack.ProgressCallBack processCallBack);

        int CancelConvert();

        int GetPdfPageCount(string pdfPath);

        /// <summary>
        /// In the implementation shown, page indices are one-based and inclusive.
        /// </summary>
        Task<List<string>> PDFConvertToImage(string pdfPath, string outputFolder, int startPageIndex, int endPageIndex);
    }
}
