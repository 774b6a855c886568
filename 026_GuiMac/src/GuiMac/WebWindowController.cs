/*
 * Window controller registered under its class name for the storyboard, with no added behavior or
 * outlets.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

namespace GuiMac;

[Register ("WebWindowController")]
public class WebWindowController : NSWindowController
{
    public WebWindowController (NativeHandle handle) : base (handle)
    {
    }

    void ReleaseDesignerOutlets ()
	{
	}
}
