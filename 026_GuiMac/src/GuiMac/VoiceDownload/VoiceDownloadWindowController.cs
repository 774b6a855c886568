/*
 * Window controller registered with the Objective-C runtime under its class name so it can be
 * created from the storyboard. It adds no behavior and has no outlets.
 */
using AppKit;
using Foundation;
using ObjCRuntime;
using System.CodeDom.Compiler;

namespace GuiMac.VoiceDownload;

[Register ("VoiceDownloadWindowController")]
public class VoiceDownloadWindowController : NSWindowController
{
	public VoiceDownloadWindowController (NativeHandle handle) : base (handle)
	{
	}

	void ReleaseDesignerOutlets ()
	{
	}
}
