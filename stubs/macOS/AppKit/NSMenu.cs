// Stand-in (macOS frameworks): AppKit's menus, the status bar and popovers. A menu keeps its items; choosing an item
// (PerformActionForItemAtIndex) raises its Activated. The status bar shows nothing; a popover shows its content view
// controller (which hears ViewWillAppear/ViewDidAppear) until it is closed.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSMenu : NSObject
    {
        readonly List<NSMenuItem> _items = new List<NSMenuItem>();

        public NSMenuItem[] Items => _items.ToArray();

        public void AddItem(NSMenuItem newItem)
        {
            _items.Add(newItem);
        }

        public void InsertItem(NSMenuItem newItem, nint index)
        {
            _items.Insert((int)index, newItem);
        }

        public void RemoveAllItems()
        {
            _items.Clear();
        }

        public void RemoveItem(NSMenuItem item)
        {
            _items.Remove(item);
        }

        public void PerformActionForItemAtIndex(nint index)
        {
            _items[(int)index].RaiseActivated();
        }
    }

    public class NSMenuItem : NSObject
    {
        public NSMenuItem()
        {
        }

        public NSMenuItem(string title)
        {
            Title = title;
        }

        public NSMenuItem(string title, EventHandler handler) : this(title)
        {
            Activated += handler;
        }

        /// <summary>
        /// Each call returns a fresh item with an empty title, which cannot be told apart from a
        /// blank item, whereas AppKit's separator reports itself as one.
        /// </summary>
        public static NSMenuItem SeparatorItem => new NSMenuItem();

        public event EventHandler Activated;

        internal void RaiseActivated() => Activated?.Invoke(this, EventArgs.Empty);

        public string Title { get; set; } = string.Empty;

        public NSImage Image { get; set; }

        public NSCellStateValue State { get; set; }

        public nint Tag { get; set; }

        public NSObject Target { get; set; }

        public NSObject RepresentedObject { get; set; }

        public NSMenu Submenu { get; set; }
    }

    public enum NSStatusItemLength
    {
        Square = -2
    }

    public class NSStatusBar : NSObject
    {
        public NSStatusItem CreateStatusItem(NSStatusItemLength length) => new NSStatusItem();
    }

    public class NSStatusItem : NSObject
    {
        internal NSStatusItem()
        {
        }

        public NSStatusBarButton Button { get; } = new NSStatusBarButton();

        public NSMenu Menu { get; set; }
    }

    public class NSStatusBarButton : NSButton
    {
        public void Highlight(bool flag)
        {
        }
    }

    public enum NSPopoverBehavior : long
    {
        Transient = 1
    }

    public enum NSRectEdge : ulong
    {
        MaxYEdge = 3
    }

    public class NSPopoverDelegate : NSObject
    {
        public virtual void DidClose(NSNotification notification)
        {
        }
    }

    public class NSPopover : NSResponder
    {
        NSWindow _window;

        public NSViewController ContentViewController { get; set; }

        public NSPopoverBehavior Behavior { get; set; }

        public bool Animates { get; set; } = true;

        public bool Shown => _window?.IsVisible == true;

        public void SetAppearance(NSAppearance appearance)
        {
        }

        /// <summary>
        /// The rectangle, view and edge are ignored, and a transient popover is never closed by an
        /// outside click; it stays shown until Close.
        /// </summary>
        public void Show(CGRect relativeToRect, NSView positioningView, NSRectEdge preferredEdge)
        {
            if (_window?.ContentViewController != ContentViewController)
            {
                _window = new NSWindow { ContentViewController = ContentViewController };
            }
            _window.OrderFront(this);
        }

        public void Close()
        {
            if (Shown)
            {
                _window.OrderOut(this);
            }
        }
    }
}
