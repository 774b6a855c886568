/*
 * Runs WordPredictionController against the installed Danish resources and checks the words it
 * offers: completion of the word before the caret, next-word prediction after a space, capitals
 * under Caps Lock, and topic lists ranked ahead of other words. Start configures and switches on a
 * fresh controller for each test. Predict turns the next PredictionChanged into an awaited word
 * list. Each test closes its controller in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Shared;
using Tests.QuadeRex;
using Tests.Resources;
using WordPrediction;
using Xunit;

namespace Tests.WordPrediction
{
    /// <summary>
    /// Local word prediction as the program runs it without the online service: WordPredictionController on the
    /// installed resource folder (its da-DK word list) and the topic lists of the user's resource folder.
    /// </summary>
    [Collection("Installed resources")]
    public class LocalPredictionTests
    {
        readonly InstalledResources _resources;

        public LocalPredictionTests(InstalledResources resources)
        {
            _resources = resources;
        }

        /// <summary>
        /// Also used by OnlinePredictionTests. predictNext sets only PredictNextWord and every
        /// other value is fixed, so a test can change one field, such as DictionaryNumber, and keep
        /// the rest.
        /// </summary>
        internal static WordPredictionConfig DanishConfig(bool predictNext = true)
        {
            return new WordPredictionConfig
            {
                DictionaryLanguage = "da-DK",
                UserLanguage = "da-DK",
                DictionaryNumber = 4,
                NumberOfWords = 5,
                NumberOfTopicWords = 3,
                PredictNextWord = predictNext,
                LongestWord = 99,
                ShortestWord = 1
            };
        }

        (WordPredictionController Controller, IDesktopIntegration Desktop, IResourceManager Resources) Start(WordPredictionConfig config)
        {
            var desktop = Part.Create<IDesktopIntegration>();
            var resources = _resources.NewResourceManager();
            var controller = new WordPredictionController(_resources.Log, desktop, resources);
            // The configuration is handed over before word prediction is switched on, and both
            // happen before a test sets any context.
            controller.WordPredictionConfigChanged(this, config);
            controller.ActiveProgramsChanged(this, new ActiveProgram { WordPrediction = BState.On });
            return (controller, desktop, resources);
        }

        internal static async Task<List<WordEntry>> Predict(IWordPrediction controller, Action predict)
        {
            var result = new TaskCompletionSource<List<WordEntry>>();
            // Only the first PredictionChanged after subscribing counts, because TrySetResult
            // ignores the rest.
            EventHandler<Prediction_DTO> changed = (s, p) => result.TrySetResult(p.WordList.Predictions);
            controller.PredictionChanged += changed;
            try
            {
                predict();
                // The 10-second WaitAsync turns a missing prediction into a TimeoutException.
                return await result.Task.WaitAsync(TimeSpan.FromSeconds(10));
            }
            finally
            {
                // Removing the handler in finally, on success or timeout, means a controller used
                // for several Predict calls holds only the current call's handler.
                controller.PredictionChanged -= changed;
            }
        }

        [Fact]
        public async Task CompletesTheWordBeforeTheCaretFromTheLanguagesWordList()
        {
            var (controller, _, resources) = Start(DanishConfig());
            try
            {
                controller.LoadAvailableLanguages();
                var words = await Predict(controller, () => controller.ContextChanged(this, new CaretText("Jeg hed")));

                // The local language list holds the two-letter "da", while the online test expects
                // "da-dk".
                Assert.Contains("da", resources.WordPredictionLanguages);
                Assert.Equal(new[] { "hedder", "hed" }, words.Select(w => w.Word));
                Assert.All(words, w => Assert.Equal(WordOrigin.Normal, w.WordOrigin));
            }
            finally
            {
                controller.Close();
            }
        }

        [Theory]
        [InlineData(true, "og")]
        [InlineData(false, null)]
        public async Task PredictsTheNextWordAfterASpaceOnlyWhenAskedTo(bool predictNext, string first)
        {
            var (controller, _, _) = Start(DanishConfig(predictNext));
            try
            {
                // The trailing space ends the word. With PredictNextWord off, the expected null
                // means no word comes first at all.
                var words = await Predict(controller, () => controller.ContextChanged(this, new CaretText("Jeg går ")));

                Assert.Equal(first, words.Select(w => w.Word).FirstOrDefault());
            }
            finally
            {
                controller.Close();
            }
        }

        [Theory]
        [InlineData(KeyModifier.None, "Hed", "Hedder")]
        [InlineData(KeyModifier.CapsLock, "hed", "HEDDER")]
        public async Task CapsLockGivesCapitals(KeyModifier keys, string typed, string first)
        {
            var (controller, desktop, _) = Start(DanishConfig());
            // The desktop integration's keyboard reports the row's modifier. With CapsLock, the
            // lowercase "hed" is expected as "HEDDER"; without it, the capital in "Hed" carries
            // over as "Hedder".
            Part.Of(desktop.GetKeyboard()).Returns["getKeyState"] = keys;
            try
            {
                var words = await Predict(controller, () => controller.ContextChanged(this, new CaretText(typed)));

                Assert.Equal(first, words[0].Word);
            }
            finally
            {
                controller.Close();
            }
        }

        [Fact]
        public async Task ActiveTopicListsComeFirstUntilSwitchedOff()
        {
            var (controller, _, resources) = Start(DanishConfig());
            var topics = Path.Combine(resources.UserResourcePath(), "topics");
            Directory.CreateDirectory(topics);
            var list = Path.Combine(topics, "10001.lst");
            // Latin1 encodes the ø in hedebølge. Each line holds a word, a number and UNKNOWN, and
            // the expected order puts hedeslette (9) before hedebølge (3).
            File.WriteAllLines(list, new[] { "hedebølge 3 UNKNOWN", "hedeslette 9 UNKNOWN" }, Encoding.Latin1);
            try
            {
                // List 10001 is registered through the terms configuration before the first
                // prediction is asked for.
                controller.TermsConfigChanged(this, new ActiveTermsListConfig(new Dictionary<string, bool> { { "10001", false } }));
                var withTopic = await Predict(controller, () => controller.ContextChanged(this, new CaretText("en hede")));
                // Another dictionary size loads a new engine, which gets the active lists again.
                var smaller = DanishConfig();
                smaller.DictionaryNumber = 3;
                controller.WordPredictionConfigChanged(this, smaller);
                var afterChange = await Predict(controller, () => controller.ContextChanged(this, new CaretText("en hede")));
                // After this list is deactivated, the assertion below expects no word at all for
                // "en hede".
                controller.ActivatedTermsList(this, new ActivatedTermsList("10001", false, false));
                var without = await Predict(controller, () => controller.ContextChanged(this, new CaretText("en hede")));

                Assert.Equal(new[] { ("hedeslette", WordOrigin.Topic), ("hedebølge", WordOrigin.Topic) }, withTopic.Select(w => (w.Word, w.WordOrigin)));
                Assert.Equal(withTopic.Select(w => w.Word), afterChange.Select(w => w.Word));
                Assert.Empty(without);
            }
            finally
            {
                // The list file is removed before Close, whether or not the assertions passed.
                File.Delete(list);
                controller.Close();
            }
        }
    }
}
