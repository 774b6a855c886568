/*
 * Tests PackageManager against the shared online server. GetPackages lists the language packs,
 * with file names and URLs built under the resource manager's program update address. It reads
 * each pack's install state from a version.json in the install info folder. DownLoadPackage writes
 * a pack into the package download path while reporting progress, and InstallPackage needs the
 * downloaded file at that path. Each test creates the files it needs and deletes them in a finally
 * block, so other tests in the collection see the same starting state.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PackageManagerMac;
using Shared;
using Tests.Support;
using Util;
using Xunit;

namespace Tests.Packages
{
    /// <summary>
    /// The language packs as 026's VoiceDownloadViewController uses them: listed with their install state, downloaded
    /// from the address the resource manager gives (the stand-in server) and their installer started with open.
    /// </summary>
    [Collection("Online server")]
    public class PackageManagerTests
    {
        readonly OnlineServer _server;

        /// <summary>
        /// xUnit passes in the fixture of the "Online server" collection, which gives the log and
        /// new resource managers.
        /// </summary>
        public PackageManagerTests(OnlineServer server)
        {
            _server = server;
        }

        [Fact]
        public async Task GetPackages_ListsThePacksWithTheirInstallState()
        {
            var rm = _server.NewResourceManager();
            // The install folder is named by the short language code "da", while the list
            // identifies the pack by the locale "da-DK".
            string folder = Path.Combine(rm.GetInstallInfoFolder(), "da");
            Directory.CreateDirectory(folder);
            // Version 10.6.0 is the same version that the expected file name carries, so the pack
            // counts as installed and not outdated.
            File.WriteAllText(Path.Combine(folder, "version.json"), "{\"PackageId\":\"da\",\"Version\":\"10.6.0\",\"Name\":\"Dansk\",\"Language\":\"da\"}");
            try
            {
                var packages = await new PackageManager(_server.Log, rm, new DownloadService()).GetPackages(PlatForm.MacOs, true);

                // In this setup nine packs are listed for macOS. Only da-DK has a version file
                // here, so de-DE is expected to be listed as not installed.
                Assert.Equal(9, packages.Count);
                var danish = packages.Single(p => p.Locale == "da-DK");
                // The URL is the program update address plus a fixed languagepacks path plus the
                // file name. The file name is built from the short code and the version, so "da"
                // and "10.6.0" give a name ending in _da_10.6.0.pkg.
                Assert.Equal(rm.GetProgramUpdatesUrl() + "/intowords/mac/languagepacks/IntoWords_language_da_10.6.0.pkg", danish.FileUrl);
                Assert.Equal("IntoWords_language_da_10.6.0.pkg", danish.FileName);
                Assert.True(danish.IsInstalled);
                Assert.False(danish.IsOutdated);
                Assert.False(packages.Single(p => p.Locale == "de-DE").IsInstalled);
            }
            finally
            {
                // The recursive delete also removes version.json, so "da" reads as not installed
                // again for later tests.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>A pack is installed when its folder holds version.json, and outdated when that version is older than the program's packs.</summary>
        [Theory]
        [InlineData("{\"PackageId\":\"sv\",\"Version\":\"10.5.9\",\"Name\":\"Svenska\",\"Language\":\"sv\"}", true, true)]
        [InlineData("{\"PackageId\":\"sv\",\"Version\":\"10.10.0\",\"Name\":\"Svenska\",\"Language\":\"sv\"}", true, false)]
        [InlineData("not json", true, false)]
        [InlineData(null, false, false)]
        public async Task GetPackages_ReadsTheInstalledVersion(string versionJson, bool installed, bool outdated)
        {
            var rm = _server.NewResourceManager();
            string folder = Path.Combine(rm.GetInstallInfoFolder(), "sv");
            Directory.CreateDirectory(folder);
            // The null row writes no file and leaves an empty folder, and the test expects that to
            // count as not installed.
            if (versionJson != null)
            {
                // "10.5.9" is older than the packs' 10.6.0, so it is outdated. "10.10.0" is not
                // outdated, so versions compare part by part as numbers; as plain strings
                // "10.10.0" would sort before "10.6.0". An unreadable file still counts as
                // installed but not outdated.
                File.WriteAllText(Path.Combine(folder, "version.json"), versionJson);
            }
            try
            {
                // Locale sv-SE is the pack whose folder is the short code "sv".
                var swedish = (await new PackageManager(_server.Log, rm, new DownloadService()).GetPackages(PlatForm.MacOs, true)).Single(p => p.Locale == "sv-SE");

                Assert.Equal(installed, swedish.IsInstalled);
                Assert.Equal(outdated, swedish.IsOutdated);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task DownLoadPackage_FetchesThePackFromTheUpdateAddress()
        {
            var rm = _server.NewResourceManager();
            var manager = new PackageManager(_server.Log, rm, new DownloadService());
            var danish = (await manager.GetPackages(PlatForm.MacOs)).Single(p => p.Locale == "da-DK");
            // A file left from an earlier run is deleted first, so the length check proves that
            // this download wrote the file.
            string target = Path.Combine(rm.GetPackageDownloadPath(), danish.FileName);
            if (File.Exists(target))
            {
                File.Delete(target);
            }
            // The callback keeps only the last value reported, and that value must be 100.
            double progress = 0;
            try
            {
                await manager.DownLoadPackage(danish, p => progress = p, CancellationToken.None);

                Assert.True(new FileInfo(target).Length > 0);
                Assert.Equal(100, progress);
                // InstallPackage looks for the pack at the same download path, so it only gives Ok
                // once the download has put the file there.
                Assert.Equal(ErrorTypes.Ok, await manager.InstallPackage(danish));
            }
            finally
            {
                File.Delete(target);
            }
        }

        [Fact]
        public async Task InstallPackage_StartsTheInstallerOfTheDownloadedPack()
        {
            var rm = _server.NewResourceManager();
            var manager = new PackageManager(_server.Log, rm, new DownloadService());
            var danish = (await manager.GetPackages(PlatForm.MacOs)).Single(p => p.Locale == "da-DK");
            string target = Path.Combine(rm.GetPackageDownloadPath(), danish.FileName);
            // The download folder may not exist yet, so it is created before writing. A few bytes
            // of text under the pack's file name are enough for Ok here.
            Directory.CreateDirectory(rm.GetPackageDownloadPath());
            File.WriteAllText(target, "package");
            try
            {
                Assert.Equal(ErrorTypes.Ok, await manager.InstallPackage(danish));
            }
            finally
            {
                File.Delete(target);
            }

            // After the file is deleted, the same pack gives FileNotFound as a result instead of
            // an exception.
            Assert.Equal(ErrorTypes.FileNotFound, await manager.InstallPackage(danish));
        }
    }
}
