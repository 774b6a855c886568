/*
 * Window bound to the native class of the same registered name; it takes its title from localized
 * resources when created and always accepts key status.
 */
using AppKit;

using Foundation;

using GuiMac.GUI_Classes.Controls;

using ObjCRuntime;

using UXMac.Security;
using WordPredictionCore;

namespace GuiMac.GUI_Classes.WordPrediction
{
	[Register ("WordPredictionSettingsWindow")]
	public class WordPredictionSettingsWindow : NSWindow
	{
	    public WordPredictionSettingsWindow(NativeHandle handle) : base(handle)
        {
            Title = Resources.translateWordSuggestionSettings;
        }

        /// <summary>
        /// Returning true lets this window take keyboard focus, so its controls can receive typing.
        /// </summary>
        public override bool CanBecomeKeyWindow
        {
            get { return true; }
        }

	    #region Private Methods
		void ReleaseDesignerOutlets ()
		{
		}
        #endregion Private Methods
    }
}
