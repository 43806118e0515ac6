namespace LibDll
{
    /// <summary>
    /// 读卡结果
    /// </summary>
    public class RtnMessage
    {
        /// <summary>
        /// 结果码（1：已读到卡号）
        /// </summary>
        public int RtnCode { get; set; }
        /// <summary>
        /// 卡号，或失败原因
        /// </summary>
        public string RtnMsg { get; set; }
    }
}
