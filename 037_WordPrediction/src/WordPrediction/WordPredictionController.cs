/*
 * Drives local word prediction through a PredictionCS engine. Configuration events copy the user's
 * options into one UserPredictionSettings object, and they rebuild the engine and worker queue
 * when the dictionary choice changes. Topic events add or remove topic files on the engine
 * directly. Caret, context and trigger events slice the text before the caret and queue it on the
 * WordPredictionQueue, which reports back through PredictionChanged. The constructor only sets
 * resource paths; setDictionary and loadPrediction run in WordPredictionConfigChanged.
 */
using Shared;
using System;

namespace WordPrediction
{
    public class WordPredictionController : IWordPrediction
    {
        private bool test = true;
        private bool loaded;
        /// <summary>
        /// Base folders for resources; topic files are read from a topics subfolder of one or the
        /// other, chosen by id.
        /// </summary>
        private string systemResourcePath = "";
        private string userResourcePath = "";
        public ILog log;
        /// <summary>
        /// Replaced together with prediction on a dictionary change, so new tasks go to the current
        /// engine.
        /// </summary>
        private WordPredictionQueue workerQueue;
        private BState active;
        private IDesktopIntegration desktopIntegration;
        private IResourceManager resources;
        private WordPredictionConfig wordPredictionConfig;
        private AlternativeRulesConfig alternativeRulesConfig;
        private ActiveTermsListConfig activeTermsListConfig;
        private ActiveMyTermsListConfig activeMyTermsListConfig;
        /// <summary>
        /// One settings object reused for every task; the config, rule and prediction paths all
        /// write into it.
        /// </summary>
        private UserPredictionSettings userPredictionSettings;
        private PredictionCS prediction;

        public event EventHandler<Prediction_DTO> PredictionChanged;
        public event EventHandler<ErrorTypes> PredictionError;

        public WordPredictionController(ILog log, IDesktopIntegration desktopIntegration, IResourceManager resources)
        {
            this.log = log;
            this.desktopIntegration = desktopIntegration;
            this.resources = resources;

            systemResourcePath = resources.SystemResourcePath();
            userResourcePath = resources.UserResourcePath();
            log.LogDebug(GetType(), "Called");
            // The queue is built before setPaths, but its worker only calls the engine once a task
            // arrives.
            prediction = new PredictionCS();
            workerQueue = new WordPredictionQueue(log, prediction);
            prediction.setPaths(systemResourcePath, userResourcePath);
            userPredictionSettings = new UserPredictionSettings();

            // Baseline that the first config event is compared against to decide whether a
            // dictionary must be loaded.
            wordPredictionConfig = new WordPredictionConfig
            {
                DictionaryLanguage = "",
                UserLanguage = "",
                DictionaryNumber = 0
            };
            active = BState.OFF;
            log.LogDebug(GetType(), "Completed");
        }

        public void Start(IResourceManager resourceManager, IState state)
        {
            log.LogDebug(GetType(), "Called");
            log.LogDebug(GetType(), "Completed");
        }

        public void Close()
        {
            log.LogDebug(GetType(), "CleanUp");
            workerQueue.CleanUp();
        }

        /// <summary>
        /// The languages the engine has a word list for: the folders of wordprediction/langspec.
        /// </summary>
        public void LoadAvailableLanguages()
        {
            log.LogDebug(GetType(), "Called");
            var langspec = System.IO.Path.Combine(systemResourcePath, "wordprediction", "langspec");
            resources.WordPredictionLanguages = System.IO.Directory.Exists(langspec)
                ? new System.Collections.Generic.List<string>(System.Array.ConvertAll(System.IO.Directory.GetDirectories(langspec), System.IO.Path.GetFileName))
                : new System.Collections.Generic.List<string>();
        }

        public void ActiveProgramsChanged(object sender, Shared.ActiveProgram running)
        {
            log.LogStandard(GetType(), "Called");
            // Only stores the switch; nothing is re-run here.
            active = running.WordPrediction;
        }

        public void CaretChanged(object sender, Shared.CaretChange_DTO caretChange)
        {
            log.LogStandard(GetType(), "Called");
            if (active == BState.ON)
            {
                PredictWords(caretChange.Text);
            }
        }

