using System.Collections.Generic;
using Foundation;
using AppKit;

namespace GuiMac.GUI_Classes
{
    /// <summary>
    /// A window delegate that adds support for making all child windows (added with AddChildWindow) close
    /// when this window (Window) is closed.
    /// </summary>
    public class BasicWindowDelegate : NSWindowDelegate
    {
        public NSWindow Window { get; private set; }

        private readonly HashSet<NSWindow> _childWindows;

        public BasicWindowDelegate(NSWindow window)
        {
            Window = window;
            window.CollectionBehavior |= NSWindowCollectionBehavior.CanJoinAllSpaces;
            _childWindows = new HashSet<NSWindow>();
        }

        public override void WillClose(NSNotification notification)
        {
            foreach (var window in _childWindows)
            {
                try
                {
                    window.Close();
                }
                catch
                {
                    // Catch everything since we have no way of knowing
                    // what error could happen when closing a window
                }
            }

            _childWindows.Clear();
        }

        public void AddChildWindow(NSWindow window)
        {
            _childWindows.Add(window);
        }

        public void RemoveChildWindow(NSWindow window)
        {
            _childWindows.Remove(window);
        }
    }
}
