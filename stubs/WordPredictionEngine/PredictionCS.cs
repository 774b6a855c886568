// Stand-in for the native word prediction engine and its .NET wrapper (PredictionCS, UserPredictionSettings,
// StrVector, IntVector, DoubleVector), which can't be had; only the members 037_WordPrediction calls.
// It predicts from a plain word list per language, <system root>/wordprediction/langspec/<language>/words.txt
// (one word a line, most frequent first; the dictionary number 1-4 uses the first quarter, half, ... or all of it),
// and from the topic lists it is given, <folder>/<id>.lst (ISO-8859-1 lines "word count UNKNOWN").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Stores the paths and dictionary settings under one lock, and only loadPrediction reads the word
/// list, so it must be called after setPaths and setDictionary, and again after they change.
/// Dictionary numbers outside 1 to 3 keep the whole list; with 10 words, dictionary 1 keeps
/// (10·1+3)/4 = 3. AddTopicCS reads its file outside the lock and replaces any topic with the same
/// id, ordered by count. predict appends to the four vectors in step, so one index gives a word
/// with its origin, class and score. Each score is 1 divided by the word vector's length after the
/// add, so with empty vectors the first word scores 1.0 and the second 0.5. In this stub, userRoot
/// and userLanguage are accepted but not used.
/// </summary>
public class StrVector : List<string>
{
}

public class IntVector : List<int>
{
}

public class DoubleVector : List<double>
{
}

public class UserPredictionSettings
{
    public bool useContext { get; set; }
    public bool predictNext { get; set; }
    public bool useAlternative { get; set; }
    public bool useHomophone { get; set; }
    public bool useWildcards { get; set; }
    public int minPrefixLength { get; set; }
    public int minWordLength { get; set; }
    public int maxWordLength { get; set; }
    public int minWordLengthAlternative { get; set; }
    public int howManyWords { get; set; }
    public int howManyTopics { get; set; }
    public wpReturnCase returnCase { get; set; }
    /// <summary>Active spelling rules, "written,alternative,0|1;" each (0: only at the start of the word).</summary>
    public string altRules { get; set; }
}

public class PredictionCS
{
    private readonly object _lock = new object();
    private string _systemRoot = "";
    private string _dictionaryLanguage = "";
    private int _dictionaryNumber = 4;
    private List<string> _words = new List<string>();
    private readonly Dictionary<string, List<(string Word, int Count)>> _topics = new Dictionary<string, List<(string Word, int Count)>>();

    public void setPaths(string systemRoot, string userRoot)
    {
        lock (_lock)
        {
            _systemRoot = systemRoot ?? "";
        }
    }

    public void setDictionary(string dictionaryLanguage, string userLanguage, int dictionaryNumber)
    {
        lock (_lock)
        {
            _dictionaryLanguage = dictionaryLanguage ?? "";
            _dictionaryNumber = dictionaryNumber;
        }
    }

    public void loadPrediction()
    {
        lock (_lock)
        {
            string language = _dictionaryLanguage.Split('-', '_')[0].ToLowerInvariant();
            string path = Path.Combine(_systemRoot, "wordprediction", "langspec", language, "words.txt");
            var words = File.Exists(path)
                ? File.ReadAllLines(path, Encoding.UTF8).Select(w => w.Trim()).Where(w => w.Length > 0).Distinct().ToList()
                : new List<string>();
            if (_dictionaryNumber >= 1 && _dictionaryNumber < 4)
            {
                words = words.Take((words.Count * _dictionaryNumber + 3) / 4).ToList();
            }
            _words = words;
        }
    }

    public void resetTopic()
    {
        lock (_lock)
        {
            _topics.Clear();
        }
    }

    public void AddTopicCS(string folder, string id)
    {
        string path = Path.Combine(folder, id + ".lst");
        var topic = new List<(string Word, int Count)>();
        if (File.Exists(path))
        {
            foreach (string line in File.ReadAllLines(path, Encoding.Latin1))
            {
                // "word count UNKNOWN"; a word may hold spaces.
                string[] parts = line.Trim().Split(' ');
                int count = 0;
                if (parts.Length >= 3 && int.TryParse(parts[parts.Length - 2], out count))
                {
                    topic.Add((string.Join(" ", parts.Take(parts.Length - 2)), count));
                }
                else if (line.Trim().Length > 0)
                {
                    topic.Add((line.Trim(), 0));
                }
            }
        }
        lock (_lock)
        {
            _topics[id] = topic.OrderByDescending(t => t.Count).ToList();
        }
    }

    public void deleteTopic(string id)
    {
        lock (_lock)
        {
            _topics.Remove(id);
        }
    }

