/*
 * Checks an appcast feed for a newer build and, if there is one, opens the update window with its
 * details. CheckForUpdatesAsync builds the feed URL and asks a NetSparkle updater for the
 * available items. It compares the first item's version and build number with the running bundle
 * and picks release notes in the UI language. It then fills an UpdaterServiceViewController made
 * by CreateUpdaterWindow. Background checks stay silent and are skipped when automatic updates are
 * off. Manual checks report "up to date" or feed errors in a modal alert.
 */
using AppKit;
using CoreFoundation;
using Foundation;
using GuiMac.GUI_Classes.UpdaterService;
using GuiMac.Utils;
using NetSparkleUpdater;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;
using NetSparkleUpdater.SignatureVerifiers;
using Shared;
using System;
using System.Threading.Tasks;
using Util;

namespace GuiMac.GUI_Classes.UpdaterService
{
    public class NetSparkleUpdaterService
    {
        /// <summary>
        /// Passed on to the update window, where it is used to quit the app after the installer
        /// starts; it may stay null.
        /// </summary>
        public ViewController ToolbarViewController;

        private readonly ILog _log;
        private readonly IResourceManager _resourceManager;

        /// <summary>
        /// Ed25519 public key used by the feed updater and by the verifier that checks the
        /// downloaded package in the update window.
        /// </summary>
        private const string NetSparklePublicKey = "AYWWkP/6WFetLWXS6FBN32Q8Au54pKfeBW8PONs5o38=";
        private readonly string defaultInstallerLanguage = "en";
        private readonly string defaultReleaseNotesLanguage = "en";

        public NetSparkleUpdaterService(IResourceManager resourceManager)
        {
            _log = AppDelegate.Log;
            _resourceManager = resourceManager;
        }

        /// <summary>
        /// Builds an updater for the given feed URL that relaunches after an update and writes its
        /// log through NetSparkleLogWriter.
        /// </summary>
        private SparkleUpdater CreateUpdater(string appCastUrl)
        {
            return new SparkleUpdater(appCastUrl, new Ed25519Checker(SecurityMode.OnlyVerifySoftwareDownloads, NetSparklePublicKey))
            {
                RelaunchAfterUpdate = true,
                LogWriter = new NetSparkleLogWriter(),
            };
        }

