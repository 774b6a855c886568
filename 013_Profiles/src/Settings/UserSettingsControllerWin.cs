/*
 * Windows-specific settings loading, a name-based handler factory, and the conversion of raw
 * string-keyed settings into typed ones. UserSettingsControllerWin runs the base controller's file
 * load first and then consults registry values through its resource manager.
 * UserSettingsHandlerFactory is a dictionary of constructor delegates that CreateNew looks up by
 * name. UserSettingsInfoRaw holds settings under string keys, and MapToUserSettingsInfo turns them
 * into a UserSettingsInfo with SettingsKeys enum keys.
 */
using Online.Services;
using Shared;
using Shared.EventClasses;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Settings
{
    public sealed class UserSettingsControllerWin : UserSettingsController
    {
        /// <summary>
        /// Both constants are registry value names passed to TryLoadRegistryBool.
        /// </summary>
        const string SettingsManagedByUserKey = "ReadSuggestionControlledByUser";
        const string ConsumableReadSuggestionsKey = "ReadSuggestionsValueByIT";
        private readonly IResourceManagerWin _resourceManager;
        public UserSettingsControllerWin(ILog log, IResourceManagerWin resourceManager, IUserSettingsHandlerFactory factory) : base(log, resourceManager, factory)
        {
            _resourceManager = resourceManager;
        }

        public override async Task UpdateUserSettingsInfoFromFile()
        {
            await  base.UpdateUserSettingsInfoFromFile();

            // With a default of true, a missing value counts as user-managed, so the method
            // returns right after the base file load.
            if (_resourceManager.TryLoadRegistryBool(SettingsManagedByUserKey, defaultValue: true) == true)
            {
                return;
            }

            // This lookup runs only when the first flag reads false.
            _resourceManager.TryLoadRegistryBool(ConsumableReadSuggestionsKey, defaultValue: false);
        }

        public override async Task ChangeUserSettingByKey(SettingsKeys key, string value)
        {
            await base.ChangeUserSettingByKey(key, value);
        }
    }

    /// <summary>
    /// Handlers must be registered by name, with Add or the indexer, before CreateNew is called.
    /// </summary>
    public class UserSettingsHandlerFactory : Dictionary<string, Func<IUserSettingsHandler>>, IUserSettingsHandlerFactory
    {
        public IUserSettingsHandler CreateNew(string name)
        {
            // An unregistered name makes the indexer throw KeyNotFoundException, and a null name
            // throws ArgumentNullException; each call invokes the stored delegate again.
            return this[name].Invoke();
        }
    }

    public class UserSettingsInfoRaw
    {
        public Dictionary<string, string> UserSettingsByKey { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> SystemSettingsByKey { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, HotkeyModel> HotKeys { get; set; } = new Dictionary<string, HotkeyModel>();

        public HotKeyConfig HotkeyConfig { get; set; } = new HotKeyConfig();
        public HotkeysState HotkeyState { get; set; } = new HotkeysState();
        public WordPredictionSettings WordPredictionSettings { get; set; } = new WordPredictionSettings();

        public ToolbarItemsConfig ToolbarItemsConfig { get; set; } = new ToolbarItemsConfig();
        public bool ReadToolTips { get; set; }
        public bool DictionaryRead { get; set; }

        public UserSettingsInfo MapToUserSettingsInfo()
        {
            // Any section set to null is replaced by a new empty instance, so every section of the
            // result is non-null; non-null sections are assigned by reference.
            var userSettingsInfo = new UserSettingsInfo
            {
                HotKeys = this.HotKeys ?? new Dictionary<string, HotkeyModel>(),
                HotkeyConfig = this.HotkeyConfig ?? new HotKeyConfig(),
                HotkeyState = this.HotkeyState ?? new HotkeysState(),
                WordPredictionSettings = this.WordPredictionSettings ?? new WordPredictionSettings(),
                ToolbarItemsConfig = this.ToolbarItemsConfig ?? new ToolbarItemsConfig(),
                ReadToolTips = this.ReadToolTips,
                DictionaryRead = this.DictionaryRead,
            };
            if (this.UserSettingsByKey != null)
            {
                foreach (var kvp in this.UserSettingsByKey)
                {
                    // Parsing ignores case; a key naming no enum member is dropped, a numeric
                    // string such as "3" also parses, and keys differing only in case overwrite
                    // each other, the last one enumerated winning.
                    if (System.Enum.TryParse(kvp.Key, true, out SettingsKeys key))
                    {
                        userSettingsInfo.UserSettingsByKey[key] = kvp.Value;
                    }
                }
            }

            if (this.SystemSettingsByKey!= null)
            {
                foreach (var kvp in this.SystemSettingsByKey)
                {
                    // System settings follow the same key rules as the user settings above.
                    if (System.Enum.TryParse(kvp.Key, true, out SettingsKeys key))
                    {
                        userSettingsInfo.SystemSettingsByKey[key] = kvp.Value;
                    }
                }
            }

            return userSettingsInfo;
        }
    }

    public interface IUserSettingsHandlerFactory
    {
        IUserSettingsHandler CreateNew(string name);
    }
}
