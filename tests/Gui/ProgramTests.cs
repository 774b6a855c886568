using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using GuiMac;
using Shared;
using Tests.Support;
using Xunit;

namespace Tests.Gui
{
    /// <summary>
    /// The program as it starts (NSApplication.Main on the macOS stand-in: the AppDelegate of the Main storyboard,
    /// DidFinishLaunching) and its main window, built as AppDelegate.LoginSucceeded builds it once the sign-in gave a session,
    /// whose handlers hand a job to its controller (toolbar button -> State -> reader or word prediction, OCR -> reader).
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

        // The toolbar's play button reads the text of the program in focus, as the desktop integration announced it;
        // with no text there the reader says so and the GUI shows its info popup.
        [Theory]
        [InlineData("Hej verden.", true)]
        [InlineData(" ", false)]
        public async Task PlayButton_ReadsTheTextInFocus_OrShowsTheInfoPopup(string text, bool reads)
        {
            var main = await MainWindow();
            var reader = Reader(main);
            var started = 0;
            EventHandler count = (s, e) => started++;
            reader.Started += count;
            try
            {
                // What DesktopController raises when a program with this text gets the focus
                ((EventHandler<IText>)Field(Field(main, "_desktopI"), "ContextChanged"))(main, new SimpleText("da-DK", text));
                await Click(main, BName.ReadSpeedSetting);

                Assert.Equal(reads, started > 0);
                Assert.Equal(!reads, Shown<InfoPopupViewController>() != null);
            }
            finally
            {
                Shown<InfoPopupViewController>()?.OrderOut(null);
                reader.Started -= count;
                reader.Command(this, ReaderCommands.Stop);
            }
        }

        // The prediction button switches word prediction on and off through State: its window shows and goes.
        [Fact]
        public async Task PredictionButton_ShowsAndHidesThePredictionWindow()
        {
            var main = await MainWindow();

            await Click(main, BName.WordPrediction);
            Assert.NotNull(Shown<WordPredictionViewController>());

            await Click(main, BName.WordPrediction);
            Assert.Null(Shown<WordPredictionViewController>());
        }

        // An image goes to OCR (the stand-in server's); the text found comes back to the GUI, which hands it to the reader.
        [Fact]
        public async Task StartOCR_HandsTheTextOfTheImageToTheReader()
        {
            var main = await MainWindow();
            var reader = Reader(main);
            var input = Path.GetTempFileName() + ".PNG";
            File.Copy(Path.Combine(_server.Root, "tests", "Ocr", "hej.png"), input);
            var read = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            var started = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler<IText> request = (s, text) => read.TrySetResult(text.Text(text.Document.Start, text.Document.End));
            EventHandler start = (s, e) => started.TrySetResult(true);
            main.TextRequest += request;
            reader.Started += start;
            try
            {
                main.SendStartOCR(main, new OCRProcessSettings
                {
                    Language = "Danish",
                    InputFile = input,
                    OutputFormat = "CDORD",
                    OutputFile = Path.GetTempFileName(),
                    Mode = OCRProcessingModes.ImageReader,
                    PDFFormat = "",
                    ScreenRect = new System.Drawing.RectangleF(0, 0, 400, 100),
                    WindowScale = 1
                });

                Assert.Equal("Hej verden", (await read.Task.WaitAsync(Wait)).Trim());
                await started.Task.WaitAsync(Wait);
            }
            finally
            {
                main.TextRequest -= request;
                reader.Started -= start;
                reader.Command(this, ReaderCommands.Stop);
            }
        }

        // A toolbar button as ViewController made it; a click runs its action (ButtonPush) to its end.
        static Task Click(ViewController main, BName id)
        {
            var button = (Button)typeof(ViewController).GetMethod("GetButtonById", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, new object[] { id });
            return AsyncVoid.Run(() => button.PerformClick(null)).WaitAsync(Wait);
        }

        static IReader Reader(ViewController main)
        {
            return (IReader)Field(Field(main, "_core"), "_reader");
        }

        static object Field(object owner, string name)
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
