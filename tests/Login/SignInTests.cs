/*
 * Drives RENMEMEXController through its sign-in paths against the shared server. Dialog objects
 * take the place of the login and session-expired dialogs, and Offline makes the connectivity
 * check fail. Results are read from the controller's LoginFailed and LoginSucceeded events, the
 * dialogs' show counts and open state, and the resource manager's session ID, remember-me flag,
 * device hash and user ID. Refused access or a refused device hash ends logged out with an empty
 * session. Without remember-me, Login shows the login dialog and RedoLogin the session-expired
 * dialog, each shown once over the calls made.
 */
using System;
using System.Threading.Tasks;
using Online.Services;
using RENMEMEX;
using Shared;
using Tests.Support;
using Xunit;

namespace Tests.Login
{
    [Collection("Online server")]
    public class SignInTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);

        readonly OnlineServer _server;

        public SignInTests(OnlineServer server)
        {
            _server = server;
        }

        /// <summary>
        /// Builds the controller on real services over the given resource manager; connectivity
        /// defaults to a live ConnectivityChecker, and a test passes Offline to take the offline
        /// path.
        /// </summary>
        RENMEMEXController Controller(IResourceManager rm, Dialog login, Dialog sessionExpired, IConnectivityChecker connectivity = null)
        {
            var log = _server.Log;
            return new RENMEMEXController(log, login, sessionExpired, rm, new BraraTroFacade(log, rm), new BrowserLoginHelper(log, rm),
                connectivity ?? new ConnectivityChecker(log, rm), new WhoAmIService(log, rm));
        }

        /// <summary>
        /// Subscribe before the action starts so an early failure is not missed; a success faults
        /// the task instead, and the 60-second wait turns a hang into a failure. TrySet keeps a
        /// second event from throwing.
        /// </summary>
        static Task<RENMEMEXErrorMessage> LoginFailed(RENMEMEXController controller)
        {
            var failed = new TaskCompletionSource<RENMEMEXErrorMessage>();
            controller.LoginFailed += (s, e) => failed.TrySetResult(e);
            controller.LoginSucceeded += (s, e) => failed.TrySetException(new Exception("LoginSucceeded"));
            return failed.Task.WaitAsync(Wait);
        }

        /// <summary>
        /// Stores what a remembered sign-in leaves behind: remember-me on, the device hash and the
        /// borrow time, each as given.
        /// </summary>
        static void Remembered(IResourceManager rm, string deviceHash, int borrowTime)
        {
            rm.SetRememberMe(true);
            rm.SetDeviceHash(deviceHash);
            rm.SetBorrowTime(borrowTime);
        }

        /// <summary>
        /// Logged out means remember-me off and both device hash and user ID empty.
        /// </summary>
        static void AssertLoggedOut(IResourceManager rm)
        {
            Assert.False(rm.GetRememberMe());
            Assert.Equal("", rm.GetDeviceHash());
            Assert.Equal("", rm.GetUserId());
        }

        [Fact]
        public async Task BrowserSignIn_GivesTheSessionIdOfTheSignInPage()
        {
            var response = await new BrowserLoginHelper(_server.Log, _server.NewResourceManager()).Login().WaitAsync(Wait);

            Assert.NotEqual(Guid.Empty, response.SessionID);
            Assert.True(response.RememberMe);
        }

        [Fact]
        public async Task ManualLogin_AccessIdentifiersRefused_FailsWithNoAccessAndLogsOut()
        {
            var rm = _server.NewResourceManager();
            var login = new Dialog();
            var controller = Controller(rm, login, new Dialog());
            var failed = LoginFailed(controller);
            var loggedOut = new TaskCompletionSource<bool>();
            // Logging out is seen as remember-me turning false; it is awaited on its own after the
            // failure.
            rm.RememberMeChanged += (s, value) => { if (!value) loggedOut.TrySetResult(true); };

            login.ClickLogin();

            Assert.Equal(RENMEMEXErrorMessage.NoAccessToCDORD, await failed);
            await loggedOut.Task.WaitAsync(Wait);
            Assert.False(rm.HasAccessToCDORD());
            Assert.Equal(Guid.Empty, rm.SessionID);
            AssertLoggedOut(rm);
        }

        [Fact]
        public async Task SessionExpiredLogin_AccessIdentifiersRefused_FailsWithNoAccess()
        {
            var rm = _server.NewResourceManager();
            var sessionExpired = new Dialog();
            var controller = Controller(rm, new Dialog(), sessionExpired);
            // The dialog is opened first, so the test can check that the controller closes it when
            // the login fails.
            sessionExpired.ShowDialog();
            var failed = LoginFailed(controller);

            sessionExpired.ClickLogin();

            Assert.Equal(RENMEMEXErrorMessage.NoAccessToCDORD, await failed);
            Assert.False(sessionExpired.IsOpen());
            Assert.Equal(Guid.Empty, rm.SessionID);
        }

        [Fact]
        public async Task RememberMeLogin_DeviceHashRefusedByTheServer_LogsOutAndShowsTheLoginDialog()
        {
            var rm = _server.NewResourceManager();
            // The server refuses this device hash, so the remembered login cannot go through.
            Remembered(rm, "stored-device-hash", 3600);
            var login = new Dialog();
            var controller = Controller(rm, login, new Dialog());
            controller.LoginSucceeded += (s, e) => Assert.Fail("LoginSucceeded");

            await controller.Login().WaitAsync(Wait);

            Assert.Equal(1, login.Shown);
            Assert.Equal(Guid.Empty, rm.SessionID);
            AssertLoggedOut(rm);
        }

        [Theory]
        [InlineData("stored-device-hash", 0)]
        [InlineData("", 3600)]
        public async Task RememberMeLoginOffline_WithoutADeviceHashInItsBorrowTime_FailsAndLogsOut(string deviceHash, int borrowTime)
        {
            // The rows give a device hash with borrow time 0 and no device hash with borrow time
            // 3600; either way the offline login fails with NoAccessToCDORDOffline.
            var rm = _server.NewResourceManager();
            Remembered(rm, deviceHash, borrowTime);
            var controller = Controller(rm, new Dialog(), new Dialog(), new Offline());
            var failed = LoginFailed(controller);

            await controller.Login().WaitAsync(Wait);

            Assert.Equal(RENMEMEXErrorMessage.NoAccessToCDORDOffline, await failed);
            AssertLoggedOut(rm);
        }

        [Fact]
        public async Task RedoLogin_DeviceHashRefusedByTheServer_LogsOutAndShowsSessionExpired()
        {
            var rm = _server.NewResourceManager();
            Remembered(rm, "stored-device-hash", 3600);
            var sessionExpired = new Dialog();
            var controller = Controller(rm, new Dialog(), sessionExpired);

            await controller.RedoLogin().WaitAsync(Wait);

            Assert.True(sessionExpired.IsOpen());
            Assert.Equal(Guid.Empty, rm.SessionID);
            AssertLoggedOut(rm);
        }

        [Fact]
        public async Task WithoutRememberMe_LoginAndRedoLoginAskForTheBrowserSignIn()
        {
            var rm = _server.NewResourceManager();
            rm.SetRememberMe(false);
            var login = new Dialog();
            var sessionExpired = new Dialog();
            var controller = Controller(rm, login, sessionExpired);

            // One Login and two RedoLogin calls; the counts of 1 below show the session-expired
            // dialog is shown only once over both RedoLogin calls.
            await controller.Login();
            await controller.RedoLogin();
            await controller.RedoLogin();

            Assert.Equal(1, login.Shown);
            Assert.Equal(1, sessionExpired.Shown);
        }

        [Fact]
        public void Logout_ForgetsTheUserAndTheDevice()
        {
            var rm = _server.NewResourceManager();
            Remembered(rm, "stored-device-hash", 3600);
            rm.SaveUserId("user");
            bool? rememberMe = null;
            rm.RememberMeChanged += (s, value) => rememberMe = value;

            Controller(rm, new Dialog(), new Dialog()).Logout();

            Assert.False(rememberMe);
            // Checked on a fresh resource manager, so the logout reached the stored values and not
            // only this instance.
            AssertLoggedOut(_server.NewResourceManager());
        }
    }
}
