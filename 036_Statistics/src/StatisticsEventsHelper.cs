/*
 * Builds StatDataEvent values: each is stamped with local DateTime.Now, named by a FunctionNames
 * constant and given a Data dictionary of named fields. Start and login events replace Data with
 * null, so consumers must accept null Data.
 */
using System;
using System.Collections.Generic;
using Shared;

namespace Statistics
{
    public class StatisticsEventsHelper
    {
        public StatisticsEventsHelper()
        {
        }

        /// <summary>
        /// Each event gets its own fresh dictionary, so the builders below can Add their keys
        /// without meeting a duplicate.
        /// </summary>
        private StatDataEvent GetEvent(string functionName)
        {
            return new StatDataEvent
            {
                EventDateTime = DateTime.Now,
                Function = functionName,
                Data = new Dictionary<string, object>()
            };
        }

        public StatDataEvent GetCountEvent(string countProperty)
        {
            var eventItem = GetEvent(FunctionNames.Count);
            eventItem.Data.Add("type", countProperty);
            return eventItem;
        }

        public StatDataEvent GetLoginEvent()
        {
            var eventItem = GetEvent(FunctionNames.Login);
            // Login carries no fields, so Data is null rather than empty.
            eventItem.Data = null;
            return eventItem;
        }


        public StatDataEvent GetTimeUsedEvent(int minutes)
        {
            var eventItem = GetEvent(FunctionNames.UsedTime);
            eventItem.Data.Add("minutes", minutes);
            return eventItem;
        }

        public StatDataEvent GetStartupEvent()
        {
            var eventItem = GetEvent(FunctionNames.Start);
            eventItem.Data = null;
            return eventItem;
        }

        public StatDataEvent GetDictionaryEvent(string dictionaryId)
        {
            var eventItem = GetEvent(FunctionNames.Dictionary);
            eventItem.Data.Add("type", dictionaryId);
            return eventItem;
        }



        public StatDataEvent GetWordPredictionEvent(WpStatsContext context)
        {
            // Spelling help means the chosen word came from the Spellingsuggestion word class.
            var isSpellingHelp = context.WordEntry.WordClass == WordClass.Spellingsuggestion;

            var eventItem = GetEvent(FunctionNames.WordPrediction);
            // WordOrigin is stored as its ToString text.
            eventItem.Data.Add("type", context.WordEntry.WordOrigin.ToString());
            eventItem.Data.Add("language", context.WpConfig.DictionaryLanguage);
            eventItem.Data.Add("isSpellingHelp", isSpellingHelp);

            // These fields are optional: indexSelected appears only when a list index is known,
            // and dictId only for a positive DictionaryNumber, so a value of 0 or a null WpConfig
            // leaves dictId out.
            if (context.ListIndex.HasValue)
            {
                eventItem.Data.Add("indexSelected", context.ListIndex);
            }
            if (context.WpConfig?.DictionaryNumber > 0)
            {
                eventItem.Data.Add("dictId", context.WpConfig.DictionaryNumber);
            }

            return eventItem;
        }

        [Obsolete("Use WpStatsContext instead")]
        public StatDataEvent GetWordPredictionEvent(string type, string dictionaryLanguage, bool isSpellingHelp)
        {
            var eventItem = GetEvent(FunctionNames.WordPrediction);
            eventItem.Data.Add("type", type);
            eventItem.Data.Add("language", dictionaryLanguage);
            eventItem.Data.Add("isSpellingHelp", isSpellingHelp);
            return eventItem;
        }

        public StatDataEvent GetReadingEvent(ReadStatsContext context)
        {
            var eventItem = GetEvent(FunctionNames.Reading);
            eventItem.Data.Add("voiceId", context.VoiceId);
            // Voice id and text length are stored as given; StatisticsEvents has already rejected
            // an empty voice id or a non-positive length.
            eventItem.Data.Add("textLength", context.TextLength);
            return eventItem;
        }

    }
}
