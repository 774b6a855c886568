/*
 * Drives online word prediction. Configuration, topic and rule events update one shared
 * SuggestionSettings object and the active topic lists. Caret, context and trigger events turn the
 * text before the caret into work items for an OnlineWpQueue, passing along this controller's
 * PredictionChanged and PredictionError handlers. Every prediction path reads _suggestionSettings
 * and _wordPredictionConfig, so WordPredictionConfigChanged must run before any of them. Settings
 * and activation changes hand the current settings and return case to the queue's EnqueueLastTask.
 */
using Online.Services;
using Shared;
using System.Collections.Generic;
using WordPrediction.Helpers;

namespace WordPrediction
{
    public class OnlineWordPredictionController : IWordPrediction
    {
        /// <summary>
        /// Ids of active topic lists. PredictWords puts this same list instance into the settings,
        /// so adds and removes here change what that settings object carries.
        /// </summary>
        private readonly List<int> _activeTermsList = new List<int>();
        /// <summary>
        /// Counterpart of _activeTermsList for user term lists, keyed by string id.
        /// </summary>
        private readonly List<string> _activeMyTermsList = new List<string>();
        /// <summary>
        /// Word prediction switch from ActiveProgramsChanged; caret and context events only predict
        /// while it is ON.
        /// </summary>
        private BState _active;
        /// <summary>
        /// Topic switch; when not ON, PredictWords sends empty topic and my-terms lists instead of
        /// the active ones.
        /// </summary>
        private BState _activeTopic;
        private readonly ILog _log;
        private IResourceManager _resourceManager;
        private IDesktopIntegration _desktopIntegration;
        private ISuggestionsService _suggestionsService;
        /// <summary>
        /// Built by WordPredictionConfigChanged and then changed in place by the rule and
        /// prediction paths; null until the first config event.
        /// </summary>
        private SuggestionSettings _suggestionSettings;
        private WordPredictionConfig _wordPredictionConfig;
        private readonly OnlineWpQueue _workerQueue;

        public event System.EventHandler<Prediction_DTO> PredictionChanged;

        public event System.EventHandler<ErrorTypes> PredictionError;

        public OnlineWordPredictionController(ILog log, IResourceManager resourceManager, IDesktopIntegration desktopIntegration, ISuggestionsService suggestionsService)
        {
            _log = log;
            _resourceManager = resourceManager;
            _desktopIntegration = desktopIntegration;
            _suggestionsService = suggestionsService;
            _workerQueue = new OnlineWpQueue(log, suggestionsService);
        }

        /// <summary>
        /// Keeps _activeTermsList in step with one list's toggle. Activating the same id twice adds
        /// it twice, and List.Remove drops only the first match, so one deactivation leaves a copy
        /// behind.
        /// </summary>
        public void ActivatedTermsList(object sender, ActivatedTermsList termsList)
        {
            _log.LogDebug(GetType(), "ActivatedTermsList");
            _log.LogDebug(GetType(), "termsList, " + termsList.Id + " - " + termsList.Active);
            if (!termsList.IsSystemTerm)
            {
                // An own list (the Mac terms window toggles both kinds here) is one of the user term lists.
                ActivatedMyTermsList(sender, new ActivatedMyTermsList(termsList.Id, termsList.Active));
            }
            else if (termsList.Active)
            {
                _activeTermsList.Add(int.Parse(termsList.Id));
            }
            else
            {
                _activeTermsList.Remove(int.Parse(termsList.Id));
            }
        }

        /// <summary>
        /// Same bookkeeping for user term lists, keyed by string id; duplicate ids behave as in
        /// ActivatedTermsList.
        /// </summary>
        public void ActivatedMyTermsList(object sender, ActivatedMyTermsList activatedMyTermsList)
        {
            _log.LogDebug(GetType(), "ActivatedTermsList");
            _log.LogDebug(GetType(), "termsList, " + activatedMyTermsList.Id + " - " + activatedMyTermsList.Active);
            if (activatedMyTermsList.Active)
            {
                _activeMyTermsList.Add(activatedMyTermsList.Id);
            }
            else
            {
                _activeMyTermsList.Remove(activatedMyTermsList.Id);
            }
        }

        public void TermsConfigChanged(object sender, ActiveTermsListConfig termsConfig)
        {
            _log.LogDebug(GetType(), "ActivatedTermsList");
            // Clearing and refilling keeps the list instance that _suggestionSettings may already
            // reference.
            _activeTermsList.Clear();
            _activeMyTermsList.Clear();
            // The profile keeps its own lists (false) beside the topic lists (true).
            foreach (var item in termsConfig.GetActiveTerms())
            {
                if (item.Value)
                    _activeTermsList.Add(int.Parse(item.Key));
                else
                    _activeMyTermsList.Add(item.Key);
            }
        }

        public void MyTermsConfigChanged(object sender, ActiveMyTermsListConfig myTermsConfig)
        {
            // Clears and refills in place for the same reason as TermsConfigChanged.
            _activeMyTermsList.Clear();
            List<string> activeMyTerms = myTermsConfig.GetActiveMyTerms();
            foreach (var item in activeMyTerms)
            {
                _activeMyTermsList.Add(item);
            }
        }

        /// <summary>
        /// Asks the service once, at startup, which languages it predicts; waits for the answer as
        /// the GUI does for the abbreviations. A failed call leaves the list as it was.
        /// </summary>
        public void LoadAvailableLanguages()
        {
            _log.LogDebug(GetType(), "Called");
            (ErrorTypes errorType, List<string> languages) = System.Threading.Tasks.Task.Run(async () => await _suggestionsService.GetLanguagesAsync()).GetAwaiter().GetResult();
            if (errorType == ErrorTypes.None)
            {
                _resourceManager.WordPredictionLanguages = languages;
            }
        }

