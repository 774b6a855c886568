/*
 * Window delegate that forwards minimize, close and move events to the window's
 * WordPredictionViewController. It also switches the window between floating and normal level.
 */
using AppKit;
using Foundation;

namespace GuiMac.GUI_Classes.WordPrediction
{
    public class WordPredictionWindowDelegate : NSWindowDelegate
    {
        public NSWindow Window { get; private set; }

        public WordPredictionWindowDelegate(NSWindow window)
        {
            Window = window;
            // CanJoinAllSpaces makes the window show on every Space.
            window.CollectionBehavior |= NSWindowCollectionBehavior.CanJoinAllSpaces;
        }

        public override void WillMiniaturize(NSNotification notification)
        {
            var contentVC = Window.ContentViewController as WordPredictionViewController;

            // The window drops to normal level before minimizing, and DidDeminiaturize restores
            // floating level. Every handler requires the content controller to be a
            // WordPredictionViewController.
            contentVC.View.Window.Level = NSWindowLevel.Normal;

            contentVC.AboutToMinimize();
        }

        public override void DidDeminiaturize(NSNotification notification)
        {
            var contentVC = Window.ContentViewController as WordPredictionViewController;

            contentVC.View.Window.Level = NSWindowLevel.Floating;
        }

        public override void WillClose(NSNotification notification)
        {
            // Retrieve your subviewController from the window
            var contentVC = Window.ContentViewController as WordPredictionViewController;

            contentVC.AboutToClose();
        }

        public override void DidMove(NSNotification notification)
        {
            var contentVC = Window.ContentViewController as WordPredictionViewController;
            
            contentVC.DidMove();
        }
    }
}
