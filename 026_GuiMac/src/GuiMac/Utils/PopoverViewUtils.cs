/*
 * Builds the standard popover layout: a vertical stack view placed inside a content view that
 * insets it with fixed margins.
 */
using AppKit;
namespace GuiMac.Utils;

public class PopoverViewUtils
{
    public static NSStackView CreateStackView(bool useSpacing)
    {
        var spacing = useSpacing ? 5 : 0;

        // Children are aligned to the left with 5 points of spacing, or none. Autoresizing masks
        // are off because CreateContentView positions the stack view with constraints.
        var stackView = new NSStackView
        {
            Orientation = NSUserInterfaceLayoutOrientation.Vertical,
            Distribution = NSStackViewDistribution.Fill,
            Alignment = NSLayoutAttribute.Left,
            Spacing = spacing,
            TranslatesAutoresizingMaskIntoConstraints = false
        };

        return stackView;
    }

    public static NSView CreateContentView(NSStackView stackView, bool useVerticalMargin)
    {
        var horizontalMargin = 10;
        var verticalMargin = useVerticalMargin ? horizontalMargin : 0;

        var contentView = new NSView();
        contentView.AddSubview(stackView);

        // All four edges are pinned. Trailing and bottom use negative constants so that the
        // 10-point margin points inward. The vertical margin is 10 or 0.
        NSLayoutConstraint.ActivateConstraints([
            stackView.LeadingAnchor.ConstraintEqualTo(contentView.LeadingAnchor, horizontalMargin),
            stackView.TrailingAnchor.ConstraintEqualTo(contentView.TrailingAnchor, -horizontalMargin),
            stackView.TopAnchor.ConstraintEqualTo(contentView.TopAnchor, verticalMargin),
            stackView.BottomAnchor.ConstraintEqualTo(contentView.BottomAnchor, -verticalMargin)
        ]);

        return contentView;
    }
}
