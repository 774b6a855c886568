/*
 * Specializes install info for a language pack. The file name and download URL are built from the
 * folder name and version. Installation also needs a version.json in the install-info folder, and
 * that file's Version is compared with a newer version string to set IsOutdated.
 */
using Shared;
using System.Text.Json;
using Util;

namespace PackageManagerMac
{
    public class LanguagePackageInfo : InstallInfo
    {
        public LanguagePackageInfo(
            Guid id,
            string title,
            string version,
            string locale,
            PlatForm platform,
            InstallerFileType installerFileType,
            string installInfoFolderName,
            IResourceManagerMac resourceManager)
               :base(
                     id,
                     title,
                     string.Empty,
                     version,
                     locale,
                     platform,
                     installerFileType,
                     installInfoFolderName,
                     string.Empty,
                     resourceManager
                )
        {
            // This runs after the base constructor, so InstallInfoFolderName, Version and
            // ResourceManager are already set; it replaces the empty name and URL that were passed
            // to base.
            this.FileUrl = GetPackageUpdateUrl();
            this.FileName = GetFileName();
        }

        private string GetFileName()
        {
            // For example, folder "da" and version "10.6.0" give IntoWords_language_da_10.6.0.pkg,
            // the same name that ends the update URL.
            return "IntoWords_language_" + this.InstallInfoFolderName.ToLower() + "_" + Version + ".pkg";          
        }

        private string GetPackageUpdateUrl()
        {
            return $"{ResourceManager.GetProgramUpdatesUrl()}/intowords/mac/languagepacks/IntoWords_language_{this.InstallInfoFolderName.ToLower()}_{this.Version}.pkg";
        }

        public override bool CheckInstallState()
        {
            // Both the folder and the version.json inside it must exist.
            IsInstalled = base.CheckInstallState() && File.Exists(Path.Combine(PackageInstallInfoPath, "version.json"));
            return IsInstalled.GetValueOrDefault(false);
        }

        public override void CheckForNewerVersion(string newerVersionString)
        {
            string versionJsonFilepath = Path.Combine(this.PackageInstallInfoPath, "version.json");
            LanguagePackageVersionModel? versionInfo = null;

            try
            {
                // A missing file, a parse error, any other exception or a file holding JSON null
                // all leave versionInfo null, so the pack is reported as not outdated.
                versionInfo = JsonSerializer.Deserialize<LanguagePackageVersionModel>(File.ReadAllText(versionJsonFilepath));
            }
            catch (FileNotFoundException)
            {
                this.IsOutdated = false;
            }
            catch (JsonException)
            {
                this.IsOutdated = false;
            }
            catch (Exception)
            {
                this.IsOutdated = false;
            }

            if (versionInfo != null)
            {
                // The pack is outdated only when CompareVersions returns a negative value for the
                // installed version against the given one.
                this.IsOutdated = (StringUtil.CompareVersions(versionInfo.Version, newerVersionString) < 0);
                return;
            }

            this.IsOutdated = false;
        }
    }

    /// <summary>
    /// Shape of version.json; only Version is read here.
    /// </summary>
    public record LanguagePackageVersionModel(string PackageId, string Version, string Name, string Language);
}
