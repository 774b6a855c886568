/*
 * Drives the tile that offers creating a new user term list or importing one. A click on either
 * button makes the box blink and then delegates to Item.MenuController: New opens the term editor
 * on a fresh model marked with IsAddButton, and Import starts the import. Label text-reading is
 * forwarded to the same menu controller. Item must therefore be set before any of these handlers
 * fire.
 */
using System;
using AppKit;
using Foundation;
using GuiMac.SettingsDialog.Terms.Model;
using GuiMac.Utils;
using ObjCRuntime;
using Shared;

namespace GuiMac.SettingsDialog.Terms
{
    [Register("TermsMenuNewCustomTermsViewController")]
    public class TermsMenuNewCustomTermsViewController : BaseTermsMenuItemViewController
    {
        public NewCustomTermsItem Item { get; set; }

        public TermsMenuNewCustomTermsViewController(NativeHandle handle) : base(handle)
        {
        }

        [Outlet] private BlinkBox ImportBox { get; set; }
        [Outlet] private TrackableButton ImportButton { get; set; }
        [Outlet] private TrackableTextField ImportLabel { get; set; }
        [Outlet] private BlinkBox NewBox { get; set; }
        [Outlet] private TrackableButton NewButton { get; set; }
        [Outlet] private TrackableTextField NewLabel { get; set; }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            NewLabel.ReadTextEvent += HandleReadTextEvent;
            ImportLabel.ReadTextEvent += HandleReadTextEvent;
            // Blink is subscribed before each button's own handler, and Activated handlers run in
            // subscription order, so the box blinks before the action runs.
            NewButton.Activated += BlinkBox.Blink;
            ImportButton.Activated += BlinkBox.Blink;
            NewButton.Activated += NewButton_Activated;
            ImportButton.Activated += ImportButton_Activated;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // The labels are refreshed on every appearance, so a language change made while the
            // view was hidden is shown.
            RetranslateGui();
        }

        private void RetranslateGui()
        {
            NewLabel.StringValue = Resources.translateNew;
            ImportLabel.StringValue = Resources.translateImport;
        }

        /// <summary>
        /// Passes this controller, not the label, as sender.
        /// </summary>
        private void HandleReadTextEvent(object sender, string textToRead)
        {
            Item.MenuController.HandleReadTextEvent(this, textToRead);
        }

        private async void NewButton_Activated(object sender, EventArgs e)
        {
            // The model is built from the application delegate's resource manager with IsAddButton
            // set before ShowMyTerms receives it.
            var myTermsModel = new MyTermsModel((IResourceManager) AppDelegate.GetAppDelegate().ResourceManager)
            {
                IsAddButton = true
            };

            await Item.MenuController.ShowMyTerms(myTermsModel);
        }

        private async void ImportButton_Activated(object sender, EventArgs e)
        {
            Item.MenuController.ImportMyTerms();
        }

        /// <summary>
        /// Disposes and nulls every outlet that is still set.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (NewBox != null)
            {
                NewBox.Dispose();
                NewBox = null;
            }

            if (ImportBox != null)
            {
                ImportBox.Dispose();
                ImportBox = null;
            }

            if (NewLabel != null)
            {
                NewLabel.Dispose();
                NewLabel = null;
            }

            if (ImportLabel != null)
            {
                ImportLabel.Dispose();
                ImportLabel = null;
            }

            if (NewButton != null)
            {
                NewButton.Dispose();
                NewButton = null;
            }

            if (ImportButton != null)
            {
                ImportButton.Dispose();
                ImportButton = null;
            }
        }
    }
}
