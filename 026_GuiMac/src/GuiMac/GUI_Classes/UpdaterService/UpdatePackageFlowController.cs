/*
 * Downloads an update package, checks its signature and, after the user confirms, opens it and
 * quits the app. DownloadUpdateAsync picks a folder and streams the file through a .part file
 * while reporting progress. It verifies the package with the verifier held by the given
 * UpdaterServiceViewController, then asks for confirmation, and StartUpdateInstallationAsync
 * launches the package. _packagePath is shared static state: each download sets it and the
 * confirmation callback reads it.
 */
using AppKit;
using Foundation;
using GuiMac.Utils;
using NetSparkleUpdater.Enums;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
namespace GuiMac.GUI_Classes.UpdaterService
{
    public static class UpdatePackageFlowController
    {
        private static string _packagePath;
        
        /// <summary>
        /// Throws on an empty URL, on HTTP failure or on a failed signature. Progress runs from 0
        /// to 1 and is reported only when the server sends a positive Content-Length.
        /// </summary>
        public static async Task DownloadUpdateAsync(
            string pkgUrl,
            string version,
            Action quitAction,
            Action cancelAction,
            NSViewController viewController,
            IProgress<double> progress = null)
        {
            if (string.IsNullOrWhiteSpace(pkgUrl))
                throw new ArgumentException("PKG URL is empty.", nameof(pkgUrl));

            string downloadsDir = null;

            // Try macOS "GetUrls" API "downloads" 
            try
            {
                var urls = NSFileManager.DefaultManager.GetUrls(
                    NSSearchPathDirectory.DownloadsDirectory,
                    NSSearchPathDomain.User);

                if (urls != null && urls.Length > 0)
                    downloadsDir = urls[0]?.Path;
            }
            catch
            {
                // ignore fallback below
            }

            // Fallback: standard home + "Downloads"
            if (string.IsNullOrEmpty(downloadsDir) || !Directory.Exists(downloadsDir))
            {
                // Folders are tried in this order: the user Downloads directory from
                // NSFileManager, then ~/Downloads, then a new uniquely named folder under the temp
                // directory.
                downloadsDir = Path.Combine(
                    Environment.GetFolderPath(
                        Environment.SpecialFolder.UserProfile),
                        "Downloads");
            }

            if (!Directory.Exists(downloadsDir))
            {
                // last fallback: temp dir (so file remains downloaded)
                downloadsDir = Path.Combine(
                    Path.GetTempPath(),
                    "intowords_update_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(downloadsDir);
            }

            // The name depends only on the version, so an existing file with that name is reused
            // without downloading. It still goes through the signature check.
            var fileName = "IntoWords-v" + version + ".pkg";

            _packagePath = Path.Combine(downloadsDir, fileName);

            if (!File.Exists(_packagePath))
            {
                // Writing to .part and renaming afterwards means a broken download never leaves a
                // file under the final name, which the existence check would otherwise skip.
                var partPath = _packagePath + ".part";
                using (var http = new HttpClient())
                using (var resp = await http.GetAsync(pkgUrl, HttpCompletionOption.ResponseHeadersRead))
                {
                    resp.EnsureSuccessStatusCode();

                    var total = resp.Content.Headers.ContentLength;
                    await using var input = await resp.Content.ReadAsStreamAsync();
                    await using var output = File.Create(partPath);
                    var buffer = new byte[64 * 1024];
                    long readTotal = 0;

                    while (true)
                    {
                        var read = await input.ReadAsync(buffer, 0, buffer.Length);
                        if (read == 0) break;

                        await output.WriteAsync(buffer, 0, read);
                        readTotal += read;

                        // Example: 65,536 of 262,144 bytes reports 0.25.
                        if (total.HasValue && total.Value > 0)
                            progress?.Report((double)readTotal / total.Value);
                    }
                }
                File.Move(partPath, _packagePath, true);
            }

            if (!IsPackageSignatureValid(viewController as UpdaterServiceViewController, _packagePath))
            {
                // A package that fails verification is deleted so the next attempt downloads it
                // again.
                File.Delete(_packagePath);
                throw new InvalidDataException("Update package signature could not be verified.");
            }

            AlertWindowUtils.ShowModalConfirmation(Resources.Sparkle_CloseAppAndInstallUpdate,
                okAction: () => { StartUpdateInstallationAsync(_packagePath, quitAction, cancelAction, viewController); },
                cancelAction: () => { cancelAction(); });
        }

        /// <summary>
        /// Returns false when the controller is not an UpdaterServiceViewController or has no
        /// verifier, so the package is rejected in those cases.
        /// </summary>
        private static bool IsPackageSignatureValid(UpdaterServiceViewController source, string path)
        {
            var verifier = source?.SignatureVerifier;
            if (verifier == null)
                return false;

            return verifier.VerifySignatureOfFile(source.DownloadSignature, path) == ValidationResult.Valid;
        }

        /// <summary>
        /// Runs /usr/bin/open with the package path as one argument, which opens the package in its
        /// default application. If no process starts, the user is warned and the cancel action
        /// restores the view. Otherwise the quit action runs 300 ms later.
        /// </summary>
        private static async void StartUpdateInstallationAsync(
            string pkgPath,
            Action quitAction,
            Action cancelAction,
            NSViewController viewController)
        {
            var psi = new ProcessStartInfo
            {
                FileName = "/usr/bin/open",
                ArgumentList = { pkgPath },
                UseShellExecute = false,
                CreateNoWindow = true,
            };

            var started = Process.Start(psi);

            if (started == null)
            {
                AlertWindowUtils.ShowWarningDialog(viewController.View.Window, Resources.Sparkle_ErrorWhenRunningInstaller);
                cancelAction();
            }
            else
            {
                await Task.Delay(300);
                quitAction();
            }
        }
    }
}
