/*
 * Drives pcsc02 and pcsc03 through the page. MonitorState "1" starts a process named monitor.sh
 * and "2" ends it. pcsc03 replies after each attempt to open the sensor port, goes silent once the
 * port opens, and stops retrying once the page closes.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace HardWareSocketHost.Tests
{
    public class MonitorTests
    {
        [Fact]
        public void Pcsc02StartsAndEndsTheMonitoringProgram()
        {
            using Host host = new Host();
            Assert.True((bool)host.Send("{\"Code\":\"pcsc02\",\"MonitorState\":\"1\"}")["IsSuccess"]);
            Assert.NotEmpty(Process.GetProcessesByName("monitor.sh"));
            Assert.Equal("已关闭监控控件", (string)host.Send("{\"Code\":\"pcsc02\",\"MonitorState\":\"2\"}")["Message"]);
            // This wait gives the kill time to take effect before the process list is checked.
            Thread.Sleep(500);
            Assert.Empty(Process.GetProcessesByName("monitor.sh"));
        }

        [Fact]
        public void Pcsc03RetriesUntilTheSensorPortOpens()
        {
            using Host host = new Host();
            // The first attempt fails because the configured port does not exist yet.
            Assert.False((bool)host.Send("{\"Code\":\"pcsc03\"}")["IsSuccess"]);
            string port = Host.Setting("ComPort");
            using Process socat = Process.Start("socat", "pty,raw,echo=0,link=" + port + " pty,raw,echo=0");
            try
            {
                bool open = false;
                // Up to three further replies are read, each within Send's default 10 seconds,
                // until one reports success.
                for (int i = 0; i < 3 && !open; i++)
                {
                    open = (bool)host.Send(null)["IsSuccess"];
                }
                Assert.True(open);
                // Getting no reply within 4 seconds after success shows that the retries stopped.
                Assert.Null(host.Send(null, 4));
            }
            finally
            {
                socat.Kill();
                // The link is deleted in case socat left it behind.
                File.Delete(port);
            }
        }

        [Fact]
        public void Pcsc03StopsRetryingOnceThePageCloses()
        {
            FileInfo log = new FileInfo(Host.Folder + "logs/HardWareSocketHost.log");
            using Host host = new Host();
            host.Send("{\"Code\":\"pcsc03\"}");
            host.Close();
            long length = log.Length;
            Thread.Sleep(4000);
            log.Refresh();
            // ComReBooth logs every failed attempt, so a log that stays the same size for 4
            // seconds means no further attempts were made.
            Assert.Equal(length, log.Length);
        }
    }
}
