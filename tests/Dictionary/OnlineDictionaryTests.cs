/*
 * Each test takes a ResourceManager from the Online server fixture and builds OnlineDictionary
 * over DictionaryService, the same pair the program uses when a dictionary service is configured.
 * The first test signs in and looks up a word. The second clears the session and checks how errors
 * and the lookup permission are reported.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dictionary;
using Online.Services;
using Shared;
using Tests.Support;
using Xunit;

namespace Tests.DictionaryTests
{
    /// <summary>
    /// The online dictionary as the program makes it when the settings name the dictionary service: OnlineDictionary with
    /// DictionaryService, against the stand-in server.
    /// </summary>
    [Collection("Online server")]
    public class OnlineDictionaryTests
    {
        readonly OnlineServer _server;

        public OnlineDictionaryTests(OnlineServer server)
        {
            _server = server;
        }

        [Fact]
        public async Task OnlineDictionary_SearchesAWordAndShowsItsArticle()
        {
            var rm = _server.NewResourceManager();
            await _server.SignIn(rm);
            IDictionaryController dictionary = new OnlineDictionary(new DictionaryService(_server.Log, rm));

            // The server may offer several mappings, so the one with source language da is picked.
            var mapping = (await dictionary.GetMappings()).First(m => m.LanguageSource == "da");
            var word = (await dictionary.Search(mapping, "hus")).Words.First();
            var article = await dictionary.LookupArticles(word.Word, word.Key, mapping.TargetDictionaryId, new ArticleSettings());

            Assert.Equal("hus", word.Word);
            Assert.Contains("bygning som mennesker bor eller arbejder i", article.Html);
        }

        [Fact]
        public async Task OnlineDictionary_WithoutASessionReportsTheErrorAndOffersNoLookup()
        {
            var rm = _server.NewResourceManager();
            // An empty Guid means no session, so no service call can succeed.
            rm.SessionID = Guid.Empty;
            IDictionaryController dictionary = new OnlineDictionary(new DictionaryService(_server.Log, rm));
            var errors = new System.Collections.Generic.List<ErrorTypes>();
            dictionary.CallServiceError += (s, e) => errors.Add(e);
            // Continuations run asynchronously, so setting the result inside the event handler
            // does not run the rest of the test on the thread raising the event.
            var allowed = new TaskCompletionSource<(bool, string)>(TaskCreationOptions.RunContinuationsAsynchronously);
            dictionary.AllowDictionaryLookupChanged += (s, e) => allowed.TrySetResult(e);

            // Without a session GetMappings gives null rather than an empty list.
            Assert.Null(await dictionary.GetMappings());
            dictionary.ProfileLanguageChanged(this, "da-DK");

            Assert.Equal((false, "da"), await allowed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { ErrorTypes.SessionNotSet, ErrorTypes.SessionNotSet }, errors);
        }
    }
}
