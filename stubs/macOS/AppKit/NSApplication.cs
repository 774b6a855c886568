// Stand-in (macOS frameworks): AppKit.NSApplication, the running application, headless. Main loads the
// application scene of the main storyboard that Info.plist names (NSMainStoryboardFile), or, without one, makes the
// class registered as "AppDelegate"; it calls the delegate's DidFinishLaunching and then runs the main thread's loop
// (the queue behind InvokeOnMainThread, DispatchQueue.MainQueue and the await continuations) until Terminate, which
// calls WillTerminate. Modal sessions return at once (nobody can answer them): windows are never on a screen.
// Nobody can answer a window either: when the loop has had nothing to do for IdleTime, the application names on
// standard error the windows left waiting and terminates, as a user quitting it would.
using System;
using System.IO;
using System.Linq;
using Foundation;

namespace AppKit
{
    public enum NSApplicationActivationPolicy : long
    {
        Regular = 0,
        Accessory = 1
    }

    public class NSApplication : NSResponder
    {
        const nint ModalResponseAbort = -1001;

        static NSApplication _shared;
        bool _terminated;

        NSApplication()
        {
        }

        public static NSApplication SharedApplication => _shared ??= new NSApplication();

        public NSApplicationDelegate Delegate { get; set; }

        public NSApplicationActivationPolicy ActivationPolicy { get; set; }

        public NSWindow[] Windows => NSWindow.All();

        public static void Init()
        {
            _ = SharedApplication;
        }

        public static TimeSpan IdleTime { get; set; } = TimeSpan.FromSeconds(30);

        public static void Main(string[] args)
        {
            var app = SharedApplication;
            app._terminated = false;
            MainThread.Run(() =>
            {
                if (app.Delegate == null)
                {
                    app.Delegate = LoadDelegate();
                }
                app.Delegate?.DidFinishLaunching(new NSNotification(app));
            }, IdleTime, () =>
            {
                foreach (var window in NSWindow.All().Where(w => w.IsVisible))
                {
                    Console.Error.WriteLine($"macOS stand-in: window {window.ContentViewController?.GetType().Name ?? window.GetType().Name} \"{window.Title}\" waits for a user");
                }
                Console.Error.WriteLine($"macOS stand-in: nothing happened for {IdleTime.TotalSeconds} s, nobody can answer: the application terminates");
                app.Terminate(app);
            });
        }

        static NSApplicationDelegate LoadDelegate()
        {
            var storyboard = NSBundle.MainBundle.InfoDictionary["NSMainStoryboardFile"]?.ToString();
            if (!string.IsNullOrEmpty(storyboard) && File.Exists(NSStoryboard.PathOf(storyboard, NSBundle.MainBundle)))
            {
                var fromStoryboard = NSStoryboard.FromName(storyboard, null).InstantiateApplicationScene();
                if (fromStoryboard != null)
                {
                    return fromStoryboard;
                }
            }
            var type = NibLoader.FindClass("AppDelegate");
            return type == null ? null : (NSApplicationDelegate)NibLoader.Create(type);
        }

        public void Terminate(NSObject sender)
        {
            if (_terminated)
            {
                return;
            }
            _terminated = true;
            Delegate?.WillTerminate(new NSNotification(this));
            MainThread.Quit();
        }

        public void ActivateIgnoringOtherApps(bool flag)
        {
        }

        public nint RunModalForWindow(NSWindow window)
        {
            window.MakeKeyAndOrderFront(this);
            return ModalResponseAbort;
        }

        public void StopModal()
        {
        }

        public void StopModalWithCode(nint returnCode)
        {
        }

        public void AbortModal()
        {
        }
    }

    public class NSApplicationDelegate : NSObject
    {
        public NSApplicationDelegate()
        {
        }

        protected NSApplicationDelegate(NSObjectFlag t) : base(t)
        {
        }

        protected internal NSApplicationDelegate(IntPtr handle) : base(handle)
        {
        }

        public virtual void DidFinishLaunching(NSNotification notification)
        {
        }

        public virtual void WillTerminate(NSNotification notification)
        {
        }

        public virtual void WillHide(NSNotification notification)
        {
        }

        public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) => false;

        public virtual bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows) => true;
    }

    // The applications running on this machine as far as the stand-in sees them: this one.
    public class NSRunningApplication : NSObject
    {
        static readonly NSRunningApplication _current = new NSRunningApplication(NSBundle.MainBundle.BundleIdentifier);

        NSRunningApplication(string bundleIdentifier)
        {
            BundleIdentifier = bundleIdentifier;
        }

        public string BundleIdentifier { get; }

        public int ProcessIdentifier => Environment.ProcessId;

        public static NSRunningApplication[] GetRunningApplications(string bundleIdentifier)
        {
            return bundleIdentifier == _current.BundleIdentifier ? new[] { _current } : new NSRunningApplication[0];
        }
    }

    [Flags]
    public enum NSWorkspaceLaunchOptions : ulong
    {
        Default = 0x00010000
    }

    public class NSWorkspaceApplicationEventArgs : NSNotificationEventArgs
    {
        NSWorkspaceApplicationEventArgs(NSNotification notification, NSRunningApplication application) : base(notification)
        {
            Application = application;
        }

        public NSRunningApplication Application { get; }
    }

    // The workspace has no other applications and no browser: opening a URL or a file is accepted and goes nowhere,
    // and no other application ever becomes active.
    public class NSWorkspace : NSObject
    {
        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        public bool OpenUrl(NSUrl url) => true;

        public bool OpenUrls(NSUrl[] urls, string bundleIdentifier, NSWorkspaceLaunchOptions options, NSAppleEventDescriptor descriptor) => true;

        public static class Notifications
        {
            public static NSObject ObserveDidActivateApplication(EventHandler<NSWorkspaceApplicationEventArgs> handler) => new NSObject();
        }
    }
}