        /// <summary>
        /// When runInBackground is true, the check is skipped if auto updates are disabled and it
        /// never shows alerts. When false, the check was started by the user and every outcome is
        /// reported.
        /// </summary>
        public async Task CheckForUpdatesAsync(bool runInBackground)
        {
            if (runInBackground)
            {
                if (!_resourceManager.IsAutoUpdatesEnabled())
                {
                    return;
                }
            }

            // Construct appcast URL
            string category = "CD-ORD";
            string platform = "Mac";
            if (_resourceManager.GetClientType() == ClientType.MacThin) platform = "MacThin";
            string lang = defaultInstallerLanguage;
            // For a base URL B on a non-thin client this gives B/CD-ORD/Mac/en/appcast.xml; a
            // MacThin client gets MacThin in place of Mac.
            var appcastUrl = $"{_resourceManager.GetProgramUpdatesUrl()}/{category}/{platform}/{lang}/appcast.xml";

            // A non-blank overridden URL replaces the built URL entirely and is used as the feed
            // address as is.
            var overriddenUpdaterURL = _resourceManager.GetOverriddenUpdaterURL();
            if (!string.IsNullOrWhiteSpace(overriddenUpdaterURL))
            {
                appcastUrl = overriddenUpdaterURL;
            }

            var updater = CreateUpdater(appcastUrl);

            try
            {
                _log.LogDebug(GetType(), "[NetSparkle] Calling CheckForUpdatesQuietly()");
                var result = await updater.CheckForUpdatesQuietly();

                _log.LogDebug(GetType(), $"[NetSparkle] Update status: {result.Status}");
                // Any status other than UpdateAvailable, or an available status with an empty item
                // list, ends here. Only UpdateNotAvailable is reported as up to date; every other
                // case shows the feed-failure message.
                if (result.Status != UpdateStatus.UpdateAvailable ||
                    result.Updates == null || result.Updates.Count == 0)
                {
                    _log.LogDebug(GetType(), "[NetSparkle] No update available");

                    if (!runInBackground)
                    {
                        AlertWindowUtils.ShowModal(
                            Resources.Sparkle_MessageTitle,
                            result.Status == UpdateStatus.UpdateNotAvailable
                                ? Resources.Sparkle_ShowVersionIsUpToDateMessage
                                : Resources.Sparkle_ShowCannotDownloadAppcastMessage);
                    }
                    return;
                }

                var appCastItem = result.Updates[0];
                var versionString = appCastItem.ShortVersion ?? appCastItem.Version ?? string.Empty;
                _log.LogDebug(GetType(), "[NetSparkle] Update found -> version=" + versionString);

                // Compare versions
                var availableVersionCode = Util.StringUtil.GetVersionCodeFromFullVersionString(appCastItem.ShortVersion);

                // Compares the feed's short version with CFBundleShortVersionString, and a
                // positive result counts as newer. On a tie, the build number is compared with
                // CFBundleVersion instead.
                var currentCFBundleShortVersionString = NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"].ToString();
                int versionCompare = StringUtil.CompareVersions(availableVersionCode, currentCFBundleShortVersionString);

                if (versionCompare == 0)
                {
                    var availableBuildNumber = Util.StringUtil.GetBuildNumberFromFullVersionString(appCastItem.Version);
                    var currentCFBundVersion = NSBundle.MainBundle.InfoDictionary["CFBundleVersion"].ToString();
                    versionCompare = StringUtil.CompareDigitStrings(availableBuildNumber, currentCFBundVersion);
                }

                // Zero or negative means the installed build is the same or newer, so no update is
                // offered.
                if (versionCompare <= 0)
                {
                    _log.LogDebug(GetType(), "[NetSparkle] Newest update is already installed.");
                    if (!runInBackground)
                    {
                        AlertWindowUtils.ShowModal(
                            Resources.Sparkle_MessageTitle,
                            Resources.Sparkle_ShowVersionIsUpToDateMessage);
                    }
                    return;
                }

                var description = appCastItem.Description ?? string.Empty;

                // Only the language part of the culture is used, so nl-BE looks for a "# nl"
                // section. The lookup then falls back to English and finally to the whole
                // description.
                var uiCulture = _resourceManager.GetCurrentUiCulture();
                uiCulture = string.IsNullOrWhiteSpace(uiCulture)
                    ? defaultReleaseNotesLanguage
                    : uiCulture.Split('-')[0];

                var localizedReleaseNotes = ReleaseNotesFormatter.ExtractLanguageNotes(description, uiCulture);

                if (localizedReleaseNotes == null)
                {
                    localizedReleaseNotes = ReleaseNotesFormatter.ExtractLanguageNotes(description, defaultReleaseNotesLanguage);
                }

                if (localizedReleaseNotes == null)
                {
                    localizedReleaseNotes = description;
                }

                // A missing link becomes an empty string. DownloadUpdateAsync rejects that with an
                // ArgumentException once the user presses install.
                var downloadUrl = appCastItem.DownloadLink ?? string.Empty;

                _log.LogDebug(GetType(), "[NetSparkle] Update found -> download=" + downloadUrl);

                // All fields are set before ShowWindow because the embedded
                // UpdateAvailableViewController reads them through its Parent when its view
                // appears.
                CreateUpdaterWindow().Apply(it =>
                {
                    it.ToolbarViewController = ToolbarViewController;
                    it.CurrentVersion = StringUtil.FormatAppVersionString(NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"].ToString(),  NSBundle.MainBundle.InfoDictionary["CFBundleVersion"].ToString(), true);
                    it.AvailableVersionFull = versionString;
                    it.AvailableVersionFormatted = StringUtil.FormatAppVersionString(versionString);
                    it.ReleaseNotesMarkdown = localizedReleaseNotes;
                    it.DownloadUrl = downloadUrl;
                    it.DownloadSignature = appCastItem.DownloadSignature ?? string.Empty;
                    // A separate verifier with the same key lets the update window check the
                    // downloaded package against DownloadSignature.
                    it.SignatureVerifier = new Ed25519Checker(SecurityMode.OnlyVerifySoftwareDownloads, NetSparklePublicKey);
                    it.View.Window.Level = NSWindowLevel.Floating;     
                    it.View.Window.WindowController.ShowWindow(null);
                });
            }
            catch (Exception ex)
            {
                // Every failure in this block, including window creation, is only logged, so a
                // manual check then shows no alert.
                _log.LogException(GetType(), "[NetSparkle] EXCEPTION in CheckForUpdatesAsync", ex);
            }
        }

        /// <summary>
        /// Loads the window controller and the update-available controller from the UpdaterService
        /// storyboard. It links the content controller to the window's UpdaterServiceViewController
        /// as Parent and embeds its view. It returns the controller that callers fill with data.
        /// </summary>
        private UpdaterServiceViewController CreateUpdaterWindow()
        {
            var sb = NSStoryboard.FromName("UpdaterService", null);
            var windowController = sb.InstantiateControllerWithIdentifier("UpdaterServiceWindowControllerId") as UpdaterServiceWindowController;
            var contentViewController = sb.InstantiateControllerWithIdentifier("UpdateAvailableViewControllerId") as UpdateAvailableViewController;
            var vc = windowController.ContentViewController as UpdaterServiceViewController;
            contentViewController.Parent = vc;
            vc.Embed(contentViewController);
            return vc;
        }
    }
}