        public void ContextChanged(object sender, Shared.IText text)
        {
            log.LogStandard(GetType(), "Called");
            if (active == BState.ON)
            {
                PredictWords(text);
            }
        }

        public void TriggerPrediction(object sender, Shared.IText text)
        {
            // Predicts even when word prediction is switched off.
            PredictWords(text);
        }

        public void WordPredictionConfigChanged(object sender, Shared.WordPredictionConfig wordPredictionConfig)
        {
            log.LogStandard(GetType(), "Called");
            // A change of dictionary language, user language or dictionary number needs a new
            // engine; other option changes only update the settings.
            if (wordPredictionConfig.DictionaryLanguage != this.wordPredictionConfig.DictionaryLanguage ||
                wordPredictionConfig.UserLanguage != this.wordPredictionConfig.UserLanguage ||
                wordPredictionConfig.DictionaryNumber != this.wordPredictionConfig.DictionaryNumber)
            {
                // The engine and queue are replaced before loading. The new queue has run no task,
                // so EnqueueLastTask at the end does nothing until the next caret or context
                // event.
                workerQueue.CleanUp();
                prediction = new PredictionCS();
                workerQueue = new WordPredictionQueue(log, prediction);
                prediction.setPaths(systemResourcePath, userResourcePath);
                prediction.setDictionary(wordPredictionConfig.DictionaryLanguage,
                    wordPredictionConfig.UserLanguage,
                    wordPredictionConfig.DictionaryNumber);
                prediction.loadPrediction();
                AddStoredTermsTopics();
                AddStoredMyTermsTopics();
            }

            this.wordPredictionConfig = wordPredictionConfig;
            userPredictionSettings.useContext = wordPredictionConfig.UseContext;
            userPredictionSettings.predictNext = wordPredictionConfig.PredictNextWord;
            userPredictionSettings.useAlternative = wordPredictionConfig.SpellingAid;
            userPredictionSettings.useHomophone = wordPredictionConfig.UseHomoPhone;
            userPredictionSettings.useWildcards = wordPredictionConfig.UseWildCards;
            userPredictionSettings.minPrefixLength = wordPredictionConfig.MinPrefixLength;
            userPredictionSettings.minWordLength = wordPredictionConfig.ShortestWord;
            userPredictionSettings.maxWordLength = wordPredictionConfig.LongestWord;
            userPredictionSettings.minWordLengthAlternative = wordPredictionConfig.AlternativeNumberOfChars;
            // Sets the case to dictation or normal; PredictWords sets it again on every request
            // and may choose all-capitals.
            userPredictionSettings.returnCase = (wordPredictionConfig.DictationMode?wpReturnCase.RETURNCASE_DICTATION:wpReturnCase.RETURNCASE_NORMAL);
            userPredictionSettings.howManyWords = wordPredictionConfig.NumberOfWords;
            userPredictionSettings.howManyTopics = wordPredictionConfig.NumberOfTopicWords;
            // Reapplies rules from an earlier AlternativeRulesChanged; before any rule event,
            // altRules is left as it is.
            if (alternativeRulesConfig!=null)
            {
                userPredictionSettings.altRules = alternativeRulesConfig.AlternativeRules;
            }
            
            workerQueue.EnqueueLastTask(userPredictionSettings);
        }

        public void AlternativeRulesChanged(object sender, Shared.AlternativeRulesConfig alternativeRulesConfig)
        {
            log.LogStandard(GetType(), "Called");
            this.alternativeRulesConfig = alternativeRulesConfig;
            // Rules are also stored above, so a later config change can reapply them.
            userPredictionSettings.altRules = alternativeRulesConfig.AlternativeRules;

            workerQueue.EnqueueLastTask(userPredictionSettings);
        }

        public void TermsConfigChanged(object sender, Shared.ActiveTermsListConfig termsConfig)
        {
            activeTermsListConfig = termsConfig;
            // Each config event starts from resetTopic and then adds every active id again.
            prediction.resetTopic();
            foreach (var id in termsConfig.GetActiveTerms().Keys)
            {
                string path = systemResourcePath + "/topics";
                // Ids above 10000 load from the user folder and all others from the system folder:
                // 10001 uses userResourcePath/topics, while 10000 uses systemResourcePath/topics.
                if (int.Parse(id) > 10000)
                    path = userResourcePath + "/topics";
                prediction.AddTopicCS(path, "" + id);
            }
            AddStoredMyTermsTopics();
        }

