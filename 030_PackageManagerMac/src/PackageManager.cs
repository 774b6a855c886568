/*
 * Serves a fixed catalog of Mac language packs and runs their download and install. GetPackages
 * builds new package objects for nine locales, all at CurrentVersion, and can check each one
 * against the disk; the platForm argument does not filter the list. DownLoadPackage saves a
 * package's FileUrl to a path in the download folder. InstallPackage later opens the file at that
 * same path with the macOS open command, so a package must be downloaded before it can be
 * installed.
 */
using Util;

using Shared;
using System.Runtime.Intrinsics.X86;
using System.Reflection.Metadata;
using System.Diagnostics.CodeAnalysis;

namespace PackageManagerMac
{
    public class PackageManager : IPackageManager
    {
        private readonly ILog _log;
        /// <summary>
        /// This is both the version in every package's file name and URL and the version that
        /// installed packs are compared against, so a pack whose version.json is older is reported
        /// outdated.
        /// </summary>
        private const string CurrentVersion = "10.6.0";
        private readonly IResourceManagerMac _resourceManager;
        private readonly IDownloadService _downloadService;

        public PackageManager(ILog log, IResourceManagerMac resourceManager, IDownloadService downloadService)
        {
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _resourceManager = resourceManager ?? throw new ArgumentNullException(nameof(resourceManager));
            _downloadService = downloadService ?? throw new ArgumentNullException(nameof(downloadService));
        }

        private List<LanguagePackageInfo> LoadSources()
        {
            // Each entry pairs a fixed Id with a title, a locale and the folder name that sets its
            // install-info path, file name and URL.
            List<LanguagePackageInfo> languagePackageInfos = new()
            {
                new(new("29173e74-10f6-4737-9e93-c2c45342a34f"), "IntoWords_language_da", CurrentVersion, "da-DK", PlatForm.Mac, InstallerFileType.Pkg, "da", _resourceManager),
                new(new("b5d72897-614a-4220-a41d-0cd03f6c7959"), "IntoWords_language_de", CurrentVersion, "de-DE", PlatForm.Mac, InstallerFileType.Pkg, "de", _resourceManager),
                new(new("710a59d4-a9f2-4aac-9e42-a00855099ae4"), "IntoWords_language_nl", CurrentVersion, "nl-NL", PlatForm.Mac, InstallerFileType.Pkg, "nl", _resourceManager),
                new(new("b81db194-42ba-422d-baae-cfd9c89122d6"), "IntoWords_language_no", CurrentVersion, "nb-NO", PlatForm.Mac, InstallerFileType.Pkg, "no", _resourceManager),
                new(new("0c374707-106b-4612-86e5-fbcef8dbca4e"), "IntoWords_language_fr", CurrentVersion, "fr-FR", PlatForm.Mac, InstallerFileType.Pkg, "fr", _resourceManager),
                new(new("8e0a2713-9a7c-4d16-997e-86cdfddc5502"), "IntoWords_language_it", CurrentVersion, "it-IT", PlatForm.Mac, InstallerFileType.Pkg, "it", _resourceManager),
                new(new("daf12b52-7032-4fa9-a0d9-1772432a4fd1"), "IntoWords_language_en", CurrentVersion, "en-GB", PlatForm.Mac, InstallerFileType.Pkg, "en", _resourceManager),
                new(new("a700a3e9-a2d2-4a8c-8f86-8dcd5b7f441f"), "IntoWords_language_es", CurrentVersion, "es-ES", PlatForm.Mac, InstallerFileType.Pkg, "es", _resourceManager),
                new(new("94de32c3-c963-4ebd-88c5-ad9d7bad70ed"), "IntoWords_language_sv", CurrentVersion, "sv-SE", PlatForm.Mac, InstallerFileType.Pkg, "sv", _resourceManager),
            };

            return languagePackageInfos;
        }

        private void FetchInstallState(List<LanguagePackageInfo> packages)
        {
            // The install check and the outdated check are independent; a pack without a readable
            // version.json is neither installed nor outdated.
            foreach (LanguagePackageInfo package in packages)
            {
                package.CheckInstallState();
                package.CheckForNewerVersion(CurrentVersion);
            }
        }

        private string GetTarget(InstallInfo installInfo)
        {
            var packageDownloadPath = _resourceManager.GetPackageDownloadPath();
            if (!Directory.Exists(packageDownloadPath))
            {
                Directory.CreateDirectory(packageDownloadPath);
            }

            // Download and install find the same file for an InstallInfo because both use this
            // folder plus FileName; the folder is created first if it is missing.
            return Path.Combine(packageDownloadPath, installInfo.FileName);
        }


        public Task<List<LanguagePackageInfo>> GetPackages(PlatForm platForm, bool checkInstallState = false)
        {
            List<LanguagePackageInfo> packages = LoadSources();

            //Ckeck install states:
            if (checkInstallState)
            {
                FetchInstallState(packages);
            }

            // The work runs synchronously, and each call returns new objects, so state checked in
            // one call is not shared with lists from other calls.
            return Task.FromResult(packages);
        }

        public async Task<ErrorTypes> InstallPackage(InstallInfo installInfo)
        {
            string target = GetTarget(installInfo);

            // Without a prior download there is nothing to open, so this returns FileNotFound
            // instead of starting a process.
            if (!File.Exists(target))
            {
                _log.LogCritical(GetType(), $"Can not install package. File {target} doest no exist");
                return ErrorTypes.FileNotFound;
            }

            //https://ss64.com/osx/open.html

            string arguments = $"\"{target}\" -F -W";
            // -W makes open wait until the opened application exits, so the awaited result covers
            // the installer session; the ErrorTypes from ProcessBatch is returned unchanged.
            return await BatchExecute.ProcessBatch("open", arguments, _log, string.Empty, _resourceManager.GetPackageDownloadPath());
        }



        public async Task DownLoadPackage(InstallInfo installInfo, Action<double> progress, CancellationToken token)
        {
            try
            {
                await _downloadService.DownloadFileAsync(installInfo.FileUrl, GetTarget(installInfo), progress, token, true);
            }
            catch (Exception ex)
            {
                // Every failure, cancellation through token included, is logged with the URL and
                // rethrown, so the caller still gets the original exception.
                _log.LogException(GetType(), $"Could not download/install package {installInfo.FileUrl}", ex);
                throw;
            }
        }
    }
}
