/*
 * Base for overlay views that return null from HitTest, so mouse clicks pass through them to the
 * views beneath.
 */
using AppKit;
using CoreGraphics;
using ObjCRuntime;

namespace GuiMac
{
    public abstract class ClickThroughOverlayView : NSView
    {
        protected ClickThroughOverlayView(NativeHandle handle) : base(handle)
        {
        }

        public override NSView HitTest(CGPoint aPoint)
        {
            return null;
        }
    }
}
