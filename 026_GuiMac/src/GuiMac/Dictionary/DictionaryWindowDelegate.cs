/*
 * Delegate for a window that shows the window on every Space and tells the parent view controller
 * when the window is about to close.
 */
using AppKit;
using Foundation;

namespace GuiMac.Dictionary
{
    public class DictionaryWindowDelegate : NSWindowDelegate
    {
        private readonly ViewController _parent;

        public NSWindow Window { get; private set; }

        public DictionaryWindowDelegate(NSWindow window, ViewController parent)
        {
            Window = window;
            // The OR keeps any collection behaviour flags already set on the window.
            Window.CollectionBehavior |= NSWindowCollectionBehavior.CanJoinAllSpaces;
            _parent = parent;
        }

        public override void WillClose(NSNotification notification)
        {
            _parent.DictionaryWindowAboutToClose();
        }
    }
}
