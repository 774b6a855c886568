/*
 * A pop-up button cell that draws only the first three characters of its title, for example
 * "English" as "Eng", while keeping the title's styling.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace GuiMac.Utils;

[Register(nameof(TruncatedPopUpButtonCell))]
public class TruncatedPopUpButtonCell : NSPopUpButtonCell
{
    public override CGRect DrawTitle(NSAttributedString title, CGRect frame, NSView controlView)
    {
        string text = title.Value ?? string.Empty;
        var truncated = new NSMutableAttributedString(text.Length > 3 ? text.Substring(0, 3) : text);

        if (title.Length > 0)
        {
            // The attributes of the first character are applied across the truncated text, so the
            // font and colour survive. An empty title skips this step.
            var dict = title.GetAttributes(0, out var _);
            if (dict != null)
                truncated.AddAttributes(dict, new NSRange(0, truncated.Length));
        }

        return base.DrawTitle(truncated, frame, controlView);
    }
}
