/*
 * Fills the update window with the new and current versions, the formatted release notes, and an
 * install button that downloads, verifies and opens the package. All data comes from the Parent
 * UpdaterServiceViewController, which must be set before the view appears. The install handler
 * passes Terminate and ResetView to UpdatePackageFlowController as the quit and cancel actions.
 * Download progress arrives through a Progress<double> that drives the bar and the percentage
 * label.
 */
using AppKit;
using CoreAnimation;
using Foundation;
using GuiMac.GUI_Classes.UpdaterService;
using GuiMac.Utils;
using ObjCRuntime;
using Shared;
using System;
using System.Runtime.InteropServices;

namespace GuiMac.GUI_Classes.UpdaterService
{
    [Register("UpdateAvailableViewController")]
    public class UpdateAvailableViewController : NSViewController
    {
        /// <summary>
        /// Set by CreateUpdaterWindow before embedding; every version, URL and notes value is read
        /// through it.
        /// </summary>
        public UpdaterServiceViewController Parent;

        [Outlet]
        private NSProgressIndicator DownloadProgressBar { get; set; }

        [Outlet]
        private NSTextField DownloadProgressLabel { get; set; }

        [Outlet]
        private NSButton InstallUpdateButton { get; set; }

        [Outlet]
        private NSTextField NewVersionAvailableLabel { get; set; }

        [Outlet]
        private NSTextField NewVersionInfoLabel { get; set; }

        [Outlet]
        private NSScrollView ReleaseNotesView { get; set; }

        /// <summary>
        /// Created anew on each appearance and installed as the scroll view's document view.
        /// </summary>
        private AppKit.NSTextView _releaseNotesTextView;

        private ILog Log => AppDelegate.Log;

        public UpdateAvailableViewController(NativeHandle handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Hooked up in ViewDidLoad rather than ViewWillAppear so the handler is attached once,
            // not on every appearance.
            InstallUpdateButton.Activated += InstallUpdateButton_Activated;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Reset on every appearance so the view starts with the button shown and the progress
            // hidden.
            DownloadProgressBar.MinValue = 0;
            DownloadProgressBar.MaxValue = 1; // IMPORTANT: we use 0..1 (not 0..100)
            DownloadProgressBar.DoubleValue = 0;

            DownloadProgressBar.Hidden = true;
            DownloadProgressLabel.Hidden = true;
            InstallUpdateButton.Enabled = true;
            InstallUpdateButton.Hidden = false;

            ReTranslateGui();
            SetReleaseNotes();
        }

        private void ReTranslateGui()
        {
            NewVersionAvailableLabel.StringValue = Resources.Sparkle_ToastMessage;
            // The format arguments are, in order: a fixed prefix plus the formatted available
            // version, the current version, and the formatted available version again.
            NewVersionInfoLabel.StringValue =
                string.Format(Resources.Sparkle_UpdateAvailableInfoText,
                    "IntoWords " + Parent.AvailableVersionFormatted, Parent.CurrentVersion,
                    Parent.AvailableVersionFormatted);
            InstallUpdateButton.Title = Resources.Sparkle_ActionButtonTitleFinishDownloadInstall;
        }

        private void SetReleaseNotes()
        {
            // Create NSTextView as documentView
            _releaseNotesTextView = new AppKit.NSTextView(ReleaseNotesView.ContentView.Bounds)
            {
                Editable = false,
                Selectable = true,
            };

            _releaseNotesTextView.VerticallyResizable = true;
            _releaseNotesTextView.HorizontallyResizable = false;

            // Ensure width tracks the scroll view (avoids horizontal scrolling)
            ReleaseNotesView.HasHorizontalScroller = false;
            ReleaseNotesView.HorizontalScrollElasticity = NSScrollElasticity.None;

            // The container size is set by hand in UpdateReleaseNotesLayout instead of following
            // the text view.
            _releaseNotesTextView.TextContainer.WidthTracksTextView = false;
            _releaseNotesTextView.TextContainerInset = new CoreGraphics.CGSize(0, 6);

            ReleaseNotesView.DocumentView = _releaseNotesTextView;

            // Set text (headings + bullets)
            var formatted = ReleaseNotesFormatter.Format(Parent.ReleaseNotesMarkdown);

            // Replacing the whole range inside Begin/EndEditing swaps in the formatted text as one
            // batched change.
            var storage = _releaseNotesTextView.TextStorage;
            storage.BeginEditing();

            // Must pass 2 args: range + replacement
            storage.Replace(new NSRange(0, storage.Length), formatted);

            storage.EndEditing();

            // Fit text inside visible width
            UpdateReleaseNotesLayout();
        }

