/*
 * Window controller registered under its class name, so native code can create it through the
 * handle constructor; it adds no behaviour beyond the base controller.
 */
using AppKit;

using Foundation;

using ObjCRuntime;

using System.Linq;

namespace GuiMac.GUI_Classes.WordPrediction
{
	[Register ("WordPredictionSettingsWindowController")]
	public class WordPredictionSettingsWindowController : NSWindowController
	{
        #region Constructors
		// Called when created from unmanaged code
		public WordPredictionSettingsWindowController(NativeHandle handle) : base(handle)
		{
		}

        #endregion Constructors

        #region Private Methods
        /// <summary>
        /// Empty, as this controller declares no outlets to release.
        /// </summary>
        void ReleaseDesignerOutlets ()
		{
		}
        #endregion Private Methods
    }
}
