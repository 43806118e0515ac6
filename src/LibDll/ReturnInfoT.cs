namespace LibDll
{
    /// <summary>
    /// 带数据的返回结果
    /// </summary>
    public class ReturnInfo<T> : ReturnInfo
    {
        /// <summary>
        /// 返回的数据
        /// </summary>
        public T Data { get; set; }
    }
}
