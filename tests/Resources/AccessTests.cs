/*
 * Checks the resource manager's access rules against the access identifier lists in the installed
 * services.json. A feature is granted only when the stored valid identifiers include that
 * feature's list. Each test saves the values it changes and restores them in finally, because the
 * values are stored: a fresh ResourceManagerMac reads them back, and all resource test classes
 * share one installation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Resources
{
    /// <summary>
    /// Classes in one xUnit collection run one after another, so the stored values that these
    /// classes change don't interfere with each other.
    /// </summary>
    [Collection("Installed resources")]
    public class AccessTests
    {
        readonly InstalledResources _resources;

        public AccessTests(InstalledResources resources)
        {
            _resources = resources;
        }

        /// <summary>
        /// Reads services.json fresh on each call and returns the string array stored under
        /// AccessIdentifiers for the given access name, such as "CDORD" or "Grammar".
        /// </summary>
        List<string> AccessIdentifiers(ResourceManagerMac.ResourceManagerMac rm, string access)
        {
            var file = JObject.Parse(File.ReadAllText(Path.Combine(rm.SystemResourcePath(), "settings", "services.json")));
            return file["AccessIdentifiers"][access].Select(ai => (string)ai).ToList();
        }

        [Fact]
        public void AccessToCDORDNeedsAValidatedProductAccessIdentifier()
        {
            var rm = _resources.NewResourceManager();
            var old = rm.GetValidAIs();
            var product = AccessIdentifiers(rm, "CDORD");
            try
            {
                // Every identifier that the manager reports must belong to the CDORD product list.
                Assert.Subset(rm.GetAIs().ToHashSet(), product.ToHashSet());

                rm.SetValidAIs(product);
                // Access is checked on a new instance, so the valid identifiers must have been
                // stored, not just held in memory.
                Assert.True(_resources.NewResourceManager().HasAccessToCDORD());

                // Grammar identifiers alone replace the product list and grant no CDORD access.
                rm.SetValidAIs(AccessIdentifiers(rm, "Grammar"));
                Assert.False(rm.HasAccessToCDORD());

                // Null is stored as an empty list.
                rm.SetValidAIs(null);
                Assert.Empty(rm.GetValidAIs());
                Assert.False(rm.HasAccessToCDORD());
            }
            finally
            {
                rm.SetValidAIs(old);
            }
        }

        [Theory]
        [InlineData("SpeechToText")]
        [InlineData("Grammar")]
        [InlineData("Translation")]
        public void FeatureAccessNeedsItsOwnAccessIdentifier(string access)
        {
            var rm = _resources.NewResourceManager();
            var old = rm.GetValidAIs();
            // The checks are kept as method groups, so each one runs only when called, after the
            // valid identifiers have been set.
            var checks = new Dictionary<string, Func<bool>>
            {
                ["SpeechToText"] = rm.HasAccessToSpeechToText,
                ["Grammar"] = rm.HasAccessToGrammar,
                ["Translation"] = rm.HasAccessToTranslation
            };
            try
            {
                // The product list alone grants none of the three features.
                rm.SetValidAIs(AccessIdentifiers(rm, "CDORD"));
                Assert.False(checks[access]());

                // The product list plus one feature's identifiers grant that feature only; the
                // other two checks stay false.
                rm.SetValidAIs(AccessIdentifiers(rm, "CDORD").Concat(AccessIdentifiers(rm, access)).ToList());
                Assert.True(checks[access]());
                Assert.All(checks.Where(c => c.Key != access), c => Assert.False(c.Value()));
            }
            finally
            {
                rm.SetValidAIs(old);
            }
        }

        [Fact]
        public void DeviceHashIsStoredWithTheTimeItWasStoredAndTheBorrowTime()
        {
            var rm = _resources.NewResourceManager();
            var oldHash = rm.GetDeviceHash();
            var oldBorrowTime = rm.GetBorrowTime();
            try
            {
                // The Unix-second readings taken before and after the set calls bracket the time
                // at which the hash was stored.
                var before = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                rm.SetDeviceHash("device-hash");
                rm.SetBorrowTime(3600);
                var after = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

                // The values are read through another instance, so they must come from storage.
                var other = _resources.NewResourceManager();
                Assert.Equal("device-hash", other.GetDeviceHash());
                Assert.InRange(other.GetDeviceHashStoredTime(), before, after);
                Assert.Equal(3600, other.GetBorrowTime());
            }
            finally
            {
                rm.SetDeviceHash(oldHash);
                rm.SetBorrowTime(oldBorrowTime);
            }
        }
    }
}
