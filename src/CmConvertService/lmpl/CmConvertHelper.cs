/*
 * Declares P/Invoke entry points into the native CmConvert library: file-list builders for TIFF
 * and PDF, TIFF encoding options, the two conversions, progress-callback registration, cancel and
 * clear, and PDF page counting and page rendering. Each entry returns an int status, and paths are
 * pointers the caller builds and frees.
 */
using System;
using System.Runtime.InteropServices;

namespace CmConvertService.lmpl
{
    /// <summary>
    /// 原生转换库 CmConvert 的入口，路径为 UTF-8 字符串
    /// </summary>
    internal static class CmConvertHelper
    {
        private const string Lib = "CmConvert";

        /// <summary>
        /// If the native side stores this delegate, the caller must keep a managed reference to it
        /// while conversions may report progress, or the garbage collector can free it.
        /// </summary>
        [DllImport(Lib)]
        public static extern int RegConvertProgressCB(ConvertProcessCallBack.ProgressCallBack processCallBack);

        [DllImport(Lib)]
        public static extern int AddFileToTIFList(IntPtr path);

        [DllImport(Lib)]
        public static extern int AddFileToPDFList(IntPtr path);

        [DllImport(Lib)]
        public static extern int SetTifCodeOption(int code, int quality);

        [DllImport(Lib)]
        public static extern int ConvertToTif(IntPtr dstPath);

        [DllImport(Lib)]
        public static extern int ConvertToPDF(IntPtr dstPath, int quality);

        [DllImport(Lib)]
        public static extern int ClearConvert(int type);

        [DllImport(Lib)]
        public static extern int CancelConvert();

        /// <summary>
        /// The password uses default string marshalling, unlike the paths, which arrive as
        /// caller-built pointers.
        /// </summary>
        [DllImport(Lib)]
        public static extern int GetPDFPageCount(IntPtr pdfPath, string password, out int pageCount);

        [DllImport(Lib)]
        public static extern int PDFRenderPages(IntPtr pdfPath, string password, IntPtr outPath, int startPage, int endPage, int dpi);
    }
}
