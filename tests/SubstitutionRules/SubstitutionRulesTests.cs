/*
 * Checks that substitution rules come out as the same three-level tree of group, subgroup and
 * rule. The tree must match whether it is read from the installed files through SubstitutionRules
 * or from the online service through SubstitutionRulesOnline. It also checks that a profile
 * applies the user's rule states. RuleTree.Show flattens a tree into one string per rule, so a
 * whole tree compares as one array against Danish. The installed-resource tests clear the user
 * files before and after each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Profiles;
using Shared;
using SubstitutionRules;
using Tests.ProfilesTests;
using Tests.Resources;
using Tests.Support;
using Xunit;

namespace Tests.SubstitutionRulesTests
{
    static class RuleTree
    {
        // "group/subgroup/written>alternative(fromStart)" for each rule, with the enabled state of each level.
        public static string[] Show(List<AlternativeRule> rules)
        {
            // Walks group, then subgroup, then rule, so lines keep the tree's order. For example,
            // the first Danish line is rule 1, v>hv, in subgroup 1 of group 1, all enabled.
            return rules.SelectMany(g => g.Children.SelectMany(s => s.Children.Select(r =>
                $"{g.Group}:{g.Name}:{g.Enabled}/{s.Subgroup}:{s.Name}:{s.Enabled}/{r.Rule}:{r.Written}>{r.Alternative}:{r.FromStart}:{r.Enabled}"))).ToArray();
        }

        /// <summary>
        /// Expected tree for dictionary and user language "da": group 1 and every level under it
        /// enabled, group 2 with every level disabled.
        /// </summary>
        public static readonly string[] Danish =
        {
            "1:Stumme bogstaver:True/1:Stumt h:True/1:v>hv:True:True",
            "1:Stumme bogstaver:True/1:Stumt h:True/2:j>hj:True:True",
            "1:Stumme bogstaver:True/2:Stumt d:True/1:n>nd:False:True",
            "1:Stumme bogstaver:True/2:Stumt d:True/2:l>ld:False:True",
            "2:Lyde:False/1:Bløde og hårde lyde:False/1:b>p:False:False",
            "2:Lyde:False/1:Bløde og hårde lyde:False/2:d>t:False:False",
            "2:Lyde:False/1:Bløde og hårde lyde:False/3:g>k:False:False"
        };
    }

    [Collection("Installed resources")]
    public class SubstitutionRulesTests : IDisposable
    {
        readonly InstalledResources _resources;
        readonly ResourceManagerMac.ResourceManagerMac _rm;

        public SubstitutionRulesTests(InstalledResources resources)
        {
            _resources = resources;
            _rm = resources.NewResourceManager();
            // Cleared before and after, so each test starts from the installed rules with no
            // earlier user states.
            UserFiles.Clear(_rm);
        }

        public void Dispose()
        {
            UserFiles.Clear(_rm);
        }

        [Fact]
        public void InstalledRulesAreReadAsAGroupTree()
        {
            var rules = new SubstitutionRules.SubstitutionRules(_resources.Log, _rm).GetAlternativeRules("da", "da");

            Assert.Equal(RuleTree.Danish, RuleTree.Show(rules));
            // A "da" dictionary with user language "sv" yields no rules, so the user language is
            // part of the lookup.
            Assert.Empty(new SubstitutionRules.SubstitutionRules(_resources.Log, _rm).GetAlternativeRules("da", "sv"));
        }

        [Fact]
        public async Task UserRuleStatesApplyToTheProfilesRulesAndStayWhenAnotherProfileIsRead()
        {
            var profiles = await ProfileController.CreateAsync(_resources.Log, "da-DK", "da-DK", UserCategory.Eux, _rm, null,
                new SubstitutionRules.SubstitutionRules(_resources.Log, _rm), new UserInfo());
            AlternativeRulesConfig config = null;
            profiles.AlternativeRulesConfigChanged += (s, e) => config = e;

            // User states: subgroup 1/1 off, group 2 on, subgroup 2/1 on and only rule 2/1/2 on.
            // Against Danish, v>hv and j>hj drop out with subgroup 1/1, while n>nd and l>ld stay.
            // Of group 2, only d>t turns on, since b>p and g>k stay disabled, giving
            // "n,nd,1;l,ld,1;d,t,1;".
            profiles.AlternativeRulesUpdated(this, new List<AlternativeRulesUser>
            {
                new AlternativeRulesUser { Group = "1", Subgroup = "1", Rule = "", Enabled = false, DictLang = "da", UserLang = "da" },
                new AlternativeRulesUser { Group = "2", Subgroup = "", Rule = "", Enabled = true, DictLang = "da", UserLang = "da" },
                new AlternativeRulesUser { Group = "2", Subgroup = "1", Rule = "", Enabled = true, DictLang = "da", UserLang = "da" },
                new AlternativeRulesUser { Group = "2", Subgroup = "1", Rule = "2", Enabled = true, DictLang = "da", UserLang = "da" }
            });
            // Copying reads another profile; the current profile's active rules must still carry
            // the user states afterwards.
            var copy = await profiles.CopyProfile(Guid.Parse(profiles.CurrentProfileId), "Kopi");

            Assert.NotEqual(Guid.Empty, copy);
            Assert.Equal("n,nd,1;l,ld,1;d,t,1;", profiles.CurrentProfile.GetActiveRulesAsString());
            // config holds the last AlternativeRulesConfigChanged value, so the event must carry
            // the same string.
            Assert.Equal("n,nd,1;l,ld,1;d,t,1;", config.AlternativeRules);
        }
    }

    [Collection("Online server")]
    public class OnlineSubstitutionRulesTests
    {
        readonly OnlineServer _server;

        public OnlineSubstitutionRulesTests(OnlineServer server)
        {
            _server = server;
        }

        [Fact]
        public async Task ServiceRulesAreReadAsTheSameGroupTree()
        {
            var rm = _server.NewResourceManager();
            // Before sign-in the service gives an empty list; after it, the same tree as the
            // installed files.
            Assert.Empty(new SubstitutionRulesOnline(_server.Log, rm).GetAlternativeRules("da", "da"));

            await _server.SignIn(rm);

            Assert.Equal(RuleTree.Danish, RuleTree.Show(new SubstitutionRulesOnline(_server.Log, rm).GetAlternativeRules("da", "da")));
        }
    }
}
