/*
 * Splits word predictions into fixed-size pages for the suggestion view. Each page's slots are
 * shared between ordinary suggestions and terms according to the settings' TermsPercentage, and a
 * translation entry can be added. Each Reset overload, and TranslationStateChanged, replaces one
 * input (settings, prediction words or translation context) and then rebuilds the whole page list,
 * which GetSuggestions then serves by index. BuildSuggestionsPages derives the per-page quotas,
 * copies the pending lists and drains them page by page with TakeWords, letting one list take
 * slots the other leaves unused. SuggestionsPage holds one finished page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Shared.EventClasses;

namespace GuiMac.GUI_Classes.WordPrediction
{
    public class SuggestionViewManager
    {
        private WordPredictionSettings _settings;
        /// <summary>
        /// Pending lists: prediction entries that are not terms, and term entries, which stay empty
        /// if terms were inactive at the last prediction Reset.
        /// </summary>
        private List<Shared.WordEntry> _baseSuggestions;
        private List<Shared.WordEntry> _terms;
        private TranslationManager _translationManager;
        private Shared.TranslateContext _translateContext = null;
        /// <summary>
        /// Null unless the translation slot is shown and the context has non-empty translated text;
        /// the same instance is put on every page.
        /// </summary>
        private Shared.WordEntry _translationEntry;
        /// <summary>
        /// Rebuilt from scratch on every rebuild and never left empty, so LastPageIndex is at least
        /// 0.
        /// </summary>
        private List<SuggestionsPage> _suggestionsPages;

        private int TermsPercentage => _settings.TermsPercentage;
        private string TranslationText => _translateContext?.TranslatedText;
        /// <summary>
        /// Read through the application delegate's resource manager on each access, so a change in
        /// access takes effect at the next rebuild.
        /// </summary>
        private bool HasAccessToTranslation => ((Shared.IResourceManager)((AppDelegate)NSApplication.SharedApplication.Delegate).ResourceManager).HasAccessToTranslation();
        private bool ShowTranslationSlot => HasAccessToTranslation && (_translationManager.TranslationConfig?.TranslationsEnabled ?? false);
        private bool ShowTranslationEntry => ShowTranslationSlot && TranslationText?.Length > 0;
        private bool ShowTerms => _settings.IsTermsActive;
        public int MinNumberOfRowsInList => 1;
        private bool CompactMode => _settings.IsCompactMode;
        public bool IsEmpty => _baseSuggestions.Count == 0 && _terms.Count == 0 && _translationEntry == null;
        /// <summary>
        /// In compact mode this is the grid size, e.g. 2 rows by 3 columns gives 6; otherwise it is
        /// the main list row count, but never less than one row.
        /// </summary>
        public int PageSize => CompactMode
            ? _settings.NumberOfRowsInCompactList * _settings.NumberOfColumnsInCompactList
            : Math.Max(_settings.NumberOfRowsInMainList, MinNumberOfRowsInList);
        /// <summary>
        /// In compact mode the translation occupies one grid cell, so that cell is reserved out of
        /// the page; in the list layout the translation is counted separately through
        /// SlotsForTranslation.
        /// </summary>
        public int SliderPageSize
        {
            get
            {
                if (!CompactMode || !ShowTranslationSlot)
                {
                    return PageSize;
                }
                return PageSize - 1;
            }
        }
        public int SlotsForTranslation => ShowTranslationSlot && !CompactMode ? 1 : 0;
        public int PageCount => _suggestionsPages.Count;
        public int LastPageIndex => _suggestionsPages.Count - 1;

        public SuggestionViewManager(WordPredictionSettings settings, TranslationManager translationManager)
        {
            _settings = settings;
            _translationManager = translationManager;
            CheckCriticalValues();

            _baseSuggestions = new List<Shared.WordEntry>();
            _terms = new List<Shared.WordEntry>();
            _translationEntry = null;

            BuildSuggestionsPages();
        }

        public void Reset(WordPredictionSettings settings)
        {
            _settings = settings;
            CheckCriticalValues();

            BuildSuggestionsPages();
        }

        /// <summary>
        /// Splits the prediction by origin. Terms are discarded here when terms are inactive, and a
        /// later settings Reset does not restore them until the next prediction arrives.
        /// </summary>
        public void Reset(Shared.Prediction_DTO prediction)
        {
            List<Shared.WordEntry> words = prediction.WordList.Predictions;
            _baseSuggestions = words.Where(e => e.WordOrigin != Shared.WordOrigin.Term).ToList();
            _terms = ShowTerms
                ? words.Where(e => e.WordOrigin == Shared.WordOrigin.Term).ToList()
                : new List<Shared.WordEntry>();

            BuildSuggestionsPages();
        }

        public void Reset(Shared.TranslateContext translateContext)
        {
            SetTranslationEntry(translateContext);

            BuildSuggestionsPages();
        }

        /// <summary>
        /// Re-evaluates the stored context because whether the entry is shown also depends on
        /// translation access and the enabled flag, which can change without a new context.
        /// </summary>
        public void TranslationStateChanged()
        {
            SetTranslationEntry(_translateContext);

            BuildSuggestionsPages();
        }

        public SuggestionsPage GetSuggestions(int pageIndex)
        {
            // Out-of-range indexes return null instead of throwing.
            if (pageIndex < 0 || pageIndex >= _suggestionsPages.Count)
            {
                return null;
            }
            return _suggestionsPages[pageIndex];
        }

        /// <summary>
        /// Returns how many of the SliderPageSize slots go to base suggestions, using a share of
        /// 100 minus TermsPercentage rounded half away from zero. For example, slider 5 with
        /// TermsPercentage 50 gives round(2.5) = 3, TermsPercentage 0 gives all 5, and 100 gives 0.
        /// </summary>
        public int CalculateEffectiveBaseSuggestionsPerPage()
        {
            int sliderPageSize = SliderPageSize;
            int termsRatio = 100 - TermsPercentage;
            if (termsRatio < 100 && termsRatio > 0)
            {
                return (int)Math.Round(sliderPageSize * (termsRatio / 100d), MidpointRounding.AwayFromZero);
            }
            else
            {
                return termsRatio >= 100 ? sliderPageSize : 0;
            }
        }

        /// <summary>
        /// Converts a term count into the base share of SliderPageSize as a percentage. With a
        /// slider size of 8, 2 terms gives 100 - 25 = 75; zero or fewer terms gives 100, and a
        /// count that fills the slider gives 0.
        /// </summary>
        public int CalculateTermsPercentage(int termsCount)
        {
            int sliderPageSize = SliderPageSize;
            if (termsCount >= sliderPageSize)
            {
                return 0;
            }
            else if (termsCount <= 0)
            {
                return 100;
            }
            return (int)Math.Round(100 - ((termsCount / (double)sliderPageSize) * 100), MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Writes the clamped value back into the shared settings object, so the split calculations
        /// never see a share outside 0..100.
        /// </summary>
        private void CheckCriticalValues()
        {
            if (TermsPercentage < 0 || TermsPercentage > 100)
            {
                _settings.TermsPercentage = Math.Clamp(TermsPercentage, 0, 100);
            }
        }

        /// <summary>
        /// The context is stored first because ShowTranslationEntry reads the translated text from
        /// the stored context.
        /// </summary>
        private void SetTranslationEntry(Shared.TranslateContext translateContext)
        {
            _translateContext = translateContext;
            _translationEntry = ShowTranslationEntry
                ? new Shared.WordEntry(TranslationText, Shared.WordClass.Null, Shared.WordOrigin.Translation)
                : null;
        }

        private void BuildSuggestionsPages()
        {
            int effectiveBaseSuggestionsPerPage = CalculateEffectiveBaseSuggestionsPerPage();
            if (effectiveBaseSuggestionsPerPage < 0)
            {
                effectiveBaseSuggestionsPerPage = 0;
            }
            // Terms get whatever PageSize leaves after the base quota. In compact mode with a
            // translation slot, the base quota came from the reduced slider size, so the extra
            // cell lands in the term quota and is removed below. For example, a 6-cell grid with
            // TermsPercentage 50 gives base 3 and terms 6 - 3 = 3, then 2, and the translation
            // cell brings the total to 6.
            int effectiveTermsPerPage = PageSize - effectiveBaseSuggestionsPerPage;
            if (effectiveTermsPerPage < 0)
            {
                effectiveTermsPerPage = 0;
            }

            // Make sure at least one slot is available.
            if (effectiveBaseSuggestionsPerPage == 0 && effectiveTermsPerPage == 0 && !ShowTranslationSlot)
            {
                // Only reachable when PageSize is zero or less, which needs a compact grid with no
                // cells.
                effectiveBaseSuggestionsPerPage = 1;
            }
            // Make sure we dont over allocate.
            if (CompactMode && ShowTranslationSlot)
            {
                // The reserved translation cell comes out of the term quota first and falls back
                // to the base quota.
                if (effectiveTermsPerPage > 0)
                {
                    effectiveTermsPerPage--;
                }
                else if (effectiveBaseSuggestionsPerPage > 0)
                {
                    effectiveBaseSuggestionsPerPage--;
                }
            }

            // A list with a zero quota is left out entirely, so its entries appear on no page.
            // This also means any non-empty list has a positive quota, so each loop pass removes
            // at least one entry and the loop ends.
            List<Shared.WordEntry> baseSuggestions = effectiveBaseSuggestionsPerPage > 0
                ? new(_baseSuggestions)
                : [];
            List<Shared.WordEntry> termSuggestions = effectiveTermsPerPage > 0
                ? new(_terms)
                : [];

            _suggestionsPages = [];
            while (baseSuggestions.Count > 0 || termSuggestions.Count > 0)
            {
                int baseSuggestionsPageSize = effectiveBaseSuggestionsPerPage;
                int termSuggestionsPageSize = effectiveTermsPerPage;
                // If one list doesn't use it complete quota, the other can take the extra space
                if (baseSuggestions.Count < effectiveBaseSuggestionsPerPage)
                {
                    // For example, with quotas of 3 base and 2 terms, and 1 base and 5 terms left,
                    // terms take 2 + 2 = 4 on this page. Only one direction is adjusted per page.
                    termSuggestionsPageSize += effectiveBaseSuggestionsPerPage - baseSuggestions.Count;
                }
                else if (termSuggestions.Count < effectiveTermsPerPage)
                {
                    baseSuggestionsPageSize += effectiveTermsPerPage - termSuggestions.Count;
                }

                _suggestionsPages.Add(new SuggestionsPage(
                    TakeWords(baseSuggestions, baseSuggestionsPageSize),
                    TakeWords(termSuggestions, termSuggestionsPageSize),
                    _translationEntry
                ));
            }
            
            // When there are no words to show, one empty page still carries the translation, so
            // PageCount is at least 1.
            if (_suggestionsPages.Count == 0)
            {
                _suggestionsPages.Add(new SuggestionsPage([], [], _translationEntry));
            }
        }

        /// <summary>
        /// Removes up to newListMaxSize entries from the front of the caller's list and returns
        /// them in order as a new list. A zero size or an empty list gives an empty result.
        /// </summary>
        private List<Shared.WordEntry> TakeWords(List<Shared.WordEntry> list, int newListMaxSize)
        {
            if (list.Count == 0 || newListMaxSize == 0)
            {
                return [];
            }

            List<Shared.WordEntry> tmp;
            if (list.Count >= newListMaxSize)
            {
                tmp = list.GetRange(0, newListMaxSize);
                list.RemoveRange(0, newListMaxSize);
            }
            else
            {
                tmp = new List<Shared.WordEntry>(list);
                list.Clear();
            }

            List<Shared.WordEntry> filteredTmp = new();
            foreach (Shared.WordEntry entry in tmp)
            {
                filteredTmp.Add(entry);
            }

            return filteredTmp;
        }
    }

    /// <summary>
    /// Holds one page's entries. The constructor copies both lists, so later draining of the
    /// builder's lists does not alter the page.
    /// </summary>
    public class SuggestionsPage
    {
        public List<Shared.WordEntry> BaseSuggestions { get; }
        public List<Shared.WordEntry> TermSuggestions { get; }
        public Shared.WordEntry Translation { get; }

        public SuggestionsPage(List<Shared.WordEntry> baseSuggestions, List<Shared.WordEntry> termSuggestions, Shared.WordEntry translation)
        {
            BaseSuggestions = new(baseSuggestions);
            TermSuggestions = new(termSuggestions);
            Translation = translation;
        }

        /// <summary>
        /// Puts base suggestions first, then terms, with the translation last when present.
        /// </summary>
        public List<Shared.WordEntry> GetFullList()
        {
            var fullList = BaseSuggestions.Concat(TermSuggestions).ToList();
            if (Translation != null)
            {
                fullList.Add(Translation);
            }
            return fullList;
        }
    }
}
