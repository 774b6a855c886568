/*
 * Declares the operations a profile store offers: listing profiles, tracking a current profile by
 * Guid, and reading, saving, deleting and importing profiles. Every member returns a Task except
 * SaveProfileToDisk.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared;

namespace Profiles
{
    /// <summary>
    /// Where the profiles are kept: XmlProfileHandler (profile files through the resource manager)
    /// or OnlineProfileHandler (the settings service).
    /// </summary>
    public interface IProfileHandler
    {
        Task<List<(Guid profileId, string name, string locale)>> GetProfiles(UserInfo userInfo = null);

        Task<Dictionary<string, ProfileInformation>> GetProfileList();

        Task<Guid> GetCurrentProfileId();

        Task<Guid> GetFirstAvailableProfile();

        Task<Guid> GetPrimaryProfileIdForLanguage(string language);

        Task<bool> ProfileExists(Guid profileId, bool defaultProfile = false);

        Task<bool> SetCurrentProfile(Guid profileId);

        Task<ProfileInfo> ReadProfile(Guid profileId);

        Task<Guid> SaveProfile(ProfileInfo profile, bool deleteFirst = false);

        Task<bool> DeleteProfile(Guid profileId);

        Task<bool> UserProfileExist(string profileName);

        Task<bool> DeleteAllProfiles();

        Task<bool> ImportProfile(string path, string filename, string profileName);

        /// <summary>
        /// The only synchronous member; it writes to the path and file name the caller gives rather
        /// than to the store's own place.
        /// </summary>
        bool SaveProfileToDisk(ProfileInfo profileInfo, string path, string filename);
    }
}
