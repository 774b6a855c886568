/*
 * Shows the toolbar editor page: a header, an info box, and a collection view with one row per
 * toolbar item. ViewWillAppear retranslates the labels and rebuilds the list from the parent's
 * ToolbarItemsManager. It leaves out prediction, dictionary and grammar items that the current
 * settings don't support. Row controllers come from the settings storyboard through a factory
 * passed to the data source; each gets its item, this controller as parent, and a subscription
 * that saves switch changes through UserSettings. Read-aloud events from the labels go to the
 * parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;
using GuiMac.SettingsMenu.ItemControllers;
using GuiMac.Utils;
using GuiMac.Utils.CollectionViewUtils;
using ObjCRuntime;
using Shared;
using Util;

namespace GuiMac.SettingsMenu
{
    [Register("ToolbarEditorViewController")]
    public class ToolbarEditorViewController : ChildViewController<SettingsMenuViewController>
    {
        #region Private Variables

        /// <summary>
        /// Collects every row controller the factory creates; it is cleared at the start of each
        /// rebuild.
        /// </summary>
        List<ToolbarEditorItemViewController> _toolbarEditorItemControllers = new List<ToolbarEditorItemViewController>();

        #endregion

        #region Constructors

        public ToolbarEditorViewController(NativeHandle handle) : base(handle)
        {
        }

        #endregion

        #region Public Methods

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            TopView.WantsLayer = true;
            TopView.Layer.BackgroundColor = NSColor.White.CGColor;
            BackgroundView.WantsLayer = true;
            BackgroundView.Layer.BackgroundColor = NSColor.White.CGColor;
            // A custom box type is needed for BorderColor and BorderWidth to apply; the fill is
            // set on the layer.
            InfoBox.Apply(it =>
            {
                it.WantsLayer = true;
                it.Layer.BackgroundColor = Utility.ColorFromHex("#E3EBF6").CGColor;
                it.BorderColor = Utility.ColorFromHex("#CDDBEE");
                it.BorderType = NSBorderType.LineBorder;
                it.BorderWidth = 2;
                it.BoxType = NSBoxType.NSBoxCustom;
            });

            ToolbarEditorScrollView.BorderType = NSBorderType.NoBorder;

            HeaderLabel.ReadTextEvent += ReadTextEventHandler;
            InfoLabel.ReadTextEvent += ReadTextEventHandler;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            ReTranslateGui();
            BuildScrollView();
        }

        #endregion

        private void ReTranslateGui()
        {
            HeaderLabel.StringValue = Resources.ToolbarEditor;
            InfoLabel.StringValue = Resources.toolbar_editor_info_label;
        }

        private void BuildScrollView()
        {
            // Emptied because each appearance builds a new data source that creates fresh row
            // controllers.
            _toolbarEditorItemControllers.Clear();

            var items = Parent.ToolbarItemsManager.GetToolbarItems().ToList();

            var arrayDataSource = new List<ToolbarItem>();
            foreach (var toolbarItem in items)
            {
                // Items failing these support checks are dropped from the list, so no row is
                // created for them.
                switch (toolbarItem.Id)
                {
                    case BName.WordPrediction:
                    case BName.TextPrediction:
                        if (!Parent.IsWordPredictionLanguageSupported)
                            continue;
                        break;
                    case BName.Dictionary:
                        if (!Parent.IsDictionaryLanguageSupported)
                            continue;
                        break;
                    case BName.CheckGrammar:
                        // Only a non-null, inactive Grammar removes the grammar item; a null
                        // Grammar keeps it.
                        if (Parent.Grammar is { IsActive: false })
                            continue;
                        break;
                }

                arrayDataSource.Add(toolbarItem);
            }

            // A collection view is built in the scroll view on every appearance, with 10 points
            // between rows.
            var collectionView = CollectionViewUtils.BuildCollectionView(ToolbarEditorScrollView, minimumLineSpacing: 10);

            collectionView.DataSource = new ControllerCollectionViewDataSource<ToolbarItem, ToolbarEditorItemViewController>(arrayDataSource, InstantiateListItemViewController);
            // Rows are 30 points high with 5 points of padding, as passed to the delegate.
            collectionView.Delegate = new StandardCollectionViewDelegate(rowHeight: 30, padding: 5);

            collectionView.ReloadData();
        }

        private ToolbarEditorItemViewController InstantiateListItemViewController(ToolbarItem item)
        {
            var toolbarEditorItemViewController = Parent.SettingsStoryboard.InstantiateControllerWithIdentifier("ToolbarEditorItemViewControllerId") as ToolbarEditorItemViewController;
            _toolbarEditorItemControllers.Add(toolbarEditorItemViewController);
            // Parent is set before the row's view appears, because the row's ViewWillAppear reads
            // settings through Parent.Parent.
            toolbarEditorItemViewController.Parent = this;
            toolbarEditorItemViewController.SetItem(item);
            // Every created row is subscribed, so each toggle is saved straight away.
            toolbarEditorItemViewController.StateSwitchUpdated += ToolbarEditorItemSwitchClickedHandler;
            return toolbarEditorItemViewController;
        }

        private void ReadTextEventHandler(object sender, string e)
        {
            Parent?.ReadTextEventHandler(this, e);
        }

        private void ToolbarEditorItemSwitchClickedHandler(object sender, ToolbarItem item)
        {
            // Saves the toggled item's model immediately; the sender is not used.
            Parent.UserSettings.UpdateToolbarItemsConfig(item.Model);
        }

        #region Outlets

        [Outlet]
        NSView BackgroundView { get; set; }

        [Outlet]
        TrackableTextField HeaderLabel { get; set; }

        [Outlet]
        NSBox InfoBox { get; set; }

        [Outlet]
        NSImageView InfoImageView { get; set; }

        [Outlet]
        TrackableTextField InfoLabel { get; set; }

        [Outlet]
        NSScrollView ToolbarEditorScrollView { get; set; }

        [Outlet]
        NSView TopView { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (BackgroundView != null)
            {
                BackgroundView.Dispose();
                BackgroundView = null;
            }

            if (HeaderLabel != null)
            {
                HeaderLabel.Dispose();
                HeaderLabel = null;
            }

            if (InfoBox != null)
            {
                InfoBox.Dispose();
                InfoBox = null;
            }

            if (InfoImageView != null)
            {
                InfoImageView.Dispose();
                InfoImageView = null;
            }

            if (InfoLabel != null)
            {
                InfoLabel.Dispose();
                InfoLabel = null;
            }

            if (ToolbarEditorScrollView != null)
            {
                ToolbarEditorScrollView.Dispose();
                ToolbarEditorScrollView = null;
            }

            if (TopView != null)
            {
                TopView.Dispose();
                TopView = null;
            }
        }

        #endregion
    }
}
