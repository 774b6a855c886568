/*
 * Describes one installable package and works out where it lives on disk. The constructor sets the
 * identity fields and builds PackageInstallInfoPath from the resource manager's install-info
 * folder. The two virtual checks fill IsInstalled and IsOutdated, which only this class and its
 * subclasses can set. The base checks count an existing folder as installed and never report a
 * package as outdated.
 */
using Shared;
using System;
using System.Collections.Generic;

namespace PackageManagerMac
{
    public class InstallInfo
    {
        public Guid? Id { get; set; }
        public string Title { get; set; }
        public string FileName { get; set;}
        public string Version { get; set; }
        public PlatForm Platform { get; set; }
        public InstallerFileType InstallerFileType { get; set; }
        public string Locale { get; set; }

        public string FileUrl { get; protected set; }

        public bool? IsInstalled { get; protected set; }
        public bool? IsOutdated { get; protected set; }


        public string UniqueFileName { get; set; }
        public string InstallInfoFolderName { get; set; }
        public string PackageInstallInfoPath { get; set; }
        protected IResourceManagerMac ResourceManager { get; set; }

        #region Constructors

        protected InstallInfo(Guid id, string title, string fileName, string version, string locale, PlatForm platform, InstallerFileType installerFileType, string installInfoFolderName, string fileUrl, IResourceManagerMac resourceManager)
        {
            Id = id;
            Title = title;
            FileName = fileName;
            Version = version;
            Platform = platform;
            InstallerFileType = installerFileType;
            InstallInfoFolderName = installInfoFolderName;
            FileUrl = fileUrl;
            Locale = locale;
            ResourceManager = resourceManager;
            // Each instance gets a fresh random name whose extension is the lowercased enum name;
            // for example, Pkg gives ".pkg".
            UniqueFileName = Guid.NewGuid().ToString().Trim('-') + "." + installerFileType.ToString().ToLower();
            // resourceManager must be non-null here; the folder is only named, not created.
            PackageInstallInfoPath = Path.Combine(resourceManager.GetInstallInfoFolder(), installInfoFolderName);
        }

        #endregion

        public virtual bool CheckInstallState()
        {
            // Installed means only that the package's install-info folder exists.
            IsInstalled = Directory.Exists(PackageInstallInfoPath);
            return IsInstalled.GetValueOrDefault(false);
        }

        public virtual void CheckForNewerVersion(string newerVersionString)
        {
            IsOutdated = false;
        }
    }
}
