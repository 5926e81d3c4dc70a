/*
 * Implements the conversion contract by turning each path into a null-terminated UTF-8 unmanaged
 * buffer and passing it to CmConvertHelper. Both image conversions follow one order: register the
 * progress callback if one is given, add every source file, convert into the destination, then
 * call ClearConvert. PDF rendering runs on a worker task and returns only those expected page
 * files that exist on disk. Each buffer from StringToUtf8 is released with FreeHGlobal after the
 * call that uses it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace CmConvertService.lmpl
{
    /// <summary>
    /// 影像格式转换服务
    /// </summary>
    public class CmConvertService : ICmConvertService
    {
        int ICmConvertService.ConvertToTif(System.Collections.Generic.List<string> imageList, string dstPath, ConvertProcessCallBack.ProgressCallBack processCallBack)
        {
            if (processCallBack != null)
            {
                CmConvertHelper.RegConvertProgressCB(processCallBack);
            }
            foreach (var src in imageList)
            {
                IntPtr srcPtr = StringToUtf8(src);
                CmConvertHelper.AddFileToTIFList(srcPtr);
                // Each source buffer is freed right after its add call, so only one is held at a
                // time.
                Marshal.FreeHGlobal(srcPtr);
            }
            IntPtr dstPtr = StringToUtf8(dstPath);

            CmConvertHelper.SetTifCodeOption(1, 75);

            // The helper's return code is passed back to the caller unchanged.
            int ret = CmConvertHelper.ConvertToTif(dstPtr);
            Marshal.FreeHGlobal(dstPtr);
            CmConvertHelper.ClearConvert(2);
            return ret;
        }

        int ICmConvertService.ConvertToPdf(System.Collections.Generic.List<string> imageList, string dstPath, Enum.ImageCompressionEnum compression, ConvertProcessCallBack.ProgressCallBack processCallBack)
        {
            // The initial 50 is replaced in every named case; an undefined enum value throws
            // before anything is registered or allocated.
            var quality = 50;
            switch (compression)
            {
                // Lower compression gives a higher number: Low maps to 90, Standard to 70 and High
                // to 50.
                case Enum.ImageCompressionEnum.Standard:
                    quality = 70;
                    break;
                case Enum.ImageCompressionEnum.Low:
                    quality = 90;
                    break;
                case Enum.ImageCompressionEnum.High:
                    quality = 50;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(compression), compression, null);
            }
            if (processCallBack != null)
            {
                CmConvertHelper.RegConvertProgressCB(processCallBack);
            }
            foreach (var src in imageList)
            {
                IntPtr srcPtr = StringToUtf8(src);
                CmConvertHelper.AddFileToPDFList(srcPtr);
                Marshal.FreeHGlobal(srcPtr);
            }
            IntPtr dstPtr = StringToUtf8(dstPath);
            var ret = CmConvertHelper.ConvertToPDF(dstPtr, quality);
            Marshal.FreeHGlobal(dstPtr);
            CmConvertHelper.ClearConvert(1);
            return ret;
        }

        int ICmConvertService.CancelConvert()
        {
            return CmConvertHelper.CancelConvert();
        }

        /// <summary>
        /// Encodes to UTF-8 and appends a zero byte; for example, "a.tif" gives 5 bytes plus the
        /// terminator in a 6-byte block, which the caller owns and must free with FreeHGlobal.
        /// </summary>
        private IntPtr StringToUtf8(string path)
        {
            byte[] strbyte = Encoding.UTF8.GetBytes(path);
            IntPtr pstr = Marshal.AllocHGlobal(strbyte.Length + 1);
            Marshal.Copy(strbyte, 0, pstr, strbyte.Length);
            Marshal.WriteByte(pstr, strbyte.Length, 0);
            return pstr;
        }

        async Task<System.Collections.Generic.List<string>> ICmConvertService.PDFConvertToImage(string pdfPath, string outputFolder, int startPageIndex, int endPageIndex)
        {
            System.Collections.Generic.List<string> imageList = new System.Collections.Generic.List<string>();

            // Directory creation, rendering and the file scan run on a thread-pool task; imageList
            // is filled there and returned after the await.
            await Task.Factory.StartNew(() =>
            {
                //检查导出文件夹是否存在
                if (!Directory.Exists(outputFolder))
                {
                    Directory.CreateDirectory(outputFolder);
                }
                IntPtr pdfPtr = StringToUtf8(pdfPath);
                // The render target is the source file name with each ".pdf" replaced by ".jpg",
                // placed in outputFolder.
                string outfile = Path.Combine(outputFolder, new FileInfo(pdfPath).Name.Replace(".pdf", ".jpg"));

                IntPtr outptr = StringToUtf8(outfile);

                CmConvertHelper.PDFRenderPages(pdfPtr, "", outptr, startPageIndex, endPageIndex, 96);
                Marshal.FreeHGlobal(pdfPtr);
                Marshal.FreeHGlobal(outptr);

                // Indices are one-based and inclusive: for report.pdf with pages 2 to 3, the loop
                // checks report_0002.jpg and report_0003.jpg and adds only those that exist.
                for (int i = startPageIndex - 1; i < endPageIndex; i++)
                {
                    var outfilepath = Path.Combine(outputFolder, new FileInfo(pdfPath).Name.Replace(".pdf", "") + "_" + (i + 1).ToString().PadLeft(4, '0') + ".jpg");
                    if (File.Exists(outfilepath))
                    {
                        imageList.Add(outfilepath);
                    }
                }
            });
            return imageList;
        }

        int ICmConvertService.GetPdfPageCount(string pdfPath)
        {
            int pageCount = 0;
            IntPtr pdfPtr = StringToUtf8(pdfPath);
            // The page count comes from the out parameter, not from the call's return value.
            CmConvertHelper.GetPDFPageCount(pdfPtr, "", out pageCount);
            Marshal.FreeHGlobal(pdfPtr);
            return pageCount;
        }
    }
}
