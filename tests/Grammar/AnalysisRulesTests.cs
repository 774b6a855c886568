/*
 * Scripted grammar and spelling services report chosen request states and count status calls,
 * while the controllers poll them in the background. Tests watch the outcome through events, each
 * feeding a TaskCompletionSource awaited with the twenty-second Limit, and through the StatusCalls
 * counts, checked after fixed delays or with Until. The Finished handlers turn a finish, where a
 * failure or cancel was expected, into a test failure.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Grammar;
using Shared;
using Xunit;

namespace Tests.GrammarTests
{
    /// <summary>
    /// The polling of the analysis requests: it goes on while the service works, ends on a failure, and obeys the cancel modes.
    /// </summary>
    public class AnalysisRulesTests
    {
        readonly ILog _log = new Log(Path.Combine(Path.GetTempPath(), "grammar-tests"), LogLevel.Warning);

        static readonly TimeSpan Limit = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Until checks the condition every 50 ms for at most Limit and asserts it once more at the
        /// end, so a timeout fails the test.
        /// </summary>
        static async Task Until(Func<bool> condition)
        {
            var end = DateTime.UtcNow + Limit;
            while (!condition() && DateTime.UtcNow < end)
            {
                await Task.Delay(50);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// A new settings object is made for each use, so no test sees another test's changes.
        /// </summary>
        static AnalysisProcessSettings Settings => new AnalysisProcessSettings { AnalysisMode = AnalysisModes.GeneralAnalysis, Text = "Jeg har et hus.", LanguageCode = "da" };

        // null: the status call fails.
        [Theory]
        [InlineData(ErrorTypes.None, AnalysisRequestState.Running, AnalysisRequestState.Failed, 2)]
        [InlineData(ErrorTypes.None, AnalysisRequestState.Processing, null, 2)]
        [InlineData(ErrorTypes.SessionDoesNotExists, null, null, 0)]
        public async Task GrammarController_PollsWhileTheServiceWorksAndFailsWithIt(ErrorTypes processError, AnalysisRequestState? working, AnalysisRequestState? end, int polls)
        {
            var service = new ScriptedGrammarService(processError, working, end);
            var grammar = new Grammar.Grammar(service, _log);
            var controller = new GrammarController(grammar, _log);
            var serviceErrors = 0;
            var failed = new TaskCompletionSource<AnalysisModes>(TaskCreationOptions.RunContinuationsAsynchronously);
            grammar.CallServiceError += (s, e) => serviceErrors++;
            controller.AnalysisFailed += (s, e) => failed.TrySetResult(e);
            // If the analysis finishes, the awaited task faults and the test fails.
            controller.GenerelTenseAnalysisFinished += (s, e) => failed.TrySetException(new Exception("finished"));

            using (var ui = new UiThread())
            {
                ui.Run(() => controller.StartAnalysis(this, Settings));

                Assert.Equal(AnalysisModes.GeneralAnalysis, await failed.Task.WaitAsync(Limit));
            }
            Assert.Equal(polls, service.StatusCalls);
            Assert.Equal(end == null ? 1 : 0, serviceErrors);
        }

        [Fact]
        public async Task GrammarController_PausesResumesAndCancelsThePolling()
        {
            // Five Queued states before Finished leave time to pause, resume and cancel before the
            // request reaches Finished.
            var service = new ScriptedGrammarService(ErrorTypes.None, AnalysisRequestState.Queued, AnalysisRequestState.Queued, AnalysisRequestState.Queued,
                AnalysisRequestState.Queued, AnalysisRequestState.Queued, AnalysisRequestState.Finished);
            var controller = new GrammarController(new Grammar.Grammar(service, _log), _log);
            // Before any analysis there is nothing to pause, resume or cancel.
            controller.CancelAnalysis(this, CancelMode.Pause);
            controller.CancelAnalysis(this, CancelMode.Resume);
            controller.CancelAnalysis(this, CancelMode.Cancel);
            var cancelled = new TaskCompletionSource<AnalysisModes>(TaskCreationOptions.RunContinuationsAsynchronously);
            var finished = false;
            controller.AnalysisCancelled += (s, e) => cancelled.TrySetResult(e);
            controller.GenerelTenseAnalysisFinished += (s, e) => finished = true;

            using (var ui = new UiThread())
            {
                ui.Send(_ => controller.StartAnalysis(this, Settings), null);
                controller.CancelAnalysis(this, CancelMode.Pause);
                // For 2.5 seconds of pause the service is not asked once.
                await Task.Delay(2500);
                Assert.Equal(0, service.StatusCalls);

                controller.CancelAnalysis(this, CancelMode.Resume);
                await Until(() => service.StatusCalls >= 1);

                controller.CancelAnalysis(this, CancelMode.Cancel);
                Assert.Equal(AnalysisModes.GeneralAnalysis, await cancelled.Task.WaitAsync(Limit));
                // After the cancel the count must stay where it is.
                var polls = service.StatusCalls;
                await Task.Delay(2500);
                Assert.Equal(polls, service.StatusCalls);
            }
            // Cancelling before the Finished state keeps the finished event from being raised.
            Assert.False(finished);
        }

        [Theory]
        [InlineData(ErrorTypes.CallFailed, 0)]
        [InlineData(ErrorTypes.SessionNotExists, 1)]
        public async Task SpellingController_PollsUntilTheStatusCallFails(ErrorTypes error, int serviceErrors)
        {
            var service = new ScriptedSpellingService();
            var spelling = new SpellingController(_log, service);
            var errors = 0;
            var failed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            spelling.CallServiceError += (s, e) => errors++;
            spelling.GetSpellingErrorsFailed += (s, e) => failed.TrySetResult(true);
            spelling.GetSpellingErrorsFinished += (s, e) => failed.TrySetException(new Exception("finished"));

            spelling.StartGetSpellingErrors("hsu", "da-DK");
            // Two polls show that the polling runs before the status is switched to the error.
            await Until(() => service.StatusCalls >= 2);
            service.Status = (error, null);

            Assert.True(await failed.Task.WaitAsync(Limit));
            Assert.Equal(serviceErrors, errors);
        }

        [Fact]
        public async Task SpellingController_WaitsForACancelAndCancels()
        {
            var service = new ScriptedSpellingService();
            var spelling = new SpellingController(_log, service);
            var canceled = 0;
            var ended = false;
            spelling.GetSpellingErrorsCanceled += (s, e) => canceled++;
            spelling.GetSpellingErrorsFailed += (s, e) => ended = true;
            spelling.GetSpellingErrorsFinished += (s, e) => ended = true;

            spelling.StartGetSpellingErrors("hsu", "da-DK");
            await Until(() => service.StatusCalls >= 1);

            // While a cancel is awaited the service is not asked.
            spelling.CancelGetSpellingErrors(this, CancelMode.WaitForCancel);
            var calls = service.StatusCalls;
            await Task.Delay(2500);
            // One more call is allowed for a poll already under way when the cancel arrives.
            Assert.True(service.StatusCalls <= calls + 1);

            // Not waiting any more: the polling goes on.
            spelling.CancelGetSpellingErrors(this, CancelMode.DoNotWait);
            await Until(() => service.StatusCalls >= calls + 2);
            Assert.Equal(0, canceled);

            // Overide ends the request at once.
            spelling.CancelGetSpellingErrors(this, CancelMode.Overide);
            // Overide raises the canceled event before CancelGetSpellingErrors returns.
            Assert.Equal(1, canceled);
            calls = service.StatusCalls;
            await Task.Delay(2000);
            Assert.True(service.StatusCalls <= calls + 1);

            // With nothing running, not waiting means canceled.
            spelling.CancelGetSpellingErrors(this, CancelMode.DoNotWait);
            Assert.Equal(2, canceled);
            // No cancel mode ended the request as failed or finished.
            Assert.False(ended);
        }
    }
}
