/*
 * Checks that ResourceManagerMac stores the user id, remember-me flag, UI culture and license key,
 * so that a new instance reads them back. It also checks that the license key in force for the
 * running instance is kept apart from the stored key. Old values are saved first and restored in
 * finally.
 */
using System;
using Xunit;

namespace Tests.Resources
{
    [Collection("Installed resources")]
    public class StoredValuesTests
    {
        readonly InstalledResources _resources;

        public StoredValuesTests(InstalledResources resources)
        {
            _resources = resources;
        }

        [Fact]
        public void ValuesPersistAcrossInstances()
        {
            var first = _resources.NewResourceManager();
            var oldUserId = first.GetUserId();
            var oldRememberMe = first.GetRememberMe();
            var oldCulture = first.GetCurrentUiCulture();
            // The flag is nullable so the test can tell whether RememberMeChanged fired at all,
            // not just which value it carried.
            bool? changed = null;
            first.RememberMeChanged += (sender, value) => changed = value;
            try
            {
                var uid = Guid.NewGuid().ToString();
                first.SaveUserId(uid);
                // Flipping the old value guarantees a real change, so the event has something to
                // report.
                first.SetRememberMe(!oldRememberMe);
                first.SetCurrentUiCulture("nb-NO");

                var second = _resources.NewResourceManager();
                Assert.Equal(uid, second.GetUserId());
                Assert.Equal(!oldRememberMe, second.GetRememberMe());
                Assert.Equal("nb-NO", second.GetCurrentUiCulture());
                // The event handler received the new value.
                Assert.Equal(!oldRememberMe, changed);
            }
            finally
            {
                first.SaveUserId(oldUserId);
                first.SetRememberMe(oldRememberMe);
                first.SetCurrentUiCulture(oldCulture);
            }
        }

        [Fact]
        public void SavedLicenseKeyIsStoredAndInForceForThisRunOnly()
        {
            var first = _resources.NewResourceManager();
            var oldKey = first.GetLicenseKey();
            try
            {
                Assert.True(first.SaveLicenseKey("AAAAAA-BBBBBB-CCCCCC-DDDDDDDD"));
                // LicenseKey holds the key in force for this instance, and saving sets it at once.
                Assert.Equal("AAAAAA-BBBBBB-CCCCCC-DDDDDDDD", first.LicenseKey);

                var second = _resources.NewResourceManager();
                Assert.Equal("AAAAAA-BBBBBB-CCCCCC-DDDDDDDD", second.GetLicenseKey());
                // A new instance reads the stored key, but its LicenseKey stays empty.
                Assert.Equal(string.Empty, second.LicenseKey);

                // Deleting through one instance clears the stored key that the other instance
                // sees.
                second.DeleteLicense();
                Assert.Equal(string.Empty, first.GetLicenseKey());
            }
            finally
            {
                // An old key is put back only if there was one; otherwise the deleted state stays.
                if (!string.IsNullOrEmpty(oldKey))
                {
                    first.SaveLicenseKey(oldKey);
                }
            }
        }
    }
}
