namespace CmConvertService
{
    /// <summary>
    /// 转换回调
    /// </summary>
    public class ConvertProcessCallBack
    {
        /// <summary>
        /// 进度回调
        /// </summary>
        /// <param name="page"></param>
        /// <param name="pageCount"></param>
        public delegate void ProgressCallBack(int page, int pageCount);
    }
}
