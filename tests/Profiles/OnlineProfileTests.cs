/*
 * Runs ProfileController with profiles kept by the settings service. The constructor adds
 * SettingsService to UseServices in the installed services.json, and Dispose writes the earlier
 * file back. Each test signs in through the shared server, may delete everything stored under
 * "intowords", and builds a controller from the user's WhoAmI info with online substitution rules.
 * Stop is awaited before a second controller or a copy reads the saved values. Actions that return
 * at once are awaited through ProfileChangedTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Online.Services;
using Profiles;
using Shared;
using SubstitutionRules;
using Tests.Support;
using Xunit;

namespace Tests.ProfilesTests
{
    /// <summary>
    /// Profiles kept by the settings service, as an installation whose service settings use it (SettingsService in
    /// UseServices) has them after a sign-in.
    /// </summary>
    [Collection("Online server")]
    public class OnlineProfileTests : IDisposable
    {
        readonly OnlineServer _server;
        readonly ServicesInUse _services;

        public OnlineProfileTests(OnlineServer server)
        {
            _server = server;
            // The services file is changed here, before any test builds a controller from it.
            _services = new ServicesInUse(server.NewResourceManager(), "SettingsService");
        }

        public void Dispose()
        {
            _services.Dispose();
        }

        /// <summary>
        /// With removeAll the user's stored data is wiped, so the first controller must create
        /// Standard itself. A second call leaves removeAll false, so that it reads back what the
        /// first controller saved.
        /// </summary>
        async Task<ProfileController> StartProfiles(bool removeAll = false)
        {
            var rm = _server.NewResourceManager();
            // The sign-in comes first, because the WhoAmI and settings calls below use the
            // signed-in resource manager.
            await _server.SignIn(rm);
            if (removeAll)
            {
                await new SettingsService(_server.Log, rm).DeleteAllAsync("intowords");
            }
            var userInfo = await new WhoAmIService(_server.Log, rm).GetWhoAmI();
            // Both locale arguments are "da-DK" and the category is Eux. No voice provider is
            // passed.
            return await ProfileController.CreateAsync(_server.Log, "da-DK", "da-DK", UserCategory.Eux, rm, null, new SubstitutionRulesOnline(_server.Log, rm), userInfo);
        }

        static async Task<string[]> Names(ProfileController profiles)
        {
            // Item2 of each listed tuple is the profile name. The names are sorted so that the
            // assertions do not depend on the order the service returns them in.
            return (await profiles.GetProfiles()).Select(p => p.Item2).OrderBy(n => n).ToArray();
        }

        // The GUI's profile actions return at once; the controller tells of the new current profile by ProfileChanged.
        static Task ProfileChangedTo(ProfileController profiles, string name)
        {
            // RunContinuationsAsynchronously keeps the awaiting test from resuming inside the
            // event handler on the thread that raised ProfileChanged.
            var changed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // Callers subscribe before starting the action, so an event raised quickly is not
            // missed. The handler stays attached and reacts only to the given name.
            profiles.ProfileChanged += (s, e) =>
            {
                if (e.profileName == name)
                {
                    changed.TrySetResult();
                }
            };
            // If no matching event arrives within 30 seconds, the task fails with a
            // TimeoutException instead of hanging the run.
            return changed.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }

        [Fact]
        public async Task CreateAsync_CreatesTheUsersStandardProfileAndActivatesIt()
        {
            var profiles = await StartProfiles(true);

            Assert.Equal(new[] { "Standard" }, await Names(profiles));
            Assert.Equal("Standard", profiles.CurrentProfileName);
            Assert.Equal("da-DK", profiles.GetCurrentProfileLocale());
        }

        [Fact]
        public async Task ChangedSettingAndActiveTermsListsAreSavedToTheService()
        {
            var profiles = await StartProfiles(true);

            profiles.ReadingSpeedUpdated(this, new ReadingSpeedConfig(1.5));
            profiles.ActivatedTermsList(this, new ActivatedTermsList("101", true, true));
            // The third argument becomes the value stored in ActiveTerms, so "101" maps to true
            // and the GUID id maps to false.
            profiles.ActivatedTermsList(this, new ActivatedTermsList("6f1c8e0a-3b2d-4c5e-9f7a-1b2c3d4e5f60", true, false));
            // Stop saves the pending speed and terms to the service. The second controller can
            // only read back what has been saved.
            await profiles.Stop();

            var again = await StartProfiles();
            Assert.Equal(1.5, again.CurrentProfile.ReaderVoiceSpeed);
            Assert.Equal(new Dictionary<string, bool> { { "101", true }, { "6f1c8e0a-3b2d-4c5e-9f7a-1b2c3d4e5f60", false } }, again.ActiveTerms);
        }

        [Fact]
        public async Task ProfileIsCreatedFromCoreCopiedAndRenamed()
        {
            var profiles = await StartProfiles(true);
            // SetAsActive makes the new profile current. CurrentProfileId is that Guid as a
            // string.
            var created = await profiles.CreateProfileFromCore(new CreateProfileInfo { ProfileName = "Egen", ProfileLocale = "da-DK", VoiceId = "voice", SetAsActive = true }, null);
            Assert.Equal(created.ToString(), profiles.CurrentProfileId);
            profiles.ReadingSpeedUpdated(this, new ReadingSpeedConfig(1.5));
            // Saving the 1.5 speed of "Egen" before copying lets the copy show that it carries the
            // saved values.
            await profiles.Stop();

            var copy = await profiles.CopyProfile(created, "Kopi");
            await profiles.ChangeProfile(copy);
            Assert.Equal(1.5, profiles.CurrentProfile.ReaderVoiceSpeed);

            var renamed = ProfileChangedTo(profiles, "Ny");
            profiles.RenameProfile(this, (copy, "Ny"));
            // The rename returns before the service has it, so the test waits for ProfileChanged
            // with the new name.
            await renamed;
            // A profile the service does not know is not renamed (and the rename does not fail).
            profiles.RenameProfile(this, (Guid.NewGuid(), "Ingen"));

            // "Kopi" no longer appears because it was renamed to "Ny". The other two profiles keep
            // their names.
            Assert.Equal(new[] { "Egen", "Ny", "Standard" }, await Names(profiles));
        }

        [Fact]
        public async Task ProfileIsResetAndDeleted()
        {
            var profiles = await StartProfiles(true);
            var created = await profiles.CreateProfileFromCore(new CreateProfileInfo { ProfileName = "Egen", ProfileLocale = "da-DK", VoiceId = "voice", SetAsActive = true }, null);
            profiles.ReadingSpeedUpdated(this, new ReadingSpeedConfig(1.5));
            await profiles.Stop();

            await profiles.ResetProfile(created);
            // After a reset the speed is back to the default 1.0, although 1.5 was saved.
            Assert.Equal(1.0, profiles.CurrentProfile.ReaderVoiceSpeed);

            var changed = ProfileChangedTo(profiles, "Standard");
            // Deleting the current profile makes Standard current, and the wait for that event is
            // set up before the call.
            profiles.DeleteProfile(this, created);
            await changed;

            Assert.Equal(new[] { "Standard" }, await Names(profiles));
        }

        [Fact]
        public async Task RestoreProfiles_GivesTheUserANewStandardProfile()
        {
            var profiles = await StartProfiles(true);
            var standard = profiles.CurrentProfileId;
            await profiles.CreateProfileFromCore(new CreateProfileInfo { ProfileName = "Egen", ProfileLocale = "da-DK", VoiceId = "voice", SetAsActive = true }, null);

            var changed = ProfileChangedTo(profiles, "Standard");
            profiles.RestoreProfiles(this, EventArgs.Empty);
            await changed;

            // Restoring gives a Standard profile with a new id, so only the name matches the one
            // created at start.
            Assert.NotEqual(standard, profiles.CurrentProfileId);

            Assert.Equal(new[] { "Standard" }, await Names(profiles));
        }
    }
}
