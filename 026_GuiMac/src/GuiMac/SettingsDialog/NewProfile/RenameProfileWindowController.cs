/*
 * Controls the window for the rename view and only sets the window title from a localized resource
 * once the window has loaded.
 */
using Foundation;
using AppKit;
using ObjCRuntime;

namespace GuiMac.SettingsDialog.NewProfile
{
	[Register ("RenameProfileWindowController")]
	public class RenameProfileWindowController : NSWindowController
	{
		// Called when created from unmanaged code
		public RenameProfileWindowController (NativeHandle handle) : base (handle)
		{
		}
		
		public override void WindowDidLoad ()
		{
			base.WindowDidLoad ();
			RetranslateGui();
		}

		private void RetranslateGui()
		{
			Window.Title = Resources.CreateProfile;
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
