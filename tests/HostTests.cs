/*
 * Runs the program and checks that pcsc06 replies with a non-loopback IPv4 address of this
 * machine. It also checks that a message that is not valid JSON gets no reply, and that the
 * program still answers the next message.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Xunit;

namespace HardWareSocketHost.Tests
{
    public class HostTests
    {
        [Fact]
        public void Pcsc06RepliesWithAnIPv4AddressOfThisMachine()
        {
            using Host host = new Host();
            IPAddress ip = IPAddress.Parse((string)host.Send("{\"Code\":\"pcsc06\"}")["Message"]);
            Assert.Equal(AddressFamily.InterNetwork, ip.AddressFamily);
            Assert.False(IPAddress.IsLoopback(ip));
            // The address is compared against every interface, including ones that are down, so
            // the check does not depend on which interface the program picks.
            Assert.Contains(ip, NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address));
        }

        [Fact]
        public void MessageThatIsNotJsonGetsNoReplyAndTheNextMessageStillDoes()
        {
            using Host host = new Host();
            // A silent 2-second wait stands for "no reply"; the next line then shows the
            // connection is still usable.
            Assert.Null(host.Send("{\"Code\":", 2));
            Assert.NotNull(host.Send("{\"Code\":\"pcsc06\"}"));
        }
    }
}
