/*
 * Connects callers to IGrammarService. It submits text, polls request status and fetches results,
 * then turns those results into per-token dictionaries keyed by each token's start offset. Every
 * service error is raised through CallServiceError, and the calling method then returns null or an
 * empty result. Supported languages are loaded on the first IsSupportedLanguage call. They are
 * loaded again later only if that first load failed.
 */
using Online.Services;
using Shared;
using Shared.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using Util;

namespace Grammar
{
    public class Grammar : IGrammar
    {
        private readonly IGrammarService _grammarService;
        private readonly ILog _log;
        /// <summary>
        /// Stays null while loading fails, so the next IsSupportedLanguage call retries Init.
        /// </summary>
        private List<Language> _languages;
        public bool IsActive { get; set; }
        private readonly MarkupHelper _markupHelper;

        public event EventHandler<ErrorTypes> CallServiceError;

        public Grammar(IGrammarService grammarService, ILog log)
        {
            _grammarService = grammarService;
            _log = log;
            _markupHelper = new MarkupHelper(log);
        }

        /// <summary>
        /// Convenience constructor that builds the concrete GrammarService from the log and
        /// resource manager.
        /// </summary>
        public Grammar(ILog log, IResourceManager resourceManager) : this(new GrammarService(log, resourceManager), log)
        {
        }

        public async  Task<bool> IsSupportedLanguage(string languageCode)
        {
            if (_languages == null)
            {
                await Init();
            }

            if (_languages?.Count > 0)
            {
                // A region subtag is dropped before comparing, so "en-US" is matched as "en".
                return _languages.Find(t => t.LanguageCode == (languageCode.Contains("-") ? languageCode.Split('-')[0] : languageCode)) != null;
            }

            return false;
        }

        public async Task<IAnalysisRequest> ProcessText(AnalysisProcessSettings settings)
        {
            // Returns the service's request handle. On a service error it raises the event and
            // returns null instead.
            var (errorType, request) = await _grammarService.ProcessText(settings.Text, settings.LanguageCode, settings.AnalysisMode);
            if (errorType != ErrorTypes.None)
            {
                CallServiceError?.Invoke(this, errorType);
                return null;
            }

            return request;
        }

        /// <summary>
        /// Creates one fresh TInstance per token with a copied TextItem and keys it by the token's
        /// Start. Dictionary.Add throws if two tokens share a start offset.
        /// </summary>
        private Dictionary<int, TInterface> GetTokenizedTextItems<TInstance, TInterface>(List<TextItem> tokenizedText)
                                    where TInstance : IAnalysisTextItem, TInterface, new()
        {
            var result = new Dictionary<int, TInterface>();

            foreach (var textItem in tokenizedText)
            {
                var analysislItem = new TInstance
                {
                    TextItem = new TextItem
                    {
                        Text = textItem.Text,
                        Start = textItem.Start,
                        End = textItem.End
                    }
                };


                result.Add(textItem.Start, analysislItem);
            }

            return result;
        }

        private Dictionary<int, IPosItem> GeneralMarkupItem(List<AnalysisResult> result, List<TextItem> tokenizedText, AnalysisProcessSettings settings)
        {
            var items = GetTokenizedTextItems<PosItem, IPosItem>(tokenizedText);

            // A null result gives an empty dictionary, not the unmarked token items.
            if (result == null)
            {
                return new Dictionary<int, IPosItem>();
            }

            // Parts of speech are marked first. Constituent marking also needs the original text.
            _markupHelper.MarkPartOfSpeech(result, items);
            _markupHelper.MarkConstituents(settings.Text, result, items);

            return items;
        }

        private Dictionary<int, ITenseItem> TenseMarkupItem(List<AnalysisResult> result, List<TextItem> tokenizedText)
        {
            var items = GetTokenizedTextItems<TenseItem, ITenseItem>(tokenizedText);

            // For each span that MarkupItems matches to a token index, the span label is parsed
            // into that item's TenseForm.
            _markupHelper.MarkupItems(result, items, (index, sp) => items[index].TenseForm = StringUtil.EnumTryParse<TenseForms>(sp.Label));

            return items;
        }

