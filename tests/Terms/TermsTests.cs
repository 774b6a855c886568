/*
 * Checks the terms lists kept in files. TermsListsController lists the installed da topics
 * together with own lists that MyTerms saved to file. MyTerms saves word counts, reads them back
 * and edits them. ProfileController keeps activated lists in the profile, so a new controller
 * reads them back. User files are cleared before and after each test, so only lists made in the
 * test are present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Profiles;
using Shared;
using Shared.ViewModels;
using Terms;
using Tests.ProfilesTests;
using Tests.Resources;
using Xunit;

namespace Tests.TermsTests
{
    /// <summary>
    /// Terms lists kept in files: the installed topics (da and nb) and the user's own lists.
    /// </summary>
    [Collection("Installed resources")]
    public class TermsTests : IDisposable
    {
        readonly InstalledResources _resources;
        readonly ResourceManagerMac.ResourceManagerMac _rm;

        public TermsTests(InstalledResources resources)
        {
            _resources = resources;
            _rm = resources.NewResourceManager();
            UserFiles.Clear(_rm);
        }

        public void Dispose()
        {
            UserFiles.Clear(_rm);
        }

        MyTerms NewMyTerms()
        {
            return new MyTerms(_rm, new GCWrapper());
        }

        [Fact]
        public void TermsListsController_ListsTheSystemListsOfTheLanguageAndTheOwnLists()
        {
            var own = NewMyTerms();
            own.AddWords("hest ko gris", true);
            // Saved under id "10001" with its title, which the controller must show as the only
            // own list.
            own.SaveToFile("Dyr på gården", "10001");

            ITermsLists lists = new TermsListsController(_resources.Log, _rm);
            lists.InitTermsListsController("Alle", "da", "Fagord", "Egne fagord", "terms_image");
            lists.GetTermsLists("da");

            var terms = lists.GetTerms();
            Assert.Equal(new[] { "101", "102", "103" }, terms.OfType<TermsListViewModel>().Select(t => t.Id).OrderBy(id => id));
            Assert.Equal(("10001", "Dyr på gården"), terms.OfType<MyTermsListViewModel>().Select(t => (t.Id, t.Title)).Single());
            Assert.Equal(new[] { "Skole" }, lists.GetCategories().Select(c => c.Category));
            // Own-list subjects are left out by their category; the ordering puts "Alle" first and
            // sorts the rest, so the check does not depend on listing order.
            Assert.Equal(new[] { "Alle", "Matematik", "Natur" }, lists.GetSubjects().Where(s => s.Category != "Egne fagord").Select(s => s.Subject).OrderBy(s => s != "Alle").ThenBy(s => s));
        }

        [Fact]
        public void OwnTermsAreSavedReadBackAndEdited()
        {
            var own = NewMyTerms();
            // Words are counted as written: "Hesten" twice, and the full stop after "løber" does
            // not become part of the word.
            own.AddWords("Hesten løber. Hesten springer", true);
            own.SaveToFile("Heste", "10002");

            var read = NewMyTerms();
            Assert.True(read.ReadMyTerms("10002"));
            Assert.Equal(new Dictionary<string, int> { { "Hesten", 2 }, { "løber", 1 }, { "springer", 1 } }, read.Words);

            // A web address is left out, and the words after it on the line are kept.
            read.AddWords("løber https://skole.dk/heste trav", true);
            // Deleting removes "springer" entirely, while adding "løber" again raises its count
            // from 1 to 2.
            read.DeleteWord("springer");
            read.SaveToFile("Heste", "10002");

            var edited = NewMyTerms();
            edited.ReadMyTerms("10002");
            Assert.Equal(new Dictionary<string, int> { { "Hesten", 2 }, { "løber", 2 }, { "trav", 1 } }, edited.Words);
        }

        [Fact]
        public async Task ActivatedTermsListIsKeptInTheProfile()
        {
            var profiles = await ProfileController.CreateAsync(_resources.Log, "da-DK", "da-DK", UserCategory.Eux, _rm, null,
                new SubstitutionRules.SubstitutionRules(_resources.Log, _rm), new UserInfo());
            ActiveTermsListConfig changed = null;
            profiles.ActiveTermsChanged += (s, e) => changed = e;

            // Activations: 101 (true, true), 10001 (true, false), then 102 on and off. The
            // expected map holds 101 true and 10001 false and has no 102, so the map value follows
            // the third argument and a false second argument removes the list.
            profiles.ActivatedTermsList(this, new ActivatedTermsList("101", true, true));
            profiles.ActivatedTermsList(this, new ActivatedTermsList("10001", true, false));
            profiles.ActivatedTermsList(this, new ActivatedTermsList("102", true, true));
            profiles.ActivatedTermsList(this, new ActivatedTermsList("102", false, true));
            // Another profile is created and the controller stopped before the checks, so the
            // active lists must survive both.
            await profiles.CreateProfileFromCore(new CreateProfileInfo { ProfileName = "Egen", ProfileLocale = "da-DK", VoiceId = "voice" }, null);
            await profiles.Stop();

            Assert.Equal(new Dictionary<string, bool> { { "101", true }, { "10001", false } }, changed.GetActiveTerms());
            // A second controller reads the stored profile, and its ActiveTerms must equal the
            // last ActiveTermsChanged value.
            var again = await ProfileController.CreateAsync(_resources.Log, "da-DK", "da-DK", UserCategory.Eux, _rm, null,
                new SubstitutionRules.SubstitutionRules(_resources.Log, _rm), new UserInfo());
            Assert.Equal(new Dictionary<string, bool> { { "101", true }, { "10001", false } }, again.ActiveTerms);
        }
    }
}
