/*
 * Runs one row of the terms settings menu: a checkbox mirroring the model's Selected flag, a text
 * label, and an action button that opens a popover. Toggling the checkbox, or calling SetState,
 * raises ModelSelectedChanged with the row's model. Read-text requests from the label and the
 * popover's edit, export and delete actions are passed to the item's MenuController. Item must be
 * assigned before the view appears or Show runs, because those paths and every handler read
 * Item.Model.
 */
namespace GuiMac.SettingsDialog.Terms
{
    using System;
    using AppKit;
    using Foundation;
    using ObjCRuntime;
    using Model;
    using Util;
    using Utils;
    using IntoWords = GuiMac;

    /// <summary>
    /// Register exposes the class to the Objective-C runtime under this name, so an interface file
    /// can create it by that name.
    /// </summary>
    [Register("TermsMenuTermItemViewController")]
    public class TermsMenuTermItemViewController : BaseSubjectContentItemViewController, IHasSelectableItem
    {
        public TermsMenuTermItemViewController (NativeHandle handle) : base (handle)
        {
        }
        
        /// <summary>
        /// Invoked without a null check, so a subscriber must be attached before the checkbox is
        /// toggled or SetState is called.
        /// </summary>
        public event EventHandler<BaseTermsModel> ModelSelectedChanged;

        /// <summary>
        /// One popover per row, built on the first action-button click and reused after that, so
        /// its content stays the kind chosen on that first click.
        /// </summary>
        private NSPopover _termsItemPopover;

        public TermsItem Item { get; set; }

        [Outlet]
        private TrackableButton ActionButton { get; set; }

        [Outlet]
        private NSButton CheckBox { get; set; }

        [Outlet]
        private TrackableTextField Label { get; set; }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            CheckBox.Activated += CheckBox_Activated;
            ActionButton.Activated += ActionButton_Activated;

            Label.ReadTextEvent += HandleReadTextEvent;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Re-syncs the checkbox from the model on every appearance, then re-applies the image
            // that ViewUtils picks for that state.
            CheckBox.State = this.Item.Model.Selected ? NSCellStateValue.On : NSCellStateValue.Off;
            ViewUtils.SetCheckBoxImage(CheckBox, CheckBox.State);

            // Only MyTermsModel rows get the dots image; other rows keep the button's existing
            // image.
            if (this.Item.Model is MyTermsModel)
            {
                this.ActionButton.Image = NSImage.ImageNamed("three_vertical_dots");
            }

        }

        private void HandleReadTextEvent(object sender, string textToRead)
        {
            Item.MenuController.HandleReadTextEvent(this, textToRead);
        }

        private void CheckBox_Activated(object sender, EventArgs e)
        {
            // The model is updated before listeners are notified, so they read the new Selected
            // value.
            Item.Model.Selected = CheckBox.State == NSCellStateValue.On ? true : false;
            ViewUtils.SetCheckBoxImage(CheckBox, CheckBox.State);
            this.ModelSelectedChanged.Invoke(sender, this.Item.Model);
        }
        
        /// <summary>
        /// Works in the opposite direction to CheckBox_Activated: it pushes the model's Selected
        /// value into the checkbox, then notifies listeners with the caller's sender.
        /// </summary>
        public void SetState(object sender)
        {
            CheckBox.State = this.Item.Model.Selected ? NSCellStateValue.On : NSCellStateValue.Off;
            ViewUtils.SetCheckBoxImage(CheckBox, CheckBox.State);
            this.ModelSelectedChanged.Invoke(sender, this.Item.Model);
        }

        private void ActionButton_Activated(object sender, EventArgs e)
        {
            // The MyTermsModel test runs first; a model that matches neither type leaves the click
            // with no effect.
            if (this.Item.Model is MyTermsModel)
            {
                CreateMyTermsItemPopover();
            }
            else if (this.Item.Model is TermsModel)
            {
                CreateTermsItemPopover();
            }
        }

