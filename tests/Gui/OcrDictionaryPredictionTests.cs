using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AppKit;
using DesktopIntegration;
using GuiMac;
using Profiles;
using Shared;
using Tests.Support;
using Xunit;
using static Tests.Gui.RunningProgram;

namespace Tests.Gui
{
    /// <summary>
    /// The main window's OCR cancelled from its progress sheet, a word chosen in the prediction window for a program
    /// without accessibility, a digit typed there, and the dictionary window of the profile's language.
    /// </summary>
    [Collection("Online server")]
    public class OcrDictionaryPredictionTests
    {
        const int Pages = 250;
        const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;
        static string _manyPages;
        readonly OnlineServer _server;

        public OcrDictionaryPredictionTests(OnlineServer server)
        {
            _server = server;
        }

        // A many-page OCR runs on the server while the client polls it; Cancel asks first: "No" (the first button)
        // lets it finish with its text, "Yes" ends it as cancelled, its files deleted.
        [Theory]
        [InlineData(NSAlertButtonReturn.First)]
        [InlineData(NSAlertButtonReturn.Second)]
        public async Task CancelOCR_AnsweredNoFinishesWithText_AnsweredYesEndsCancelled(NSAlertButtonReturn answer)
        {
            var main = await RunningProgram.MainWindow(_server);
            var reader = RunningProgram.Reader(main);
            var ocr = (IOCRController)Field(Field(main, "_core"), "_ocrController");
            var progress = (ProgressViewController)Field(main, "_progressViewController");
            var input = Path.GetTempFileName() + ".pdf";
            File.Copy(_manyPages ??= MakeManyPages(_server.Root), input);
            var settings = ImageReaderOcr(input);
            var running = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var finished = new TaskCompletionSource<OCR_DTO>(TaskCreationOptions.RunContinuationsAsynchronously);
            var read = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler<int> step = (s, percent) => { if (percent < 100) running.TrySetResult(true); };
            EventHandler<OCR_DTO> end = (s, result) => finished.TrySetResult(result);
            EventHandler<IText> request = (s, text) => read.TrySetResult(text.Text(text.Document.Start, text.Document.End));
            ocr.Progress += step;
            ocr.Finish += end;
            main.TextRequest += request;
            NSAlert.Answer = answer;
            try
            {
                main.SendStartOCR(main, settings);
                await running.Task.WaitAsync(Wait);
                // Its handlers are synchronous: the click has run them when it returns.
                Outlet<NSControl>(progress, "CancelButton").PerformClick(null);
                var result = await finished.Task.WaitAsync(Wait);

                if (answer == NSAlertButtonReturn.First)
                {
                    Assert.Equal(ProcessStatus.Completed, result.Status);
                    Assert.Equal(Pages, Regex.Matches(await read.Task.WaitAsync(Wait), "Hej verden").Count);
                }
                else
                {
                    Assert.Equal(ProcessStatus.Cancelled, result.Status);
                    Assert.False(File.Exists(settings.OutputFile));
                    Assert.False(read.Task.IsCompleted);
                }
            }
            finally
            {
                NSAlert.Answer = NSAlertButtonReturn.First;
                ocr.Progress -= step;
                ocr.Finish -= end;
                main.TextRequest -= request;
                reader.Command(this, ReaderCommands.Stop);
            }
        }

        // Runs the test while a program that Accessibility can't read has the focus (as macOS tells when it is
        // activated): the program knows its text from the keys typed there.
        static async Task InEditor(ViewController main, Func<KeyboardBase, GenerelIntegration, Task> test)
        {
            var desktop = Field(main, "_desktopI");
            var typed = (GenerelIntegration)Field(desktop, "_generelIntegration");
            var focused = typeof(DesktopControllerBase).GetField("currentTextInterface", Hidden);
            var before = focused.GetValue(desktop);
            try
            {
                var editor = Activator.CreateInstance(typeof(NSRunningApplication), Hidden, null, new object[] { "com.example.editor" }, null);
                var activated = Activator.CreateInstance(typeof(NSWorkspaceApplicationEventArgs), Hidden, null, new object[] { null, editor }, null);
                desktop.GetType().GetMethod("NewApplication", Hidden).Invoke(desktop, new[] { null, activated });
                await test((KeyboardBase)Field(desktop, "keyboard"), typed);
            }
            finally
            {
                typed.Deactivate();
                focused.SetValue(desktop, before);
            }
        }

