/*
 * Checks the license flow against the shared online server. A stored key that is empty or not
 * issued makes LicenseController.Login raise ContinueToRENMEMEX with missingKey and leaves the
 * in-memory key empty. A key failing the local checks is refused by CDORDLicenseChecker and not
 * stored, and the license server answers UnknownKey with no activations left. The test that writes
 * the stored key puts the old value back in finally.
 */
using System;
using System.Threading.Tasks;
using License;
using Shared;
using Tests.Support;
using Xunit;

namespace Tests.License
{
    [Collection("Online server")]
    public class LicenseTests
    {
        /// <summary>
        /// Well formed but not issued: MVLicenseInfoTests shows it passes the format check and
        /// fails the entropy check.
        /// </summary>
        const string NotIssuedKey = "ABCDEF-GHIJKL-MNOPQR-STUV0123";

        readonly OnlineServer _server;

        public LicenseTests(OnlineServer server)
        {
            _server = server;
        }

        [Theory]
        [InlineData("")]
        [InlineData(NotIssuedKey)]
        public async Task StoredKeyMissingOrInvalid_ContinuesToSignIn(string storedKey)
        {
            var stored = _server.NewResourceManager();
            var old = stored.GetLicenseKey();
            try
            {
                // The key is saved through one resource manager, and the controller gets a fresh
                // one, so it sees the key only as stored.
                stored.SaveLicenseKey(storedKey);
                var rm = _server.NewResourceManager();
                var controller = new LicenseController(_server.Log, rm);
                LicenseValidation? validation = null;
                controller.ContinueToRENMEMEX += (s, v) => validation = v;
                // Any success fails the test; only the ContinueToRENMEMEX path is expected.
                controller.LoginSucceeded += (s, e) => Assert.Fail("LoginSucceeded");

                await controller.Login();

                Assert.Equal(LicenseValidation.missingKey, validation);
                Assert.Equal("", rm.LicenseKey);
            }
            finally
            {
                // Restores whatever key was stored before, so later tests on the same server start
                // from it.
                stored.SaveLicenseKey(old);
            }
        }

        [Fact]
        public async Task Activation_KeyFailingTheLocalChecks_IsRefusedAndNotStored()
        {
            var rm = _server.NewResourceManager();
            var old = rm.GetLicenseKey();

            var response = await new CDORDLicenseChecker(_server.Log, rm).CheckLicense(NotIssuedKey);

            Assert.Equal(LicenseStatus.StateError, response.Status);
            // A fresh resource manager still reads the old stored key, which shows the refused key
            // never reached the store.
            Assert.Equal(old, _server.NewResourceManager().GetLicenseKey());
            Assert.Equal("", rm.LicenseKey);
        }

        [Fact]
        public async Task LicenseServer_RefusesTheKey()
        {
            var rm = _server.NewResourceManager();

            var response = await new LicenseServer(_server.Log, rm).CheckLicense(NotIssuedKey, rm.MachineID());

            Assert.Equal(LicenseStatus.UnknownKey, response.Status);
            Assert.Equal(0, response.RemainingActivations);
        }
    }

    public class LicenseKeyExtracterTests
    {
        [Theory]
        [InlineData("Your key: ABCDEF-GHIJKL-MNOPQR-STUV0123.", "ABCDEF-GHIJKL-MNOPQR-STUV0123")]
        [InlineData("ABCDEF-GHIJKL-MNOPQR-STUV0123 or ABCDEF-GHIJKL-MNOPQR-STUV0124", "")]
        [InlineData("abcdef-ghijkl-mnopqr-stuv0123", "")]
        public void FindLicenseKey_TakesTheOnlyKeyInTheText(string text, string expected)
        {
            Assert.Equal(expected, LicenseKeyExtracter.FindLicenseKey(text));
        }
    }
}
