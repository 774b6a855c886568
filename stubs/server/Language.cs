// Stand-in for the language services: word suggestions, terms lists (topic dictionaries), abbreviations, substitution
// rules, dictionary search and articles, spelling errors and suggestions, all computed from the small data files in
// data/ (frequency-ordered word lists per language, dictionaries.json, topics.json, ...). Grammar analysis and
// translation are plain stand-ins: the analysis finds nothing, translation goes word by word through the dictionaries.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using BraraTro.Exceptions.ExceptionClasses;
using BraraTro.Exceptions.ExceptionFamilies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    /// <summary>
    /// Answers the language endpoints from data read once into static fields: dictionaries, topic
    /// groups and substitution rules when the type loads, and word lists per language on first use.
    /// The Map methods register routes on a route group; each handler reads its request through
    /// Http.Object and answers through Http.Json. Spelling, suggestions and dictionary search share
    /// the same fuzzy matching: Lexicon gathers the known forms and Distance measures edits, and
    /// Corrections and Suggest rank by it. Spelling and grammar calls finish at once and store the
    /// whole result under a new identifier, which the status and result routes then look up.
    /// Unknown dictionaries, articles and analysis identifiers throw NotFound404.
    /// </summary>
    public static class Language
    {
        public class Entry
        {
            public string Word { get; set; }
            public string Homograph { get; set; }
            public string Pos { get; set; }
            public string Inflections { get; set; }
            public string Meaning { get; set; }
            public List<string> Idioms { get; set; } = new List<string>();
            public List<string> Formations { get; set; } = new List<string>();
            public Dictionary<string, string> Translation { get; set; } = new Dictionary<string, string>();
            /// <summary>
            /// Word alone when there is no homograph, else both joined by an underscore: Word
            /// "bank" with Homograph "2" gives "bank_2". GetArticle matches ArticleKey against this
            /// first.
            /// </summary>
            public string Key => string.IsNullOrEmpty(Homograph) ? Word : Word + "_" + Homograph;
        }

        /// <summary>
        /// One bilingual dictionary. Search and GetArticle pick it by Id. LanguageSource decides
        /// which lexicon and which translation direction its entries serve. The remaining strings
        /// are only handed back by GetDictionaries.
        /// </summary>
        public class DictionaryData
        {
            public int Id { get; set; }
            public string LanguageSource { get; set; }
            public string LanguageTarget { get; set; }
            public string Name { get; set; }
            public string DictionaryFilename { get; set; }
            public string AI { get; set; }
            public string Lookup { get; set; }
            public List<Entry> Entries { get; set; } = new List<Entry>();
        }

        /// <summary>
        /// Words feed three places: suggestions when the client lists this Id, the lexicon of the
        /// group's language, and nothing else here.
        /// </summary>
        public class TopicDictionary
        {
            public int Id { get; set; }
            public string Title { get; set; }
            public string Publisher { get; set; }
            public string ImageLink { get; set; }
            public List<string> Words { get; set; } = new List<string>();
        }

        public class TopicSubGroup
        {
            public string Name { get; set; }
            public List<TopicDictionary> TopicDictionaries { get; set; } = new List<TopicDictionary>();
        }

        public class TopicGroup
        {
            /// <summary>
            /// Compared with the two-letter code from Http.Lang2, both by the topicdictionaries
            /// route and by TopicDictionaries.
            /// </summary>
            public string Language { get; set; }
            public string Name { get; set; }
            public List<TopicSubGroup> SubGroups { get; set; } = new List<TopicSubGroup>();
        }

        /// <summary>
        /// Where Files.Read gives null, an empty list stands in, so lookups find nothing instead of
        /// failing on null.
        /// </summary>
        static readonly List<DictionaryData> Dictionaries = Files.Read<List<DictionaryData>>("dictionaries.json") ?? new List<DictionaryData>();
        static readonly List<TopicGroup> Topics = Files.Read<List<TopicGroup>>("topics.json") ?? new List<TopicGroup>();
        /// <summary>
        /// Cache of word lists keyed by language code, filled only through Words.
        /// </summary>
        static readonly ConcurrentDictionary<string, List<string>> WordLists = new ConcurrentDictionary<string, List<string>>();
        /// <summary>
        /// Finished results by identifier: written by Analysis, read by Status and Result.
        /// </summary>
        static readonly ConcurrentDictionary<string, object> Analyses = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// A run of letters, optionally joined to further letters by one apostrophe or hyphen:
        /// "don't" and "well-known" are single matches, while "rock--roll" gives "rock" and "roll".
        /// </summary>
        static readonly Regex WordPattern = new Regex(@"\p{L}+(?:['’-]\p{L}+)*");
        /// <summary>
        /// The order here is the order of every language list returned.
        /// </summary>
        static readonly string[] Languages = { "da", "nb", "sv", "nl", "en" };
        /// <summary>
        /// LanguageList and the /v1/languages route index this directly. A code added to Languages
        /// without an entry here would throw KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<string, (string Name, string Locale, string Country, string Display)> LanguageNames = new Dictionary<string, (string, string, string, string)>
        {
            { "da", ("Danish", "da-DK", "DK", "Dansk") }, { "nb", ("Norwegian", "nb-NO", "NO", "Norsk") }, { "sv", ("Swedish", "sv-SE", "SE", "Svenska") },
            { "nl", ("Dutch", "nl-NL", "NL", "Nederlands") }, { "en", ("English", "en-GB", "GB", "English") }
        };

        /// <summary>The language's words, most frequent first.</summary>
        public static List<string> Words(string lang2)
        {
            // The first call per code reads the file. A missing file caches an empty list, so a
            // file added later is not seen while the process runs.
            return WordLists.GetOrAdd(lang2, l =>
            {
                string path = Path.Combine(Files.Root, "words", l + ".txt");
                // Lines are trimmed and blanks dropped. Distinct keeps the first occurrence, so
                // the frequency order of the file survives.
                return File.Exists(path) ? File.ReadAllLines(path).Select(w => w.Trim()).Where(w => w.Length > 0).Distinct().ToList() : new List<string>();
            });
        }

        /// <summary>Every word form the data knows for the language, lower case.</summary>
        static HashSet<string> Lexicon(string lang2)
        {
            // Built anew on each call from four sources: the word list, the entries and
            // inflections of dictionaries whose source is this language, and this language's topic
            // words.
            var lexicon = new HashSet<string>(Words(lang2).Select(w => w.ToLowerInvariant()));
            foreach (Entry e in Dictionaries.Where(d => d.LanguageSource == lang2).SelectMany(d => d.Entries))
            {
                lexicon.Add(e.Word.ToLowerInvariant());
                // Inflections are comma-separated: "runs, ran ,running" adds "runs", "ran" and
                // "running". A null value adds nothing.
                lexicon.UnionWith((e.Inflections ?? "").Split(',').Select(i => i.Trim().ToLowerInvariant()).Where(i => i.Length > 0));
            }
            lexicon.UnionWith(TopicDictionaries(lang2).SelectMany(t => t.Words).Select(w => w.ToLowerInvariant()));
            return lexicon;
        }

        static IEnumerable<TopicDictionary> TopicDictionaries(string lang2)
        {
            // A null language takes topic groups of every language; Suggest relies on this to
            // resolve topic ids across languages.
            return Topics.Where(g => lang2 == null || g.Language == lang2).SelectMany(g => g.SubGroups).SelectMany(s => s.TopicDictionaries);
        }

        /// <summary>Edit distance with transpositions (optimal string alignment).</summary>
        static int Distance(string a, string b)
        {
            // d[i, j] is the cost of turning the first i letters of a into the first j letters of
            // b. The first row and column count pure insertions or deletions, so an empty a gives
            // b.Length.
            var d = new int[a.Length + 1, b.Length + 1];
            for (int i = 0; i <= a.Length; i++) d[i, 0] = i;
            for (int j = 0; j <= b.Length; j++) d[0, j] = j;
            for (int i = 1; i <= a.Length; i++)
            {
                for (int j = 1; j <= b.Length; j++)
                {
                    int cost = a[i - 1] == b[j - 1] ? 0 : 1;
                    d[i, j] = Math.Min(Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1), d[i - 1, j - 1] + cost);
                    // An adjacent swap costs 1, so "teh" to "the" is 1 where plain Levenshtein
                    // gives 2. A swapped pair is not edited again, so "ca" to "abc" is 3, not 2.
                    if (i > 1 && j > 1 && a[i - 1] == b[j - 2] && a[i - 2] == b[j - 1])
                    {
                        d[i, j] = Math.Min(d[i, j], d[i - 2, j - 2] + 1);
                    }
                }
            }
            return d[a.Length, b.Length];
        }

        /// <summary>The nearest known words, most frequent first among equals.</summary>
        static List<string> Corrections(string word, string lang2, int count)
        {
            string lower = word.ToLowerInvariant();
            // Words longer than five letters may be two edits away, shorter ones one: "wrod"
            // accepts only distance 1.
            int limit = lower.Length > 5 ? 2 : 1;
            // Frequency-ordered words come first and Distinct keeps them first. Because OrderBy is
            // stable, equal distances stay in frequency order. Distance 0 is dropped, so the word
            // itself, in any case, is never offered.
            var corrections = Words(lang2).Concat(Lexicon(lang2)).Distinct()
                .Select(w => (Word: w, Distance: Distance(lower, w.ToLowerInvariant())))
                .Where(x => x.Distance > 0 && x.Distance <= limit)
                .OrderBy(x => x.Distance).Take(count).Select(x => MatchCase(word, x.Word)).ToList();
            return corrections;
        }

        static string MatchCase(string typed, string word)
        {
            // Two or more letters all in capitals give the word in capitals: "TEH" gives "THE". A
            // capital first letter, including a single capital letter, capitalizes only the first
            // letter; otherwise the word is unchanged.
            if (typed.Length > 1 && typed.All(ch => !char.IsLetter(ch) || char.IsUpper(ch)))
            {
                return word.ToUpperInvariant();
            }
            return typed.Length > 0 && char.IsUpper(typed[0]) ? char.ToUpperInvariant(word[0]) + word.Substring(1) : word;
        }

        public static void MapSuggestions(RouteGroupBuilder g)
        {
            // Settings come from the JSON body, the text and case from the query, and the caller's
            // own term lists from Storage.
            g.MapPost("/v1/suggestions", async (HttpContext c, string context, string returncase) =>
                Http.Json(Suggest(context ?? "", returncase ?? "", await Http.Object(c), Storage.MyTermsWords(Http.User(c)))));
            // Only languages with a non-empty word file are listed, as lower-case locales such as
            // "da-dk".
            g.MapGet("/v1/languages", () => Http.Json(Languages.Where(l => Words(l).Count > 0).Select(l => LanguageNames[l].Locale.ToLowerInvariant())));
            // Topic groups of one language, with ids and titles but without their words.
            g.MapGet("/v1/topicdictionaries", (string language) => Http.Json(Topics.Where(t => t.Language == Http.Lang2(language)).Select(t => new
            {
                t.Name,
                SubGroups = t.SubGroups.Select(s => new { s.Name, TopicDictionaries = s.TopicDictionaries.Select(d => new { d.Id, d.Title, d.Publisher, d.ImageLink }) })
            })));
        }

        /// <summary>Completions of the word being typed (or next words), topic and own terms first, then spelling help.</summary>
        static List<object> Suggest(string context, string returnCase, JObject s, Dictionary<string, List<string>> myTerms)
        {
            string lang = Http.Lang2((string)s["DictionaryLanguage"]);
            bool wildCards = (bool?)s["WildCards"] ?? false;
            string prefix = Regex.Match(context, wildCards ? @"[\p{L}\p{M}'*?-]*$" : @"[\p{L}\p{M}'-]*$").Value;
            // At least one suggestion, five by default. Topic words are off unless
            // NumberOfTopicWords is set.
            int count = Math.Max(1, (int?)s["NumberOfWords"] ?? 5);
            int topicCount = Math.Max(0, (int?)s["NumberOfTopicWords"] ?? 0);
            // A maximum of 0 or less means no upper limit, as fits shows.
            int minLength = (int?)s["MinWordLength"] ?? 0, maxLength = (int?)s["MaxWordLength"] ?? 0;
            // With an empty prefix, suggestions come only when PredictNextWord is set. Since every
            // word then passes starts, prediction offers the top of the lists whatever the
            // context. A prefix shorter than MinPrefixLength (default 1) gets nothing.
            if ((prefix.Length == 0 && !((bool?)s["PredictNextWord"] ?? false)) || (prefix.Length > 0 && prefix.Length < ((int?)s["MinPrefixLength"] ?? 1)))
            {
                return new List<object>();
            }
            // How many of the most frequent words are searched: Small gives 100, Basis 200,
            // Extended 400, and any other or missing value the whole list.
            int size = s["DictionaryType"]?.ToString() switch { "Small" or "1" => 100, "Basis" or "2" => 200, "Extended" or "3" => 400, _ => int.MaxValue };
            Func<string, bool> fits = w => w.Length >= minLength && (maxLength <= 0 || w.Length <= maxLength);
            Func<string, string, bool> starts = (w, p) => w.StartsWith(p, StringComparison.OrdinalIgnoreCase);
            if (wildCards && prefix.IndexOfAny(new[] { '*', '?' }) >= 0)
            {
                // The prefix is escaped first so only * and ? become wildcards. With no end
                // anchor, "c?t" matches "cat" and also "cottage". From here on, starts ignores its
                // second argument.
                var pattern = new Regex("^" + Regex.Escape(prefix.ToLowerInvariant()).Replace(@"\*", ".*").Replace(@"\?", "."), RegexOptions.IgnoreCase);
                starts = (w, p) => pattern.IsMatch(w);
            }

            var topicIds = s["TopicDictionaryIds"]?.ToObject<List<int>>() ?? new List<int>();
            var myTermIds = s["MyTerms"]?.ToObject<List<string>>() ?? new List<string>();
            // Words of the chosen topic dictionaries in any language, then the caller's term lists
            // whose ids are known; unknown ids are skipped.
            var topicWords = TopicDictionaries(null).Where(t => topicIds.Contains(t.Id)).SelectMany(t => t.Words)
                .Concat(myTermIds.Where(myTerms.ContainsKey).SelectMany(id => myTerms[id])).Distinct();
            var result = new List<(string Word, string Origin, string Spelling)>();
            // Topic words take the first slots, at most min(NumberOfTopicWords, count).
            foreach (string w in topicWords.Where(w => fits(w) && starts(w, prefix)).Take(Math.Min(topicCount, count)))
            {
                result.Add((w, "Topic", "Normal"));
            }
            var help = new List<string>();
            // Spelling help needs ShowSpelling, a prefix of at least MinSpellingLength letters
            // (default 3), and no wildcard.
            if (((bool?)s["ShowSpelling"] ?? false) && prefix.Length >= ((int?)s["MinSpellingLength"] ?? 3) && prefix.IndexOfAny(new[] { '*', '?' }) < 0)
            {
                var alternatives = Alternatives(prefix.ToLowerInvariant(), lang, s["SubstitutionRules"]?.ToObject<List<JObject>>() ?? new List<JObject>());
                // Help words are those that do not start with the prefix but start with a
                // substitution alternative. For prefixes over three letters, a word also counts if
                // its opening letters are within one edit (two past five letters) of the prefix.
                // Help takes half the free slots, rounded down: count 5 with one topic word leaves
                // (5-1)/2 = 2.
                help = Words(lang).Take(size).Where(w => fits(w) && !starts(w, prefix)
                    && (alternatives.Any(a => starts(w, a)) || (prefix.Length > 3
                        && Distance(w.Substring(0, Math.Min(w.Length, prefix.Length)).ToLowerInvariant(), prefix.ToLowerInvariant()) <= (prefix.Length > 5 ? 2 : 1))))
                    .Take((count - result.Count) / 2).ToList();
            }
            // Plain completions fill what remains, here 5-1-2 = 2, skipping words already taken as
            // topic words. Help is reserved before this step but is added after it, so it comes
            // last.
            foreach (string w in Words(lang).Take(size).Where(w => fits(w) && starts(w, prefix) && result.All(r => r.Word != w)).Take(count - result.Count - help.Count))
            {
                result.Add((w, "Normal", "Normal"));
            }
            result.AddRange(help.Select(w => (w, "Normal", "Help")));

            return result.Select(r => (object)new
            {
                // Without a requested case, the result copies the prefix's case through MatchCase:
                // "Ca" gives "Cat", and an empty prefix leaves the word as it is.
                Word = returnCase == "RETURNCASE_ALLCAPITAL" ? r.Word.ToUpperInvariant()
                    : returnCase == "RETURNCASE_FIRSTCAPITAL" ? char.ToUpperInvariant(r.Word[0]) + r.Word.Substring(1) : MatchCase(prefix, r.Word),
                r.Origin,
                r.Spelling
            }).ToList();
        }

        /// <summary>The prefix as the enabled substitution rules say it may have been meant.</summary>
        static List<string> Alternatives(string prefix, string lang, List<JObject> userRules)
        {
            var alternatives = new List<string>();
            // A user rule with the same group, subgroup and rule indexes overrides the default. A
            // rule without Enabled, or no such rule, keeps the default. Groups are looked up as
            // (group, 0, 0) and subgroups as (group, subgroup, 0).
            Func<int, int, int, bool, bool> enabled = (g, sg, r, byDefault) =>
                (bool?)userRules.FirstOrDefault(u => (int?)u["GroupIdx"] == g && (int?)u["SubGroupIdx"] == sg && (int?)u["RuleIdx"] == r)?["Enabled"] ?? byDefault;
            // Each group, subgroup and rule needs Index and DefaultEnabled, and each rule needs
            // Written, Alternative and ApplyAt; a missing Index or DefaultEnabled makes its cast
            // throw.
            foreach (JObject group in RuleGroups(lang).Where(gr => enabled((int)gr["Index"], 0, 0, (bool)gr["DefaultEnabled"])))
            {
                int gi = (int)group["Index"];
                foreach (JObject sub in group["SubGroups"].Where(sg => enabled(gi, (int)sg["Index"], 0, (bool)sg["DefaultEnabled"])))
                {
                    foreach (JToken rule in sub["Rules"].Where(r => enabled(gi, (int)sub["Index"], (int)r["Index"], (bool)r["DefaultEnabled"])))
                    {
                        string written = (string)rule["Written"], alternative = (string)rule["Alternative"];
                        bool fromStart = string.Equals((string)rule["ApplyAt"], "FromStart", StringComparison.OrdinalIgnoreCase);
                        // FromStart rules apply only at position 0. Other rules search from
                        // position 1, so they never replace the first letter. With prefix "kaka"
                        // and rule "k"→"c", the result is "caka" from the start and "kaca"
                        // otherwise.
                        for (int at = prefix.IndexOf(written, fromStart ? 0 : 1, StringComparison.Ordinal); at >= 0 && (!fromStart || at == 0);
                             at = at + 1 < prefix.Length ? prefix.IndexOf(written, at + 1, StringComparison.Ordinal) : -1)
                        {
                            // Each occurrence gives its own alternative, with only that occurrence
                            // replaced.
                            alternatives.Add(prefix.Substring(0, at) + alternative + prefix.Substring(at + written.Length));
                            if (fromStart)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return alternatives;
        }

        /// <summary>
        /// Rule groups per two-letter code. The substitutiongroups route returns them raw, and
        /// Alternatives walks them.
        /// </summary>
        static readonly Dictionary<string, List<JObject>> SubstitutionRules = Files.Read<Dictionary<string, List<JObject>>>("substitutionrules.json") ?? new Dictionary<string, List<JObject>>();

        static IEnumerable<JObject> RuleGroups(string lang)
        {
            return SubstitutionRules.TryGetValue(lang, out var groups) ? groups : new List<JObject>();
        }

        public static void MapAbbreviations(RouteGroupBuilder g)
        {
            // Read once, when the routes are mapped.
            var all = Files.Read<Dictionary<string, List<string>>>("abbreviations.json") ?? new Dictionary<string, List<string>>();
            g.MapGet("/v1/Abbreviations/GetAll", () => Http.Json(all));
            // A key matches if it equals the asked language ignoring case, or if both give the
            // same Http.Lang2 value. The first match wins, and no match gives an empty list.
            g.MapGet("/v1/Abbreviations", (string language) =>
                Http.Json(all.Where(a => a.Key.Equals(language ?? "", StringComparison.OrdinalIgnoreCase) || Http.Lang2(a.Key) == Http.Lang2(language))
                    .Select(a => a.Value).FirstOrDefault() ?? new List<string>()));
        }

        public static void MapSubstitutionRules(RouteGroupBuilder g)
        {
            // The dictionary language wins; the user language is used only when it is absent.
            g.MapGet("/v1/substitutiongroups", (string userlanguage, string dictionaryLanguage) => Http.Json(RuleGroups(Http.Lang2(dictionaryLanguage ?? userlanguage))));
        }

        public static void MapDictionary(RouteGroupBuilder g)
        {
            // Entries are left out; Search and GetArticle reach them by Id.
            g.MapGet("/v1/GetDictionaries", () => Http.Json(Dictionaries.Select(d => new { d.Id, d.LanguageSource, d.LanguageTarget, d.Name, d.DictionaryFilename, d.AI, d.Lookup })));
            g.MapPost("/v1/Search", async (HttpContext c) =>
            {
                JObject request = await Http.Object(c);
                DictionaryData dictionary = DictionaryOf((int?)request["DictionaryId"]);
                string word = ((string)request["Word"] ?? "").Trim().ToLowerInvariant();
                // Entries that start with the typed word, or that have an inflection equal to it,
                // are listed with the exact word first and the rest alphabetical. An empty word
                // starts every entry, so all entries are listed.
                var found = dictionary.Entries.Where(e => e.Word.ToLowerInvariant().StartsWith(word)
                        || (e.Inflections ?? "").Split(',').Any(i => i.Trim().ToLowerInvariant() == word))
                    .OrderBy(e => e.Word.ToLowerInvariant() == word ? 0 : 1).ThenBy(e => e.Word).ToList();
                if (found.Count == 0 && word.Length > 0)
                {
                    // Only when nothing matched: entries within the same edit limit as
                    // Corrections, in file order.
                    found = dictionary.Entries.Where(e => Distance(e.Word.ToLowerInvariant(), word) <= (word.Length > 5 ? 2 : 1)).ToList();
                }
                return Http.Json(found.Select(e => new { e.Word, e.Homograph, e.Key }));
            });
            g.MapPost("/v1/GetArticle", async (HttpContext c) =>
            {
                JObject request = await Http.Object(c);
                DictionaryData dictionary = DictionaryOf((int?)request["DictionaryId"]);
                // By key first, then the first entry with the word ignoring case, else 404.
                Entry entry = dictionary.Entries.FirstOrDefault(e => e.Key == (string)request["ArticleKey"])
                    ?? dictionary.Entries.FirstOrDefault(e => e.Word.Equals((string)request["Word"] ?? "", StringComparison.OrdinalIgnoreCase))
                    ?? throw new NotFound404("No article for " + request["Word"]);
                JToken settings = request["Settings"] ?? new JObject();
                // Any setting the request leaves out counts as shown.
                Func<string, bool> show = key => (bool?)settings[key] ?? true;
                var html = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + SecurityElement.Escape(entry.Word) + "</title></head><body><div class=\"article\">");
                html.Append("<h1>" + SecurityElement.Escape(entry.Word) + (string.IsNullOrEmpty(entry.Homograph) ? "" : "<sup>" + entry.Homograph + "</sup>") + "</h1>");
                if (show("ReadAloud"))
                {
                    html.Append("<button onclick=\"webReader.webReaderRead('" + entry.Word.Replace("'", "\\'") + "', 'WORD')\">&#128266;</button>");
                }
                html.Append("<div class=\"pos\">" + SecurityElement.Escape(entry.Pos) + "</div>");
                if (show("ShowInflections") && !string.IsNullOrEmpty(entry.Inflections))
                {
                    html.Append("<div class=\"inflections\">" + SecurityElement.Escape(entry.Inflections) + "</div>");
                }
                if (show("ShowMeaning"))
                {
                    html.Append("<div class=\"meaning\">" + SecurityElement.Escape(entry.Meaning) + "</div>");
                }
                if (show("ShowIdioms") && entry.Idioms.Count > 0)
                {
                    html.Append("<ul class=\"idioms\">" + string.Concat(entry.Idioms.Select(i => "<li>" + SecurityElement.Escape(i) + "</li>")) + "</ul>");
                }
                if (show("ShowWordFormations") && entry.Formations.Count > 0)
                {
                    html.Append("<div class=\"formations\">" + SecurityElement.Escape(string.Join(", ", entry.Formations)) + "</div>");
                }
                // The article goes back as a string in the Html field of the JSON answer.
                return Http.Json(new { Html = html.Append("</div></body></html>").ToString() });
            });
        }

        static DictionaryData DictionaryOf(int? id)
        {
            // A null id equals no Id, so it ends in NotFound404 too.
            return Dictionaries.FirstOrDefault(d => d.Id == id) ?? throw new NotFound404("No dictionary " + id);
        }

        public static void MapSpelling(RouteGroupBuilder g)
        {
            g.MapPost("/v1/Spelling/SpellingErrors", async (HttpContext c) =>
            {
                JObject request = await Http.Object(c);
                string text = (string)request["Text"] ?? "", lang = Http.Lang2((string)request["Lcid"]);
                HashSet<string> lexicon = Lexicon(lang);
                // Each word whose lower-case form is not in the lexicon becomes a span with an
                // exclusive End and up to five corrections: in "Teh cat", "Teh" gives Start 0 and
                // End 3.
                var spans = WordPattern.Matches(text).Where(m => !lexicon.Contains(m.Value.ToLowerInvariant()))
                    .Select(m => new { Start = m.Index, End = m.Index + m.Length, Label = "SPELLING", Text = m.Value, Correction = Corrections(m.Value, lang, 5), Annotations = new List<object>() });
                // The spans are computed here by ToList and stored whole. The answer carries only
                // the identifier, and the client fetches the spans through
                // GetSpellingErrorsResult.
                return Http.Json(Analysis(new List<object> { new { Text = text, Pos_analysis = new List<object>(), Constituents = new List<object>(), Spans = spans.ToList() } }));
            });
            g.MapPost("/v1/Spelling/SpellingSuggestions", async (HttpContext c) =>
            {
                JObject request = await Http.Object(c);
                string word = ((string)request["Text"] ?? "").Trim();
                return Http.Json(Analysis(new { Suggestions = Corrections(word, Http.Lang2((string)request["Lcid"]), 8), Word = word }));
            });
            g.MapGet("/v1/Spelling/GetStatus", (string identifier) => Http.Json(Status(identifier)));
            // Both result routes read the same store, so either accepts the identifier of either
            // kind of analysis.
            g.MapGet("/v1/Spelling/GetSpellingErrorsResult", (string identifier) => Http.Json(Result(identifier)));
            g.MapGet("/v1/Spelling/GetSpellingSuggestionsResult", (string identifier) => Http.Json(Result(identifier)));
            // Two-letter codes, only for languages with a word list.
            g.MapGet("/v1/Spelling/GetLanguages", () => Http.Json(LanguageList(l => l, l => Words(l).Count > 0)));
        }

        /// <summary>Keeps a finished analysis for its status and result calls.</summary>
        static object Analysis(object result)
        {
            // Every call stores under a fresh GUID and reports Finished at once.
            string id = Guid.NewGuid().ToString();
            Analyses[id] = result;
            return new { Identifier = id, State = "Finished" };
        }

        static object Status(string identifier)
        {
            // A null or unknown identifier reports Failed instead of throwing, whereas Result
            // throws 404.
            return new { Identifier = identifier, State = Analyses.ContainsKey(identifier ?? "") ? "Finished" : "Failed" };
        }

        static object Result(string identifier)
        {
            return Analyses.TryGetValue(identifier ?? "", out object result) ? result : throw new NotFound404("No analysis " + identifier);
        }

        static IEnumerable<object> LanguageList(Func<string, string> code, Func<string, bool> served)
        {
            // The code function picks the form of LanguageCode: two-letter for spelling and
            // grammar, locale for translation.
            return Languages.Where(served).Select(l => new { LanguageName = LanguageNames[l].Name, LanguageCode = code(l), LanguageCountryCode = LanguageNames[l].Country, DisplayName = LanguageNames[l].Display });
        }

        public static void MapGrammar(RouteGroupBuilder g)
        {
            g.MapPost("/v1/Grammar/ProcessText", async (HttpContext c) =>
            {
                JObject request = await Http.Object(c);
                // The text comes back with no spans, stored like a spelling analysis.
                return Http.Json(Analysis(new List<object> { new { Text = (string)request["Text"] ?? "", Pos_analysis = new List<object>(), Constituents = new List<object>(), Spans = new List<object>() } }));
            });
            g.MapGet("/v1/Grammar/GetStatus", (string identifier) => Http.Json(Status(identifier)));
            g.MapGet("/v1/Grammar/GetResult", (string identifier) => Http.Json(Result(identifier)));
            g.MapGet("/v1/Grammar/GetLanguages", () => Http.Json(LanguageList(l => l, l => true)));
        }

        public static void MapTranslate(RouteGroupBuilder g)
        {
            g.MapPost("/v1/Translate", async (HttpContext c) =>
            {
                JObject request = await Http.Object(c);
                // The target defaults to da-DK when absent; the source has no default. Equal
                // languages return the text unchanged.
                string from = Http.Lang2((string)request["SourceLanguage"]), to = Http.Lang2((string)request["TargetLanguage"] ?? "da-DK");
                string text = (string)request["Text"] ?? "";
                // Only letter runs are replaced, so spaces and punctuation stay where they were.
                return Http.Json(new { Text = from == to ? text : WordPattern.Replace(text, m => Translate(m.Value, from, to)) });
            });
            g.MapGet("/v1/GetLanguages", () => Http.Json(LanguageList(l => LanguageNames[l].Locale, l => true)));
        }

        /// <summary>The word in the other language where a dictionary entry gives it (both ways), else the word itself.</summary>
        static string Translate(string word, string from, string to)
        {
            string lower = word.ToLowerInvariant();
            // First pass: an entry of a source-language dictionary, equal ignoring case, that has
            // a translation into the target.
            foreach (Entry e in Dictionaries.SelectMany(d => d.Entries.Select(e => (d, e))).Where(x => x.d.LanguageSource == from).Select(x => x.e))
            {
                if (e.Word.ToLowerInvariant() == lower && e.Translation.TryGetValue(to, out string t))
                {
                    return MatchCase(word, t);
                }
            }
            // Second pass, the reverse direction: with "Hus" from da to en, an English entry
            // "house" whose Translation["da"] is "hus" gives "House". In each pass the first match
            // in file order wins.
            foreach (Entry e in Dictionaries.Where(d => d.LanguageSource == to).SelectMany(d => d.Entries))
            {
                if (e.Translation.TryGetValue(from, out string t) && t.ToLowerInvariant() == lower)
                {
                    return MatchCase(word, e.Word);
                }
            }
            return word;
        }
    }
}
