/*
 * Contract for dictionary lookup, all asynchronous: it lists word-to-dictionary mappings, searches
 * a mapping for a text, fetches articles and checks language support. Events report whether the
 * profile's language allows lookup, and service errors as ErrorTypes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Shared
{
    /// <summary>
    /// Looks words up in the dictionaries.
    /// </summary>
    public interface IDictionaryController
    {
        event EventHandler<(bool IsSupportedLanguage, string Profile)> AllowDictionaryLookupChanged;
        event EventHandler<ErrorTypes> CallServiceError;

        Task<IList<WordDictMapping>> GetMappings();
        Task<SearchDictionaryResult> Search(WordDictMapping wordDictMapping, string text);
        Task<ArticleContent> LookupArticles(string word, string articleKey, int dictionaryId, ArticleSettings settings);
        Task<bool> IsSupportedLanguageSource(string language);

        void ProfileLanguageChanged(object sender, string profileLanguage);
    }
}
