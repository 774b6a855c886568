/*
 * Controls the window that holds the create-profile view. It sets the window title from resources
 * and ends the modal session when the user closes the window.
 */
using Foundation;
using AppKit;
using ObjCRuntime;

namespace GuiMac.SettingsDialog.NewProfile
{
	[Register("CreateProfileWindowController")]
	public class CreateProfileWindowController : NSWindowController
	{
		public CreateProfileWindowController(NativeHandle handle) : base(handle)
		{
		}

		public override void WindowDidLoad()
		{
			base.WindowDidLoad();
			RetranslateGui();
		}

		private void RetranslateGui()
		{
			Window.Title = Resources.CreateProfile;
		}

		//Invoked from the Nib file
		[Export("windowShouldClose:")]
		public bool WindowShouldClose(NSObject sender)
		{
			//terminate modal loop
			NSApplication.SharedApplication.AbortModal();
			return true;
		}

		void ReleaseDesignerOutlets()
		{
		}
	}
}