        private void CreateMyTermsItemPopover()
        {
            if (_termsItemPopover == null)
            {
                // Transient behavior lets the popover close when the user interacts outside it.
                _termsItemPopover = new NSPopover
                {
                    Behavior = NSPopoverBehavior.Transient,
                    ContentViewController = new MyTermsItemPopoverViewController(this.Item.MenuController)
                                            .Apply(it =>
                                            {
                                                // Because the popover is cached, these handlers are
                                                // subscribed only once per row.
                                                it.EditEvent += HandleEditEvent;
                                                it.ExportEvent += HandleExportEvent;
                                                it.DeleteEvent += HandleDeleteEvent;
                                            })
                };
            }

            _termsItemPopover.Show(ActionButton.Bounds, ActionButton, NSRectEdge.MaxYEdge);
        }

        private void CreateTermsItemPopover()
        {
            if (_termsItemPopover == null)
            {
                _termsItemPopover = new NSPopover
                {
                    Behavior = NSPopoverBehavior.Transient,
                    ContentViewController = new TermsItemPopoverViewController(this.Item.MenuController, this.Item.ListViewModel)
                };
            }

            _termsItemPopover.Show(ActionButton.Bounds, ActionButton, NSRectEdge.MaxYEdge);
        }
        
        public override void Show()
        {
            // Makes the label a single line truncated at the tail and syncs the checkbox, without
            // raising ModelSelectedChanged.
            this.View.TranslatesAutoresizingMaskIntoConstraints = true;
            Label.StringValue = this.Item.LabelText;
            this.Label.LineBreakMode = NSLineBreakMode.TruncatingTail;
            this.Label.UsesSingleLineMode = true;
            CheckBox.State = this.Item.Model.Selected ? NSCellStateValue.On : NSCellStateValue.Off;
            ViewUtils.SetCheckBoxImage(CheckBox, CheckBox.State);
        }

        private async void HandleEditEvent(object sender, EventArgs e)
        {
            // Edit, export and delete each do nothing unless the row's model is a MyTermsModel.
            MyTermsModel myTermsModel = this.Item.Model as MyTermsModel;

            if (myTermsModel != null)
            {
                await this.Item.MenuController.ShowMyTerms(myTermsModel, null);
            }
        }

        private async void HandleExportEvent(object sender, EventArgs e)
        {
            MyTermsModel myTermsModel = this.Item.Model as MyTermsModel;

            if (myTermsModel != null)
            {
                this.Item.MenuController.ExportMyTerms(myTermsModel);
            }
        }

        private async void HandleDeleteEvent(object sender, EventArgs e)
        {
            MyTermsModel myTermsModel = this.Item.Model as MyTermsModel;

            if (myTermsModel != null)
            {
                var alert = new NSAlert()
                {
                    MessageText = IntoWords.Resources.CdOrdLabel,
                    InformativeText = IntoWords.Resources.AreYouSurePrompt
                };
                alert.AddButton(IntoWords.Resources.OkButton);
                alert.AddButton(IntoWords.Resources.CancelButton);

                // The OK button is added first, so NSAlertButtonReturn.First means OK, and only
                // that choice deletes the list; Cancel or any other return keeps it.
                nint ret = alert.RunSheetModal(this.View.Window);
                if (ret == (int)NSAlertButtonReturn.First)
                {
                    await this.Item.MenuController.DeleteMyTerms(myTermsModel);
                }
            }
        }

        public bool ItemIsSelected()
        {
            // Answers the IHasSelectableItem query by delegating to the row's Item.
            return this.Item.ItemIsSelected();
        }

        private void ReleaseDesignerOutlets()
        {
            // Each outlet is disposed and then set to null, so later code sees null rather than a
            // disposed object.
            if (CheckBox != null)
            {
                CheckBox.Dispose();
                CheckBox = null;
            }

            if (Label != null)
            {
                Label.Dispose();
                Label = null;
            }

            if (ActionButton != null)
            {
                ActionButton.Dispose();
                ActionButton = null;
            }
        }
    }
}
