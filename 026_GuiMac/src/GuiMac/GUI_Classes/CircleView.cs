/*
 * Draws a filled oval that fills the view's bounds, using a settable colour that starts as white,
 * so that other views can sit on top of a round backdrop.
 */
using Foundation;
using AppKit;
using CoreGraphics;
using ObjCRuntime;

namespace GuiMac.GUI_Classes
{		
	// Provides a circular shape for the overlay to "float" on
	[Register("CircleView")]
	public class CircleView : NSView
	{
        public NSColor CircleColor { get; set; } = NSColor.White;

		public CircleView(CGRect frame) : base(frame)
		{
		}

		public CircleView(NativeHandle handle) : base(handle)
		{
		}

		/// <summary>
		/// Each redraw refills the whole oval in the view's own bounds, not just the dirty
		/// rectangle, so resizing the frame reshapes the circle.
		/// </summary>
		public override void DrawRect(CGRect dirtyRect)
		{
			base.DrawRect(dirtyRect);
			var path = new NSBezierPath();
			path.AppendPathWithOvalInRect(Bounds);
			CircleColor.SetFill();
			path.Fill();
		}
	}
}
