/*
 * Builds a small popover with Edit, Export and Delete buttons for a user term list and re-raises
 * each click as EditEvent, ExportEvent or DeleteEvent. Each button's text-reading event goes to
 * the terms menu controller passed in, so that controller receives what the buttons ask to have
 * read.
 */
using System;
using AppKit;
using GuiMac.Utils;
using Shared;

namespace GuiMac.SettingsDialog.Terms
{
    public class MyTermsItemPopoverViewController : NSViewController
    {
        public event EventHandler EditEvent;
        public event EventHandler ExportEvent;
        public event EventHandler DeleteEvent;
        public MyTermsItemPopoverViewController(TermsMenuViewController termsMenu)
        {
            var contentStackView = PopoverViewUtils.CreateStackView(false);
            var editButton = ViewUtils.CreateButton(Resources.translateEdit, NSImage.ImageNamed("edit_text"), OnEditEvent);
            var exportButton = ViewUtils.CreateButton(Resources.translateExport, NSImage.ImageNamed("export_terms"), OnExportEvent);
            var deleteButton = ViewUtils.CreateButton(Resources.translateDelete, NSImage.ImageNamed("delete"), OnDeleteEvent);
            editButton.ReadTextEvent += termsMenu.HandleReadTextEvent;
            exportButton.ReadTextEvent += termsMenu.HandleReadTextEvent;
            deleteButton.ReadTextEvent += termsMenu.HandleReadTextEvent;
            contentStackView.AddArrangedSubview(editButton);
            contentStackView.AddArrangedSubview(exportButton);
            contentStackView.AddArrangedSubview(deleteButton);
            // The subtree is laid out before FittingSize is read, so the popover's preferred size
            // matches the arranged buttons.
            View = PopoverViewUtils.CreateContentView(contentStackView, false);
            View.LayoutSubtreeIfNeeded();
            PreferredContentSize = contentStackView.FittingSize;
        }
        /// <summary>
        /// Each forwarder keeps the clicked button as sender.
        /// </summary>
        private void OnEditEvent(object sender, EventArgs e) => EditEvent(sender, e);
        private void OnExportEvent(object sender, EventArgs e) => ExportEvent(sender, e);
        private void OnDeleteEvent(object sender, EventArgs e) => DeleteEvent(sender, e);
    }
}
