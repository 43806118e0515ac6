/*
 * Returns the first IPv4 address that is not loopback on any network interface that is up, as
 * text. The order is the order in which GetAllNetworkInterfaces lists the interfaces. When no
 * address qualifies it returns an empty string.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CommonLibrary
{
    /// <summary>
    /// 本机信息
    /// </summary>
    public class ClientHelper
    {
        /// <summary>
        /// 本机在网络上的IPv4地址，没有时为空
        /// </summary>
        public static string GetClientIP()
        {
            IPAddress ip = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
            return ip == null ? string.Empty : ip.ToString();
        }
    }
}
