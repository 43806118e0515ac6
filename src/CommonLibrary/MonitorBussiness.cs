using System;

namespace CommonLibrary
{
    /// <summary>
    /// 监控控件与感应器串口（待实现）
    /// </summary>
    public class MonitorBussiness
    {
        /// <summary>
        /// 打开监控控件
        /// </summary>
        public bool StartMonitor() => throw new NotImplementedException();
        /// <summary>
        /// 关闭监控控件
        /// </summary>
        public void CloseMonitor() => throw new NotImplementedException();
        /// <summary>
        /// 感应器串口重连
        /// </summary>
        public bool ComReBooth() => throw new NotImplementedException();
    }
}