        /// <summary>
        /// Matches the text view to the scroll view's visible width. The container gets that width
        /// minus 12pt, never below zero, with unbounded height so the text wraps and grows
        /// downward. Example: a 400pt content view gives a 400pt frame and a 388pt container. Does
        /// nothing before SetReleaseNotes has run.
        /// </summary>
        private void UpdateReleaseNotesLayout()
        {
            if (_releaseNotesTextView == null) return;

            var width = ReleaseNotesView.ContentView.Bounds.Width;

            var frame = _releaseNotesTextView.Frame;
            frame.Width = width;
            _releaseNotesTextView.Frame = frame;

            // Text container width = view width minus insets a bit
            const float inset = 12f;
            _releaseNotesTextView.TextContainer.ContainerSize =
                new CoreGraphics.CGSize(Math.Max(0, (double)(width - inset)), (double)NFloat.MaxValue);
        }

        /// <summary>
        /// As an async void handler, it catches every exception here because none can reach a
        /// caller. After a successful call the button stays hidden and comes back only through
        /// ResetView.
        /// </summary>
        private async void InstallUpdateButton_Activated(object sender, EventArgs e)
        {
            try
            {
                InstallUpdateButton.Enabled = false;
                InstallUpdateButton.Hidden = true;

                DownloadProgressBar.Indeterminate = false;
                DownloadProgressBar.DoubleValue = 0;

                DownloadProgressLabel.Hidden = false;
                DownloadProgressLabel.StringValue = string.Empty;

                // Progress<T> posts callbacks to the synchronization context captured when it is
                // created. Example: p = 0.427 sets the bar to 0.427 and the label to 42%, because
                // the int cast truncates.
                var progress = new Progress<double>(p =>
                {
                    // this callback arrives here then it is already downloadUpdateAsync is returns
                    // so that's why we need to show progress bar here
                    // so it will be shown to the user
                    DownloadProgressBar.Hidden = false;

                    DownloadProgressBar.DoubleValue = p;

                    var percent = (int)(p * 100.0);

                    DownloadProgressLabel.StringValue =
                        $"{Resources.Sparkle_DownloadingTitleWithInfo} {percent}%";
                    
                });

                // Completes after the package is downloaded, verified and the install confirmation
                // has been requested. Quitting then goes through Terminate; declining or a failed
                // launch goes through ResetView.
                await UpdatePackageFlowController.DownloadUpdateAsync(
                    pkgUrl: Parent.DownloadUrl,
                    version: Parent.AvailableVersionFull,
                    quitAction: Terminate,
                    cancelAction: ResetView,
                    viewController: Parent,
                    progress: progress
                );
            }
            catch (Exception ex)
            {
                AppDelegate.Log.LogException(GetType(), "[NetSparkle] EXCEPTION in InstallUpdateButton_Activated", ex);
                // Covers an empty download URL, HTTP errors and a rejected signature, all shown
                // with the same message.
                AlertWindowUtils.ShowModal(Resources.Sparkle_MessageTitle, Resources.Sparkle_ShowCannotDownloadAppcastMessage);
                ResetView();
            }
            finally
            {
                // Progress UI is hidden whether the flow succeeded or failed.
                DownloadProgressBar.Hidden = true;
                DownloadProgressBar.DoubleValue = 0;

                DownloadProgressLabel.Hidden = true;
                DownloadProgressLabel.StringValue = "";
            }
        }

        /// <summary>
        /// Quit action: uses the toolbar controller's termination when one was provided, otherwise
        /// terminates the application directly.
        /// </summary>
        private void Terminate()
        {
            Log.LogStandard(GetType(), "Terminate");
            if (Parent.ToolbarViewController != null)
            {
                Parent.ToolbarViewController?.TerminateAsync();
            }
            else
            {
                NSApplication.SharedApplication.Terminate(this);
            }
        }

        /// <summary>
        /// Cancel action: restores the initial state so the user can start the install again.
        /// </summary>
        private void ResetView()
        {
            DownloadProgressBar.Hidden = true;
            DownloadProgressBar.DoubleValue = 0;

            DownloadProgressLabel.Hidden = true;
            DownloadProgressLabel.StringValue = string.Empty;

            InstallUpdateButton.Enabled = true;
            InstallUpdateButton.Hidden = false;
        }

        /// <summary>
        /// Disposes each outlet that is set and clears its reference, so a repeated call does
        /// nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (InstallUpdateButton != null)
            {
                InstallUpdateButton.Dispose();
                InstallUpdateButton = null;
            }

            if (NewVersionAvailableLabel != null)
            {
                NewVersionAvailableLabel.Dispose();
                NewVersionAvailableLabel = null;
            }

            if (NewVersionInfoLabel != null)
            {
                NewVersionInfoLabel.Dispose();
                NewVersionInfoLabel = null;
            }

            if (ReleaseNotesView != null)
            {
                ReleaseNotesView.Dispose();
                ReleaseNotesView = null;
            }

            if (DownloadProgressBar != null)
            {
                DownloadProgressBar.Dispose();
                DownloadProgressBar = null;
            }

            if (DownloadProgressLabel != null)
            {
                DownloadProgressLabel.Dispose();
                DownloadProgressLabel = null;
            }
        }
    }
}
