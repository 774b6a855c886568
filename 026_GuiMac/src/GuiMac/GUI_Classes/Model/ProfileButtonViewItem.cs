/*
 * Hosts a view model's button inside a view laid out only by Auto Layout. The button is pinned to
 * all four edges, so the two views share one frame.
 */
using AppKit;

namespace GuiMac.GUI_Classes.Model
{
    public class ProfileButtonViewItem : NSView
    {
        private ProfileButtonViewModel _viewModel;

        public ProfileButtonViewItem(ProfileButtonViewModel viewModel)
        {
            _viewModel = viewModel;
            TranslatesAutoresizingMaskIntoConstraints = false;
            // The button is detached from any earlier parent first, because a view can have only
            // one superview.
            _viewModel.Button.RemoveFromSuperview();
            // Autoresizing-mask constraints are turned off so that only the anchors below set the
            // button's size and position.
            _viewModel.Button.TranslatesAutoresizingMaskIntoConstraints = false;
            AddSubview(_viewModel.Button);
            NSLayoutConstraint.ActivateConstraints(
                new NSLayoutConstraint[]
                {
                    _viewModel.Button.LeadingAnchor.ConstraintEqualTo(LeadingAnchor),
                    _viewModel.Button.TrailingAnchor.ConstraintEqualTo(TrailingAnchor),
                    _viewModel.Button.TopAnchor.ConstraintEqualTo(TopAnchor),
                    _viewModel.Button.BottomAnchor.ConstraintEqualTo(BottomAnchor)
                });
            _viewModel.Button.HeightAnchor.ConstraintEqualTo(HeightAnchor).Active = true;
        }
    }
}
