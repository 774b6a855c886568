/*
 * Runs the online services against the shared server. ConnectivityChecker counts only a successful
 * answer as online, so an empty URL, a missing page and a closed port all read as offline. WhoAmI
 * and KeepAlive work for a signed-in session and refuse a session ID the server never gave out.
 * ServiceCheck reports the settings, suggestions and voice services ready. Each test takes its own
 * resource manager, and SignIn gives it a session first where one is needed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Online.Services;
using RENMEMEX;
using Shared;
using Tests.Support;
using Xunit;

namespace Tests.Login
{
    [Collection("Online server")]
    public class OnlineServiceTests
    {
        readonly OnlineServer _server;

        public OnlineServiceTests(OnlineServer server)
        {
            _server = server;
        }

        [Fact]
        public async Task ConnectivityChecker_IsOnlineWhenTheSignOnServiceAnswers()
        {
            Assert.True(await new ConnectivityChecker(_server.Log, _server.NewResourceManager()).IsOnline());
        }

        [Theory]
        [InlineData("")]
        [InlineData("/signon/no-such-page.html")]
        [InlineData("closed port")]
        public async Task ConnectivityChecker_IsOfflineWithoutASuccessfulAnswer(string url)
        {
            // A path is joined to the server's base URL, so the server answers, but with no page
            // for it.
            if (url.StartsWith("/"))
            {
                url = _server.BaseUrl + url;
            }
            else if (url == "closed port")
            {
                // Port 0 lets the system pick a free port; stopping the listener right after
                // leaves that port with nothing listening, so the request cannot connect.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/blank.html";
                listener.Stop();
            }

            Assert.False(await new ConnectivityChecker(_server.Log, _server.NewResourceManager()).IsOnline(url));
        }

        [Fact]
        public async Task WhoAmI_AnswersTheSignedInUser()
        {
            var rm = _server.NewResourceManager();
            await _server.SignIn(rm);

            var user = await new WhoAmIService(_server.Log, rm).GetWhoAmI();

            Assert.False(string.IsNullOrEmpty(user.Uid));
        }

        [Fact]
        public async Task KeepAlive_KeepsTheSignedInSession()
        {
            var rm = _server.NewResourceManager();
            await _server.SignIn(rm);

            Assert.True(await new KeepAliveService(_server.Log, rm).KeepAlive());
        }

        [Fact]
        public async Task UnknownSession_IsRefusedByTheServer()
        {
            var rm = _server.NewResourceManager();
            // A random GUID, so the server holds no session with this ID.
            rm.SessionID = Guid.NewGuid();

            Assert.Null(await new WhoAmIService(_server.Log, rm).GetWhoAmI());
            Assert.False(await new KeepAliveService(_server.Log, rm).KeepAlive());
        }

        [Fact]
        public async Task ServiceCheck_FindsTheServicesTheProgramNeedsReady()
        {
            var rm = _server.NewResourceManager();
            await _server.SignIn(rm);

            var result = await ServiceCheck.DoCheck(_server.Log, rm);

            Assert.True(result.SettingsServiceReady);
            Assert.True(result.SuggestionsServiceReady);
            Assert.True(result.VoiceServiceReady);
        }
    }
}
