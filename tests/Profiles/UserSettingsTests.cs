/*
 * Drives UserSettingsController over the installed settings, with the user's settings emptied
 * before and after each test. CreateAsync loads the values and hot keys. The change methods raise
 * their events, and Stop writes the user's settings, which a second controller reads back. The
 * reset methods return to the installed values. IsHotkeyShortcutAvailable checks a key and a
 * modifier value against the hot keys in use. A user file in JSON or XML with a key the program
 * does not know still loads the keys it knows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Settings;
using Shared;
using Tests.Resources;
using Xunit;

namespace Tests.ProfilesTests
{
    /// <summary>
    /// The program's settings as AppDelegate starts them: the installed settings.xml gives the values and hot keys
    /// until the user's own settings are saved.
    /// </summary>
    [Collection("Installed resources")]
    public class UserSettingsTests : IDisposable
    {
        readonly InstalledResources _resources;
        readonly ResourceManagerMac.ResourceManagerMac _rm;

        public UserSettingsTests(InstalledResources resources)
        {
            _resources = resources;
            _rm = resources.NewResourceManager();
            // Clearing here and in Dispose makes the installed settings.xml the only source of
            // values at the start of a test.
            UserFiles.Clear(_rm);
        }

        public void Dispose()
        {
            UserFiles.Clear(_rm);
        }

        Task<UserSettingsController> StartSettings()
        {
            return UserSettingsController.CreateAsync(_resources.Log, _rm);
        }

        static HotkeyModel HotKey(UserSettingsController settings, HotKeys hotkey)
        {
            // Single throws if two entries in the dictionary share the same HotKeys value.
            return settings.GetHotKeys().Values.Single(h => h.HotKey == hotkey);
        }

        [Fact]
        public async Task CreateAsync_ReadsTheInstalledSettingsAndHotKeys()
        {
            var settings = await StartSettings();

            Assert.Equal("Dansk", settings.GetUserSettings(SettingsKeys.CurrentProfile));
            // Setting values are strings, so the flag reads as "False".
            Assert.Equal("False", settings.GetUserSettings(SettingsKeys.TopMost));
            // The installed Stop hot key is L with modifier value 8.
            Assert.Equal((KeyCode.L, 8), (HotKey(settings, HotKeys.Stop).HotkeyCode, HotKey(settings, HotKeys.Stop).Modifiers));
        }

        [Fact]
        public async Task ChangedSettingsRaiseTheirEventsAndAreReadBack()
        {
            var settings = await StartSettings();
            var raised = new List<string>();
            settings.UserSettingsUpdated += (s, e) => raised.Add("settings");
            // The event arguments hold the whole set of hot keys, so Button1's new key is read
            // with GetHotkey.
            settings.HotKeysChanged += (s, e) => raised.Add("hotkeys " + e.GetHotkey(HotKeys.Button1).HotkeyCode);
            settings.ReadToolTipsChanged += (s, e) => raised.Add("tooltips " + e);
            settings.LocationChanged += (s, e) => raised.Add("location " + e.Main.X);

            await settings.ChangeUserSettingByKey(SettingsKeys.TopMost, "True");
            settings.UpdateHotkey(new HotkeyModel(true, false, "", KeyCode.A, 8, HotKeys.Button1));
            settings.ReadToolTipsUpdated(this, true);
            settings.LocationUpdated(this, new Location { Main = new Point { X = 10, Y = 20 } });
            // The toolbar change raises UserSettingsUpdated too, which is the second "settings" in
            // the expected list.
            settings.UpdateToolbarItemsConfig(new ToolbarItemModel(BName.Dictionary, false));
            await settings.Stop();

            // The events arrive in call order, one each. The location change raises
            // LocationChanged, not UserSettingsUpdated.
            Assert.Equal(new[] { "settings", "hotkeys A", "tooltips True", "location 10", "settings" }, raised);
            var again = await StartSettings();
            Assert.Equal("True", again.GetUserSettings(SettingsKeys.TopMost));
            // The location's Main.Y of 20 is saved as the string "20" under YLocationToolbar.
            Assert.Equal("20", again.GetUserSettings(SettingsKeys.YLocationToolbar));
            Assert.True(again.GetReadToolTipsState());
            Assert.Equal((KeyCode.A, 8), (HotKey(again, HotKeys.Button1).HotkeyCode, HotKey(again, HotKeys.Button1).Modifiers));
        }

        [Fact]
        public async Task ResetGivesBackTheInstalledValuesAndHotKeys()
        {
            var settings = await StartSettings();
            await settings.ChangeUserSettingByKey(SettingsKeys.TopMost, "True");
            settings.UpdateHotkey(new HotkeyModel(true, false, "", KeyCode.A, 8, HotKeys.Button1));

            await settings.ResetUserSettings();
            // Both resets run before Stop, so what is saved is the installed state: TopMost
            // "False" and Button1 on D0 with modifier value 0.
            settings.ResetHotKeys();
            await settings.Stop();

            var again = await StartSettings();
            Assert.Equal("False", again.GetUserSettings(SettingsKeys.TopMost));
            Assert.Equal((KeyCode.D0, 0), (HotKey(again, HotKeys.Button1).HotkeyCode, HotKey(again, HotKeys.Button1).Modifiers));
            // RotateCorrect has no installed key, so its default is KeyCode.None.
            Assert.Equal(KeyCode.None, settings.GetDefaultHotKey(HotKeys.RotateCorrect).HotkeyCode);
        }

        [Fact]
        public async Task AKeyWithItsModifiersServesOneHotKeyOnly()
        {
            var settings = await StartSettings();

            Assert.False(settings.IsHotkeyShortcutAvailable(KeyCode.D0, 0));
            Assert.False(settings.IsHotkeyShortcutAvailable(KeyCode.D0, 8));
            // A key and a modifier value are checked together. D0 with 0 and with 8 are taken,
            // while D0 with 9 is free.
            Assert.True(settings.IsHotkeyShortcutAvailable(KeyCode.D0, 9));

            // Moving Button1 to A with modifier value 0 frees D0 with 0 and takes A with 0.
            settings.UpdateHotkey(new HotkeyModel(true, false, "", KeyCode.A, 0, HotKeys.Button1));

            Assert.True(settings.IsHotkeyShortcutAvailable(KeyCode.D0, 0));
            Assert.False(settings.IsHotkeyShortcutAvailable(KeyCode.A, 0));
        }

        [Theory]
        [InlineData("settings.json", "{\"UserSettingsByKey\":{\"NoSuchSetting\":\"1\",\"TopMost\":\"True\"},\"HotKeys\":null}")]
        [InlineData("settings.xml", "<settings><NoSuchSetting>1</NoSuchSetting><TopMost>True</TopMost></settings>")]
        public async Task UserSettingsFileFromAnotherVersionKeepsTheSettingsItKnows(string file, string content)
        {
            var folder = Path.Combine(_rm.UserResourcePath(), "settings");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, file), content);

            var settings = await StartSettings();

            Assert.Equal("True", settings.GetUserSettings(SettingsKeys.TopMost));
        }
    }
}
