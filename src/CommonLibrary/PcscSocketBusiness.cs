using System;
using LibDll;

namespace CommonLibrary
{
    /// <summary>
    /// 读卡器（待实现）
    /// </summary>
    public class PcscSocketBusiness
    {
        /// <summary>
        /// 读取卡号
        /// </summary>
        public RtnMessage GetCardUID() => throw new NotImplementedException();
    }
}
