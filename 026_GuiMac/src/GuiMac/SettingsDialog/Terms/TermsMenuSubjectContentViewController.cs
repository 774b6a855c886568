/*
 * Builds and coordinates the rows shown under one expanded subject. BuildBox creates one
 * storyboard controller per content item, lays them into ContentBox and then calls Show on each.
 * Selection changes go up from term rows through ModelSelected to this controller's
 * ModelSelectedChanged. Subject-level selection from Content goes down to every term row through
 * SetSelectedSubject. Content must be set before the view loads, because ViewDidLoad subscribes to
 * it.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using GuiMac.SettingsDialog.Terms.Model;
using GuiMac.Utils;
using ObjCRuntime;

namespace GuiMac.SettingsDialog.Terms
{
    [Register("TermsMenuSubjectContentViewController")]
    public class TermsMenuSubjectContentViewController : BaseTermsMenuItemViewController
    {
        public event EventHandler<BaseTermsModel> ModelSelectedChanged; 
        public SubjectContent Content { get; set; }

        /// <summary>
        /// Rebuilt from scratch by each BuildBox call; holds the publisher and term row controllers
        /// in content order.
        /// </summary>
        private readonly List<BaseSubjectContentItemViewController> _contentControllers =
            new List<BaseSubjectContentItemViewController>();

        public TermsMenuSubjectContentViewController(NativeHandle handle) : base(handle)
        {
        }

        [Outlet]
        private NSBox ContentBox { get; set; }


        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            Content.ModelSelectedChanged += SetSelectedSubject;
        }

        private void HandleReadTextEvent(object sender, string textToRead)
        {
            Content.SubjectItem.MenuController.HandleReadTextEvent(this, textToRead);
        }

        private void ModelSelected(object sender, BaseTermsModel model)
        {
            // Only senders that are buttons make the subject recompute its checkbox state. Other
            // changes skip that step but are still passed on.
            if (sender is NSButton)
                Content.SubjectItem.DetermineSelectedState();
            ModelSelectedChanged(this, model);
        }

        /// <summary>
        /// Publisher rows have no selection, so only term rows receive the new state.
        /// </summary>
        private void SetSelectedSubject(object sender, EventArgs e)
        {
            foreach (var contentController in _contentControllers)
            {
                if (contentController is TermsMenuTermItemViewController controller)
                    controller.SetState(sender);
            }
        }

        public void BuildBox()
        {
            var items = Content.ContentItems;
            _contentControllers.Clear();
            var contentStoryboard = NSStoryboard.FromName("Terms", null);
            // Items that are neither publisher items nor terms items get no row.
            foreach (var item in items)
            {
                if (item is PublisherItem publisherItem)
                {
                    var controller = contentStoryboard.InstantiateControllerWithIdentifier("TermsMenuPublisherItemViewControllerId") as TermsMenuPublisherItemViewController;
                    controller.Parent = this;
                    controller.Item = publisherItem;
                    _contentControllers.Add(controller);
                }
                else if (item is Model.TermsItem termsItem)
                {
                    var controller = contentStoryboard.InstantiateControllerWithIdentifier("TermsMenuTermItemViewControllerId") as TermsMenuTermItemViewController;
                    controller.ModelSelectedChanged += ModelSelected;
                    controller.Parent = this;
                    controller.Item = termsItem;
                    _contentControllers.Add(controller);
                }
            }
            
            // Rows are shown only after they have been placed in the content view.
            ViewUtils.BuildContentView(View, ContentBox, _contentControllers, 30f, 0f);

            foreach (var controller in _contentControllers)
            {
                controller.Show();
            }
        }

        private void ReleaseDesignerOutlets()
        {
            if (ContentBox != null)
            {
                ContentBox.Dispose();
                ContentBox = null;
            }
        }
    }
}
