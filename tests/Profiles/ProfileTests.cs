/*
 * Runs ProfileController and XmlProfileHandler on profiles kept in files. Every test starts and
 * ends with UserFiles.Clear, so only the shipped system profiles and the core profile exist at
 * first. A change to a system profile is saved as a user profile with the same name, and a new
 * controller then uses that profile in place of the system one. Stop writes pending changes.
 * Several tests build a second controller to prove that a value reached the disk and not only the
 * first controller's memory. A patch file in the system profiles folder comes between the shipped
 * profile and the user's values.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Profiles;
using Shared;
using Tests.Resources;
using Xunit;

namespace Tests.ProfilesTests
{
    /// <summary>
    /// Profiles kept in files (the installed settings do not use the settings service): the shipped system profile
    /// Dansk (da-DK, category Eux), the core profile, and the user's profiles in the user's resource folder.
    /// </summary>
    [Collection("Installed resources")]
    public class ProfileTests : IDisposable
    {
        readonly InstalledResources _resources;
        readonly ResourceManagerMac.ResourceManagerMac _rm;

        public ProfileTests(InstalledResources resources)
        {
            _resources = resources;
            _rm = resources.NewResourceManager();
            // Clearing both here and in Dispose means each test starts without user profiles or
            // settings, even when an earlier run stopped before its cleanup.
            UserFiles.Clear(_rm);
        }

        public void Dispose()
        {
            UserFiles.Clear(_rm);
        }

        // As AppDelegate does after a sign-in with a licence key (an empty UserInfo).
        Task<ProfileController> StartProfiles(IVoiceProvider voices = null)
        {
            // The voice provider is null unless a test passes one, and the user info is empty.
            return ProfileController.CreateAsync(_resources.Log, "da-DK", "da-DK", UserCategory.Eux, _rm, voices,
                new SubstitutionRules.SubstitutionRules(_resources.Log, _rm), new UserInfo());
        }

        Task<Guid> CreateFromCore(ProfileController profiles, string name, bool setAsActive = false)
        {
            // The new profile gets the core settings. The call returns Guid.Empty when a profile
            // with that name already exists.
            return profiles.CreateProfileFromCore(new CreateProfileInfo { ProfileName = name, ProfileLocale = "da-DK", VoiceId = "voice", SetAsActive = setAsActive }, null);
        }

        static async Task<string[]> Names(ProfileController profiles)
        {
            // The names are not sorted, so tests that expect more than one name sort them
            // themselves.
            return (await profiles.GetProfiles()).Select(p => p.Item2).ToArray();
        }

        [Fact]
        public async Task CreateAsync_ActivatesTheSystemProfileOfTheLocale()
        {
            var profiles = await StartProfiles();
            (Guid id, string profileName, string icon, bool isEditable) changed = default;
            profiles.ProfileChanged += (s, e) => changed = e;

            // The test reads changed straight after Start, so it expects ProfileChanged to be
            // raised before Start returns.
            profiles.Start();

            Assert.Equal(new[] { "Dansk" }, await Names(profiles));
            Assert.Equal("Dansk", profiles.CurrentProfileName);
            Assert.Equal("da-DK", profiles.GetCurrentProfileLocale());
            // The icon field of the event holds the profile's locale, "da-DK".
            Assert.Equal(("Dansk", "da-DK"), (changed.profileName, changed.icon));
        }

        [Fact]
        public async Task TheProfilesWritingStrategyReachesTheReader()
        {
            // Only this test passes a voice provider, and it waits for the reader config that the
            // profile produces.
            var profiles = await StartProfiles(new Reader.DummyVoiceProvider());
            var changed = new TaskCompletionSource<ReaderConfig>();
            // TrySetResult keeps only the first config if the event is raised more than once.
            profiles.ReaderConfigChanged += (s, e) => changed.TrySetResult(e);

            profiles.Start();
            // The wait fails with a TimeoutException after 10 seconds if no reader config is
            // raised.
            var config = await changed.Task.WaitAsync(TimeSpan.FromSeconds(10));

            // The shipped profiles say "False; False; False; True; True": read the word and the sentence, no letters.
            Assert.Equal((false, true, true), (config.Writing.Letter, config.Writing.Word, config.Writing.Sentence));
        }

        [Fact]
        public async Task ChangedSettingIsSavedAsAUserCopyOfTheSystemProfile()
        {
            var profiles = await StartProfiles();
            double changed = 0;
            // ReadingSpeedChanged carries the new speed in its ReadingSpeed property.
            profiles.ReadingSpeedChanged += (s, e) => changed = e.ReadingSpeed;

            profiles.ReadingSpeedUpdated(this, new ReadingSpeedConfig(1.5));
            // Stop writes the change as a user copy of Dansk, which the second controller then
            // loads.
            await profiles.Stop();

            Assert.Equal(1.5, changed);
            var again = await StartProfiles();
            Assert.Equal("Dansk", again.CurrentProfileName);
            Assert.Equal(ProfileTypes.UserProfile, again.CurrentProfile.Type);
            Assert.Equal(1.5, again.CurrentProfile.ReaderVoiceSpeed);
            // The user copy takes the system profile's place, so "Dansk" is listed once, not
            // twice.
            Assert.Equal(new[] { "Dansk" }, await Names(again));
        }

        [Fact]
        public async Task CreateProfileFromCore_AddsAndActivatesAProfileWithTheCoreSettings()
        {
            var profiles = await StartProfiles();
            string exists = null;
            // ProfileAlreadyExist passes the clashing name as its argument.
            profiles.ProfileAlreadyExist += (s, name) => exists = name;

            var id = await CreateFromCore(profiles, "Egen", true);

            Assert.Equal(id.ToString(), profiles.CurrentProfileId);
            Assert.Equal(ProfileTypes.UserProfile, profiles.CurrentProfile.Type);
            // A profile from the core has no system profile settings. Its OCR output format "pdf"
            // comes from the core profile.
            Assert.Empty(profiles.CurrentProfile.ProfileInfo.SystemProfileSettingsByKey);
            Assert.Equal("pdf", profiles.CurrentProfile.OCRConfig.OutputFormat);
            Assert.Equal(new[] { "Dansk", "Egen" }, (await Names(profiles)).OrderBy(n => n));

            // A second "Egen" is refused with Guid.Empty and the ProfileAlreadyExist event, not an
            // exception.
            Assert.Equal(Guid.Empty, await CreateFromCore(profiles, "Egen"));
            Assert.Equal("Egen", exists);

            // ChangeProfile takes the id from the listed tuple's Item1 and returns true when the
            // change succeeds.
            Assert.True(await profiles.ChangeProfile((await profiles.GetProfiles()).Single(p => p.Item2 == "Dansk").Item1));
            Assert.Equal("Dansk", profiles.CurrentProfileName);
        }

        [Fact]
        public async Task CopyProfile_AddsAUserProfileOfItsOwnWithTheSameSettings()
        {
            var profiles = await StartProfiles();
            // Copying the system profile gives a profile with an id of its own, which the
            // distinct-id check below confirms.
            var ofSystem = await profiles.CopyProfile(Guid.Parse(profiles.CurrentProfileId), "Kopi");

            var listed = await profiles.GetProfiles();
            Assert.Equal(new[] { "Dansk", "Kopi" }, listed.Select(p => p.Item2).OrderBy(n => n));
            Assert.Equal(2, listed.Select(p => p.Item1).Distinct().Count());

            profiles.ReadingSpeedUpdated(this, new ReadingSpeedConfig(1.5));
            await profiles.Stop();
            // After Stop, the current profile is a user copy of Dansk with speed 1.5. Copying it
            // gives "Kopi 2" at 1.5, while "Kopi", copied before the change, keeps 1.0, so a copy
            // takes the values saved at copy time.
            var ofUser = await profiles.CopyProfile(Guid.Parse(profiles.CurrentProfileId), "Kopi 2");

            await profiles.ChangeProfile(ofUser);
            Assert.Equal(("Kopi 2", 1.5), (profiles.CurrentProfileName, profiles.CurrentProfile.ReaderVoiceSpeed));
            await profiles.ChangeProfile(ofSystem);
            Assert.Equal(("Kopi", 1.0), (profiles.CurrentProfileName, profiles.CurrentProfile.ReaderVoiceSpeed));
        }

        [Fact]
        public async Task RenameProfile_GivesTheProfileANewNameUnderTheSameId()
        {
            var profiles = await StartProfiles();
            var id = await CreateFromCore(profiles, "Egen", true);

            // For profiles in files, the rename shows in CurrentProfileName at once. The online
            // tests have to wait for ProfileChanged instead.
            profiles.RenameProfile(this, (id, "Min egen"));

            Assert.Equal("Min egen", profiles.CurrentProfileName);
            Assert.Equal(id.ToString(), profiles.CurrentProfileId);
            // A fresh controller lists the new name, so the rename was written to disk.
            Assert.Equal(new[] { "Dansk", "Min egen" }, (await Names(await StartProfiles())).OrderBy(n => n));

            // Renaming a profile that is not the current one leaves the current one's name as it is.
            var other = await CreateFromCore(profiles, "Anden");
            profiles.RenameProfile(this, (other, "Tredje"));
            Assert.Equal(new[] { "Dansk", "Min egen", "Tredje" }, (await Names(await StartProfiles())).OrderBy(n => n));
        }

        [Fact]
        public async Task DeletingTheCurrentProfile_ChangesToTheSystemProfile()
        {
            var profiles = await StartProfiles();
            profiles.ReadingSpeedUpdated(this, new ReadingSpeedConfig(1.5));
            await profiles.Stop();
            Assert.Equal(ProfileTypes.UserProfile, profiles.CurrentProfile.Type);

            // Deleting the user copy makes the system profile current again, with its speed of
            // 1.0.
            profiles.DeleteProfile(this, Guid.Parse(profiles.CurrentProfileId));

            Assert.Equal(new[] { "Dansk" }, await Names(profiles));
            Assert.Equal(ProfileTypes.SystemProfile, profiles.CurrentProfile.Type);
            Assert.Equal(1.0, profiles.CurrentProfile.ReaderVoiceSpeed);
        }

        [Fact]
        public async Task ResetProfile_DropsTheValuesTheUserSet()
        {
            var profiles = await StartProfiles();
            var id = await CreateFromCore(profiles, "Egen", true);
            profiles.ReadingSpeedUpdated(this, new ReadingSpeedConfig(1.5));
            await profiles.Stop();

            await profiles.ResetProfile(id);

            Assert.Equal(1.0, profiles.CurrentProfile.ReaderVoiceSpeed);
            // A second controller also reads 1.0, so the reset was written to disk and not only
            // applied in memory.
            Assert.Equal(1.0, (await StartProfiles()).CurrentProfile.ReaderVoiceSpeed);
        }

        [Fact]
        public async Task ExportedProfileIsImportedUnderANewName()
        {
            var profiles = await StartProfiles();
            var id = await CreateFromCore(profiles, "Egen", true);
            profiles.ReadingSpeedUpdated(this, new ReadingSpeedConfig(1.5));
            await profiles.Stop();
            // The folder is not created beforehand, so a true result from ExportProfile also shows
            // that it made the folder.
            var folder = Path.Combine(Path.GetTempPath(), "profile-export-" + Guid.NewGuid().ToString("N"));
            try
            {
                Assert.True(await profiles.ExportProfile(folder, "Egen.xml", id));
                Assert.True(File.Exists(Path.Combine(folder, "Egen.xml")));

                Assert.True(await profiles.ImportProfile(folder, "Egen.xml", "Hentet"));
                // A second import under the same name "Hentet" returns false instead of adding
                // another profile.
                Assert.False(await profiles.ImportProfile(folder, "Egen.xml", "Hentet"));

                var imported = (await profiles.GetProfiles()).Single(p => p.Item2 == "Hentet").Item1;
                await profiles.ChangeProfile(imported);
                // The imported profile carries the 1.5 speed that was saved before the export.
                Assert.Equal(1.5, profiles.CurrentProfile.ReaderVoiceSpeed);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task RestoreProfiles_LeavesOnlyTheSystemProfiles()
        {
            var profiles = await StartProfiles();
            await CreateFromCore(profiles, "Egen", true);
            await CreateFromCore(profiles, "Anden");

            // Restoring removes both user profiles and makes the system profile current.
            profiles.RestoreProfiles(this, EventArgs.Empty);

            Assert.Equal(new[] { "Dansk" }, await Names(profiles));
            Assert.Equal("Dansk", profiles.CurrentProfileName);
            // After the restore the name "Egen" is free again, so creating it returns a real id.
            Assert.NotEqual(Guid.Empty, await CreateFromCore(profiles, "Egen"));
        }

        [Theory]
        [InlineData("da-DK", UserCategory.Eux, true)]
        [InlineData("da-DK", UserCategory.Unknown, true)]
        [InlineData("da-DK", UserCategory.Adult, false)]
        [InlineData("nb-NO", UserCategory.Eux, false)]
        public async Task SystemProfilesAreListedForTheirLocaleAndCategory(string locale, UserCategory category, bool listed)
        {
            // The handler is used directly with the row's locale and category. Dansk is listed for
            // Eux and for Unknown, but not for Adult or for nb-NO.
            var handler = new XmlProfileHandler(_resources.Log, locale, category, _rm);

            Assert.Equal(listed, (await handler.GetProfiles()).Any(p => p.Item2 == "Dansk"));
        }

        [Fact]
        public async Task PatchProfileValuesGoBeforeTheSystemProfileAndAfterTheUsers()
        {
            var folder = Path.Combine(_rm.SystemResourcePath(), "profiles", "patch");
            var patch = Path.Combine(folder, "Dansk_patch.xml");
            Directory.CreateDirectory(folder);
            // The patch sets VoiceSpeed 1250, which the test expects to be read as a
            // ReaderVoiceSpeed of 1.25, and LongestWord 20.
            File.WriteAllText(patch, "<profiles><profile id=\"0b5d0c4e-1f0a-4d8e-9d5b-2c3f4a5b6c7d\" basedon=\"5d1f7c1e-6a0b-4c1e-9a43-3f2b8c9d0a11\" "
                + "name=\"Dansk\" userlocale=\"da-DK\" category=\"Eux\"><VoiceSpeed>1250</VoiceSpeed><LongestWord>20</LongestWord></profile></profiles>");
            try
            {
                var profiles = await StartProfiles();
                Assert.Equal(1.25, profiles.CurrentProfile.ReaderVoiceSpeed);
                Assert.Equal(20, profiles.CurrentProfile.WordpredictionConfig.LongestWord);

                profiles.ReadingSpeedUpdated(this, new ReadingSpeedConfig(1.5));
                await profiles.Stop();

                // The user's 1.5 saved through Stop wins over the patch's 1.25.
                Assert.Equal(1.5, (await StartProfiles()).CurrentProfile.ReaderVoiceSpeed);
            }
            finally
            {
                // Deleting the patch gives later tests the shipped Dansk values again.
                File.Delete(patch);
            }
        }
    }
}
