using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using GuiMac;
using Shared;
using Tests.Support;

namespace Tests.Gui
{
    /// <summary>
    /// The program as it starts (NSApplication.Main on the macOS stand-in: the AppDelegate of the Main storyboard,
    /// DidFinishLaunching) and its main window, built as AppDelegate.LoginSucceeded builds it once the sign-in gave a
    /// session. One program a test run, shared by the GUI tests (all in the "Online server" collection).
    /// </summary>
    static class RunningProgram
    {
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);
        static readonly SemaphoreSlim Once = new SemaphoreSlim(1);
        static AppDelegate _started;
        static ViewController _main;

        /// <summary>The sign-in and main windows shown when the program had started (before any sign-in).</summary>
        public static NSWindow SignInAtStart { get; private set; }
        public static NSWindow MainAtStart { get; private set; }

        // Runs the program until nobody answers it any more: it stops at the sign-in window.
        public static AppDelegate Start()
        {
            lock (Once)
            {
                if (_started == null)
                {
                    NSApplication.IdleTime = TimeSpan.FromSeconds(5);
                    NSApplication.Main(new string[0]);
                    _started = (AppDelegate)NSApplication.SharedApplication.Delegate;
                    SignInAtStart = Shown<GuiMac.RENMEMEXDialog.RENMEMEXViewController>();
                    MainAtStart = Shown<ViewController>();
                }
                return _started;
            }
        }

        public static NSWindow Shown<T>()
        {
            return NSApplication.SharedApplication.Windows.FirstOrDefault(w => w.IsVisible && w.ContentViewController is T);
        }

        public static async Task<ViewController> MainWindow(OnlineServer server)
        {
            await Once.WaitAsync();
            try
            {
                if (_main == null)
                {
                    var app = Start();
                    await server.SignIn(app.ResourceManager);
                    var loginSucceeded = typeof(AppDelegate).GetMethod("LoginSucceeded", BindingFlags.Instance | BindingFlags.NonPublic);
                    await AsyncVoid.Run(() => loginSucceeded.Invoke(app, new object[] { app, EventArgs.Empty })).WaitAsync(Wait);
                    _main = (ViewController)Shown<ViewController>()?.ContentViewController;
                }
                return _main;
            }
            finally
            {
                Once.Release();
            }
        }

        // A toolbar button as ViewController made it; a click runs its action (ButtonPush) to its end.
        public static Task Click(ViewController main, BName id)
        {
            return Click(Button(main, id));
        }

        public static Button Button(ViewController main, BName id)
        {
            return (Button)typeof(ViewController).GetMethod("GetButtonById", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, new object[] { id });
        }

        // A click on a control runs its handlers (Activated, its action) to their end, async void ones included.
        public static Task Click(NSControl control)
        {
            return AsyncVoid.Run(() => control.PerformClick(null)).WaitAsync(Wait);
        }

        // What the image reader hands the main window to read a file aloud by OCR
        public static OCRProcessSettings ImageReaderOcr(string input)
        {
            return new OCRProcessSettings
            {
                Language = "Danish",
                InputFile = input,
                OutputFormat = "CDORD",
                OutputFile = System.IO.Path.GetTempFileName(),
                Mode = OCRProcessingModes.ImageReader,
                PDFFormat = "",
                ScreenRect = new System.Drawing.RectangleF(0, 0, 400, 100),
                WindowScale = 1
            };
        }

        // An outlet (or other property) of a controller, as its code reads it
        public static T Outlet<T>(object owner, string name)
        {
            return (T)owner.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
        }

        // What DesktopController raises when a program with this text gets the focus
        public static void Focus(ViewController main, IText text)
        {
            ((EventHandler<IText>)Field(Field(main, "_desktopI"), "ContextChanged"))(main, text);
        }

        public static IReader Reader(ViewController main)
        {
            return (IReader)Field(Field(main, "_core"), "_reader");
        }

        public static object Field(object owner, string name)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                {
                    return field.GetValue(owner);
                }
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }
    }

    /// <summary>Runs an async void method and hands back its end, or the exception it ends with (its callbacks run one after the other).</summary>
    sealed class AsyncVoid : SynchronizationContext
    {
        readonly TaskCompletionSource<bool> _done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        readonly object _lock = new object();
        Task _tail = Task.CompletedTask;
        int _running;

        public static Task Run(Action start)
        {
            var context = new AsyncVoid();
            // the start counts as an operation, so that a click whose handlers start no async void method ends too
            context.Post(_ =>
            {
                context.OperationStarted();
                try
                {
                    start();
                }
                finally
                {
                    context.OperationCompleted();
                }
            }, null);
            return context._done.Task;
        }

        public override void OperationStarted() => Interlocked.Increment(ref _running);

        public override void OperationCompleted()
        {
            if (Interlocked.Decrement(ref _running) == 0)
            {
                Post(_ => _done.TrySetResult(true), null);
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_lock)
            {
                _tail = _tail.ContinueWith(_ =>
                {
                    SetSynchronizationContext(this);
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        _done.TrySetException(e is TargetInvocationException t ? t.InnerException : e);
                    }
                    finally
                    {
                        SetSynchronizationContext(null);
                    }
                }, TaskScheduler.Default);
            }
        }

        public override void Send(SendOrPostCallback d, object state) => d(state);

        public override SynchronizationContext CreateCopy() => this;
    }
}
