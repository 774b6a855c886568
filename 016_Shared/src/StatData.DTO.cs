/*
 * Data objects for usage statistics. StatData holds platform, program, OS and browser details
 * together with a list of StatDataEvent entries. Each entry records a time, a function name and a
 * dictionary of values. WpStatsContext records one word-prediction choice, and TranslatedContent
 * wraps a single text.
 */
using System;
using System.Collections.Generic;

namespace Shared
{
    public class StatDataEvent
    {
        public DateTime EventDateTime { get; set; }
        public string Function { get; set; }
        public Dictionary<string, object> Data { get; set; }

    }

    public class StatData
    {
        public string Platform { get; set; }
        public string ProgramVersion { get; set; }
        public string OS { get; set; }
        public string OSVersion { get; set; }
        public string Browser { get; set; }
        public string BrowserVersion { get; set; }
        public IList<StatDataEvent> StatDataEvents { get; set; }
        public string Product { get; set; }
        
        public string OSBuildId { get; set; }

    }


    public class WpStatsContext
    {
        /// <summary>
        /// These setters are internal, so only code in this assembly can change the list index and
        /// word entry after construction. ListIndex is nullable, but the constructor always gives
        /// it a value.
        /// </summary>
        public int? ListIndex { get; internal set; }
        public WordEntry WordEntry { get; internal set; }
        public WordPredictionConfig WpConfig { get; set; }

        public WpStatsContext(int listIndex, WordEntry wordEntry, WordPredictionConfig wordPredictionConfig)
        {
            ListIndex = listIndex;
            WordEntry = wordEntry;
            WpConfig = wordPredictionConfig;
        }
    }

    public class TranslatedContent
    {
        public string Text { get; set; }
    }
}
