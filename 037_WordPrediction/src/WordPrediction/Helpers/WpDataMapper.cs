/*
 * Converts configuration data into the online service's shapes. GetFromConfig builds
 * SuggestionSettings field by field from WordPredictionConfig, and the rule methods turn user
 * spelling-rule entries into SubstitutionRuleUser items. UpdateListFromAlternativeUsersList fills
 * a caller's list in place, which lets the online controller refresh the rules inside an existing
 * settings object.
 */
using System.Collections.Generic;
using Online.Services;
using Shared;

namespace WordPrediction.Helpers
{
    public static class WpDataMapper
    {
        public static SuggestionSettings GetFromConfig(WordPredictionConfig wordPredictionConfig)
        {
            // The enum cast below does not check the number; a value outside EDictionaryNo still
            // becomes that enum type.
            return new SuggestionSettings
            {
                UseContext = wordPredictionConfig.UseContext,
                PredictNextWord = wordPredictionConfig.PredictNextWord,
                ShowSpelling = wordPredictionConfig.SpellingAid,
                ShowHomophones = wordPredictionConfig.UseHomoPhone,
                WildCards = wordPredictionConfig.UseWildCards,
                MinPrefixLength = wordPredictionConfig.MinPrefixLength,
                MinSpellingLength = wordPredictionConfig.AlternativeNumberOfChars,
                MaxWordLength = wordPredictionConfig.LongestWord,
                DictionaryType = (EDictionaryNo)wordPredictionConfig.DictionaryNumber,
                MinWordLength = wordPredictionConfig.ShortestWord,
                NumberOfWords = wordPredictionConfig.NumberOfWords,
                NumberOfTopicWords = wordPredictionConfig.NumberOfTopicWords,
                DictionaryLanguage = wordPredictionConfig.DictionaryLanguage,
                UserLanguage = wordPredictionConfig.UserLanguage,
                MyTerms = new List<string>(),
                TopicDictionaryIds = new List<int>(),
            };
        }

        public static List<SubstitutionRuleUser> GetFromAlternativeRulesUser(List<AlternativeRulesUser> alternativeRulesUser)
        {
            // Null and empty input both give null, not an empty list; a non-empty input whose
            // entries are all skipped gives an empty list.
            if (alternativeRulesUser?.Count > 0)
            {
                var substitutionRuleUsers = new List<SubstitutionRuleUser>();
                UpdateListFromAlternativeUsersList(alternativeRulesUser, substitutionRuleUsers);
                return substitutionRuleUsers;
            }
            return null;
        }

        public static void UpdateListFromAlternativeUsersList(List<Shared.AlternativeRulesUser> alternativeRulesUser, List<SubstitutionRuleUser> ruleUsers)
        {
            // Cleared first, so the result replaces earlier rules; a null target throws here.
            ruleUsers.Clear();
            if (alternativeRulesUser?.Count > 0)
            {
                foreach (Shared.AlternativeRulesUser alternativeRule in alternativeRulesUser)
                {
                    var ruleUser = new SubstitutionRuleUser();
                    int idx = 0;
                    // Entries whose Group is not an integer are skipped.
                    if (int.TryParse(alternativeRule.Group, out idx))
                    {
                        ruleUser.GroupIdx = idx;
                        // Subgroup and rule entries also need a numeric Subgroup; an entry with
                        // Subgroup "x" is skipped.
                        if (alternativeRule.IsSubgroup || alternativeRule.IsRule)
                        {
                            if (!int.TryParse(alternativeRule.Subgroup, out idx))
                            {
                                continue;
                            }
                            ruleUser.SubGroupIdx = idx;
                        }
                        // Group and subgroup entries always pass here; a rule entry needs RuleIdx
                        // above 0, so a rule with RuleIdx 0 is dropped.
                        if (!alternativeRule.IsRule || alternativeRule.RuleIdx > 0)
                        {
                            ruleUser.RuleIdx = alternativeRule.RuleIdx;
                            ruleUser.Enabled = alternativeRule.Enabled;

                            ruleUsers.Add(ruleUser);
                        }
                    }
                }
            }
        }
    }
}