    /// <summary>
    /// Completes the word being typed at the end of the context (or, with predictNext, proposes the next word):
    /// topic words first (origin 1), then the language's words by rank (origin 0) and, with useAlternative, words the
    /// spelling rules say may have been meant (class 1).
    /// </summary>
    public void predict(string context, StrVector words, IntVector origins, IntVector classes, DoubleVector scores, UserPredictionSettings settings)
    {
        lock (_lock)
        {
            string prefix = Regex.Match(context ?? "", settings.useWildcards ? @"[\p{L}\p{M}'*?-]*$" : @"[\p{L}\p{M}'-]*$").Value;
            if ((prefix.Length == 0 && !settings.predictNext) || (prefix.Length > 0 && prefix.Length < settings.minPrefixLength))
            {
                return;
            }

            Func<string, bool> fits = w => w.Length >= settings.minWordLength && (settings.maxWordLength <= 0 || w.Length <= settings.maxWordLength);
            Regex pattern = new Regex("^" + Regex.Escape(prefix).Replace(@"\*", ".*").Replace(@"\?", "."), RegexOptions.IgnoreCase);
            Func<string, bool> matches = w => pattern.IsMatch(w);

            var topicWords = _topics.Values.SelectMany(t => t).OrderByDescending(t => t.Count).Select(t => t.Word)
                .Where(w => fits(w) && matches(w)).Distinct().Take(Math.Max(settings.howManyTopics, 0)).ToList();
            foreach (string word in topicWords)
            {
                Add(words, origins, classes, scores, word, (int)wpWordOrigin.WORDORIGIN_TOPIC, (int)wpWordClass.WORDCLASS_NORMAL, prefix, settings.returnCase);
            }

            var alternatives = new List<string>();
            if (settings.useAlternative && prefix.Length >= settings.minWordLengthAlternative && prefix.IndexOfAny(new[] { '*', '?' }) < 0)
            {
                var meant = Alternatives(prefix.ToLowerInvariant(), settings.altRules ?? "");
                alternatives = _words.Where(w => fits(w) && !matches(w)
                    && meant.Any(m => w.StartsWith(m, StringComparison.OrdinalIgnoreCase))).Take(settings.howManyWords / 2).ToList();
            }
            var completions = _words.Where(w => fits(w) && matches(w) && !topicWords.Contains(w)).Take(settings.howManyWords - alternatives.Count);
            foreach (string word in completions)
            {
                Add(words, origins, classes, scores, word, (int)wpWordOrigin.WORDORIGIN_NORMAL, (int)wpWordClass.WORDCLASS_NORMAL, prefix, settings.returnCase);
            }
            foreach (string word in alternatives)
            {
                Add(words, origins, classes, scores, word, (int)wpWordOrigin.WORDORIGIN_NORMAL, (int)wpWordClass.WORDCLASS_ATERNATIVE, prefix, settings.returnCase);
            }
        }
    }

    private static List<string> Alternatives(string prefix, string rules)
    {
        var alternatives = new List<string>();
        foreach (string rule in rules.Split(';'))
        {
            string[] parts = rule.Split(',');
            if (parts.Length != 3 || parts[0].Length == 0)
            {
                continue;
            }
            string written = parts[0].ToLowerInvariant(), alternative = parts[1].ToLowerInvariant();
            bool fromStart = parts[2].Trim() == "0";
            for (int at = prefix.IndexOf(written, fromStart ? 0 : 1, StringComparison.Ordinal); at >= 0 && (!fromStart || at == 0);
                 at = at + 1 < prefix.Length ? prefix.IndexOf(written, at + 1, StringComparison.Ordinal) : -1)
            {
                alternatives.Add(prefix.Substring(0, at) + alternative + prefix.Substring(at + written.Length));
            }
        }
        return alternatives;
    }

    private static void Add(StrVector words, IntVector origins, IntVector classes, DoubleVector scores, string word, int origin, int wordClass, string prefix, wpReturnCase returnCase)
    {
        switch (returnCase)
        {
            case wpReturnCase.RETURNCASE_ALLCAPITAL:
                word = word.ToUpperInvariant();
                break;
            case wpReturnCase.RETURNCASE_FIRSTCAPITAL:
                word = char.ToUpperInvariant(word[0]) + word.Substring(1);
                break;
            case wpReturnCase.RETURNCASE_NORMAL:
                // Follows the case typed: "Hu" gives "Hus", "HU" gives "HUS".
                if (prefix.Length > 1 && prefix.All(c => !char.IsLetter(c) || char.IsUpper(c)))
                {
                    word = word.ToUpperInvariant();
                }
                else if (prefix.Length > 0 && char.IsUpper(prefix[0]))
                {
                    word = char.ToUpperInvariant(word[0]) + word.Substring(1);
                }
                break;
        }
        words.Add(word);
        origins.Add(origin);
        classes.Add(wordClass);
        scores.Add(1.0 / words.Count);
    }
}
