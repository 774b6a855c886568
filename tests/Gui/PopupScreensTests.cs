using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using AppKit;
using GuiMac;
using Shared;
using Tests.Support;
using Tests.TranslateTests;
using Xunit;
using static Tests.Gui.RunningProgram;

namespace Tests.Gui
{
    /// <summary>
    /// Screens the main window's toolbar opens from the storyboard (their outlets and actions connected): the reading
    /// settings popup, whose switches go to the reader through the profile, and the speech to text window, whose
    /// recording goes to the stand-in server and comes back as text at the caret of the text in focus.
    /// </summary>
    [Collection("Online server")]
    public class PopupScreensTests
    {
        readonly OnlineServer _server;

        public PopupScreensTests(OnlineServer server)
        {
            _server = server;
        }

        Task<ViewController> MainWindow() => RunningProgram.MainWindow(_server);

        static async Task<NSWindow> Until(Func<NSWindow> shown, TimeSpan? wait = null)
        {
            var end = DateTime.UtcNow + (wait ?? RunningProgram.Wait);
            while (shown() == null && DateTime.UtcNow < end)
            {
                await Task.Delay(50);
            }
            return shown();
        }

        // A switch of the popup goes to the reader as the profile's reader configuration.
        [Fact]
        public async Task TTSSettingsButton_OpensThePopup_WhoseSwitchReachesTheReader()
        {
            var main = await MainWindow();
            var reader = RunningProgram.Reader(main);
            var sentence = main.GetReaderConfig.Reading.Sentence;
            // The reader holds the GUI's configuration object; another one shows whether the switch's reaches it.
            reader.ReaderConfigChanged(this, new ReaderConfig());

            await Click(main, BName.TTSSettings);
            var popup = Shown<TTSSettingsViewController>();
            try
            {
                Assert.NotNull(popup);
                Outlet<NSSwitch>(popup.ContentViewController, "ReadSentenceSwitch").PerformClick(null);

                var config = (ReaderConfig)Field(reader, "_readerConfig");
                Assert.Same(main.GetReaderConfig, config);
                Assert.Equal(!sentence, config.Reading.Sentence);
                Assert.Equal(!sentence, config.Writing.Sentence);

                Outlet<NSSwitch>(popup.ContentViewController, "ReadSentenceSwitch").PerformClick(null);
                Assert.Equal(sentence, config.Reading.Sentence);
            }
            finally
            {
                popup?.OrderOut(null);
                reader.ReaderConfigChanged(this, main.GetReaderConfig);
            }
        }

        /// <summary>Spoken words in a WAV file (espeak-ng says them), for the stand-in's microphone to hear.</summary>
        static string Spoken(string words)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
            var start = new ProcessStartInfo("espeak-ng") { RedirectStandardError = true };
            foreach (var argument in new[] { "-v", "en-us", "-w", file, words })
            {
                start.ArgumentList.Add(argument);
            }
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
            }
            return file;
        }

        // Record, then Stop: the recording (past the timer's first tick, as the timeout is read) goes to the server,
        // and the words heard come back at the caret. The stand-in server recognizes English only, so the speech to
        // text hears the language of an English profile.
        [Fact]
        public async Task SpeechToTextButton_OpensTheWindow_WhoseRecordingIsInsertedAtTheCaret()
        {
            var main = await MainWindow();
            var stt = (SpeechToText.SpeechToText)Field(main, "_speechToText");
            var language = (string)Field(stt, "_profileLanguage");
            var field = new Field("Notes: ", 7);
            var wav = Spoken("hello world");
            var ended = new TaskCompletionSource<SpeechToTextState>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler<SpeechToTextState> state = (s, e) =>
            {
                if (e != SpeechToTextState.Processing)
                {
                    ended.TrySetResult(e);
                }
            };
            stt.SpeechToTextStateChanged += state;
            Environment.SetEnvironmentVariable("MICROPHONE_WAV", wav);
            stt.ProfileLanguageChanged(this, "en-US");
            NSWindow window = null;
            try
            {
                Focus(main, field);
                await Click(main, BName.SpeechToText);
                window = await Until(Shown<SpeechToTextViewController>);
                Assert.NotNull(window);
                var controller = window.ContentViewController;

                Outlet<NSButton>(controller, "SpeechToTextButton").PerformClick(null);
                await Task.Delay(300);
                Assert.False(Outlet<NSButton>(controller, "SpeechToTextStopButton").Hidden);
                Outlet<NSButton>(controller, "SpeechToTextStopButton").PerformClick(null);

                Assert.Equal(SpeechToTextState.Stopped, await ended.Task.WaitAsync(RunningProgram.Wait));
                Assert.StartsWith("Notes: ", field.Value);
                Assert.True(field.Value.Trim().Length > "Notes:".Length);
                Assert.Equal(field.Value.Length, field.Caret);
            }
            finally
            {
                stt.SpeechToTextStateChanged -= state;
                stt.ProfileLanguageChanged(this, language);
                Environment.SetEnvironmentVariable("MICROPHONE_WAV", null);
                File.Delete(wav);
                if (window != null)
                {
                    await Click(main, BName.SpeechToText);
                }
            }
        }

        // The button follows whether the text in focus takes speech to text: a text with a caret does. Inactive, a
        // click on it does nothing.
        [Fact]
        public async Task SpeechToTextButton_IsActiveForATextWithACaret_InactiveItsClickDoesNothing()
        {
            var main = await MainWindow();
            var button = Button(main, BName.SpeechToText);

            Focus(main, new SimpleText("da-DK", "Hej verden."));
            Assert.False((bool)Field(button, "_active"));
            await Click(button);
            Assert.Null(await Until(Shown<SpeechToTextViewController>, TimeSpan.FromSeconds(3)));

            Focus(main, new Field("Hej verden.", 3));
            Assert.True((bool)Field(button, "_active"));
        }
    }
}
