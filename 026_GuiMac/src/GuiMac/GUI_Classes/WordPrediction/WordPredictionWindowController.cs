/*
 * Window controller for the word prediction window, registered with the native runtime; it adds no
 * behaviour.
 */
using Foundation;
using GuiMac.GUI_Classes.MainWindow_Handling;
using ObjCRuntime;
using SimpleInjector;

namespace GuiMac.GUI_Classes.WordPrediction {
	[Register ("WordPredictionWindowController")]
	public class WordPredictionWindowController : AppKit.NSWindowController {
		public WordPredictionWindowController (NativeHandle handle) : base (handle) { }

		#region Releasse Designer Outlets

		void ReleaseDesignerOutlets ()
		{
		}
		#endregion
	}
}
