/*
 * Checks SpeechToText end to end and on its own. The first class builds it with a real
 * SpeechToTextService against the shared OnlineServer fixture and signs in. It feeds in a WAV
 * recording made by espeak-ng, as Base64, then waits for the first state other than Processing and
 * checks that the heard words land at the caret. The second class swaps the service for
 * ScriptedSpeechService, whose status answer the test changes mid-run, so polling can be paused,
 * resumed, cancelled or failed on cue while GetStatusAsync calls are counted. Each test subscribes
 * to the events and sets the field with ContextChanged before it starts ProcessSpeechAsync.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Online.Services;
using Shared;
using Tests.Support;
using Tests.TranslateTests;
using Xunit;

namespace Tests.SpeechToTextTests
{
    /// <summary>
    /// Speech to text as the program makes it: SpeechToText with SpeechToTextService, against the stand-in server, fed the
    /// recorded audio (a WAV file, Base64) and the text field the words go to.
    /// </summary>
    [Collection("Online server")]
    public class SpeechToTextTests
    {
        /// <summary>
        /// Shared fixture of the "Online server" collection; its Log and resource managers are what
        /// point the service at the local server.
        /// </summary>
        readonly OnlineServer _server;

        public SpeechToTextTests(OnlineServer server)
        {
            _server = server;
        }

        /// <summary>Spoken words in a WAV file, as the recorder gives them (espeak-ng says them).</summary>
        static byte[] Recording(string words)
        {
            // A fresh Guid file name in the temp folder keeps repeated calls from sharing one
            // output file, and the finally block removes the file whether the read succeeds or
            // throws.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
            try
            {
                var start = new ProcessStartInfo("espeak-ng") { RedirectStandardError = true };
                // ArgumentList passes each item as one argument, so words with spaces reach
                // espeak-ng as a single text argument without quoting; -w makes it write the WAV
                // to the file instead of playing it.
                foreach (var argument in new[] { "-v", "en-us", "-w", file, words })
                {
                    start.ArgumentList.Add(argument);
                }
                using (var process = Process.Start(start))
                {
                    // The file is read only after the process has exited, so the WAV is complete.
                    process.WaitForExit();
                }
                return File.ReadAllBytes(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public async Task SpeechToText_InsertsTheWordsHeardAtTheCaret()
        {
            // Each test takes its own resource manager and signs it in, so the session id the
            // server issued is set before the service is called.
            var rm = _server.NewResourceManager();
            await _server.SignIn(rm);
            var stt = new global::SpeechToText.SpeechToText(_server.Log, new SpeechToTextService(_server.Log, rm), rm);
            var field = new Field("Notes: ", 7);
            // RunContinuationsAsynchronously keeps the awaiting test from resuming on the thread
            // that raises the state event.
            var ended = new TaskCompletionSource<SpeechToTextState>(TaskCreationOptions.RunContinuationsAsynchronously);
            stt.SpeechToTextStateChanged += (s, e) =>
            {
                // Processing states are skipped; the first other state completes the task, and
                // TrySetResult ignores any later ones.
                if (e != SpeechToTextState.Processing)
                {
                    ended.TrySetResult(e);
                }
            };
            // Both the language and the target field are set before the recording is sent.
            stt.ProfileLanguageChanged(this, "en-US");
            stt.ContextChanged(this, field);

            // The outcome is read from the state event rather than from this call; the next assert
            // waits on it for at most 60 seconds.
            stt.ProcessSpeechAsync(this, Convert.ToBase64String(Recording("hello world")));

            Assert.Equal(SpeechToTextState.Stopped, await ended.Task.WaitAsync(TimeSpan.FromSeconds(60)));
            // The field starts as "Notes: " with the caret at 7, its end. The words must follow
            // that prefix and make the trimmed text longer than "Notes:", and the caret must end
            // at the new end of the text; the exact words are not compared.
            Assert.StartsWith("Notes: ", field.Value);
            Assert.True(field.Value.Trim().Length > "Notes:".Length);
            Assert.Equal(field.Value.Length, field.Caret);
        }
    }

    /// <summary>
    /// The polling of a recognition: it pauses, resumes and cancels as asked, and ends on an error.
    /// </summary>
    public class SpeechToTextRulesTests
    {
        /// <summary>
        /// Warning-level log in a temp folder that these tests share.
        /// </summary>
        readonly ILog _log = new Log(Path.Combine(Path.GetTempPath(), "stt-tests"), LogLevel.Warning);

        /// <summary>A speech service whose recognition is in progress until the test sets the status calls' answer.</summary>
        class ScriptedSpeechService : ISpeechToTextService
        {
            /// <summary>
            /// Incremented with Interlocked because GetStatusAsync may run on another thread than
            /// the test that reads the count.
            /// </summary>
            public int StatusCalls;

            /// <summary>
            /// Starts as an in-progress recognition with id "1", so polling goes on until the test
            /// sets a Done or Error status.
            /// </summary>
            public (ErrorTypes, ISTTStatus) Status { get; set; } = (ErrorTypes.Ok, new RecognitionStatus { ID = "1", State = RecognitionState.InProgress });

            public Task<(ErrorTypes error, string guid)> ProcessSpeechAsync(string base64EncodedContents, string profileLanguage)
            {
                // Always accepts the audio and returns id "1", the same id that Status carries.
                return Task.FromResult((ErrorTypes.Ok, "1"));
            }

            public Task<(ErrorTypes error, ISTTStatus status)> GetStatusAsync(string id)
            {
                Interlocked.Increment(ref StatusCalls);
                return Task.FromResult(Status);
            }
        }

        /// <summary>
        /// Polls every 50 ms for up to 20 seconds and then asserts the condition once more, so a
        /// timeout fails the test instead of passing silently.
        /// </summary>
        static async Task Until(Func<bool> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(20);
            while (!condition() && DateTime.UtcNow < end)
            {
                await Task.Delay(50);
            }
            Assert.True(condition());
        }

        [Fact]
        public async Task SpeechToText_PausesResumesAndCancelsTheRecognition()
        {
            var service = new ScriptedSpeechService();
            // null is passed as the resource manager; only the scripted service is used.
            var stt = new global::SpeechToText.SpeechToText(_log, service, null);
            var field = new Field("", 0);
            var states = new List<SpeechToTextState>();
            stt.SpeechToTextStateChanged += (s, e) => { lock (states) { states.Add(e); } };
            stt.ContextChanged(this, field);

            // The audio is empty; ScriptedSpeechService never reads it.
            stt.ProcessSpeechAsync(this, "");
            await Until(() => states.Contains(SpeechToTextState.Processing));
            // Pause right after Processing is seen. StatusCalls still being 0 after 2.5 seconds
            // shows that the pause took effect before the first poll and held.
            stt.SpeechToTextCanceled(this, CancelMode.Pause);
            await Task.Delay(2500);
            Assert.Equal(0, service.StatusCalls);

            // After Resume, polling must reach the service again within Until's 20 seconds.
            stt.SpeechToTextCanceled(this, CancelMode.Resume);
            await Until(() => service.StatusCalls >= 1);

            // Cancel comes before the Done status with output "hello" is set, so any later poll
            // would pick it up. The unchanged call count, the final Canceled state and the empty
            // field together show that polling stopped.
            stt.SpeechToTextCanceled(this, CancelMode.Cancel);
            service.Status = (ErrorTypes.Ok, new RecognitionStatus { ID = "1", State = RecognitionState.Done, Output = "hello" });
            // Read after Cancel, so it already includes a poll that was under way.
            var calls = service.StatusCalls;
            await Task.Delay(2500);

            Assert.Equal(calls, service.StatusCalls);
            Assert.Equal(SpeechToTextState.Canceled, states[states.Count - 1]);
            Assert.Equal("", field.Value);
        }

        /// <summary>
        /// Two ways a recognition fails: an Ok answer carrying an Error state, which raises no
        /// CallServiceError, or a failed call (CallFailed), which raises it once. Both must end in
        /// the Error state with the field left empty.
        /// </summary>
        [Theory]
        [InlineData(ErrorTypes.Ok, RecognitionState.Error, 0)]
        [InlineData(ErrorTypes.CallFailed, RecognitionState.Unknown, 1)]
        public async Task SpeechToText_EndsOnAFailedRecognition(ErrorTypes error, RecognitionState state, int serviceErrors)
        {
            var service = new ScriptedSpeechService();
            var stt = new global::SpeechToText.SpeechToText(_log, service, null);
            var field = new Field("", 0);
            var errors = 0;
            var ended = new TaskCompletionSource<SpeechToTextState>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Counts CallServiceError raises, compared with serviceErrors at the end.
            stt.CallServiceError += (s, e) => errors++;
            stt.SpeechToTextStateChanged += (s, e) =>
            {
                if (e != SpeechToTextState.Processing)
                {
                    ended.TrySetResult(e);
                }
            };
            stt.ContextChanged(this, field);

            stt.ProcessSpeechAsync(this, "");
            // Waits for the first poll, so the failure arrives while polling is already running.
            await Until(() => service.StatusCalls >= 1);
            // Output "hello" comes with the failure, so an empty field shows the output was not
            // written.
            service.Status = (error, new RecognitionStatus { ID = "1", State = state, Output = "hello" });

            Assert.Equal(SpeechToTextState.Error, await ended.Task.WaitAsync(TimeSpan.FromSeconds(20)));
            Assert.Equal(serviceErrors, errors);
            Assert.Equal("", field.Value);
        }
    }
}
