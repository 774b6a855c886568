/*
 * Implements the platform-independent part of the resource manager: typed settings over a
 * platform's string store, access checks, service addresses, profile and settings XML files,
 * language tables and folder paths. Subclasses supply the string store (SaveString, LoadString,
 * LoadInteger, DeleteString) and the system and user resource folders, and everything else is
 * built on those. The service settings file is loaded on the first call that needs it and then
 * cached, with its service names turned into OnlineService lookups. While that file is missing,
 * every such call throws. Booleans are stored as "True"/"False" text and fall back to a default
 * when absent or unreadable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Newtonsoft.Json;
using Shared;

namespace ResourceManager
{
    /// <summary>
    /// Resources, settings and access of the program, common to the platforms.
    /// A platform stores small values (SaveString/LoadString/LoadInteger/DeleteString) and names its folders;
    /// profiles and settings are XML files under the system and user resource folders;
    /// service addresses come from the service settings file shipped in the system resources.
    /// </summary>
    public abstract class ResourceManagerBase : IResourceManager
    {
        /// <summary>
        /// Keys in the platform's string store. Changing one leaves any value saved under the old
        /// key unread.
        /// </summary>
        private const string LicenseKeyKey = "LicenseKey";
        private const string DeviceHashKey = "DeviceHash";
        private const string DeviceHashStoredTimeKey = "DeviceHashStoredTime";
        private const string BorrowTimeKey = "BorrowTime";
        private const string RememberMeKey = "RememberMe";
        private const string UserIdKey = "UserId";
        private const string UserInfoKey = "UserInfo";
        private const string ValidAIsKey = "ValidAIs";
        private const string CurrentUiCultureKey = "CurrentUiCulture";
        private const string AutoUpdatesKey = "AutoUpdates";
        private const string LogLevelKey = "LogLevel";
        private const string UpdaterUrlKey = "UpdaterURL";
        private const string EnvironmentKey = "Environment";
        private const string ShowGoogleImageSearchMessageKey = "ShowGoogleImageSearchMessage";
        private const string DoSearchGoogleImagesKey = "DoSearchGoogleImages";
        private const string HotkeysStateKey = "HotkeysState";
        private const string ShowChromeContextSwitchMessageKey = "ShowChromeContextSwitchMessage";
        private const string ChromeContextAcceptedKey = "ChromeContextAccepted";

        /// <summary>
        /// Names looked up in the service settings' AccessIdentifiers. Each maps to the access
        /// identifiers that grant that feature.
        /// </summary>
        private const string CDORDAccess = "CDORD";
        private const string SpeechToTextAccess = "SpeechToText";
        private const string GrammarAccess = "Grammar";
        private const string TranslationAccess = "Translation";

        // Resource key of the language name and its name for OCR, by ISO name (language_COUNTRY, upper case)
        private static readonly (string iso, string resourceKey, string ocrName)[] Languages =
        {
            ("DA_DK", "Danish", "Danish"),
            ("EN_GB", "English", "English"),
            ("DE_DE", "German", "German"),
            ("FI_FI", "Finnish", "Finnish"),
            ("FR_FR", "French", "French"),
            ("FO_FO", "Faeroese", "Faeroese"),
            ("NL_NL", "Dutch", "Dutch"),
            ("NB_NO", "NorwegianBokmal", "NorwegianBokmal"),
            ("NN_NO", "NorwegianNyNorsk", "NorwegianNynorsk"),
            ("PT_PT", "Portuguese", "PortugueseStandard"),
            ("ES_ES", "Spanish", "Spanish"),
            ("SV_SE", "Swedish", "Swedish"),
            ("PL_PL", "Polish", "Polish"),
            ("RU_RU", "Russian", "Russian"),
            ("IT_IT", "Italian", "Italian"),
            ("EL_GR", "Greek", "Greek"),
            ("SK_SK", "Slovak", "Slovak"),
            ("CS_CZ", "Czech", "Czech"),
            ("TR_TR", "Turkish", "Turkish"),
            ("HU_HU", "Hungarian", "Hungarian"),
            ("RO_RO", "Romanian", "Romanian")
        };

        protected readonly ILog _log;
        protected List<IPluginManager> _plugins;

        /// <summary>
        /// Filled together by ServiceSettingsFile on first use. The three lookups are valid only
        /// after it has run, which is why the service methods call it first.
        /// </summary>
        private ServiceSettings _serviceSettings;
        private Dictionary<OnlineService, string> _serviceUrls;
        private Dictionary<OnlineService, string> _cloudServiceUrls;
        private HashSet<OnlineService> _usedServices;
        /// <summary>
        /// Starts empty, and the setter turns null into empty, so LicenseKey is never null.
        /// </summary>
        private string _licenseKey = string.Empty;

        /// <summary>
        /// Raised only by SetRememberMe, after the value is stored, with the new value.
        /// </summary>
        public event EventHandler<bool> RememberMeChanged;

        protected ResourceManagerBase(ILog log)
        {
            _log = log;
        }

        #region Storage of small values (platform)

        /// <summary>
        /// No call here passes useCurrentUserHive, so every read uses its default of true.
        /// </summary>
        protected abstract void SaveString(string value, string key);
        protected abstract void DeleteString(string key);
        protected abstract string LoadString(string key, bool useCurrentUserHive = true);
        protected abstract int LoadInteger(string key, bool useCurrentUserHive = true);

        #endregion

        #region Platform

        public abstract string SystemResourcePath();
        public abstract string UserResourcePath();
        public abstract string GetInstallerLanguage();
        public abstract ClientType GetClientType();
        public abstract List<IPluginManager> Plugins();
        public abstract IntoWordsAppInfo GetAboutInfo();
        public abstract void RemoveSUFeedURL();
        public abstract string MachineID();
        public abstract List<int> GetListOfProductIDs();
        public abstract List<DictionaryInfo> GetInstalledDictionaries();
        public abstract string GetDictionaryLocation();
        public abstract List<string> GetDictionaryAIs();
        public abstract List<string> GetVoiceAIs();
        public abstract string GetInternalProductName();

        #endregion

        #region Values kept while running

        public string NativeLanguage { get; set; }

        public string LicenseKey
        {
            get => _licenseKey;
            set => _licenseKey = value ?? string.Empty;
        }

        public Guid SessionID { get; set; } = Guid.Empty;

        public string AuthToken { get; protected set; }

        public UserInfo UserInfo { get; set; }

        public List<string> WordPredictionLanguages { get; set; } = new List<string>();

        #endregion

        #region Stored values

        public bool ShowGoogleImageSearchMessage
        {
            // An absent or unparseable value reads as the default given here, so the getter yields
            // true until false is stored.
            get => LoadBool(ShowGoogleImageSearchMessageKey, true);
            set => SaveString(value.ToString(), ShowGoogleImageSearchMessageKey);
        }

        public bool DoSearchGoogleImages
        {
            get => LoadBool(DoSearchGoogleImagesKey, false);
            set => SaveString(value.ToString(), DoSearchGoogleImagesKey);
        }

        public bool ShowChromeContextSwitchMessage
        {
            get => LoadBool(ShowChromeContextSwitchMessageKey, true);
            set => SaveString(value.ToString(), ShowChromeContextSwitchMessageKey);
        }

        public bool ChromeContextAccepted
        {
            get => LoadBool(ChromeContextAcceptedKey, false);
            set => SaveString(value.ToString(), ChromeContextAcceptedKey);
        }

        public HotkeysState HotkeysState
        {
            // The default is whatever a new HotkeysState holds. Only the State flag is stored and
            // restored.
            get => new HotkeysState { State = LoadBool(HotkeysStateKey, new HotkeysState().State) };
            // A null value stores false.
            set => SaveString((value?.State ?? false).ToString(), HotkeysStateKey);
        }

        public string GetLicenseKey()
        {
            // Reads the stored key. The LicenseKey property holds the in-memory value and is not
            // updated by this read.
            return LoadString(LicenseKeyKey) ?? string.Empty;
        }

        public bool SaveLicenseKey(string licensekey)
        {
            SaveString(licensekey, LicenseKeyKey);
            // Updates the store and the in-memory key together. It returns true without checking
            // the store.
            LicenseKey = licensekey;
            return true;
        }

        public void DeleteLicense()
        {
            DeleteString(LicenseKeyKey);
            LicenseKey = string.Empty;
        }

        public string GetDeviceHash()
        {
            return LoadString(DeviceHashKey) ?? string.Empty;
        }

        public void SetDeviceHash(string deviceHash)
        {
            SaveString(deviceHash, DeviceHashKey);
            // The store time is saved as Unix seconds in invariant-culture digits, so LoadInteger
            // can read it back as an int.
            SaveString(DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture), DeviceHashStoredTimeKey);
        }

        public int GetDeviceHashStoredTime()
        {
            return LoadInteger(DeviceHashStoredTimeKey);
        }

        public int GetBorrowTime()
        {
            return LoadInteger(BorrowTimeKey);
        }

        public void SetBorrowTime(int borrowTime)
        {
            SaveString(borrowTime.ToString(CultureInfo.InvariantCulture), BorrowTimeKey);
        }

        public bool GetRememberMe()
        {
            return LoadBool(RememberMeKey, false);
        }

        public void SetRememberMe(bool rememberMe)
        {
            SaveString(rememberMe.ToString(), RememberMeKey);
            // Listeners are notified after the value is stored, so a read made from a handler sees
            // the new value.
            RememberMeChanged?.Invoke(this, rememberMe);
        }

        public string GetUserId()
        {
            return LoadString(UserIdKey) ?? string.Empty;
        }

        public void SaveUserId(string uid)
        {
            SaveString(uid, UserIdKey);
        }

        public void SaveUserInfoOffline(UserInfo userInfo)
        {
            if (userInfo == null)
            {
                // Null removes the stored copy instead of storing the JSON text "null".
                DeleteString(UserInfoKey);
                return;
            }

            SaveString(JsonConvert.SerializeObject(userInfo), UserInfoKey);
        }

        public void LoadUserInfoOffline()
        {
            var json = LoadString(UserInfoKey);
            // Replaces UserInfo even when nothing is stored, leaving it null in that case.
            UserInfo = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<UserInfo>(json);
        }

        public string GetCurrentUiCulture()
        {
            var culture = LoadString(CurrentUiCultureKey);
            // Falls back to the system's current UI culture name while no culture has been saved
            // or the saved one is empty.
            return string.IsNullOrEmpty(culture) ? CultureInfo.CurrentUICulture.Name : culture;
        }

        public void SetCurrentUiCulture(string currentCulture)
        {
            SaveString(currentCulture, CurrentUiCultureKey);
        }

        public bool IsAutoUpdatesEnabled()
        {
            return LoadBool(AutoUpdatesKey, true);
        }

        public void SetAutoUpdates(bool isAutoUpdatesEnabled)
        {
            SaveString(isAutoUpdatesEnabled.ToString(), AutoUpdatesKey);
        }

        public LogLevel? GetLogLevel()
        {
            // Null when nothing valid is stored. Enum.TryParse also accepts a numeric string, so
            // "2" gives the value 2 even if no member has it.
            return Enum.TryParse(LoadString(LogLevelKey), out LogLevel level) ? level : null;
        }

        public string GetOverriddenUpdaterURL()
        {
            return LoadString(UpdaterUrlKey) ?? string.Empty;
        }

        public string GetEnvironment()
        {
            return LoadString(EnvironmentKey) ?? string.Empty;
        }

        private bool LoadBool(string key, bool defaultValue)
        {
            // Any value that bool.TryParse rejects, including a missing (null) one, yields
            // defaultValue. Both "True" and "false" parse, in any letter case.
            return bool.TryParse(LoadString(key), out var value) ? value : defaultValue;
        }

        #endregion

        #region Access

        public List<string> GetAIs()
        {
            // All access identifiers named in the service settings, merged across every feature
            // with duplicates removed.
            return ServiceSettingsFile().AccessIdentifiers.Values.SelectMany(ais => ais).Distinct().ToList();
        }

        public void SetValidAIs(List<string> validAIs)
        {
            // Null is stored as an empty JSON array, so the list read back is never null.
            SaveString(JsonConvert.SerializeObject(validAIs ?? new List<string>()), ValidAIsKey);
        }

        public List<string> GetValidAIs()
        {
            var json = LoadString(ValidAIsKey);
            // A stored "null" deserializes to null and is also turned into an empty list.
            return string.IsNullOrEmpty(json) ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(json) ?? new List<string>();
        }

        public bool HasAccessToCDORD()
        {
            return HasValidAI(CDORDAccess);
        }

        public bool HasAccessToSpeechToText()
        {
            return HasValidAI(SpeechToTextAccess);
        }

        public bool HasAccessToGrammar()
        {
            return HasValidAI(GrammarAccess);
        }

        public bool HasAccessToTranslation()
        {
            return HasValidAI(TranslationAccess);
        }

        private bool HasValidAI(string access)
        {
            // A feature not listed in the service settings is never accessible.
            if (!ServiceSettingsFile().AccessIdentifiers.TryGetValue(access, out var ais))
            {
                return false;
            }

            // Access needs one shared identifier. For example, stored ["a","b"] and configured
            // ["b","c"] intersect in "b", so the result is true.
            return GetValidAIs().Intersect(ais).Any();
        }

        public string RENMEMEXHmacContextName()
        {
            return ServiceSettingsFile().HmacContextName;
        }

        public string MVIDHMacValue()
        {
            return ServiceSettingsFile().HmacValue;
        }

        #endregion

        #region Services

        public string GetServiceUrl(OnlineService service)
        {
            // Called only for its side effect of filling _serviceUrls. It throws
            // FileNotFoundException when the service settings file is missing.
            ServiceSettingsFile();
            if (_serviceUrls.TryGetValue(service, out var url))
            {
                return url;
            }

            _log.LogWarning(GetType(), $"No url for service {service}");
            return string.Empty;
        }

        public string GetCloudServiceUrl(OnlineService service, string language)
        {
            ServiceSettingsFile();
            if (_cloudServiceUrls.TryGetValue(service, out var url))
            {
                // Every "{language}" in the stored address is replaced, so ".../{language}/check"
                // with "da" gives ".../da/check". The trailing slash was already removed at load.
                return url.Replace("{language}", language);
            }

            _log.LogWarning(GetType(), $"No cloud url for service {service}");
            return string.Empty;
        }

        public string GetCloudGrammarUrl(string language)
        {
            // Unlike the cloud service lookup, this value is not trimmed, and it gives null with
            // no warning when the setting is absent.
            return ServiceSettingsFile().CloudGrammarUrl?.Replace("{language}", language);
        }

        public bool UseService(OnlineService service)
        {
            ServiceSettingsFile();
            // A service counts only if its name is listed under UseServices and matches an
            // OnlineService member.
            return _usedServices.Contains(service);
        }

        public virtual string GetProgramUpdatesUrl()
        {
            return ServiceSettingsFile().ProgramUpdatesUrl;
        }

        public string GetIntoWordCloudExtensionInstallationsUrl()
        {
            return ServiceSettingsFile().CloudExtensionInstallationsUrl;
        }

        private ServiceSettings ServiceSettingsFile()
        {
            // Cached after the first successful load. A failed load caches nothing, so the next
            // call tries again.
            if (_serviceSettings != null)
            {
                return _serviceSettings;
            }

            // Read from the settings folder of the system resources, not the user's.
            var path = Path.Combine(SystemResourcePath(), "settings", ServiceSettings.FileName);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Could not load the service settings", path);
            }

            var settings = ServiceSettings.Load(path);
            _serviceUrls = ByService(settings.ServiceUrls);
            _cloudServiceUrls = ByService(settings.CloudServiceUrls);
            _usedServices = new HashSet<OnlineService>();
            foreach (var name in settings.UseServices)
            {
                // Unknown names are logged and skipped, so a misspelled service is treated as not
                // used.
                if (Enum.TryParse(name, out OnlineService service))
                {
                    _usedServices.Add(service);
                }
                else
                {
                    _log.LogWarning(GetType(), $"Unknown service {name} in {path}");
                }
            }

            // Assigned last, after all the lookups are built, so the early return above never
            // hands out a half-filled state.
            _serviceSettings = settings;
            return _serviceSettings;
        }

        private Dictionary<OnlineService, string> ByService(Dictionary<string, string> urls)
        {
            var byService = new Dictionary<OnlineService, string>();
            foreach (var entry in urls)
            {
                // Enum.TryParse here is case-sensitive and also accepts numbers, so two keys
                // naming the same service leave only one of their addresses.
                if (Enum.TryParse(entry.Key, out OnlineService service))
                {
                    // Trailing slashes are removed, so ".../api/" is stored as ".../api".
                    byService[service] = entry.Value.TrimEnd('/');
                }
                else
                {
                    _log.LogWarning(GetType(), $"Unknown service {entry.Key} in the service settings");
                }
            }

            return byService;
        }

        #endregion

        #region Profiles and settings

        private string ProfileFolder(ProfileType type)
        {
            switch (type)
            {
                case ProfileType.User:
                    return Path.Combine(UserResourcePath(), "profiles", "user");
                case ProfileType.Patch:
                    return Path.Combine(SystemResourcePath(), "profiles", "patch");
                case ProfileType.Core:
                    return Path.Combine(SystemResourcePath(), "profiles", "core");
                // ProfileType.System, and any other value, maps to the system profiles folder.
                default:
                    return Path.Combine(SystemResourcePath(), "profiles", "system");
            }
        }

        private List<string> ProfileFiles(ProfileType type)
        {
            var folder = ProfileFolder(type);
            if (!Directory.Exists(folder))
            {
                return new List<string>();
            }

            // Returns file names only, without the folder, in ordinal order, so uppercase names
            // come before lowercase ones. A missing folder gives an empty list.
            return Directory.GetFiles(folder, "*.xml").Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToList();
        }

        public List<string> GetSystemProfiles()
        {
            return ProfileFiles(ProfileType.System);
        }

        public List<string> GetUserProfiles()
        {
            return ProfileFiles(ProfileType.User);
        }

        public List<string> GetPatchProfiles()
        {
            return ProfileFiles(ProfileType.Patch);
        }

        public bool ProfileExists(ProfileType type, string profileName)
        {
            // Null or empty names are rejected before Path.Combine, which would otherwise throw on
            // null.
            return !string.IsNullOrEmpty(profileName) && File.Exists(Path.Combine(ProfileFolder(type), profileName));
        }

        public XmlDocument GetProfile(ProfileType type, string profileName)
        {
            return LoadXml(Path.Combine(ProfileFolder(type), profileName));
        }

        public void SaveProfile(XmlDocument profile, ProfileType type, string profileName)
        {
            var path = Path.Combine(ProfileFolder(type), profileName);
            // The folder is created first, since a profile may be saved before its folder exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            profile.Save(path);
        }

        public void DeleteProfile(ProfileType type, string profileName)
        {
            // File.Delete does not throw when the file is already gone.
            File.Delete(Path.Combine(ProfileFolder(type), profileName));
        }

        private string SettingsFile(bool isSystemSettings)
        {
            return Path.Combine(isSystemSettings ? SystemResourcePath() : UserResourcePath(), "settings", "settings.xml");
        }

        public XmlDocument GetSettings(bool isSystemSettings)
        {
            var path = SettingsFile(isSystemSettings);
            // Returns null, not an empty document, when the file does not exist.
            return File.Exists(path) ? LoadXml(path) : null;
        }

        public void SaveSettings(XmlDocument settings, bool isSystemSettings)
        {
            var path = SettingsFile(isSystemSettings);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            settings.Save(path);
        }

        private static XmlDocument LoadXml(string path)
        {
            // With no resolver set, external entities and DTDs named in the file are not fetched.
            var document = new XmlDocument { XmlResolver = null };
            document.Load(path);
            return document;
        }

        #endregion

        #region Languages and other resources

        public Dictionary<string, LangTuple> GetLanguageMap(System.Resources.ResourceManager translator)
        {
            // Keys are compared ignoring case, so "da_dk" finds "DA_DK". Add would throw on a
            // repeated ISO name.
            var map = new Dictionary<string, LangTuple>(StringComparer.OrdinalIgnoreCase);
            foreach (var (iso, resourceKey, ocrName) in Languages)
            {
                // The display name is translated by the given resources. ResourceManager.GetString
                // returns null for a key it lacks.
                map.Add(iso, new LangTuple(translator.GetString(resourceKey), ocrName));
            }

            return map;
        }

        public Dictionary<string, List<string>> Abbreviations()
        {
            var path = Path.Combine(SystemResourcePath(), "abbreviations", "abbreviations.json");
            if (!File.Exists(path))
            {
                return new Dictionary<string, List<string>>();
            }

            // A file holding only "null" would give null rather than an empty dictionary.
            return JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(File.ReadAllText(path));
        }

        public bool IsWordpredictionAvailableForLocale(string locale)
        {
            // With the online prediction service in use, every locale counts as available,
            // whatever is installed.
            if (UseService(OnlineService.WordPredictionOnlineAPI))
            {
                return true;
            }

            // Only the language part is used: "da-DK" and "da_DK" both become "da", which must
            // exist as a folder under the language-specific prediction resources. An empty part
            // gives false.
            var language = (locale ?? string.Empty).Split('-', '_')[0].ToLowerInvariant();
            return language.Length > 0 && Directory.Exists(Path.Combine(SystemResourcePath(), "wordprediction", "langspec", language));
        }

        public int? GetDictionaryIdForLanguage(string nativeLanguage, string languageCode)
        {
            // Picks the first installed dictionary from languageCode into the native language.
            // With no languageCode, it looks for one from the native language into itself.
            var dictionary = GetInstalledDictionaries().FirstOrDefault(d =>
                SameLanguage(d.LanguageSource, languageCode ?? nativeLanguage) && SameLanguage(d.LanguageTarget, nativeLanguage));
            return dictionary?.Id;
        }

        private static bool SameLanguage(string first, string second)
        {
            // Compares only the language part, ignoring case and region, so "EN-us" and "en_GB"
            // match.
            string Language(string locale) => (locale ?? string.Empty).Split('-', '_')[0].ToLowerInvariant();
            return Language(first) == Language(second);
        }

        public PlatformInfo GetPlatFormInfo()
        {
            return new PlatformInfo(SystemInformation.OSName(), SystemInformation.OSName(), Environment.OSVersion.Version.ToString(), RuntimeInformation.OSDescription);
        }

        public ILog GetLogger()
        {
            return _log;
        }

        public void Start()
        {
            // Makes sure the user resource folder exists, creating any missing parent folders.
            Directory.CreateDirectory(UserResourcePath());
        }

        public void Close()
        {
        }

        public string WebViewPath()
        {
            return Path.Combine(SystemResourcePath(), "webview");
        }

        public int SttTimeoutValue()
        {
            return 60;
        }

        public List<string> GetSupportGuiLanguage()
        {
            // Takes the language part of each ISO name in the table, so "NB_NO" and "NN_NO" give
            // "nb" and "nn". Distinct merges two regions of the same language.
            return Languages.Select(l => l.iso.Split('_')[0].ToLowerInvariant()).Distinct().ToList();
        }

        public List<LanguageModuleInfo> GetSupportedLocalLanguages()
        {
            return new List<LanguageModuleInfo>();
        }

        public virtual string GetInstallInfoFolder()
        {
            return Path.Combine(SystemResourcePath(), "installinfo");
        }

        public virtual string GetPackageDownloadPath()
        {
            // The Downloads folder under the user's profile folder, whether or not it exists.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }

        #endregion

        #region Nuance voices

        public virtual string GetNuanceRootPath()
        {
            // The voice engine's program and voices live under the system resources, while its
            // work folder is under the user's resources.
            return Path.Combine(SystemResourcePath(), "nuance");
        }

        public virtual string GetNuanceProgramPath()
        {
            return Path.Combine(GetNuanceRootPath(), "bin");
        }

        public virtual string GetNuanceWorkFolder()
        {
            return Path.Combine(UserResourcePath(), "nuance");
        }

        public virtual string GetNuanceVoicesPath()
        {
            return Path.Combine(GetNuanceRootPath(), "voices");
        }

        public virtual string GetNuanceExecutable()
        {
            return "read_file";
        }

        public virtual bool UseUnicodeForNuanceIndexFile()
        {
            return false;
        }

        #endregion
    }
}