        public void ActiveProgramsChanged(object sender, ActiveProgram running)
        {
            _log.LogStandard(GetType(), "Called");
            _active = running.WordPrediction;
            _activeTopic = running.TopicWordPrediction;
            // Only switching on re-runs the last request; turning off queues nothing. The case
            // chosen here ignores Caps Lock, unlike PredictWords.
            if (_active == BState.ON)
            {
                _workerQueue.EnqueueLastTask(_suggestionSettings,
                    _wordPredictionConfig.DictationMode ? wpReturnCase.RETURNCASE_DICTATION : wpReturnCase.RETURNCASE_NORMAL);
            }
        }

        public void AlternativeRulesChanged(object sender, AlternativeRulesConfig alternativeRulesConfig)
        {
            _log.LogDebug(GetType(), "AlternativeRulesChanged");
            // Rewrites the substitution rules inside the current settings object in place,
            // clearing the target list first, then re-runs; _suggestionSettings must already
            // exist.
            WpDataMapper.UpdateListFromAlternativeUsersList(alternativeRulesConfig.UserRules,
                _suggestionSettings.SubstitutionRules);
            _workerQueue.EnqueueLastTask(_suggestionSettings,
                _wordPredictionConfig.DictationMode ? wpReturnCase.RETURNCASE_DICTATION : wpReturnCase.RETURNCASE_NORMAL);
        }

        public void CaretChanged(object sender, CaretChange_DTO caretChange)
        {
            _log.LogStandard(GetType(), "Called");
            // Caret moves predict only while word prediction is ON; only the DTO's text is used.
            if (_active == BState.ON)
            {
                PredictWords(caretChange.Text);
            }
        }

        public void TriggerPrediction(object sender, IText text)
        {
            // Predicts regardless of _active, unlike caret and context events.
            PredictWords(text);
        }

        public void Close()
        {
            _log.LogDebug(GetType(), "Called");
            _workerQueue.CleanUp();
        }

        public void ContextChanged(object sender, IText text)
        {
            _log.LogStandard(GetType(), "Called");
            if (_active == BState.ON)
            {
                PredictWords(text);
            }
        }

        public void Start(IResourceManager resourceManager, IState settings)
        {
            _log.LogDebug(GetType(), "Start called");
        }

        public void WordPredictionConfigChanged(object sender, WordPredictionConfig wordPredictionConfig)
        {
            _log.LogStandard(GetType(), "Called");
            _wordPredictionConfig = wordPredictionConfig;
            // Caps the word count before mapping: 30 or more becomes 25 (40 gives 25), while 29
            // stays 29. The caller's config object is itself changed, and it is the same object
            // stored above.
            if (wordPredictionConfig.NumberOfWords >= 30)
            {
                wordPredictionConfig.NumberOfWords = 25;
            }

            // A fresh settings object replaces the old one; its topic lists start empty and are
            // filled per request in PredictWords.
            // Substitution rules set earlier are carried over to the new object.
            SuggestionSettings previousSettings = _suggestionSettings;
            _suggestionSettings = WpDataMapper.GetFromConfig(wordPredictionConfig);
            if (previousSettings != null)
            {
                _suggestionSettings.SubstitutionRules = previousSettings.SubstitutionRules;
            }
            _workerQueue.EnqueueLastTask(_suggestionSettings, wordPredictionConfig.DictationMode ? wpReturnCase.RETURNCASE_DICTATION : wpReturnCase.RETURNCASE_NORMAL);
        }

        private void PredictWords(IText text)
        {
            if (_activeTopic == BState.ON)
            {
                // Assigns the controller's own lists, not copies, so later toggles show up in this
                // settings object.
                _suggestionSettings.TopicDictionaryIds = _activeTermsList;
                _suggestionSettings.MyTerms = _activeMyTermsList;
            }
            else
            {
                _suggestionSettings.TopicDictionaryIds = new List<int>();
                _suggestionSettings.MyTerms = new List<string>();
            }
            _log.LogDebug(GetType(), "Predicting word");
            _log.LogDebug(GetType(), "Called");
            // Caps Lock is tested as a bit in the key state; when set, all-capital output
            // overrides both normal and dictation case.
            bool caps = (_desktopIntegration.GetKeyboard().getKeyState() & KeyModifier.CapsLock) ==
                        KeyModifier.CapsLock;
            wpReturnCase returnCase = _wordPredictionConfig.DictationMode ? wpReturnCase.RETURNCASE_DICTATION : wpReturnCase.RETURNCASE_NORMAL;
            if (caps)
            {
                returnCase = wpReturnCase.RETURNCASE_ALLCAPITAL;
            }
            // Protected text in Office gets no prediction and nothing is queued, so no event fires
            // for it.
            if (text.SourceProgram() == Programs.MicrosoftOffice && !text.Editable)
            {
                _log.LogDebug(GetType(), "In Word, but text is protected. Exiting.");
                return;
            }

            if (text.HasCaret)
            {
                int caret = text.Caret;
                // Context is at most the 40 characters before the caret: caret 100 reads 60 to
                // 100, and caret 25 reads 0 to 25.
                string context = text.Text(System.Math.Max(caret - 40, 0), caret);
                _log.LogDebug(GetType(), $"Context {context}, caret {caret}");
                // Passing the events from inside the class hands over their current delegate
                // lists; handlers subscribed later are not part of this task.
                _workerQueue.EnqueueCaretTask(text, returnCase, context, _suggestionSettings, PredictionChanged, PredictionError);
            }
            else
            {
                // Without a caret no context string is sent.
                _workerQueue.EnqueueNoCaretTask(text, returnCase, _suggestionSettings, PredictionChanged, PredictionError);
            }
            _log.LogDebug(GetType(), "Completed");
        }
    }
}
