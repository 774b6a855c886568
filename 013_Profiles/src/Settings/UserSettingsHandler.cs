using System.Threading.Tasks;

namespace Settings
{
    /// <summary>
    /// Base of the settings handlers (XmlSettingsHandler, JsonSettingsHandler).
    /// </summary>
    public abstract class UserSettingsHandler : IUserSettingsHandler
    {
        public abstract Task<UserSettingsInfo> ReadUserSettings();

        public abstract Task<bool> SaveUserSettings(UserSetting userSetting);

        /// <summary>
        /// Drops the values the user has set, so that the system values apply again, and saves the result.
        /// </summary>
        public virtual async Task<UserSettingsInfo> ResetUserSettings()
        {
            var userSettingsInfo = await ReadUserSettings() ?? new UserSettingsInfo();
            userSettingsInfo.UserSettingsByKey.Clear();
            await SaveUserSettings(new UserSetting { UserSettingsInfo = userSettingsInfo });
            return userSettingsInfo;
        }
    }
}
