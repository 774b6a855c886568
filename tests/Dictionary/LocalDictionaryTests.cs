/*
 * WithDictionary gives each test a fresh resource manager whose validated access identifiers are
 * either the installed dictionaries' own or null. It runs the test against a DictionaryController
 * over that manager, and restores the earlier identifiers in finally even when the test throws.
 * The Installed resources collection keeps these tests from running in parallel with others that
 * share the fixture.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dictionary;
using Shared;
using Tests.Resources;
using Xunit;

namespace Tests.DictionaryTests
{
    /// <summary>
    /// The local dictionary as the program makes it when the settings name no dictionary service: DictionaryController on
    /// the dictionaries installed in the resource folder (an SQLite file each) and the stylesheet beside it.
    /// A dictionary is offered only when its access identifier was validated at sign-in.
    /// </summary>
    [Collection("Installed resources")]
    public class LocalDictionaryTests
    {
        readonly InstalledResources _resources;

        public LocalDictionaryTests(InstalledResources resources)
        {
            _resources = resources;
        }

        async Task WithDictionary(bool access, Func<IDictionaryController, Task> test)
        {
            var rm = _resources.NewResourceManager();
            var old = rm.GetValidAIs();
            try
            {
                // Null means no validated identifiers, so GetMappings then gives no mapping, as
                // the language test checks.
                rm.SetValidAIs(access ? rm.GetDictionaryAIs() : null);
                await test(new DictionaryController(_resources.Log, rm));
            }
            finally
            {
                rm.SetValidAIs(old);
            }
        }

        [Fact]
        public Task DictionaryController_SearchesTheInstalledDictionaryAndShowsTheArticle()
        {
            return WithDictionary(true, async dictionary =>
            {
                var mapping = Assert.Single(await dictionary.GetMappings());
                // A plain search matches words starting with the text, so hus finds hus and
                // husdyr.
                var words = (await dictionary.Search(mapping, "hus")).Words;
                var article = await dictionary.LookupArticles(words[0].Word, words[0].Key, mapping.TargetDictionaryId, new ArticleSettings());

                Assert.Equal(new[] { "hus", "husdyr" }, words.Select(w => w.Word));
                Assert.Contains("<h1>hus</h1>", article.Html);
                Assert.Contains("bygning som mennesker bor eller arbejder i", article.Html);
                // The article comes as a whole HTML page with a head, not a fragment.
                Assert.Contains("<head>", article.Html);
            });
        }

        [Fact]
        public Task DictionaryController_MergesTheHomographsOfAWordAndShowsAllTheirArticles()
        {
            return WithDictionary(true, async dictionary =>
            {
                var mapping = (await dictionary.GetMappings()).Single();
                // The two homographs of ved come back merged into one word, with their keys and
                // homograph numbers joined by a comma and space.
                var word = Assert.Single((await dictionary.Search(mapping, "ved")).Words);
                var article = await dictionary.LookupArticles(word.Word, word.Key, mapping.TargetDictionaryId, new ArticleSettings());

                Assert.Equal(("10, 11", "1, 2"), (word.Key, word.Homograph));
                Assert.Contains("tæt på; i nærheden af", article.Html);
                // The meanings of both homographs appear in the one article.
                Assert.Contains("have kendskab til", article.Html);
            });
        }

        [Fact]
        public Task DictionaryController_SearchesWithWildcards()
        {
            return WithDictionary(true, async dictionary =>
            {
                var mapping = (await dictionary.GetMappings()).Single();

                // A leading * matches any beginning, so bog and ordbog are found because both end
                // in bog.
                Assert.Equal(new[] { "bog", "ordbog" }, (await dictionary.Search(mapping, "*bog")).Words.Select(w => w.Word));
            });
        }

        [Theory]
        [InlineData(true, "da-DK", true)]
        [InlineData(true, "en-GB", false)]
        [InlineData(false, "da-DK", false)]
        public Task DictionaryController_AllowsLookupInTheProfileLanguageWithAValidatedDictionary(bool access, string profileLanguage, bool allowed)
        {
            return WithDictionary(access, async dictionary =>
            {
                (bool, string)? changed = null;
                dictionary.AllowDictionaryLookupChanged += (s, e) => changed = e;

                dictionary.ProfileLanguageChanged(this, profileLanguage);

                // The event carries whether lookup is allowed and the first two letters of the
                // profile language, so en-GB gives en and is refused even with access.
                Assert.Equal((allowed, profileLanguage.Substring(0, 2)), changed);
                // Without access GetMappings gives an empty list, not null.
                Assert.Equal(access ? 1 : 0, (await dictionary.GetMappings()).Count);
            });
        }
    }
}
