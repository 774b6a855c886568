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
using static Tests.Gui.RunningProgram;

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
        readonly OnlineServer _server;

        public ProgramTests(OnlineServer server)
        {
            _server = server;
        }

        Task<ViewController> MainWindow() => RunningProgram.MainWindow(_server);

        [Fact]
        public void DidFinishLaunching_WithoutAStoredLicenceKey_GoesOnToSignIn()
        {
            var rm = _server.NewResourceManager();
            rm.SaveLicenseKey("");
            rm.SetRememberMe(false);

            var app = RunningProgram.Start();

            Assert.Equal("", app.ResourceManager.GetLicenseKey());
            Assert.NotNull(RunningProgram.SignInAtStart);
            Assert.Null(RunningProgram.MainAtStart);
        }

        [Fact]
        public async Task LoginSucceeded_ShowsTheMainWindow()
        {
            var main = await MainWindow();

            Assert.NotNull(main);
            Assert.Null(Shown<GuiMac.RENMEMEXDialog.RENMEMEXViewController>());
        }

        // The toolbar State lays out is the one the Mac ViewController declares: its buttons stand in the main view,
        // but for speech to text and grammar, which the stand-in sign-in grants no access to.
        [Fact]
        public async Task MainView_HoldsTheToolbarButtons()
        {
            var main = await MainWindow();

            var shown = main.View.Subviews.OfType<Button>().Select(b => b.Id).ToList();

            Assert.Equal(new[] { BName.CdordMenu, BName.More, BName.ProfileOpen, BName.ProfileSettings, BName.ReadSpeedSetting, BName.Speed,
                BName.WordPrediction, BName.BtnPredictionLowercase, BName.TTSSettings, BName.Support, BName.Minimized }, shown);

            // A new layout, as a profile change gives it, lays out its own buttons (the others keep no width).
            var layout = (Layout)Field(main, "_layout");
            var full = layout.ButtonsProfileFull;
            try
            {
                layout.ButtonsProfileFull = full.Where(id => id != BName.Support).ToList();
                main.GuiLayoutChanged(this, layout);
                var laidOut = main.View.Subviews.OfType<Button>().Where(b => b.Frame.Width > 0).Select(b => b.Id).ToList();

                Assert.DoesNotContain(BName.Support, laidOut);
                Assert.Contains(BName.ReadSpeedSetting, laidOut);
            }
            finally
            {
                layout.ButtonsProfileFull = full;
                main.GuiLayoutChanged(this, layout);
            }
        }

        // The toolbar's play button reads the text of the program in focus, as the desktop integration announced it;
        // with no text there the reader says so and the GUI shows its info popup, and the next click reads again.
        [Fact]
        public async Task PlayButton_WithNoTextShowsTheInfoPopup_ThenReadsTheTextInFocus()
        {
            var main = await MainWindow();
            var reader = RunningProgram.Reader(main);
            var started = 0;
            EventHandler count = (s, e) => started++;
            reader.Started += count;
            try
            {
                Focus(main, new SimpleText("da-DK", " "));
                await Click(main, BName.ReadSpeedSetting);

                Assert.Equal(0, started);
                Assert.NotNull(Shown<InfoPopupViewController>());
                Shown<InfoPopupViewController>().OrderOut(null);

                Focus(main, new SimpleText("da-DK", "Hej verden."));
                await Click(main, BName.ReadSpeedSetting);

                Assert.True(started > 0);
                Assert.Null(Shown<InfoPopupViewController>());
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
            var reader = RunningProgram.Reader(main);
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
                main.SendStartOCR(main, ImageReaderOcr(input));

                Assert.Equal("Hej verden", (await read.Task.WaitAsync(RunningProgram.Wait)).Trim());
                await started.Task.WaitAsync(RunningProgram.Wait);
            }
            finally
            {
                main.TextRequest -= request;
                reader.Started -= start;
                reader.Command(this, ReaderCommands.Stop);
            }
        }
    }
}
