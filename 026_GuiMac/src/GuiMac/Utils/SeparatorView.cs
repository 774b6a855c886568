/*
 * A one-point-high separator line whose width is set by the layout, painted through its layer in
 * PowderBlue.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace GuiMac.Utils;

[Register(nameof(SeparatorView))]
public class SeparatorView : NSView
{
    public SeparatorView(CGRect frame) : base(frame)
    {
    }

    /// <summary>
    /// Each redraw makes the view layer-backed and sets the layer background colour instead of
    /// stroking a path.
    /// </summary>
    public override void DrawRect(CGRect dirtyRect)
    {
        WantsLayer = true;
        Layer.BackgroundColor = Colors.PowderBlue.CGColor;
    }

    public static SeparatorView Create()
    {
        return new SeparatorView(new CGRect(0, 0, 0, 1));
    }
}
