using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using GuiMac;
using Tests.Support;
using Xunit;

namespace Tests.Gui
{
    /// <summary>
    /// The program as it starts (NSApplication.Main on the macOS stand-in: the AppDelegate of the Main storyboard,
    /// DidFinishLaunching) and its main window, built as AppDelegate.LoginSucceeded builds it once the sign-in gave a session.
    /// </summary>
    [Collection("Online server")]
    public class ProgramTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);
        static readonly SemaphoreSlim Once = new SemaphoreSlim(1);
        static AppDelegate _started;
        static NSWindow _signInAtStart, _mainAtStart;
        static ViewController _main;

        readonly OnlineServer _server;

        public ProgramTests(OnlineServer server)
        {
            _server = server;
        }

        // Runs the program until nobody answers it any more: it stops at the sign-in window.
        static AppDelegate Start()
        {
            lock (Once)
            {
                if (_started == null)
                {
                    NSApplication.IdleTime = TimeSpan.FromSeconds(5);
                    NSApplication.Main(new string[0]);
                    _started = (AppDelegate)NSApplication.SharedApplication.Delegate;
                    _signInAtStart = Shown<GuiMac.RENMEMEXDialog.RENMEMEXViewController>();
                    _mainAtStart = Shown<ViewController>();
                }
                return _started;
            }
        }

        static NSWindow Shown<T>()
        {
            return NSApplication.SharedApplication.Windows.FirstOrDefault(w => w.IsVisible && w.ContentViewController is T);
        }

        async Task<ViewController> MainWindow()
        {
            await Once.WaitAsync();
            try
            {
                if (_main == null)
                {
                    var app = Start();
                    await _server.SignIn(app.ResourceManager);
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

        [Fact]
        public void DidFinishLaunching_WithoutAStoredLicenceKey_GoesOnToSignIn()
        {
            var rm = _server.NewResourceManager();
            rm.SaveLicenseKey("");
            rm.SetRememberMe(false);

            var app = Start();

            Assert.Equal("", app.ResourceManager.GetLicenseKey());
            Assert.NotNull(_signInAtStart);
            Assert.Null(_mainAtStart);
        }

        [Fact]
        public async Task LoginSucceeded_ShowsTheMainWindow()
        {
            var main = await MainWindow();

            Assert.NotNull(main);
            Assert.Null(Shown<GuiMac.RENMEMEXDialog.RENMEMEXViewController>());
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
            context.Post(_ => start(), null);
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
