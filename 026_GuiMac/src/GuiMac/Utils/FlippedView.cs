/*
 * A view whose origin is the top-left corner, so frame y values grow downward.
 */
using AppKit;
using Foundation;

namespace GuiMac.Utils;

[Register(nameof(FlippedView))]
public class FlippedView : NSView
{
    public override bool IsFlipped => true;
}
