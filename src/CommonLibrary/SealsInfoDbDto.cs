using System;

namespace CommonLibrary
{
    /// <summary>
    /// 封条表的一行（安卓返回的封条）
    /// </summary>
    public class SealsInfoDbDto
    {
        /// <summary>
        /// 主键
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 车辆ID
        /// </summary>
        public string VEH_ID { get; set; }
        /// <summary>
        /// 预约号
        /// </summary>
        public string APPOINT_NO { get; set; }
        /// <summary>
        /// 车道号
        /// </summary>
        public string LEAN_NO { get; set; }
        /// <summary>
        /// 工位
        /// </summary>
        public string STATION { get; set; }
        /// <summary>
        /// 封条号
        /// </summary>
        public string SEAL_NO { get; set; }
        /// <summary>
        /// 写入时间
        /// </summary>
        public DateTime CREATE_TIME { get; set; }
    }
}
