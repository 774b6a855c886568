// Stand-in (macOS frameworks): AppKit.NSResponder, the base of everything that takes events, and NSEvent. No event
// comes from a device: a monitor hears nothing.
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSResponder : NSObject
    {
        public NSResponder()
        {
        }

        protected NSResponder(NSObjectFlag t) : base(t)
        {
        }

        protected internal NSResponder(IntPtr handle) : base(handle)
        {
        }

        protected internal NSResponder(NativeHandle handle) : base(handle)
        {
        }

        public NSResponder(NSCoder coder)
        {
        }

        public virtual bool AcceptsFirstResponder() => false;

        public virtual bool BecomeFirstResponder() => true;

        public virtual void KeyDown(NSEvent theEvent)
        {
        }

        public virtual void KeyUp(NSEvent theEvent)
        {
        }

        public virtual void MouseDown(NSEvent theEvent)
        {
        }

        public virtual void MouseUp(NSEvent theEvent)
        {
        }

        public virtual void MouseDragged(NSEvent theEvent)
        {
        }

        public virtual void MouseMoved(NSEvent theEvent)
        {
        }

        public virtual void MouseEntered(NSEvent theEvent)
        {
        }

        public virtual void MouseExited(NSEvent theEvent)
        {
        }
    }

    [Flags]
    public enum NSEventMask : ulong
    {
        LeftMouseDown = 1UL << 1,
        LeftMouseUp = 1UL << 2,
        RightMouseDown = 1UL << 3,
        RightMouseUp = 1UL << 4,
        KeyDown = 1UL << 10,
        KeyUp = 1UL << 11
    }

    public enum NSEventType : ulong
    {
        LeftMouseDown = 1,
        LeftMouseUp = 2,
        RightMouseDown = 3,
        RightMouseUp = 4,
        KeyDown = 10,
        KeyUp = 11
    }

    [Flags]
    public enum NSEventModifierMask : ulong
    {
        AlphaShiftKeyMask = 1UL << 16,
        ShiftKeyMask = 1UL << 17,
        ControlKeyMask = 1UL << 18,
        AlternateKeyMask = 1UL << 19,
        CommandKeyMask = 1UL << 20
    }

    // An event keeps what it is made with; the stand-in's keyboard has no key held down.
    public class NSEvent : NSObject
    {
        public NSEventType Type { get; set; }

        public CGPoint LocationInWindow { get; set; }

        public NSWindow Window { get; set; }

        public nint ClickCount { get; set; }

        public ushort KeyCode { get; set; }

        public NSEventModifierMask ModifierFlags { get; set; }

        public string Characters { get; set; }

        /// <summary>
        /// The pointer is always reported at the origin, while AppKit gives its current screen
        /// position.
        /// </summary>
        public static CGPoint CurrentMouseLocation => CGPoint.Empty;

        public static NSEventModifierMask CurrentModifierFlags => 0;

        public static NSObject AddGlobalMonitorForEventsMatchingMask(NSEventMask mask, Action<NSEvent> handler) => new NSObject();

        public static NSObject AddLocalMonitorForEventsMatchingMask(NSEventMask mask, Func<NSEvent, NSEvent> handler) => new NSObject();

        public static void RemoveMonitor(NSObject eventMonitor)
        {
        }
    }
}
