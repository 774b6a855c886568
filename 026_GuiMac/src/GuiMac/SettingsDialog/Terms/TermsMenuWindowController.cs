/*
 * Registers the terms menu window controller so that it can be made from native code through its
 * handle; it adds no behaviour of its own.
 */
using Foundation;
using ObjCRuntime;

using AppKit;

namespace GuiMac.SettingsDialog.Terms
{
	[Register ("TermsMenuWindowController")]
	public class TermsMenuWindowController : NSWindowController
	{		
		public TermsMenuWindowController(NativeHandle handle) : base (handle)
		{
		}
		
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
