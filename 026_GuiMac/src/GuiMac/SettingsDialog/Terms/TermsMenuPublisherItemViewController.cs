/*
 * Shows one publisher line inside a subject's expanded content. The label is filled from
 * Item.LabelText when the parent calls Show, and its text-reading event is forwarded to the menu
 * controller.
 */
using Foundation;
using GuiMac.SettingsDialog.Terms.Model;
using GuiMac.Utils;
using ObjCRuntime;

namespace GuiMac.SettingsDialog.Terms
{
    [Register("TermsMenuPublisherItemViewController")]
    public class TermsMenuPublisherItemViewController : BaseSubjectContentItemViewController
    {
        public PublisherItem Item { get; set; }
        public TermsMenuPublisherItemViewController(NativeHandle handle) : base(handle)
        {
        }

        [Outlet] private TrackableTextField Label { get; set; }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            Label.ReadTextEvent += HandleReadTextEvent;
        }

        private void HandleReadTextEvent(object sender, string textToRead)
        {
            Item.MenuController.HandleReadTextEvent(this, textToRead);
        }

        public override void Show()
        {
            // Lets the autoresizing mask set this view's frame, in place of Auto Layout
            // constraints.
            View.TranslatesAutoresizingMaskIntoConstraints = true;
            Label.StringValue = Item.LabelText;
        }

        private void ReleaseDesignerOutlets()
        {
            if (Label != null)
            {
                Label.Dispose();
                Label = null;
            }
        }
    }
}
