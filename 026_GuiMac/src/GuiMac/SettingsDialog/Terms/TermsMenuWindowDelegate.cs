/*
 * A window delegate that tells the view controller the terms menu is closing, and then lets the
 * base delegate close any child windows.
 */
using AppKit;
using Foundation;

using GuiMac.GUI_Classes;

namespace GuiMac.SettingsDialog.Terms
{
	public class TermsMenuWindowDelegate : BasicWindowDelegate
	{
		private readonly ViewController _viewController;

		public TermsMenuWindowDelegate(NSWindow window, ViewController viewController) : base(window)
		{
			_viewController = viewController;
		}

		public override void WillClose(NSNotification notification)
		{
			_viewController.TermsMenuAboutToClose();
			base.WillClose(notification);
		}
	}
}
