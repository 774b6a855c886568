/*
 * Acts as the window content controller: it holds the update details set by
 * NetSparkleUpdaterService and hosts the update-available view in ContainerView. It sets the
 * window title on each appearance. Embed adds a child controller and pins its view to all four
 * edges of the container.
 */
using Foundation;
using AppKit;
using ObjCRuntime;
using NetSparkleUpdater.Interfaces;

namespace GuiMac.GUI_Classes.UpdaterService
{
    [Register("UpdaterServiceViewController")]
    public class UpdaterServiceViewController : NSViewController
    {
        public ViewController ToolbarViewController;

        /// <summary>
        /// These fields start as empty strings, so any value left unset shows as blank rather than
        /// null.
        /// </summary>
        public string CurrentVersion = string.Empty;
        public string AvailableVersionFull = string.Empty;
        public string AvailableVersionFormatted = string.Empty;
        public string ReleaseNotesMarkdown = string.Empty;
        public string DownloadUrl = string.Empty;
        public string DownloadSignature = string.Empty;
        public ISignatureVerifier SignatureVerifier;

        [Outlet]
        NSView ContainerView { get; set; }

        public UpdaterServiceViewController(NativeHandle handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            ReTranslateGui();
        }

        private void ReTranslateGui()
        {
            View.Window.Title = Resources.CdOrdLabel;
        }

        /// <summary>
        /// Adding the child controller first ties the child's lifecycle to this one. Autoresizing
        /// constraints are turned off so that only the four edge constraints size the child view.
        /// </summary>
        public void Embed(NSViewController vc)
        {
            // IMPORTANT: attach controller lifecycle
            AddChildViewController(vc);

            var container = ContainerView;
            var child = vc.View;

            child.TranslatesAutoresizingMaskIntoConstraints = false;
            container.AddSubview(child);

            NSLayoutConstraint.ActivateConstraints(new[]
            {
                child.TopAnchor.ConstraintEqualTo(container.TopAnchor),
                child.BottomAnchor.ConstraintEqualTo(container.BottomAnchor),
                child.LeadingAnchor.ConstraintEqualTo(container.LeadingAnchor),
                child.TrailingAnchor.ConstraintEqualTo(container.TrailingAnchor),
            });
        }

        void ReleaseDesignerOutlets()
        {
            if (ContainerView != null)
            {
                ContainerView.Dispose();
                ContainerView = null;
            }
        }
    }
}
