/*
 * Builds a read-only popover showing a terms list's subject and title, plus its image when one
 * exists. The text-reading events of both labels go to the terms menu controller.
 */
using AppKit;
using GuiMac.Utils;
using Shared;

namespace GuiMac.SettingsDialog.Terms
{
    public class TermsItemPopoverViewController : NSViewController
    {
        public TermsItemPopoverViewController(TermsMenuViewController termsMenu, BaseTermsListViewModel viewModel)
        {
            var contentStackView = PopoverViewUtils.CreateStackView(true);
            var subjectLabel = ViewUtils.CreateLabel(viewModel.Subject);
            var titleLabel = ViewUtils.CreateLabel(viewModel.Title);
            subjectLabel.ReadTextEvent += termsMenu.HandleReadTextEvent;
            titleLabel.ReadTextEvent += termsMenu.HandleReadTextEvent;
            contentStackView.AddArrangedSubview(subjectLabel);
            contentStackView.AddArrangedSubview(titleLabel);

            // CreateImageView can return null; the stack then holds only the two labels and the
            // popover sizes to them.
            var image = ViewUtils.CreateImageView(viewModel.Image);
            if (image != null)
                contentStackView.AddArrangedSubview(image);

            View = PopoverViewUtils.CreateContentView(contentStackView, true);
            View.LayoutSubtreeIfNeeded();
            PreferredContentSize = contentStackView.FittingSize;
        }
    }
}
