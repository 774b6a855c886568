/*
 * Runs OnlineWordPredictionController against the online server. The tests check suggestions for
 * the text before the caret, topic words only while topic prediction is on, and that a call
 * without a session reports SessionNotSet and raises no prediction. OnlinePredictionQueueTests
 * feeds the controller a suggestions service that holds its answers. This shows that requests made
 * while a call is open collapse into the newest one. The online tests reuse
 * LocalPredictionTests.DanishConfig and Predict.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Online.Services;
using Shared;
using Tests.QuadeRex;
using Tests.Support;
using WordPrediction;
using Xunit;

namespace Tests.WordPrediction
{
    /// <summary>
    /// Online word prediction as the program runs it: OnlineWordPredictionController with the suggestions service
    /// of 017_OnlineServices, signed in to the stand-in server.
    /// </summary>
    [Collection("Online server")]
    public class OnlinePredictionTests
    {
        readonly OnlineServer _server;

        public OnlinePredictionTests(OnlineServer server)
        {
            _server = server;
        }

        async Task<(OnlineWordPredictionController, IResourceManager)> Start(bool signIn)
        {
            var resources = _server.NewResourceManager();
            // Skipping sign-in leaves the resource manager without a session.
            // AFailedCallReachesOnlyTheErrorHandler relies on this to get SessionNotSet.
            if (signIn)
            {
                await _server.SignIn(resources);
            }
            var controller = new OnlineWordPredictionController(_server.Log, resources, Part.Create<IDesktopIntegration>(), new SuggestionsService(_server.Log, resources));
            controller.WordPredictionConfigChanged(this, LocalPredictionTests.DanishConfig());
            return (controller, resources);
        }

        [Fact]
        public async Task SuggestsWordsForTheTextBeforeTheCaret()
        {
            var (controller, resources) = await Start(true);
            try
            {
                controller.LoadAvailableLanguages();
                controller.ActiveProgramsChanged(this, new ActiveProgram { WordPrediction = BState.On });
                var words = await LocalPredictionTests.Predict(controller, () => controller.CaretChanged(this, new CaretChange_DTO(new CaretText("Jeg hed"))));

                // The online language list names the language in lowercase with its country,
                // "da-dk".
                Assert.Contains("da-dk", resources.WordPredictionLanguages);
                Assert.Equal(new[] { "hedder", "hed" }, words.Select(w => w.Word));
            }
            finally
            {
                controller.Close();
            }
        }

        [Fact]
        public async Task SendsTheActivatedTopicListsOnlyWhileTopicPredictionIsOn()
        {
            var (controller, _) = await Start(true);
            try
            {
                // The list is activated before topic prediction is switched on, and it stays
                // activated when topic prediction is switched off. Only TopicWordPrediction
                // differs between the two predictions.
                controller.ActivatedTermsList(this, new ActivatedTermsList("101", true, true));
                controller.ActiveProgramsChanged(this, new ActiveProgram { WordPrediction = BState.On, TopicWordPrediction = BState.On });
                var withTopic = await LocalPredictionTests.Predict(controller, () => controller.ContextChanged(this, new CaretText("en ele")));
                controller.ActiveProgramsChanged(this, new ActiveProgram { WordPrediction = BState.On, TopicWordPrediction = BState.Off });
                var without = await LocalPredictionTests.Predict(controller, () => controller.ContextChanged(this, new CaretText("en ele")));

                Assert.Equal(("elefant", WordOrigin.Topic), (withTopic[0].Word, withTopic[0].WordOrigin));
                // With topic prediction off, words may still come back, but none of them may be
                // marked Topic.
                Assert.DoesNotContain(without, w => w.WordOrigin == WordOrigin.Topic);
            }
            finally
            {
                controller.Close();
            }
        }

        [Fact]
        public async Task AFailedCallReachesOnlyTheErrorHandler()
        {
            var (controller, _) = await Start(false);
            var error = new TaskCompletionSource<ErrorTypes>();
            var changed = 0;
            controller.PredictionError += (s, e) => error.TrySetResult(e);
            // The count is incremented through Interlocked because the event may be raised on
            // another thread than the test's.
            controller.PredictionChanged += (s, p) => Interlocked.Increment(ref changed);
            try
            {
                controller.TriggerPrediction(this, new CaretText("Jeg hed"));

                Assert.Equal(ErrorTypes.SessionNotSet, await error.Task.WaitAsync(TimeSpan.FromSeconds(10)));
                // This is checked right after the error arrives, so it shows no PredictionChanged
                // was raised up to that point.
                Assert.Equal(0, changed);
            }
            finally
            {
                controller.Close();
            }
        }
    }

    public class OnlinePredictionQueueTests
    {
        /// <summary>The suggestions service, holding its answers back until released.</summary>
        class HeldSuggestions : ISuggestionsService
        {
            /// <summary>
            /// Records every context the controller asks for, in order. Access is locked because
            /// calls can arrive from several threads.
            /// </summary>
            public readonly List<string> Contexts = new List<string>();
            /// <summary>
            /// One release serves all calls: once it is set, the held call and every later call
            /// return at once.
            /// </summary>
            public readonly TaskCompletionSource Release = new TaskCompletionSource();

            public Task<(ErrorTypes, List<string>)> GetLanguagesAsync()
            {
                return Task.FromResult((ErrorTypes.None, new List<string>()));
            }

            public async Task<(ErrorTypes, List<WordEntry>)> GetSuggestionsAsync(string context, wpReturnCase returnCase, SuggestionSettings suggestionSettings)
            {
                lock (Contexts)
                {
                    Contexts.Add(context);
                }
                await Release.Task;
                // The single suggestion is the context itself, so each prediction shows which
                // request it answers.
                return (ErrorTypes.None, new List<WordEntry> { new WordEntry(context, WordClass.Normal, WordOrigin.Normal) });
            }
        }

        [Fact]
        public async Task RequestsMadeDuringACallCollapseIntoTheNewest()
        {
            var service = new HeldSuggestions();
            var log = new Log(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "prediction-tests"), LogLevel.Warning);
            // No resource manager is passed; the held service answers every call without an error.
            var controller = new OnlineWordPredictionController(log, null, Part.Create<IDesktopIntegration>(), service);
            controller.WordPredictionConfigChanged(this, LocalPredictionTests.DanishConfig());
            var predicted = new List<string>();
            controller.PredictionChanged += (s, p) => { lock (predicted) predicted.Add(p.WordList.Predictions[0].Word); };
            try
            {
                controller.TriggerPrediction(this, new CaretText("h"));
                // Waits until the first request is inside the service, so "he" and "hed" arrive
                // while it is still held.
                SpinWait.SpinUntil(() => { lock (service.Contexts) return service.Contexts.Count == 1; }, 10000);
                controller.TriggerPrediction(this, new CaretText("he"));
                controller.TriggerPrediction(this, new CaretText("hed"));
                // Releasing lets "h" finish. Of the two requests made meanwhile, only the newer
                // "hed" is expected to reach the service, so "he" is never sent.
                service.Release.SetResult();
                SpinWait.SpinUntil(() => { lock (predicted) return predicted.Count == 2; }, 10000);
                // The extra half second gives a stray third request or prediction time to show up
                // before the exact-count assertions.
                await Task.Delay(500);

                Assert.Equal(new[] { "h", "hed" }, service.Contexts);
                Assert.Equal(new[] { "h", "hed" }, predicted);
            }
            finally
            {
                controller.Close();
            }
        }
    }
}
