/*
 * Resolves localhost through ServiceDiscovery with the system DNS resolver. The name may give more
 * than one address, such as IPv4 and IPv6 loopback, so each endpoint is checked instead of a
 * count.
 */
using BraraTro.SoftwareIntegration.Kubernetes;
using BraraTro.SoftwareIntegration.Utils;
using System.Collections.Generic;
using System.Net;
using Xunit;

namespace Tests.BraraTro
{
    public class ServiceDiscoveryTests
    {
        [Fact]
        public void Localhost_GivesLoopbackEndPointsOnThePort()
        {
            List<IPEndPoint> endPoints = new ServiceDiscovery(new DnsResolver()).GetEndPoints("localhost", 8080);

            Assert.NotEmpty(endPoints);
            Assert.All(endPoints, e =>
            {
                Assert.True(IPAddress.IsLoopback(e.Address));
                Assert.Equal(8080, e.Port);
            });
        }
    }
}