        // A word chosen in the prediction window replaces the word at the text's end, with a space after it, by keys.
        [Fact]
        public async Task PredictionWindow_ChosenWordIsTypedIntoAProgramWithoutAccessibility()
        {
            var main = await RunningProgram.MainWindow(_server);
            await Click(main, BName.WordPrediction);
            try
            {
                await InEditor(main, async (keyboard, typed) =>
                {
                    foreach (var key in new[] { "h", "u" })
                    {
                        keyboard.SendKeyEvents(new KeyEvent(KeyEventType.KeyPressed, 0, KeyCode.None, key));
                    }
                    var prediction = Shown<WordPredictionViewController>().ContentViewController;
                    var words = (List<ButtonWordList>)Field(prediction, "_mainListWords");
                    var waited = Stopwatch.StartNew();
                    ButtonWordList word;
                    while ((word = words.FirstOrDefault(b => b.Title.StartsWith("hu"))) == null && waited.Elapsed < Wait)
                    {
                        await Task.Delay(50);
                    }
                    Assert.NotNull(word);
                    string chosen = null;
                    word.Activated += (s, e) => chosen = word.Title;

                    word.PerformClick(null);

                    Assert.Equal(chosen + " ", typed.Text(0, typed.Caret));
                });
            }
            finally
            {
                await Click(main, BName.WordPrediction);
            }
        }

        // A digit is a hot key of the installed settings (Button8 is a plain 7) that nothing acts on: typed, it still
        // reaches the key handlers (the text of a program without accessibility) and the program in focus.
        [Fact]
        public async Task DigitKey_ReachesTheKeyHandlers()
        {
            var main = await RunningProgram.MainWindow(_server);
            await InEditor(main, (keyboard, typed) =>
            {
                var hotkey = ((HotKeyConfig)Field(keyboard, "_hotKeyConfig")).GetHotkey(HotKeys.Button8);
                Assert.True(hotkey.Active && hotkey.HotkeyCode == KeyCode.N7 && hotkey.Modifiers == 0);

                Assert.False(keyboard.SendKeyEvents(new KeyEvent(KeyEventType.KeyPressed, 0, KeyCode.N7, "7")));

                Assert.Equal("7", typed.Text(0, typed.Caret));
                return Task.CompletedTask;
            });
        }

        // The profile (Danish) names the dictionary the window opens on, online as locally: there "hund" is found.
        // A profile language change lists each dictionary once.
        [Fact]
        public async Task DictionaryWindow_OpensOnTheProfileLanguagesDictionary_ListedOnce()
        {
            var main = await RunningProgram.MainWindow(_server);
            var profiles = (ProfileController)Field(main, "_profileHandler");
            await AsyncVoid.Run(() => profiles.ChangeProfile(main, Guid.Parse(profiles.CurrentProfileId))).WaitAsync(Wait);
            await Click(main, BName.Dictionary);
            var window = Shown<DictionaryViewController>();
            try
            {
                var dictionary = (DictionaryViewController)window.ContentViewController;
                var list = Outlet<NSPopUpButton>(dictionary, "DictionariesPopupButton");
                var search = Outlet<NSTextField>(dictionary, "SearchTextField");

                Assert.Equal(new[] { "Dansk ordbog", "English dictionary" }, list.Items().Select(i => i.Title));
                Assert.Equal("Dansk ordbog", list.TitleOfSelectedItem);

                search.StringValue = "hund";
                await AsyncVoid.Run(() => search.DidEndEditing(null)).WaitAsync(Wait);

                var found = (List<DictionaryWordModel>)Field(Field(dictionary, "_dictionaryWordModelDataSource"), "_words");
                Assert.Equal("hund", found.First().Word);
            }
            finally
            {
                window?.OrderOut(null);
            }
        }

        // One page with "Hej verden" (tesseract's PDF of the test image), joined many times by poppler's pdfunite.
        static string MakeManyPages(string root)
        {
            var folder = Directory.CreateTempSubdirectory("many-pages").FullName;
            var image = Path.Combine(root, "tests", "Ocr", "hej.png");
            Run("tesseract", image, Path.Combine(folder, "page"), "-l", "dan", "--dpi", "40", "pdf");
            var join = Enumerable.Repeat(Path.Combine(folder, "page.pdf"), Pages).Append(Path.Combine(folder, "many.pdf"));
            Run("pdfunite", join.ToArray());
            return Path.Combine(folder, "many.pdf");
        }

        static void Run(string program, params string[] args)
        {
            var start = new ProcessStartInfo(program) { RedirectStandardError = true };
            start.Environment["OMP_THREAD_LIMIT"] = "1";
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (var process = Process.Start(start))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}
