/*
 * Checks that ResourceManagerMac reads the installed app config, the system and core profiles and
 * the system settings. It also checks that user profiles and user settings saved by one instance
 * are read back by a new instance. Tests that write files restore or delete what they wrote in
 * finally.
 */
using System;
using System.IO;
using System.Xml;
using Newtonsoft.Json.Linq;
using Shared;
using Xunit;

namespace Tests.Resources
{
    [Collection("Installed resources")]
    public class ProfileAndSettingsTests
    {
        readonly InstalledResources _resources;

        public ProfileAndSettingsTests(InstalledResources resources)
        {
            _resources = resources;
        }

        [Fact]
        public void AppConfigGivesClientTypeAndInstallerLanguage()
        {
            var rm = _resources.NewResourceManager();
            // The expected values come from the installed appconfig.json. Enum.Parse throws if
            // that file's ClientType names no member of the enum.
            var config = JObject.Parse(File.ReadAllText(Path.Combine(rm.SystemSettingsPath(), "appconfig.json")));

            Assert.Equal(Enum.Parse<ClientType>((string)config["ClientType"]), rm.GetClientType());
            Assert.Equal((string)config["InstallerLanguage"], rm.GetInstallerLanguage());
        }

        [Fact]
        public void SystemAndCoreProfilesAreFoundByFileNameAndByPath()
        {
            var rm = _resources.NewResourceManager();

            Assert.Contains("Dansk_da-DK.xml", rm.GetSystemProfiles());
            // The first "profile" element's name and userlocale attributes identify the Danish
            // system profile.
            var profile = (XmlElement)rm.GetProfile(ProfileType.System, "Dansk_da-DK.xml").GetElementsByTagName("profile")[0];
            Assert.Equal("Dansk", profile.GetAttribute("name"));
            Assert.Equal("da-DK", profile.GetAttribute("userlocale"));
            // ProfileExists takes a full path for system and core profiles. For the user type,
            // both the system file name and an empty string report false.
            Assert.True(rm.ProfileExists(ProfileType.System, Path.Combine(rm.SystemResourcePath(), "profiles/system", "Dansk_da-DK.xml")));
            Assert.True(rm.ProfileExists(ProfileType.Core, Path.Combine(rm.SystemResourcePath(), "profiles/core", "core.xml")));
            Assert.False(rm.ProfileExists(ProfileType.User, "Dansk_da-DK.xml"));
            Assert.False(rm.ProfileExists(ProfileType.User, ""));
        }

        [Fact]
        public void UserProfileIsStoredReadBackAndDeleted()
        {
            var rm = _resources.NewResourceManager();
            // A fresh GUID in N format gives a name that no existing user profile has.
            var name = $"test_{Guid.NewGuid():N}.xml";
            var path = Path.Combine(rm.UserResourcePath(), "profiles/user", name);
            var document = new XmlDocument();
            document.LoadXml("<profiles><profile id=\"1\" name=\"Test\" /></profiles>");

            // The profile is saved before the try block, so if saving throws there is nothing to
            // delete.
            rm.SaveProfile(document, ProfileType.User, path);
            try
            {
                var other = _resources.NewResourceManager();
                Assert.Contains(name, other.GetUserProfiles());
                // The root elements are compared by OuterXml, which leaves any XML declaration out
                // of the comparison.
                Assert.Equal(document.DocumentElement.OuterXml, other.GetProfile(ProfileType.User, name).DocumentElement.OuterXml);
            }
            finally
            {
                rm.DeleteProfile(ProfileType.User, path);
            }

            // The deletion is checked with the same full path the profile was saved under.
            Assert.False(rm.ProfileExists(ProfileType.User, path));
        }

        [Fact]
        public void SystemSettingsAreReadAndUserSettingsStoredAndReadBack()
        {
            var rm = _resources.NewResourceManager();
            // Passing true selects the system settings, whose CurrentProfile is Dansk; passing
            // false, as below, selects the user settings.
            Assert.Equal("Dansk", rm.GetSettings(true).DocumentElement["CurrentProfile"].InnerText);

            var userFile = Path.Combine(rm.UserResourcePath(), "settings", "settings.xml");
            // The user settings file is snapshotted so that finally can restore it, or delete it
            // if it did not exist before.
            var before = File.Exists(userFile) ? File.ReadAllText(userFile) : null;
            var document = new XmlDocument();
            document.LoadXml("<settings><ShowIconText>True</ShowIconText></settings>");
            try
            {
                rm.SaveSettings(document, false);
                Assert.Equal(document.DocumentElement.OuterXml, _resources.NewResourceManager().GetSettings(false).DocumentElement.OuterXml);
            }
            finally
            {
                if (before == null)
                {
                    File.Delete(userFile);
                }
                else
                {
                    File.WriteAllText(userFile, before);
                }
            }
        }
    }
}
