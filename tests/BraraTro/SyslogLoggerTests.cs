/*
 * Points the syslog provider at a UDP socket on a free loopback port, logs one warning, and checks
 * the received datagram for application name, level, message and category.
 */
using BraraTro.SoftwareIntegration.Syslog;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Tests.BraraTro
{
    public class SyslogLoggerTests
    {
        [Fact]
        public async Task LogEntry_IsSentAsOneDatagramToTheSyslogHost()
        {
            using UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            int port = ((IPEndPoint)listener.Client.LocalEndPoint).Port;
            using ILoggerFactory factory = LoggerFactory.Create(b => b.AddSyslog(o => { o.Host = "127.0.0.1"; o.Port = port; o.Application = "tests"; }));

            factory.CreateLogger("Tests.Syslog").LogWarning("disk {Percent}% full", 91);
            // The token ends the wait after ten seconds, so a datagram that never arrives fails
            // the test instead of hanging it.
            UdpReceiveResult received = await listener.ReceiveAsync(new CancellationTokenSource(10000).Token);

            string datagram = Encoding.UTF8.GetString(received.Buffer);
            Assert.Contains(" tests[1] ", datagram);
            Assert.Contains("Warning: disk 91% full", datagram);
            // The [0] after the category is the event id, which is 0 when LogWarning is given
            // none.
            Assert.Contains("Tests.Syslog[0]", datagram);
        }
    }
}
