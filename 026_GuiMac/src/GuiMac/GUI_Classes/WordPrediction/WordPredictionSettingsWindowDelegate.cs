/*
 * Window delegate that lets the settings view controller finish up before the base delegate's
 * close handling runs.
 */
using AppKit;

using Foundation;

using GuiMac.GUI_Classes.ActivationWindow;


namespace GuiMac.GUI_Classes.WordPrediction
{
    public class WordPredictionSettingsWindowDelegate : BasicWindowDelegate
    {
        public WordPredictionSettingsWindowDelegate(NSWindow window) : base(window)
        {
        }

        public override void WillClose(NSNotification notification)
        {
            // The cast yields null for any other content controller, and then AboutToClose is
            // skipped.
            var vc = Window.ContentViewController as WordPredictionSettingsViewController;
            vc?.AboutToClose();

            base.WillClose(notification);
        }
    }
}