        /// <summary>
        /// An empty text or an empty token list returns null, and so does a service error. A thrown
        /// exception is logged and returns an empty dictionary, so callers can tell the cases
        /// apart.
        /// </summary>
        public async Task<Dictionary<int, IGeneralTense>> GetGeneralTenseTokenizedAnalysis(IAnalysisRequest request, AnalysisProcessSettings settings)
        {
            try
            {
                if (string.IsNullOrEmpty(settings?.Text))
                {
                    return null;
                }

                var tokenizedText = StringUtil.TokenizeInputText(settings.Text);
                if (tokenizedText?.Count == 0)
                {
                    return null;
                }

                var (errorType, result) = await _grammarService.GetResult(request.Identifier);
                if (errorType != ErrorTypes.None)
                {
                    CallServiceError?.Invoke(this, errorType);
                    return null;
                }

                

                return GeneralTenseMarkupItem(result, tokenizedText, settings);
            }
            catch (Exception ex)
            {
                _log.LogException(GetType(), "Could not get general tense", ex);
                return new Dictionary<int, IGeneralTense>();

            }

        }

        /// <summary>
        /// Both dictionaries come from the same token list and so share the same start-offset keys.
        /// Each tense key is looked up in the POS items, and the TextItem is taken from the POS
        /// side.
        /// </summary>
        public Dictionary<int, IGeneralTense> GeneralTenseMarkupItem(List<AnalysisResult> result, List<TextItem> tokenizedText, AnalysisProcessSettings settings)
        {
            //Tense
            var tenseItems = TenseMarkupItem(result, tokenizedText);

            //General Item
            var generalItems = GeneralMarkupItem(result, tokenizedText, settings);

            //Generate the return object
            var returnObject = new Dictionary<int, IGeneralTense>();
            foreach (var kvp in tenseItems)
            {
                returnObject.Add(kvp.Key, new GeneralTenseItem { PosItemContext = generalItems[kvp.Key], TenseItemContext = tenseItems[kvp.Key], TextItem = generalItems[kvp.Key].TextItem });
            }

            return returnObject;

        }

        public async Task<(Dictionary<int, ICorrectionErrorItem>, Dictionary<int, IGrammarError>)> GetAllErrorsTokenizedAnalysis(IAnalysisRequest request, AnalysisProcessSettings settings)
        {
            if (string.IsNullOrEmpty(settings?.Text))
            {
                return (null, null);
            }

            // Uses the correction tokenizer, which differs from the one in the general/tense path.
            var tokenizedText = StringUtil.TokenizeInputTextCorrection(settings.Text);
            // A null or empty token list, an empty text and a service error all return (null,
            // null).
            if (!(tokenizedText?.Count > 0))
            {
                return (null, null);
            }

            var (errorType, result) = await _grammarService.GetResult(request.Identifier);
            if (errorType != ErrorTypes.None)
            {
                CallServiceError?.Invoke(this, errorType);
                return (null, null);
            }

            // Generate list of tokenized items
            return MarkupErrors(result, tokenizedText);

        }

