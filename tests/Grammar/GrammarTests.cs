using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Grammar;
using Online.Services;
using Shared;
using Tests.Support;
using Xunit;

namespace Tests.GrammarTests
{
    /// <summary>
    /// Spelling and grammar through the stand-in server: the controllers with the program's services, signed in.
    /// </summary>
    [Collection("Online server")]
    public class GrammarTests
    {
        readonly OnlineServer _server;

        public GrammarTests(OnlineServer server)
        {
            _server = server;
        }

        /// <summary>
        /// WaitAsync throws TimeoutException when an awaited result takes longer than this.
        /// </summary>
        static readonly TimeSpan Limit = TimeSpan.FromSeconds(30);

        [Fact]
        public async Task SpellingController_FindsTheMisspelledWordsAndTheirCorrections()
        {
            var rm = _server.NewResourceManager();
            await _server.SignIn(rm);
            var spelling = new SpellingController(_server.Log, new SpellingService(_server.Log, rm));
            // RunContinuationsAsynchronously keeps the test's continuation from running inline
            // inside the controller's event raise, on the controller's thread.
            var found = new TaskCompletionSource<(string, List<ISpellingErrorItem>)>(TaskCreationOptions.RunContinuationsAsynchronously);
            spelling.GetSpellingErrorsFinished += (s, e) => found.TrySetResult(e);
            // Only the first of the two events decides the outcome, because the later TrySet call
            // finds the task already completed and does nothing.
            spelling.GetSpellingErrorsFailed += (s, e) => found.TrySetException(new Exception("failed"));

            spelling.StartGetSpellingErrors("Jeg har et hsu", "da-DK");

            var (text, errors) = await found.Task.WaitAsync(Limit);
            Assert.Equal("Jeg har et hsu", text);
            var error = Assert.Single(errors);
            // In "Jeg har et hsu" the word "hsu" begins at index 11, after "Jeg har et ". End is
            // 14, one past its last character, so End minus Start gives its length of 3.
            Assert.Equal((11, 14, "hsu"), (error.Start, error.End, error.Text));
            Assert.Contains("hus", ((SpellingErrorItem)error).Correction);
        }

        [Fact]
        public async Task SuggestionsController_SuggestsWordsForAMisspelledWord()
        {
            var rm = _server.NewResourceManager();
            await _server.SignIn(rm);
            var suggestions = new SuggestionsController(_server.Log, new SpellingService(_server.Log, rm));
            var found = new TaskCompletionSource<SpellingSuggestionsResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            suggestions.GetSuggestionsFinished += (s, e) => found.TrySetResult(e);
            suggestions.GetSuggestionsFailed += (s, e) => found.TrySetException(new Exception("failed: " + e));

            suggestions.StartGetSuggestions("hsu", "da-DK");

            var result = await found.Task.WaitAsync(Limit);
            Assert.Equal("hsu", result.Word);
            Assert.Contains("hus", result.Suggestions);
        }

        /// <summary>
        /// In "Jeg har et hus." the four words start at 0, 4, 8 and 11. Full analysis also reports
        /// 14, the offset of the period, while general analysis does not.
        /// </summary>
        [Theory]
        [InlineData(AnalysisModes.FullAnalysis, new[] { 0, 4, 8, 11, 14 })]
        [InlineData(AnalysisModes.GeneralAnalysis, new[] { 0, 4, 8, 11 })]
        public async Task GrammarController_AnalysesTheTextWordByWord(AnalysisModes mode, int[] wordStarts)
        {
            var rm = _server.NewResourceManager();
            await _server.SignIn(rm);
            var controller = new GrammarController(new Grammar.Grammar(_server.Log, rm), _server.Log);
            var words = new TaskCompletionSource<IEnumerable<int>>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The keys are taken only when the event's second collection is empty. Otherwise the
            // result is null, and the OrderBy below then throws ArgumentNullException.
            controller.AllErrorsFinished += (s, e) => words.TrySetResult(e.Item2.Item2.Count == 0 ? e.Item2.Item1.Keys : null);
            // General analysis reports through this separate event, and the keys of its dictionary
            // are the word starts.
            controller.GenerelTenseAnalysisFinished += (s, e) => words.TrySetResult(e.Item2.Keys);
            controller.AnalysisFailed += (s, e) => words.TrySetException(new Exception("failed"));

            using (var ui = new UiThread())
            {
                // StartAnalysis is called on the UiThread so the controller captures that context
                // and sends its results back there.
                ui.Run(() => controller.StartAnalysis(this, new AnalysisProcessSettings { AnalysisMode = mode, Text = "Jeg har et hus.", LanguageCode = "da" }));

                // The starts are sorted before comparing, because Assert.Equal checks the two
                // sequences element by element and the order of the keys is not relied on.
                Assert.Equal(wordStarts, (await words.Task.WaitAsync(Limit)).OrderBy(start => start));
            }
        }

        [Theory]
        [InlineData("da-DK", true)]
        [InlineData("en", true)]
        [InlineData("fr-FR", false)]
        public async Task Grammar_IsOfferedForTheLanguagesTheServiceAnalyses(string language, bool supported)
        {
            var rm = _server.NewResourceManager();
            await _server.SignIn(rm);

            // Each case expects whatever IsSupportedLanguage answers after asking the signed-in
            // server: "da-DK" and "en" as supported, "fr-FR" as not.
            Assert.Equal(supported, await new Grammar.Grammar(_server.Log, rm).IsSupportedLanguage(language));
        }
    }
}
