using System.Collections.Generic;
using Shared;
using Shared.EventClasses;

namespace Settings
{
    /// <summary>
    /// The program's settings as the settings handlers read and save them: values set by the user, values of the
    /// system settings, hot keys, toolbar items and the word prediction window.
    /// </summary>
    public class UserSettingsInfo
    {
        public Dictionary<SettingsKeys, string> UserSettingsByKey { get; set; } = new Dictionary<SettingsKeys, string>();
        public Dictionary<SettingsKeys, string> SystemSettingsByKey { get; set; } = new Dictionary<SettingsKeys, string>();
        public Dictionary<string, HotkeyModel> HotKeys { get; set; } = new Dictionary<string, HotkeyModel>();

        public HotKeyConfig HotkeyConfig { get; set; } = new HotKeyConfig();
        public HotkeysState HotkeyState { get; set; } = new HotkeysState();
        public WordPredictionSettings WordPredictionSettings { get; set; } = new WordPredictionSettings();

        public ToolbarItemsConfig ToolbarItemsConfig { get; set; } = new ToolbarItemsConfig();
        public bool ReadToolTips { get; set; }
        public bool DictionaryRead { get; set; }
    }

    /// <summary>
    /// The settings handed to a settings handler to be saved.
    /// </summary>
    public class UserSetting
    {
        public UserSettingsInfo UserSettingsInfo { get; set; }
    }
}
