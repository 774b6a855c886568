using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AppKit;
using GuiMac;
using Shared;
using Tests.Support;
using Xunit;
using static Tests.Gui.RunningProgram;

namespace Tests.Gui
{
    /// <summary>The texts the GUI shows come from its resources (GuiMac.Resources, embedded from Resources.resx).</summary>
    [Collection("Online server")]
    public class ResourceTextsTests
    {
        readonly OnlineServer _server;

        public ResourceTextsTests(OnlineServer server)
        {
            _server = server;
        }

        // Cancel on the OCR progress sheet asks whether to stop: the question and its No and Yes buttons have texts.
        // The answer (the first button, No) lets the OCR go on; the test waits for its text before it ends.
        [Fact]
        public async Task CancelDuringOcr_AsksWithTextsOnTheAlertAndItsButtons()
        {
            var main = await MainWindow(_server);
            var progress = (ProgressViewController)Field(main, "_progressViewController");
            var cancel = Outlet<NSButton>(progress, "CancelButton");
            var input = Path.GetTempFileName() + ".PNG";
            File.Copy(Path.Combine(_server.Root, "tests", "Ocr", "hej.png"), input);
            var alerts = new List<NSAlert>();
            var read = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler running = (s, e) => alerts.Add((NSAlert)s);
            EventHandler<IText> request = (s, text) => read.TrySetResult(true);
            main.TextRequest += request;
            NSAlert.Running += running;
            try
            {
                main.SendStartOCR(main, ImageReaderOcr(input));
                cancel.PerformClick(null);
                NSAlert.Running -= running;

                // The question is a warning; the OCR's own alerts (no text found, error) are informational or critical.
                var question = alerts.Single(a => a.AlertStyle == NSAlertStyle.Warning);
                var texts = new[] { question.MessageText, question.InformativeText }.Concat(question.Buttons.Select(b => b.Title)).ToList();
                Assert.Equal(4, texts.Count);
                Assert.DoesNotContain(texts, string.IsNullOrEmpty);
            }
            finally
            {
                NSAlert.Running -= running;
                await Task.WhenAny(read.Task, Task.Delay(RunningProgram.Wait));
                main.TextRequest -= request;
                Shown<ProgressViewController>()?.OrderOut(null);
                RunningProgram.Reader(main).Command(this, ReaderCommands.Stop);
            }
        }
    }
}
