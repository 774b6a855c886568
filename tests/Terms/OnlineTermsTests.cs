/*
 * Checks an own terms list against the online service. MyTerms counts the words, and
 * MyTermsService creates the list and then fills it. OnlineTermsListsController must then show it
 * beside the service's topic lists, groups and subjects. DeleteAllAsync first empties the user's
 * own lists, so the single own list found is the one this test made, and its word counts are read
 * back from the service at the end.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Online.Services;
using Online.Services.DataClasses.Terms;
using Shared;
using Shared.ViewModels;
using Terms;
using Tests.Support;
using Xunit;

namespace Tests.TermsTests
{
    /// <summary>
    /// Terms lists of the services (topic dictionaries of the suggestions service, own lists of the own-terms service).
    /// </summary>
    [Collection("Online server")]
    public class OnlineTermsTests
    {
        readonly OnlineServer _server;

        public OnlineTermsTests(OnlineServer server)
        {
            _server = server;
        }

        [Fact]
        public async Task OwnListIsSavedToTheServiceAndListedWithTheServiceLists()
        {
            var rm = _server.NewResourceManager();
            await _server.SignIn(rm);
            var service = new MyTermsService(_server.Log, rm);
            await service.DeleteAllAsync();

            // As MyTermViewController saves a new list: the words are gathered by MyTerms, the list is created and updated.
            var own = new MyTerms(rm, new GCWrapper());
            // Repeated words are counted, so "hest ko hest" gives hest 2 and ko 1, the counts read
            // back at the end.
            own.AddWords("hest ko hest", true);
            var (created, list) = await service.CreateAsync("Dyr på gården");
            // The update sends the whole list with the created id, name and maxWords, an empty
            // imageLink and the counted words.
            var (updated, _) = await service.UpdateAsync(new Online.Services.DataClasses.Terms.Terms { id = list.id, name = list.name, imageLink = string.Empty, maxWords = list.maxWords,
                words = own.Words.Select(w => new OneWord { word = w.Key, freq = w.Value }).ToList() });
            // Both calls must report ErrorTypes.None.
            Assert.Equal((ErrorTypes.None, ErrorTypes.None), (created, updated));

            ITermsLists lists = new OnlineTermsListsController(_server.Log, rm);
            lists.InitTermsListsController("Alle", "da", "Fagord", "Egne fagord", "terms_image");
            var groups = lists.GetTermsLists("da");

            Assert.Equal(new[] { "Skole" }, groups.Select(g => g.Name));
            Assert.Equal(new[] { "101", "102", "103" }, lists.GetTerms().OfType<TermsListViewModel>().Select(t => t.Id).OrderBy(id => id));
            Assert.Equal((list.id, "Dyr på gården"), lists.GetTerms().OfType<MyTermsListViewModel>().Select(t => (t.Id, t.Title)).Single());
            // Subjects come in the service's order, with "Alle", the label passed to
            // InitTermsListsController, first.
            Assert.Equal(new[] { "Alle", "Natur", "Matematik" }, lists.GetSubjects().Select(s => s.Subject));
            var (_, terms) = await service.ReadAsync(list.id);
            Assert.Equal(new Dictionary<string, int> { { "hest", 2 }, { "ko", 1 } }, terms.words.ToDictionary(w => w.word, w => w.freq));
        }
    }
}