        public void ActivatedTermsList(object sender, Shared.ActivatedTermsList termsList)
        {
            log.LogDebug(GetType(), "termsList, " + termsList.Id + " - " + termsList.Active);
            var path = systemResourcePath + "/topics";
            if (int.Parse(termsList.Id) > 10000)
                path = userResourcePath + "/topics";
            if (termsList.Active)
            {
                prediction.AddTopicCS(path, "" + termsList.Id);
            }
            else
            {
                // Removal needs only the id; no folder is chosen for it.
                prediction.deleteTopic("" + termsList.Id);
            }
        }

        private void PredictWords(Shared.IText text)
        {
            log.LogDebug(GetType(), "Called");
            // Caps Lock forces all-capital suggestions over both normal and dictation case.
            bool caps = (desktopIntegration.GetKeyboard().getKeyState() & KeyModifier.CapsLock) == KeyModifier.CapsLock;

            wpReturnCase returnCase = wordPredictionConfig.DictationMode ? wpReturnCase.RETURNCASE_DICTATION : wpReturnCase.RETURNCASE_NORMAL;
            if (caps)
            {
                returnCase = wpReturnCase.RETURNCASE_ALLCAPITAL;
            }
            // Written into the shared settings object before queueing, so a later EnqueueLastTask
            // re-run also sees it.
            userPredictionSettings.returnCase = returnCase;
            if (text.HasCaret)
            {
                int caret = text.Caret;
                // Up to 40 characters before the caret: caret 10 gives 0 to 10, and caret 85 gives
                // 45 to 85.
                string context = text.Text(Math.Max(caret - 40, 0), caret);
                log.LogDebug(GetType(), string.Format("Context {0}, caret {1}", context, caret));
                // Passes the event's current delegate; handlers added later do not reach this
                // task.
                workerQueue.EnququeCaretTask(text, context, userPredictionSettings, PredictionChanged);
            }
            else
            {
                workerQueue.EnququeNoCaretTask(text, userPredictionSettings, PredictionChanged);
            }
            log.LogDebug(GetType(), "Completed");
        }

        public void ActivatedMyTermsList(object sender, Shared.ActivatedMyTermsList activatedMyTermsList)
        {
            log.LogDebug(GetType(), string.Format("activatedMyTermsList, {0} - {1}", activatedMyTermsList.Id, activatedMyTermsList.Active));
            var path = systemResourcePath + "/topics";
            // The string id must parse as an int, or int.Parse throws FormatException before
            // anything is added or removed. The same 10000 split chooses the folder.
            if (int.Parse(activatedMyTermsList.Id) > 10000)
                path = userResourcePath + "/topics";
            if (activatedMyTermsList.Active)
            {
                prediction.AddTopicCS(path, activatedMyTermsList.Id);
            }
            else
            {
                prediction.deleteTopic(activatedMyTermsList.Id);
            }
        }

        public void MyTermsConfigChanged(object sender, Shared.ActiveMyTermsListConfig myTermsConfig)
        {
            activeMyTermsListConfig = myTermsConfig;
            // Calls resetTopic, like TermsConfigChanged, before adding each active id.
            prediction.resetTopic();
            foreach (var id in myTermsConfig.GetActiveMyTerms())
            {
                string path = systemResourcePath + "/topics";
                if (int.Parse(id) > 10000)
                    path = userResourcePath + "/topics";
                prediction.AddTopicCS(path, "" + id);
            }
            AddStoredTermsTopics();
        }

        private void AddStoredTermsTopics()
        {
            if (activeTermsListConfig == null)
                return;
            foreach (var id in activeTermsListConfig.GetActiveTerms().Keys)
            {
                string path = systemResourcePath + "/topics";
                if (int.Parse(id) > 10000)
                    path = userResourcePath + "/topics";
                prediction.AddTopicCS(path, "" + id);
            }
        }

        private void AddStoredMyTermsTopics()
        {
            if (activeMyTermsListConfig == null)
                return;
            foreach (var id in activeMyTermsListConfig.GetActiveMyTerms())
            {
                string path = systemResourcePath + "/topics";
                if (int.Parse(id) > 10000)
                    path = userResourcePath + "/topics";
                prediction.AddTopicCS(path, "" + id);
            }
        }
    }
}
