namespace LibDll
{
    /// <summary>
    /// 返回结果
    /// </summary>
    public class ReturnInfo
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; set; }
        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message { get; set; }
    }
}