        /// <summary>
        /// Builds one CorrectionErrorItem per distinct start offset, where the first token at an
        /// offset wins. It then turns every span into a GrammarError with a running id that counts
        /// from 0 across all results. A span whose start is not a token start is logged and skipped
        /// and uses up no id.
        /// </summary>
        private (Dictionary<int, ICorrectionErrorItem>, Dictionary<int, IGrammarError>) MarkupErrors(List<AnalysisResult> analysisResult, List<TextItem> tokenizedText)
        {
            var id = 0;
            var errorList = new Dictionary<int, IGrammarError>();

            // Generate list of tokenized items
            var items = new Dictionary<int, ICorrectionErrorItem>();
            foreach (var item in tokenizedText)
            {
                ICorrectionErrorItem newItem = new CorrectionErrorItem { Text = item.Text, TextItem = item };
                if (!items.ContainsKey(item.Start))
                    items.Add(item.Start, newItem);
            }

            foreach (var ar in analysisResult)
            {
                if (ar.Spans == null || ar.Spans.Count == 0)
                {
                    continue;
                }

                foreach (var sp in ar.Spans)
                {
                    var start = sp.Start;

                    if (!items.ContainsKey(start))
                    {
                        _log.LogWarning(GetType(), $"Items are not matched in tokenized text. Type: {sp.Label}");
                        continue;
                    }

                    // Only the first suggested correction is kept. Text starts empty and is filled
                    // token by token below.
                    var error = new GrammarError
                    {
                        Id = id,
                        Start = sp.Start,
                        End = sp.End,
                        Text = "",
                        CorrectionText = sp.Correction[0],
                        ErrorLabel = sp.Label,
                        ErrorType = GetGrammarErrorType(sp.Label)
                    };

                    // Set first item to be error item
                    items[start].Errors.Add(id);
                    items[start].ErrorTypes.Add(error.ErrorType);

                    // The span range is inclusive, so it also returns the starting token. The
                    // Contains check stops that token from getting the id twice, but its text is
                    // still appended.
                    foreach (var item in GetItemsInSpan(sp.Start, sp.End, items))
                    {
                        if (!items.ContainsKey(item.Key))
                        {
                            _log.LogWarning(GetType(), $"Items are not matched in tokenized text.");
                            continue;
                        }
                        // Set error
                        if (!items[item.Key].Errors.Contains(id))
                        {
                            items[item.Key].Errors.Add(id);
                            items[item.Key].ErrorTypes.Add(error.ErrorType);
                        }

                        // A token starting with a non-alphanumeric character is joined without a
                        // space. Since Text starts empty, the result has a leading space: the
                        // tokens "hej", ",", "du" give " hej, du".
                        var space = " ";
                        if (!char.IsLetterOrDigit(items[item.Key].Text[0]))
                        {
                            space = "";
                        }

                        error.Text = $"{error.Text}{space}{items[item.Key].Text}";
                    }

                    errorList.Add(id, error);
                    id++;
                }

            }

            return (items, errorList);
        }

        /// <summary>
        /// The label is tried against each enum in turn, and each later match overwrites the
        /// earlier one. A label that parses as none of them gets default(GrammarErrorTypes).
        /// Enum.TryParse also accepts numeric strings, so "3" ends up as Andet.
        /// </summary>
        private GrammarErrorTypes GetGrammarErrorType(string errorLabel)
        {

            var type = default(GrammarErrorTypes);
            if (Enum.TryParse<CompoundForms>(errorLabel, out _))
                type = GrammarErrorTypes.Spelling;
            if (Enum.TryParse<VerbForms>(errorLabel, out _))
                type = GrammarErrorTypes.Verb;
            if (Enum.TryParse<PunctationForms>(errorLabel, out _))
                type = GrammarErrorTypes.Punctuation;
            if (Enum.TryParse<EtEdeForms>(errorLabel, out _))
                type = GrammarErrorTypes.EtEde;
            if (Enum.TryParse<EneEndeForms>(errorLabel, out _))
                type = GrammarErrorTypes.EneEnde;
            if (Enum.TryParse<AtOgForms>(errorLabel, out _))
                type = GrammarErrorTypes.AtOg;
            if (Enum.TryParse<AndetForms>(errorLabel, out _))
                type = GrammarErrorTypes.Andet;

            return type;
        }

        /// <summary>
        /// Scans every item and keeps keys with start &lt;= key &lt;= end. Both ends are included,
        /// so a token starting exactly at End counts as inside the span.
        /// </summary>
        private Dictionary<int, ICorrectionErrorItem> GetItemsInSpan(int start, int end, Dictionary<int, ICorrectionErrorItem> errorItems)
        {
            var returnDictionary = new Dictionary<int, ICorrectionErrorItem>();
            foreach (var item in errorItems)
            {
                if (item.Key >= start && item.Key <= end)
                {
                    returnDictionary.Add(item.Key, item.Value);
                }
            }
            return returnDictionary;
        }

        /// <summary>
        /// On a service error _languages is left unchanged. The bool result is not used by
        /// IsSupportedLanguage.
        /// </summary>
        private async Task<bool> Init()
        {
            var (errorType, languages) = await _grammarService.GetGrammarLanguages();
            if (errorType != ErrorTypes.None)
            {
                CallServiceError?.Invoke(this, errorType);
                return false;
            }

            _languages = languages;
            return _languages?.Count > 0;
        }

        public async Task<IAnalysisRequest> GetRequestStatus(string id)
        {
            // An empty id returns null without calling the service.
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            var (errorType, request) = await _grammarService.GetRequestStatus(id); ;
            if (errorType != ErrorTypes.None)
            {
                CallServiceError?.Invoke(this, errorType);
                return null;
            }

            return request;
        }






    }
}
