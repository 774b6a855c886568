/*
 * View that raises ClickHandler on every mouse-down, after AppKit's default handling, so a plain
 * view can act as a click target.
 */
using AppKit;
using Foundation;
using ObjCRuntime;
using System;

namespace GuiMac.Utils;

public class ClickableView : NSView
{
	public event EventHandler ClickHandler;

	public ClickableView()
	{
	}

	public ClickableView(NSCoder coder) : base(coder)
	{
	}

	public ClickableView(NativeHandle handle) : base(handle)
	{
	}

	public override void MouseDown(NSEvent theEvent)
	{
		base.MouseDown(theEvent);
		ClickHandler(this, EventArgs.Empty);
	}
}
