using System;
using System.Collections.Generic;
using LibDll;

namespace CommonLibrary
{
    /// <summary>
    /// 与安卓手持机交换封条信息（待实现）
    /// </summary>
    public class SealMessageAndroidBusiness
    {
        /// <summary>
        /// 发送封条信息
        /// </summary>
        public ReturnInfo GetSendMessageBusiness(VICSConnectionInfo vics) => throw new NotImplementedException();
        /// <summary>
        /// 获取封条信息
        /// </summary>
        public List<ReturnInfo<SealsInfoDbDto>> ReturnRecivedMessage(VICSConnectionInfo vics) => throw new NotImplementedException();
        /// <summary>
        /// 切机清除记录
        /// </summary>
        public void CleanMobel(VICSConnectionInfo vics) => throw new NotImplementedException();
    }
}
