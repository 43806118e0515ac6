namespace CommonLibrary
{
    /// <summary>
    /// 车辆信息
    /// </summary>
    public class VICSConnectionInfo
    {
        /// <summary>
        /// 车辆ID
        /// </summary>
        public string VEH_ID { get; set; }
        /// <summary>
        /// 车道号
        /// </summary>
        public string LEAN_NO { get; set; }
        /// <summary>
        /// 预约号
        /// </summary>
        public string APPOINT_NO { get; set; }
        /// <summary>
        /// 车架号
        /// </summary>
        public string CHASSIS_NO { get; set; }
        /// <summary>
        /// 工位
        /// </summary>
        public string STATION { get; set; }
    }
}
