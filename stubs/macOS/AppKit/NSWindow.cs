// Stand-in (macOS frameworks): AppKit.NSWindow, NSWindowController and the window delegate, headless. A window
// keeps its frame, level, title and content; showing it makes it visible and tells its content view controller
// that the view appears (ViewWillAppear, ViewDidAppear), hiding or closing it that it disappears; closing tells the
// delegate (WillClose). Nothing is drawn. Panels (open, save) have nobody to answer them and report Cancel.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Flags]
    public enum NSWindowStyle : ulong
    {
        Borderless = 0,
        Titled = 1,
        Closable = 2
    }

    public enum NSBackingStore : ulong
    {
        Buffered = 2
    }

    public enum NSWindowLevel : long
    {
        Normal = 0,
        Floating = 3,
        ModalPanel = 8
    }

    public enum NSWindowTitleVisibility : long
    {
        Visible = 0,
        Hidden = 1
    }

    public enum NSWindowButton : ulong
    {
        CloseButton = 0,
        MiniaturizeButton = 1,
        ZoomButton = 2
    }

    [Flags]
    public enum NSWindowCollectionBehavior : ulong
    {
        CanJoinAllSpaces = 1
    }

    public interface INSWindowDelegate
    {
    }

    public class NSWindowDelegate : NSObject, INSWindowDelegate
    {
        public NSWindowDelegate()
        {
        }

        protected internal NSWindowDelegate(IntPtr handle) : base(handle)
        {
        }

        protected internal NSWindowDelegate(NativeHandle handle) : base(handle)
        {
        }

        public virtual bool WindowShouldClose(NSObject sender) => true;

        public virtual void WillClose(NSNotification notification)
        {
        }

        public virtual void WillMiniaturize(NSNotification notification)
        {
        }

        public virtual void DidDeminiaturize(NSNotification notification)
        {
        }

        public virtual void DidMove(NSNotification notification)
        {
        }
    }

    public class NSWindow : NSResponder
    {
        static readonly List<WeakReference<NSWindow>> _windows = new List<WeakReference<NSWindow>>();

        NSView _contentView;
        NSViewController _contentViewController;
        readonly Dictionary<NSWindowButton, NSButton> _buttons = new Dictionary<NSWindowButton, NSButton>();

        public NSWindow()
        {
            Remember(this);
        }

        /// <summary>
        /// The frame is set to the content rect as given; in AppKit a titled window's frame is
        /// larger than its content rect by the title bar.
        /// </summary>
        public NSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation) : this()
        {
            Frame = contentRect;
            StyleMask = aStyle;
        }

        protected internal NSWindow(IntPtr handle) : base(handle)
        {
            Remember(this);
        }

        protected internal NSWindow(NativeHandle handle) : base(handle)
        {
            Remember(this);
        }

        public NSWindow(NSCoder coder) : base(coder)
        {
            Remember(this);
        }

        static void Remember(NSWindow window)
        {
            lock (_windows)
            {
                _windows.RemoveAll(w => !w.TryGetTarget(out _));
                _windows.Add(new WeakReference<NSWindow>(window));
            }
        }

        internal static NSWindow[] All()
        {
            lock (_windows)
            {
                return _windows.Select(w => w.TryGetTarget(out var window) ? window : null).Where(w => w != null).ToArray();
            }
        }

        public string Title { get; set; } = string.Empty;

        public CGRect Frame { get; private set; }

        public CGRect ContentLayoutRect => new CGRect(CGPoint.Empty, Frame.Size);

        public CGSize MinSize { get; set; }

        public CGSize MaxSize { get; set; } = new CGSize(float.MaxValue, float.MaxValue);

        public NSWindowLevel Level { get; set; }

        public NSWindowStyle StyleMask { get; set; } = NSWindowStyle.Titled | NSWindowStyle.Closable;

        public NSWindowTitleVisibility TitleVisibility { get; set; }

        public NSWindowCollectionBehavior CollectionBehavior { get; set; }

        public NSColor BackgroundColor { get; set; }

        public bool IsOpaque { get; set; } = true;

        public NFloat AlphaValue { get; set; } = 1;

        public bool IgnoresMouseEvents { get; set; }

        public bool FloatingPanel { get; set; }

        public bool IsVisible { get; private set; }

        bool IsKeyWindow { get; set; }

        public bool IsMiniaturized { get; private set; }

        public INSWindowDelegate Delegate { get; set; }

        public NSWindowController WindowController { get; internal set; }

        public virtual bool CanBecomeKeyWindow => true;

        public virtual bool CanBecomeMainWindow => true;

        public NSView ContentView
        {
            get => _contentView ??= Contain(new NSView(ContentLayoutRect));
            set
            {
                _contentView?.SetWindow(null);
                _contentView = Contain(value);
            }
        }

        NSView Contain(NSView view)
        {
            view?.SetWindow(this);
            return view;
        }

        public NSViewController ContentViewController
        {
            get => _contentViewController;
            set
            {
                _contentViewController = value;
                ContentView = value?.View;
            }
        }

        /// <summary>
        /// Ignores display and sends the move notice on every call; AppKit sends it only when the
        /// origin changes, and sends a resize notice when the size changes.
        /// </summary>
        public void SetFrame(CGRect frameRect, bool display)
        {
            Frame = frameRect;
            Notify("windowDidMove:", d => d.DidMove(new NSNotification(this)));
        }

        /// <summary>
        /// Sets the frame's own size; AppKit sets the size of the content area, leaving the frame
        /// larger by any title bar.
        /// </summary>
        public void SetContentSize(CGSize size)
        {
            Frame = new CGRect(Frame.Location, size);
        }

        public void Center()
        {
            var screen = NSScreen.MainScreen.VisibleFrame;
            Frame = new CGRect(screen.X + (screen.Width - Frame.Width) / 2, screen.Y + (screen.Height - Frame.Height) / 2, Frame.Width, Frame.Height);
        }

        public CGPoint ConvertBaseToScreen(CGPoint aPoint) => new CGPoint(aPoint.X + Frame.X, aPoint.Y + Frame.Y);

        /// <summary>
        /// Makes a button for any kind asked, unlike AppKit, which gives null when the window has
        /// no such button.
        /// </summary>
        public NSButton StandardWindowButton(NSWindowButton b)
        {
            if (!_buttons.TryGetValue(b, out var button))
            {
                _buttons[b] = button = new NSButton();
            }
            return button;
        }

        public virtual void BecomeKeyWindow()
        {
        }

        /// <summary>
        /// Always reports success and records nothing, whereas AppKit gives false when the
        /// responder refuses.
        /// </summary>
        public bool MakeFirstResponder(NSResponder aResponder) => true;

        public void MakeKeyAndOrderFront(NSObject sender)
        {
            OrderFront(sender);
            if (CanBecomeKeyWindow && !IsKeyWindow)
            {
                IsKeyWindow = true;
                BecomeKeyWindow();
            }
        }

        public void OrderFront(NSObject sender)
        {
            if (IsVisible || _appearing)
            {
                return;
            }
            // a view controller that orders its window front while it appears does not start the appearing again
            _appearing = true;
            try
            {
                ContentViewController?.ViewWillAppear();
                IsVisible = true;
            }
            finally
            {
                _appearing = false;
            }
            ContentViewController?.ViewDidAppear();
        }

        bool _appearing;

        internal bool Appearing => _appearing;

        public void OrderFrontRegardless() => OrderFront(null);

        /// <summary>
        /// Orders the window front; AppKit puts it behind the other windows.
        /// </summary>
        public void OrderBack(NSObject sender) => OrderFront(sender);

        public void OrderOut(NSObject sender)
        {
            if (!IsVisible)
            {
                return;
            }
            ContentViewController?.ViewWillDisappear();
            IsVisible = false;
            IsKeyWindow = false;
            ContentViewController?.ViewDidDisappear();
        }

        public void PerformClose(NSObject sender)
        {
            var shouldClose = Delegate is NSWindowDelegate d ? d.WindowShouldClose(this) : ExportedMethods.Send(Delegate, "windowShouldClose:", this) as bool? ?? true;
            if (shouldClose)
            {
                Close();
            }
        }

        public void Close()
        {
            Notify("windowWillClose:", d => d.WillClose(new NSNotification(this)));
            OrderOut(this);
        }

        public void Miniaturize(NSObject sender)
        {
            Notify("windowWillMiniaturize:", d => d.WillMiniaturize(new NSNotification(this)));
            IsMiniaturized = true;
        }

        public void Deminiaturize(NSObject sender)
        {
            IsMiniaturized = false;
            Notify("windowDidDeminiaturize:", d => d.DidDeminiaturize(new NSNotification(this)));
        }

        public void PerformWindowDrag(NSEvent theEvent)
        {
        }

        public void DisableCursorRects()
        {
        }

        public void EnableCursorRects()
        {
        }

        public void ResetCursorRects()
        {
        }

        // A delegate that is no NSWindowDelegate (a window controller, say) answers the messages it exports.
        void Notify(string selector, Action<NSWindowDelegate> call)
        {
            if (Delegate is NSWindowDelegate d)
            {
                call(d);
            }
            else
            {
                ExportedMethods.Send(Delegate, selector, new NSNotification(this));
            }
        }
    }

    public class NSPanel : NSWindow
    {
    }

    public class NSSavePanel : NSPanel
    {
        const nint Cancel = 0;

        public NSView AccessoryView { get; set; }

        public string[] AllowedFileTypes { get; set; }

        public bool AllowsOtherFileTypes { get; set; }

        public bool CanCreateDirectories { get; set; }

        public string Message { get; set; }

        public string Prompt { get; set; }

        public string NameFieldStringValue { get; set; }

        public NSUrl Url => null;

        public string Filename => Url?.Path;

        /// <summary>
        /// Returns Cancel without showing anything, while AppKit runs the panel until the user
        /// answers.
        /// </summary>
        public nint RunModal() => Cancel;

        public void BeginSheet(NSWindow window, Action<nint> resultHandler)
        {
            BeginInvokeOnMainThread(() => resultHandler(Cancel));
        }
    }

    public class NSOpenPanel : NSSavePanel
    {
        public bool CanChooseFiles { get; set; } = true;

        public bool CanChooseDirectories { get; set; }

        public bool AllowsMultipleSelection { get; set; }
    }

    public class NSWindowController : NSResponder
    {
        NSWindow _window;
        bool _windowLoaded;

        public NSWindowController()
        {
        }

        /// <summary>
        /// The nib name is ignored; AppKit loads the window from that nib on first use.
        /// </summary>
        public NSWindowController(string windowNibName)
        {
        }

        protected internal NSWindowController(IntPtr handle) : base(handle)
        {
        }

        protected internal NSWindowController(NativeHandle handle) : base(handle)
        {
        }

        public NSWindowController(NSCoder coder) : base(coder)
        {
        }

        public bool IsWindowLoaded => _windowLoaded;

        // The window of a nib that the stand-in does not have is a plain window.
        public NSWindow Window
        {
            get
            {
                if (!_windowLoaded)
                {
                    _windowLoaded = true;
                    if (_window == null)
                    {
                        SetWindowFromNib(new NSWindow());
                    }
                    WindowDidLoad();
                }
                return _window;
            }
            set
            {
                _windowLoaded = true;
                SetWindowFromNib(value);
            }
        }

        internal void SetWindowFromNib(NSWindow window)
        {
            _window = window;
            if (window != null)
            {
                window.WindowController = this;
            }
        }

        public NSViewController ContentViewController
        {
            get => (_window ?? Window)?.ContentViewController;
            set => (_window ?? Window).ContentViewController = value;
        }

        public virtual void WindowDidLoad()
        {
        }

        public virtual void ShowWindow(NSObject sender)
        {
            Window.MakeKeyAndOrderFront(sender);
        }

        public virtual void Close()
        {
            _window?.Close();
        }
    }

    public class NSScreen : NSObject
    {
        NSScreen(CGRect frame)
        {
            Frame = frame;
        }

        /// <summary>
        /// A fixed screen size, where AppKit reports the real display.
        /// </summary>
        public static NSScreen MainScreen { get; } = new NSScreen(new CGRect(0, 0, 1920, 1080));

        public static NSScreen[] Screens => new[] { MainScreen };

        public CGRect Frame { get; }

        public CGRect VisibleFrame => new CGRect(Frame.X, Frame.Y, Frame.Width, Frame.Height - 25);

        /// <summary>
        /// Fixed at 1; AppKit gives the display's own scale factor.
        /// </summary>
        public NFloat BackingScaleFactor => 1;
    }
}
