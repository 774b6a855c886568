// Stand-in for the settings service (profiles and user settings), the own-terms service and the statistics service.
// Everything is kept in memory per signed-in user for the life of the server; profiles are stored as the client sends
// them, and new or default profiles get every setting key the client reads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using BraraTro.Exceptions.ExceptionClasses;
using BraraTro.Exceptions.ExceptionFamilies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public static class Storage
    {
        class UserData
        {
            public readonly Dictionary<string, JObject> Profiles = new Dictionary<string, JObject>();
            public readonly Dictionary<string, string> Current = new Dictionary<string, string>();
            public readonly Dictionary<string, JObject> Settings = new Dictionary<string, JObject>();
            public readonly Dictionary<string, JObject> Terms = new Dictionary<string, JObject>();
        }

        static readonly ConcurrentDictionary<string, UserData> Users = new ConcurrentDictionary<string, UserData>();
        public static readonly ConcurrentQueue<JToken> Statistics = new ConcurrentQueue<JToken>();

        /// <summary>Runs <paramref name="action"/> on the user's data, one request at a time.</summary>
        static T With<T>(HttpContext c, Func<UserData, T> action)
        {
            UserData data = Users.GetOrAdd(Http.User(c), _ => new UserData());
            lock (data)
            {
                return action(data);
            }
        }

        static readonly Dictionary<string, string> ProfileNames = new Dictionary<string, string> { { "da", "Standard" }, { "nb", "Standard" }, { "sv", "Standard" }, { "nl", "Standaard" }, { "en", "Standard" } };

        /// <summary>The settings of a new profile for the locale: every key the client reads.</summary>
        static JObject DefaultValues(string locale, bool primary)
        {
            string lang = Http.Lang2(locale);
            var voice = Files.Read<List<JObject>>("voices.json")?.FirstOrDefault(v => Http.Lang2((string)v["LangCode"]) == lang);
            var values = new JObject
            {
                ["UserLanguage"] = locale, ["DictLanguage"] = locale, ["VoiceId"] = (string)voice?["ID"] ?? "", ["VoiceSpeed"] = 1.0,
                ["OcrFormat"] = "pdf", ["OcrPdfFormat"] = "TextWithPicture", ["TtsMode"] = "TTS", ["DictionaryType"] = "Extended",
                ["MinSpellingLength"] = 3, ["MinPrefixLength"] = 1, ["MaxWordLength"] = 40, ["MinWordLength"] = 1, ["NumberOfWords"] = 30,
                ["ShowSpelling"] = true, ["PredictNextWord"] = true, ["ReadFromWordList"] = true, ["Dictation"] = false, ["OcrOpenAfterSafe"] = true,
                ["PrimaryProfile"] = primary, ["TranslationsEnabled"] = true,
                ["WriteLetter"] = false, ["WriteLetterSound"] = false, ["WriteLetterName"] = false, ["WriteWord"] = true, ["WriteSentence"] = false,
                ["ReadWord"] = false, ["ReadSentence"] = true, ["ReadParagraph"] = false, ["ReadForward"] = false, ["ReadLetterWordSentence"] = false,
                ["HighlightWord"] = true, ["HighlightSentence"] = false, ["HighlightParagraph"] = false
            };
            return values;
        }

        static JObject NewProfile(string application, string name, string locale, bool primary, string id = null)
        {
            return new JObject
            {
                ["id"] = id ?? Guid.NewGuid().ToString(), ["name"] = name, ["language"] = locale, ["application"] = application,
                ["settings"] = new JObject { ["substitutionRules"] = new JArray(), ["topicsId"] = new JArray(), ["values"] = DefaultValues(locale, primary), ["myTerms"] = new JArray() }
            };
        }

        static JObject Profile(UserData d, string id)
        {
            return d.Profiles.TryGetValue(id ?? "", out JObject p) ? p : throw new NotFound404("No profile " + id);
        }

        public static void MapSettings(RouteGroupBuilder g)
        {
            g.MapGet("/v1/Profiles/GetInfos/{application}/{level}", (HttpContext c, string application, string level) => Http.Json(With(c, d =>
                d.Profiles.Values.Where(p => (string)p["application"] == application)
                    .Select(p => new { profile = p, isCurrent = d.Current.TryGetValue(application, out string id) && id == (string)p["id"] }).ToList())));
            g.MapGet("/v1/Profiles/Get/{id}", (HttpContext c, string id) => Http.Json(With(c, d => Profile(d, id))));
            g.MapPost("/v1/Profiles/Create", async (HttpContext c) =>
            {
                JObject request = await Http.Object(c);
                string application = (string)request["application"], name = (string)request["name"];
                return Http.Json(With(c, d =>
                {
                    JObject existing = d.Profiles.Values.FirstOrDefault(p => (string)p["application"] == application && (string)p["name"] == name);
                    if (existing != null && ((bool?)request["checkExists"] ?? false))
                    {
                        return existing;
                    }
                    JObject profile = NewProfile(application, name, (string)request["language"] ?? "da-DK", false);
                    d.Profiles[(string)profile["id"]] = profile;
                    return profile;
                }));
            });
            g.MapPost("/v1/Profiles/Save", async (HttpContext c) =>
            {
                JObject profile = await Http.Object(c);
                if (!Guid.TryParse((string)profile["id"], out _) || !(profile["settings"]?["values"] is JObject))
                {
                    throw new DataInvalidException("A profile needs an id and settings.values.");
                }
                return With(c, d => { d.Profiles[(string)profile["id"]] = profile; return Results.Ok(); });
            });
            g.MapDelete("/v1/Profiles/Delete/{id}", (HttpContext c, string id) => With(c, d => d.Profiles.Remove(id) ? Results.Ok() : throw new NotFound404("No profile " + id)));
            g.MapDelete("/v1/Profiles/DeleteAll/{application}", (HttpContext c, string application) => With(c, d =>
            {
                foreach (string id in d.Profiles.Where(p => (string)p.Value["application"] == application).Select(p => p.Key).ToList())
                {
                    d.Profiles.Remove(id);
                }
                d.Current.Remove(application);
                return Results.Ok();
            }));
            g.MapPost("/v1/Profiles/SetCurrent/{application}/{id}", (HttpContext c, string application, string id) => With(c, d =>
            {
                Profile(d, id);
                d.Current[application] = id;
                return Results.Ok();
            }));
            g.MapGet("/v1/Profiles/GetCurrent/{application}", (HttpContext c, string application) => With(c, d =>
                d.Current.TryGetValue(application, out string id) && d.Profiles.TryGetValue(id, out JObject p) ? Http.Json(p) : Results.Text("", "application/json")));
            g.MapGet("/v1/Profiles/Reset/{id}", (HttpContext c, string id) => Http.Json(With(c, d =>
            {
                JObject old = Profile(d, id);
                JObject profile = NewProfile((string)old["application"], (string)old["name"], (string)old["language"], (bool?)old["settings"]?["values"]?["PrimaryProfile"] ?? false, id);
                d.Profiles[id] = profile;
                return profile;
            })));
            g.MapPost("/v1/Profiles/CreateDefaultProfiles", async (HttpContext c) =>
            {
                JObject request = await Http.Object(c);
                string application = (string)request["application"], locale = (string)request["locale"] ?? "da-DK";
                string name = ProfileNames.TryGetValue(Http.Lang2(locale), out string n) ? n : "Standard";
                return With(c, d =>
                {
                    if (!((bool?)request["checkExists"] ?? false) || !d.Profiles.Values.Any(p => (string)p["application"] == application && (string)p["name"] == name))
                    {
                        JObject profile = NewProfile(application, name, locale, true);
                        d.Profiles[(string)profile["id"]] = profile;
                    }
                    return Results.Ok();
                });
            });

            g.MapPost("/v1/User/Create/{application}", (HttpContext c, string application) => Http.Json(With(c, d =>
                d.Settings.TryGetValue(application, out JObject s) ? s : d.Settings[application] = new JObject { ["Application"] = application, ["Values"] = new JObject() })));
            g.MapGet("/v1/User/Read/{application}", (HttpContext c, string application) => Http.Json(With(c, d =>
                d.Settings.TryGetValue(application, out JObject s) ? s : throw new NotFound404("No user settings for " + application))));
            g.MapPost("/v1/User/Update", async (HttpContext c) =>
            {
                JObject settings = await Http.Object(c);
                string application = (string)settings["Application"] ?? throw new DataInvalidException("Application is missing.");
                return With(c, d => { d.Settings[application] = settings; return Results.Ok(); });
            });
            g.MapDelete("/v1/User/Delete/{application}", (HttpContext c, string application) => With(c, d => d.Settings.Remove(application) ? Results.Ok() : throw new NotFound404("No user settings for " + application)));
        }

        public static void MapMyTerms(RouteGroupBuilder g)
        {
            g.MapGet("/v1/MyTerms/List/{level}", (HttpContext c, string level) => Http.Json(With(c, d => d.Terms.Values.ToList())));
            g.MapGet("/v1/MyTerms/Read/{id}", (HttpContext c, string id) => Http.Json(With(c, d => d.Terms.TryGetValue(id, out JObject t) ? t : throw new NotFound404("No terms list " + id))));
            g.MapPost("/v1/MyTerms/Create/{name}", (HttpContext c, string name) => Http.Json(With(c, d =>
            {
                var terms = new JObject { ["id"] = Guid.NewGuid().ToString(), ["name"] = name, ["imageLink"] = "myterms.png", ["maxWords"] = 1000, ["words"] = new JArray() };
                d.Terms[(string)terms["id"]] = terms;
                return terms;
            })));
            g.MapPost("/v1/MyTerms/Update", async (HttpContext c) =>
            {
                JObject terms = await Http.Object(c);
                string id = (string)terms["id"];
                return With(c, d =>
                {
                    JObject old = d.Terms.TryGetValue(id ?? "", out JObject t) ? t : throw new NotFound404("No terms list " + id);
                    if (string.IsNullOrEmpty((string)terms["imageLink"]))
                    {
                        terms["imageLink"] = old["imageLink"];
                    }
                    terms["words"] ??= new JArray();
                    d.Terms[id] = terms;
                    return Results.Ok();
                });
            });
            g.MapDelete("/v1/MyTerms/Delete/{id}", (HttpContext c, string id) => With(c, d => d.Terms.Remove(id) ? Results.Ok() : throw new NotFound404("No terms list " + id)));
            g.MapDelete("/v1/MyTerms/DeleteAll", (HttpContext c) => With(c, d => { d.Terms.Clear(); return Results.Ok(); }));
        }

        /// <summary>The words of the user's own terms lists by id, for the suggestions.</summary>
        public static Dictionary<string, List<string>> MyTermsWords(string user)
        {
            UserData data = Users.GetOrAdd(user, _ => new UserData());
            lock (data)
            {
                return data.Terms.ToDictionary(t => t.Key, t => t.Value["words"].OrderByDescending(w => (int?)w["freq"] ?? 0).Select(w => (string)w["word"]).Where(w => !string.IsNullOrEmpty(w)).ToList());
            }
        }

        public static void MapStatistics(RouteGroupBuilder g)
        {
            g.MapPost("/v1/stats/Add", async (HttpContext c, ILoggerFactory log) =>
            {
                JObject data = await Http.Object(c);
                var events = data.GetValue("StatDataEvents", StringComparison.OrdinalIgnoreCase) as JArray ?? throw new DataInvalidException("StatDataEvents is missing.");
                Statistics.Enqueue(new JObject { ["User"] = Http.User(c), ["StatData"] = data });
                log.CreateLogger("Statistics").LogInformation("Statistics from {User}: {Events} events, {Total} batches kept", Http.User(c), events.Count, Statistics.Count);
                return Results.Ok();
            });
        }
    }
}
