/*
 * Keeps one UserSettingsInfo in memory, filled from the json handler or, when that has nothing,
 * from the xml handler. After each update it raises a change event and saves through the json
 * handler. CreateAsync loads the settings before returning; a controller made with the constructor
 * alone holds an empty UserSettingsInfo until UpdateUserSettingsInfoFromFile runs. Listeners
 * should be attached before Start, which raises every event once with the loaded values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared;
using Shared.EventClasses;
using Shared.Interfaces;

namespace Settings
{
    /// <summary>
    /// The program's settings (hot keys, toolbar, windows, word prediction window, tool tips). They are kept by the
    /// "json" handler; while it has no file, the "xml" handler's settings (settings.xml, else its defaults) are used,
    /// and they also give the default hot keys.
    /// </summary>
    public class UserSettingsController : IUserSettings
    {
        private readonly ILog _log;
        private readonly IUserSettingsHandlerFactory _factory;
        /// <summary>
        /// The json handler, made once; every save and reset goes through it.
        /// </summary>
        private readonly IUserSettingsHandler _userSettingsHandler;
        private UserSettingsInfo _userSettingsInfo = new UserSettingsInfo();
        /// <summary>
        /// Filled from the xml handler by UpdateUserSettingsInfoFromFile; GetDefaultHotKey and
        /// ResetHotKeys read it.
        /// </summary>
        private Dictionary<string, HotkeyModel> _defaultHotKeys = new Dictionary<string, HotkeyModel>();

        public UserSettingsController(ILog log, IResourceManager resourceManager, IUserSettingsHandlerFactory factory)
        {
            _log = log;
            _factory = factory;
            _userSettingsHandler = factory.CreateNew("json");
        }

        public event EventHandler UserSettingsUpdated;
        public event EventHandler<HotkeysState> HotkeysStateChanged;
        public event EventHandler<Location> LocationChanged;
        public event EventHandler<WordPredictionSettings> WordPredictionSettingsChanged;
        public event EventHandler<HotKeyConfig> HotKeysChanged;
        public event EventHandler<bool> ReadToolTipsChanged;
        public event EventHandler<bool> DictionaryReadChanged;

        public static async Task<UserSettingsController> CreateAsync(ILog log, IResourceManager resourceManager)
        {
            var factory = new UserSettingsHandlerFactory
            {
                { "json", () => new JsonSettingsHandler(log, resourceManager) },
                { "xml", () => new Profiles.XmlSettingsHandler(log, resourceManager) }
            };
            var userSettingsController = new UserSettingsController(log, resourceManager, factory);
            await userSettingsController.UpdateUserSettingsInfoFromFile();
            return userSettingsController;
        }

        public virtual async Task UpdateUserSettingsInfoFromFile()
        {
            // The defaults come from the xml handler even when the json handler has settings, so
            // ResetHotKeys always goes back to them.
            _defaultHotKeys = (await _factory.CreateNew("xml").ReadUserSettings()).HotKeys;
            // A null from the json handler means it has no file; a fresh xml handler then supplies
            // the settings.
            _userSettingsInfo = await _userSettingsHandler.ReadUserSettings() ?? await _factory.CreateNew("xml").ReadUserSettings();
            // Brings the hot key config in line with the loaded dictionary; ResetUserSettings
            // repeats this after its reset.
            _userSettingsInfo.HotkeyConfig.SetHotKeys(_userSettingsInfo.HotKeys);
        }

        /// <summary>
        /// Raises each event once, in this order, with the current values; ResetUserSettings calls
        /// it again to send out the reset values.
        /// </summary>
        public void Start()
        {
            HotKeysChanged?.Invoke(this, _userSettingsInfo.HotkeyConfig);
            HotkeysStateChanged?.Invoke(this, _userSettingsInfo.HotkeyState);
            LocationChanged?.Invoke(this, GetLocation());
            WordPredictionSettingsChanged?.Invoke(this, _userSettingsInfo.WordPredictionSettings);
            ReadToolTipsChanged?.Invoke(this, _userSettingsInfo.ReadToolTips);
            DictionaryReadChanged?.Invoke(this, _userSettingsInfo.DictionaryRead);
            UserSettingsUpdated?.Invoke(this, EventArgs.Empty);
        }

        public async Task Stop()
        {
            await SaveUserSettings();
        }

        /// <summary>
        /// A user value wins over a system value for the same key, and a key found in neither gives
        /// null. Example: a key with user value 10 and system value 20 returns 10.
        /// </summary>
        public string GetUserSettings(SettingsKeys key)
        {
            if (_userSettingsInfo.UserSettingsByKey.TryGetValue(key, out var value))
            {
                return value;
            }

            _userSettingsInfo.SystemSettingsByKey.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// The event fires before the save, so listeners see the new value even when saving fails,
        /// which only logs a warning.
        /// </summary>
        public virtual async Task ChangeUserSettingByKey(SettingsKeys key, string value)
        {
            _userSettingsInfo.UserSettingsByKey[key] = value;
            UserSettingsUpdated?.Invoke(this, EventArgs.Empty);
            await SaveUserSettings();
        }

        /// <summary>
        /// The current settings are saved before the handler resets them. The reset info then
        /// replaces the in-memory copy, and Start announces all of it.
        /// </summary>
        public async Task ResetUserSettings()
        {
            await SaveUserSettings();
            _userSettingsInfo = await _userSettingsHandler.ResetUserSettings();
            _userSettingsInfo.HotkeyConfig.SetHotKeys(_userSettingsInfo.HotKeys);
            Start();
        }

        /// <summary>
        /// The value is stored and the event raised before the first await, so both happen
        /// synchronously; only the save runs later, and the caller cannot await it.
        /// </summary>
        public async void HotkeysStateUpdated(object sender, HotkeysState hotkeysState)
        {
            _userSettingsInfo.HotkeyState = hotkeysState;
            HotkeysStateChanged?.Invoke(this, hotkeysState);
            await SaveUserSettings();
        }

        public async void ReadToolTipsUpdated(object sender, bool readToolTips)
        {
            _userSettingsInfo.ReadToolTips = readToolTips;
            ReadToolTipsChanged?.Invoke(this, readToolTips);
            await SaveUserSettings();
        }

        public async void DictionaryReadUpdated(object sender, bool dictionaryRead)
        {
            _userSettingsInfo.DictionaryRead = dictionaryRead;
            DictionaryReadChanged?.Invoke(this, dictionaryRead);
            await SaveUserSettings();
        }

        /// <summary>
        /// Stores coordinates and enums as text with ToString, the form GetLocation parses back;
        /// for example, an X of -40 is stored as -40.
        /// </summary>
        public async void LocationUpdated(object sender, Location location)
        {
            var settings = _userSettingsInfo.UserSettingsByKey;
            settings[SettingsKeys.XLocationToolbar] = location.Main.X.ToString();
            settings[SettingsKeys.YLocationToolbar] = location.Main.Y.ToString();
            settings[SettingsKeys.XLocationPrediction] = location.Prediction.X.ToString();
            settings[SettingsKeys.YLocationPrediction] = location.Prediction.Y.ToString();
            settings[SettingsKeys.DockingStateToolbar] = location.DockLocation.ToString();
            settings[SettingsKeys.OrientationToolbar] = location.Orientation.ToString();
            LocationChanged?.Invoke(this, location);
            await SaveUserSettings();
        }

        public async void WordPredictionSettingsUpdated(object sender, WordPredictionSettings settings)
        {
            _userSettingsInfo.WordPredictionSettings = settings;
            WordPredictionSettingsChanged?.Invoke(this, settings);
            await SaveUserSettings();
        }

        public async void HotKeysConfigUpdated(object sender, HotKeyConfig hotKeyConfig)
        {
            _userSettingsInfo.HotkeyConfig = hotKeyConfig;
            // The dictionary is taken from the new config, so both describe the same hot keys.
            _userSettingsInfo.HotKeys = hotKeyConfig.GetHotkeys();
            HotKeysChanged?.Invoke(this, hotKeyConfig);
            await SaveUserSettings();
        }

        public Dictionary<string, HotkeyModel> GetHotKeys()
        {
            return _userSettingsInfo.HotKeys;
        }

        /// <summary>
        /// The hot key as the default settings give it, else the hot key without a key.
        /// </summary>
        public HotkeyModel GetDefaultHotKey(HotKeys hotkey)
        {
            // The first default with this HotKeys value is copied field by field, so changing the
            // result leaves the defaults untouched. Without such a default, the result is active,
            // not ignored, with KeyCode.None and no modifiers.
            var defaultHotKey = _defaultHotKeys.Values.FirstOrDefault(h => h.HotKey == hotkey);
            return defaultHotKey != null
                ? new HotkeyModel(defaultHotKey.Active, defaultHotKey.Ignore, defaultHotKey.Description, defaultHotKey.HotkeyCode, defaultHotKey.Modifiers, hotkey)
                : new HotkeyModel(true, false, "", KeyCode.None, 0, hotkey);
        }

        /// <summary>
        /// A key with its modifiers can be given to one hot key only.
        /// </summary>
        public bool IsHotkeyShortcutAvailable(KeyCode keyCode, int modifiers)
        {
            // Every stored hot key counts, whether active or ignored. The modifiers must match
            // exactly, so Ctrl+S and Ctrl+Shift+S are different shortcuts.
            return !_userSettingsInfo.HotKeys.Values.Any(h => h.HotkeyCode == keyCode && h.Modifiers == modifiers);
        }

        public async void UpdateHotkey(HotkeyModel hotkey)
        {
            // The entry is found by its HotKeys value; when no entry has it, the HotKeys name
            // becomes a new dictionary key.
            var name = _userSettingsInfo.HotKeys.FirstOrDefault(h => h.Value.HotKey == hotkey.HotKey).Key ?? hotkey.HotKey.ToString();
            _userSettingsInfo.HotKeys[name] = hotkey;
            HotKeysChanged?.Invoke(this, _userSettingsInfo.HotkeyConfig);
            await SaveUserSettings();
        }

        /// <summary>
        /// Rebuilds the dictionary with the default keys and fresh copies. GetDefaultHotKey matches
        /// by HotKeys value, so two defaults sharing a value both receive the first one's keys.
        /// </summary>
        public async void ResetHotKeys()
        {
            _userSettingsInfo.HotKeys.Clear();
            foreach (var hotkey in _defaultHotKeys)
            {
                _userSettingsInfo.HotKeys.Add(hotkey.Key, GetDefaultHotKey(hotkey.Value.HotKey));
            }
            HotKeysChanged?.Invoke(this, _userSettingsInfo.HotkeyConfig);
            await SaveUserSettings();
        }

        public bool GetReadToolTipsState()
        {
            return _userSettingsInfo.ReadToolTips;
        }

        public async void UpdateToolbarItemsConfig(ToolbarItemModel toolbarItemModel)
        {
            _userSettingsInfo.ToolbarItemsConfig.AddToolbarItem(toolbarItemModel);
            UserSettingsUpdated?.Invoke(this, EventArgs.Empty);
            await SaveUserSettings();
        }

        private Location GetLocation()
        {
            var location = new Location();
            // A missing value becomes int.MinValue, which marks an unset position; a stored value
            // that does not parse gives 0.
            int.TryParse(GetUserSettings(SettingsKeys.XLocationToolbar) ?? int.MinValue.ToString(), out location.Main.X);
            int.TryParse(GetUserSettings(SettingsKeys.YLocationToolbar) ?? int.MinValue.ToString(), out location.Main.Y);
            int.TryParse(GetUserSettings(SettingsKeys.XLocationPrediction) ?? int.MinValue.ToString(), out location.Prediction.X);
            int.TryParse(GetUserSettings(SettingsKeys.YLocationPrediction) ?? int.MinValue.ToString(), out location.Prediction.Y);
            // A missing or unknown enum text leaves the enum's default value.
            Enum.TryParse(GetUserSettings(SettingsKeys.DockingStateToolbar), out location.DockLocation);
            Enum.TryParse(GetUserSettings(SettingsKeys.OrientationToolbar), out location.Orientation);
            return location;
        }

        /// <summary>
        /// A failed save only logs a warning; the in-memory settings stay as they are, and the save
        /// is not tried again.
        /// </summary>
        private async Task SaveUserSettings()
        {
            if (!await _userSettingsHandler.SaveUserSettings(new UserSetting { UserSettingsInfo = _userSettingsInfo }))
            {
                _log.LogWarning(GetType(), "The user settings could not be saved");
            }
        }
    }
}
