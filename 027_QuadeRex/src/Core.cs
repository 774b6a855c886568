/*
 * Builds and runs the application core. The constructor keeps the log, resource manager, profile
 * handler and user settings, and starts the resource manager. Start receives the remaining parts,
 * creates State and PluginAgent, connects each part's events to handlers on the others, and then
 * starts the modules in a set order. Stop closes some of them again. The subscriptions made in
 * Start form the wiring between parts, and their order fixes the order in which handlers run for a
 * shared event. The constructor must precede Start, and Start must precede Stop.
 */
using System;

namespace QuadeRex
{
    public class Core
    {
        //States:
        public State State;

        //Helper functions
        private PluginAgent pluginAgent;

        //Manager:
        private readonly Shared.ILog _log;
        /// <summary>
        /// Kept so that Stop can close the desktop integration; Start assigns it.
        /// </summary>
        private Shared.IDesktopIntegration desktopIntegration;
        private Shared.IGui _gui;
        private Shared.IWordPrediction _wordPrediction;
        private Shared.IReader _reader;
        private Shared.IResourceManager _resourceManager;
        private Shared.IProfileGui _profileGui;
        private Shared.IWordPredictionGui _wordPredictionGui;
        /// <summary>
        /// Set only in the constructor. Start wires it under the local name profile, because Start
        /// itself has no profile parameter.
        /// </summary>
        private readonly Shared.IProfile _profileHandler;
        private Shared.IOCRController _ocrController;
        private Shared.IAudioRecorder _audioRecorder;
        private Shared.ISpeechToText _speechToText;
        private Shared.ITermsGui _termsGui;
        private Shared.ILoupeGui _loupeGui;
        private Shared.Interfaces.IUserSettings _userSettings;
        private Shared.ISpeechToTextGui _speechToTextGui;

        /// <summary>
        /// Only resources is checked for null. The log is used before any check, and the profile
        /// handler and settings are stored as given.
        /// </summary>
        public Core(Shared.ILog log, Shared.IResourceManager resources, Shared.IProfile profilehandler, Shared.Interfaces.IUserSettings userSettings)
        {
            _log = log;
            log.LogCritical(GetType(), "Called");
            _userSettings = userSettings;
            _resourceManager = resources;
            _profileHandler = profilehandler;

            #region Testing passed variables
            if (resources == null)
            {
                throw new System.NullReferenceException(resources + " is null");
            }
            log.LogStandard(GetType(), "None of the passed variables are null");
            #endregion

            // The resource manager starts here, so it is already running when Start hands it to
            // State, the desktop integration, word prediction and the reader.
            resources.Start();
            log.LogCritical(GetType(), "Modules started");

            log.LogStandard(GetType(), "Completed");
        }

        /// <summary>
        /// Joins the parts: every event goes to the handlers of the same name (or the named counterpart) on the other
        /// parts, buttons and hotkeys go through State; then the parts start, the profile first so that its
        /// configuration reaches them before anything is switched on.
        /// grammarGui, speechToTextGui and statistics may be null.
        /// </summary>
        public void Start(Shared.IDesktopIntegration desktop, Shared.IGui gui, Shared.IWordPrediction wordPrediction, Shared.IReader reader,
            Shared.IProfileGui profileGui, Shared.IWordPredictionGui wordPredictionGui, Shared.IOCRController ocrController,
            Shared.IVoiceProvider voiceProvider, Shared.IAudioRecorder audioRecorder, Shared.ISpeechToText speechToText,
            Shared.ITermsGui termsGui, Shared.IGrammarGui grammarGui, Shared.IDictionaryGui dictionaryGui, Shared.ITranslate translate,
            Shared.IDictionaryController dictionary, Shared.ILoupeGui loupeGui, Shared.ISpeechToTextGui speechToTextGui,
            Shared.Interfaces.IStatisticsEvents statistics)
        {
            // Meant to run once, after the constructor. Every call creates a new State and
            // PluginAgent and adds another set of handlers to the parts passed in.
            _log.LogCritical(GetType(), "Called");
            // Apart from grammarGui, speechToTextGui and statistics, every part is used below
            // without a null check. A null argument makes Start throw partway through, and the
            // subscriptions made before that point stay in place.
            desktopIntegration = desktop;
            _gui = gui;
            _wordPrediction = wordPrediction;
            _reader = reader;
            _profileGui = profileGui;
            _wordPredictionGui = wordPredictionGui;
            _ocrController = ocrController;
            _audioRecorder = audioRecorder;
            _speechToText = speechToText;
            _termsGui = termsGui;
            _loupeGui = loupeGui;
            _speechToTextGui = speechToTextGui;
            // State and PluginAgent are created here rather than passed in, so they exist only
            // after Start; Stop relies on pluginAgent having been set.
            State = new State();
            pluginAgent = new PluginAgent(_log);
            // Local alias for the profile handler received by the constructor.
            var profile = _profileHandler;

            //Desktop:
            desktop.ContextChanged += gui.ContextChanged;
            // Multicast handlers run in the order they were added. On a context change,
            // gui.ContextChanged runs before gui.PluginCheck, the plugin agent and the other
            // parts, and grammarGui, which is subscribed further down, runs after all of these.
            desktop.ContextChanged += gui.PluginCheck;
            // The plugin agent restarts its delayed connection check on every context change.
            desktop.ContextChanged += pluginAgent.CheckForPlugin;
            desktop.ContextChanged += wordPrediction.ContextChanged;
            desktop.ContextChanged += reader.ContextChanged;
            desktop.ContextChanged += wordPredictionGui.ContextChanged;
            desktop.ContextChanged += speechToText.ContextChanged;
            desktop.ContextChanged += dictionaryGui.ContextChanged;
            desktop.ContextChanged += translate.ContextChanged;
            desktop.ContextChanged += loupeGui.ContextChanged;
            // Caret moves go to word prediction, the reader, speech to text, translation and the
            // loupe, but not to the main GUI.
            desktop.CaretChanged += wordPrediction.CaretChanged;
            desktop.CaretChanged += reader.CaretChanged;
            desktop.CaretChanged += speechToText.CaretChanged;
            desktop.CaretChanged += translate.CaretChanged;
            desktop.CaretChanged += loupeGui.CaretChanged;
            // Hotkeys here, and toolbar buttons below, go to State. State decides what they mean
            // and raises its own events back to the GUI and the reader.
            desktop.HotKeysPressed += State.HotKeysPressed;
            desktop.GlobalMouseEvent += gui.GlobalMouseEvent;
            desktop.GlobalMouseEvent += reader.GlobalMouseEvent;
            desktop.ClipboardTextReceived += gui.ClipboardTextReceived;
            desktop.ClipboardTextReceivedSaveAudio += gui.ClipboardTextReceivedSaveAudio;

            //Gui:
            gui.ButtonPushed += State.ButtonPushed;
            // Requests for text to read go from the GUIs to the reader. The profile, terms,
            // dictionary and prediction GUIs use the same reader.GuiTextRequest handler.
            gui.GuiTextRequest += reader.GuiTextRequest;
            gui.TextRequest += reader.TextRequest;
            // TextChanged from gui, profileGui and termsGui all land in desktop.TextChanged.
            gui.TextChanged += desktop.TextChanged;
            // Settings edits make a round trip. A GUI raises an Updated event to the profile, and
            // the profile raises the matching Changed event, wired in the Profile section, to
            // every part that uses the new value.
            gui.ReadingSpeedUpdated += profile.ReadingSpeedUpdated;
            gui.ReaderConfigUpdated += profile.ReaderConfigUpdated;
            gui.ChangeProfile += profile.ChangeProfile;
            gui.LocationUpdated += _userSettings.LocationUpdated;
            gui.StartOCR += ocrController.ConvertFile;
            gui.CancelOCR += ocrController.CancelOCR;
            gui.CancelSaveAudio += reader.CancelSaveAudio;
            gui.CancelSpeechToText += speechToText.SpeechToTextCanceled;
            gui.StartSaveAudio += reader.SaveAudioFile;
            gui.StartSaveAudioGeneral += reader.SaveAudioFileGeneral;
            gui.InitSaveAudio += reader.InitSaveAudio;
            gui.RenameProfile += profile.RenameProfile;
            gui.OCRConfigUpdated += profile.OCRConfigUpdated;
            gui.PluginAgentSuspend += pluginAgent.Suspend;
            gui.DisableHotkeys += desktop.DisableHotkeys;
            gui.SetReaderState += reader.SetReaderActive;

            //Reader:
            reader.ReaderConfigUpdated += profile.ReaderConfigUpdated;
            reader.ReaderNoText += gui.ShowPopupForNoReaderText;
            // Reader start and stop set ActiveProgram.Play in State to Active or Inactive, and
            // State then announces the change through ActiveProgramsChanged.
            reader.Started += State.ReaderStarted;
            reader.Stopped += State.ReaderStopped;
            reader.Enabled += gui.EnableReader;
            reader.HasSelection += gui.HasSelection;
            reader.PushGuiMessageToGui += gui.PushGuiMessageToGui;
            reader.Progress += gui.UpdateProgressBar;
            reader.SaveAudioFinished += gui.SaveAudioFinished;
            // Service call failures from the reader, word prediction, OCR, speech to text,
            // dictionary, translation and profile all end in gui.HandleErrorCallingService.
            reader.CallServiceError += gui.HandleErrorCallingService;
            reader.ReaderHasTextForSavingAudio += gui.ReaderHasTextForSavingAudio;

            //Word prediction:
            wordPrediction.PredictionChanged += wordPredictionGui.PredictionChanged;
            wordPrediction.PredictionError += gui.HandleErrorCallingService;
            wordPredictionGui.WordPredictionConfigUpdated += profile.WordPredictionConfigUpdated;
            // Term list changes go to word prediction first and are then stored in the profile;
            // profileGui and termsGui subscribe the same pair in the same order.
            wordPredictionGui.ActivatedTermsListChanged += wordPrediction.ActivatedTermsList;
            wordPredictionGui.ActivatedTermsListChanged += profile.ActivatedTermsList;
            wordPredictionGui.HotKeyConfigUpdated += _userSettings.HotKeysConfigUpdated;
            // Buttons on the prediction window feed the same State.ButtonPushed handler as the
            // main GUI.
            wordPredictionGui.ButtonPushed += State.ButtonPushed;
            wordPredictionGui.GuiTextRequest += reader.GuiTextRequest;
            wordPredictionGui.TriggerPrediction += wordPrediction.TriggerPrediction;
            wordPredictionGui.TranslationConfigUpdated += profile.TranslationConfigUpdated;

            //Profile gui:
            profileGui.PredictionConfigUpdated += profile.WordPredictionConfigUpdated;
            profileGui.ReaderConfigUpdated += profile.ReaderConfigUpdated;
            profileGui.ReadingSpeedUpdated += profile.ReadingSpeedUpdated;
            // AlternativeRulesUpdated goes straight to word prediction, while rules edited by the
            // user go to the profile through AlternativeRulesUserUpdated.
            profileGui.AlternativeRulesUpdated += wordPrediction.AlternativeRulesChanged;
            profileGui.AlternativeRulesUserUpdated += profile.AlternativeRulesUpdated;
            profileGui.TranslationConfigUpdated += profile.TranslationConfigUpdated;
            profileGui.TextChanged += desktop.TextChanged;
            profileGui.ActivatedTermsListChanged += wordPrediction.ActivatedTermsList;
            profileGui.ActivatedTermsListChanged += profile.ActivatedTermsList;
            profileGui.ShouldShowTermsList += wordPredictionGui.ShouldShowTermsList;
            profileGui.GuiTextRequest += reader.GuiTextRequest;
            profileGui.ChangeProfile += profile.ChangeProfile;
            // A reset reaches the profile before the reader.
            profileGui.ResetProfile += profile.ResetProfile;
            profileGui.ResetProfile += reader.ResetProfile;
            profileGui.RestoreAllProfiles += profile.RestoreProfiles;
            profileGui.HotKeysStateUpdated += _userSettings.HotkeysStateUpdated;
            profileGui.SaveCurrentProfile += profile.SaveCurrentProfile;
            profileGui.CreateProfile += profile.CreateProfile;
            profileGui.RenameProfile += profile.RenameProfile;
            profileGui.DeleteProfile += profile.DeleteProfile;
            profileGui.ReadToolTipsUpdated += _userSettings.ReadToolTipsUpdated;
            profileGui.ImageSearchStateChanged += dictionaryGui.ImageSearchStateChanged;
            profileGui.OcrConfigUpdated += profile.OCRConfigUpdated;

            //OCR:
            ocrController.Finish += gui.OCRProcessingFinished;
            ocrController.Progress += gui.UpdateProgressBar;
            ocrController.CallServiceError += gui.HandleErrorCallingService;

            //Speech to text:
            audioRecorder.FinishedRecording += speechToText.ProcessSpeechAsync;
            speechToText.SpeechToTextActiveStateChanged += audioRecorder.SpeechToTextActiveStateChanged;
            speechToText.CallServiceError += gui.HandleErrorCallingService;
            // Without a speech-to-text GUI, recording start and stop, recorder errors and
            // speech-to-text state changes are left unwired.
            if (speechToTextGui != null)
            {
                speechToTextGui.StartSTTRecording += audioRecorder.StartRecording;
                speechToTextGui.StopSTTRecording += audioRecorder.StopRecording;
                audioRecorder.ErrorRecording += speechToTextGui.ErrorRecording;
                speechToText.SpeechToTextStateChanged += speechToTextGui.SpeechToTextStateChanged;
            }

            //Terms, grammar, dictionary, translation:
            termsGui.ActivatedTermsListChanged += wordPrediction.ActivatedTermsList;
            termsGui.ActivatedTermsListChanged += profile.ActivatedTermsList;
            termsGui.TextChanged += desktop.TextChanged;
            termsGui.GuiTextRequest += reader.GuiTextRequest;
            termsGui.SaveCurrentProfile += profile.SaveCurrentProfile;
            // grammarGui is optional; when it is given, it also receives context and profile
            // language changes, after the handlers added earlier.
            if (grammarGui != null)
            {
                desktop.ContextChanged += grammarGui.ContextChanged;
                profile.ProfileLanguageChanged += grammarGui.ProfileLanguageChanged;
            }
            dictionaryGui.GuiTextRequest += reader.GuiTextRequest;
            dictionaryGui.StopGuiTextRequest += reader.StopGuiTextRequest;
            dictionaryGui.DictionaryReadUpdated += _userSettings.DictionaryReadUpdated;
            dictionary.AllowDictionaryLookupChanged += wordPredictionGui.AllowDictionaryLookupChanged;
            dictionary.CallServiceError += gui.HandleErrorCallingService;
            translate.TranslationChanged += wordPredictionGui.TranslationChanged;
            translate.TranslationError += gui.HandleErrorCallingService;

            //Profile:
            profile.ProfileChanged += gui.ProfileChanged;
            profile.ProfileChanged += profileGui.ProfileChanged;
            profile.ProfileUpdated += profileGui.ProfileUpdated;
            profile.ProfileListChanged += gui.ProfileListChanged;
            profile.ProfileListChanged += profileGui.ProfileListChanged;
            profile.ProfileInfoChanged += gui.ProfileInfoChanged;
            profile.WordPredictionConfigChanged += wordPrediction.WordPredictionConfigChanged;
            profile.WordPredictionConfigChanged += profileGui.WordPredictionConfigChanged;
            profile.WordPredictionConfigChanged += wordPredictionGui.WordPredictionConfigChanged;
            profile.ReadingSpeedChanged += gui.ReadingSpeedChanged;
            profile.ReadingSpeedChanged += reader.ReadingSpeedChanged;
            profile.ReadingSpeedChanged += profileGui.ReadingSpeedChanged;
            profile.ReaderConfigChanged += gui.ReaderConfigChanged;
            profile.ReaderConfigChanged += reader.ReaderConfigChanged;
            profile.ReaderConfigChanged += profileGui.ReaderConfigChanged;
            profile.AlternativeRulesUserChanged += profileGui.AlternativeRulesUserChanged;
            profile.AlternativeRulesChanged += profileGui.AlternativeRulesChanged;
            profile.AlternativeRulesConfigChanged += wordPrediction.AlternativeRulesChanged;
            profile.TermsConfigChanged += wordPrediction.TermsConfigChanged;
            profile.TermsConfigChanged += profileGui.TermsConfigChanged;
            profile.TermsConfigChanged += wordPredictionGui.TermsConfigChanged;
            profile.TermsConfigChanged += termsGui.TermsConfigChanged;
            profile.ActiveTermsChanged += gui.ActiveTermsChanged;
            profile.ProfileLanguageChanged += gui.ProfileLanguageChanged;
            profile.ProfileLanguageChanged += profileGui.ProfileLanguageChanged;
            profile.ProfileLanguageChanged += wordPredictionGui.ProfileLanguageChanged;
            // Language changes reach eight parts here, plus grammarGui when it was given.
            profile.ProfileLanguageChanged += speechToText.ProfileLanguageChanged;
            profile.ProfileLanguageChanged += termsGui.ProfileLanguageChanged;
            profile.ProfileLanguageChanged += dictionaryGui.ProfileLanguageChanged;
            profile.ProfileLanguageChanged += dictionary.ProfileLanguageChanged;
            profile.ProfileLanguageChanged += loupeGui.ProfileLanguageChanged;
            profile.OCRConfigChanged += gui.OCRConfigChanged;
            profile.PushGuiMessageToGui += gui.PushGuiMessageToGui;
            profile.TranslationConfigChanged += profileGui.TranslationConfigChanged;
            profile.TranslationConfigChanged += wordPredictionGui.TranslationConfigChanged;
            profile.ProfileCreated += profileGui.ProfileCreated;
            profile.ProfileAlreadyExist += profileGui.ProfileAlreadyExist;
            profile.ErrorCreatingProfile += profileGui.ErrorCreatingProfile;
            profile.CallServiceErrorEvent += gui.HandleErrorCallingService;

            //User settings:
            _userSettings.HotkeysStateChanged += profileGui.HotKeysStateChanged;
            _userSettings.HotkeysStateChanged += wordPredictionGui.HotkeysStateChanged;
            _userSettings.LocationChanged += gui.LocationChanged;
            _userSettings.WordPredictionSettingsChanged += wordPredictionGui.WordPredictionSettingsChanged;
            _userSettings.HotKeysChanged += gui.HotKeyConfigChanged;
            _userSettings.HotKeysChanged += wordPredictionGui.HotKeyConfigChanged;
            // Hotkey definitions also reach the desktop integration, whose HotKeysPressed event
            // feeds State.
            _userSettings.HotKeysChanged += desktop.HotKeyConfigChanged;
            _userSettings.ReadToolTipsChanged += gui.ReadToolTipsChanged;
            _userSettings.ReadToolTipsChanged += profileGui.ReadToolTipsChanged;
            _userSettings.ReadToolTipsChanged += termsGui.ReadToolTipsChanged;
            _userSettings.DictionaryReadChanged += dictionaryGui.DictionaryReadChanged;

            //State and plugin agent:
            State.ActiveProgramsChanged += gui.ActiveProgramsChanged;
            State.ActiveProgramsChanged += wordPrediction.ActiveProgramsChanged;
            State.ActiveProgramsChanged += wordPredictionGui.ActiveProgramsChanged;
            State.ActiveProgramsChanged += translate.ActiveProgramsChanged;
            State.HotKeysChanged += gui.HotKeysChanged;
            State.HotkeysPressed += gui.HotKeysPressed;
            State.LayoutChanged += gui.GuiLayoutChanged;
            // Reader commands from State reach the reader before the desktop integration.
            State.ReaderCommandSend += reader.Command;
            State.ReaderCommandSend += desktop.ReaderCommand;
            State.SaveAudioSend += gui.SaveAudioFilePressed;
            State.SaveAudioSend += desktop.SaveAudioFilePressed;
            State.ImageReaderSend += gui.ImageReaderPressed;
            pluginAgent.PluginAgentCompleted += gui.ShowMessagePlugin;

            //Statistics:
            if (statistics != null)
            {
                // Statistics is optional and subscribed last, so its handlers run after the others
                // on the same events. For example, on StartOCR it runs after
                // ocrController.ConvertFile.
                gui.StartOCR += statistics.MakeOCREventHandler;
                profile.ReaderConfigChanged += statistics.ReaderConfigChangedEventHandler;
                State.ActiveProgramsChanged += statistics.ActiveProgramsChanged;
                State._toolbarButtonClicked += statistics.ToolbarClickEventHandler;
                if (grammarGui != null)
                {
                    grammarGui.GrammarActivated += statistics.GrammarActivatedEventHandler;
                }
            }

            //Starting modules:
            profile.Start();
            _userSettings.Start();
            State.Start(_log, _resourceManager);
            desktop.Start(_resourceManager, State);
            wordPrediction.Start(_resourceManager, State);
            reader.Start(_resourceManager, State);
            // PluginAgent.Start only logs; the plugin check itself is driven by ContextChanged.
            pluginAgent.Start();
            profileGui.Start();
            _log.LogStandard(GetType(), "Completed");
        }

        /// <summary>
        /// Closes the plugin agent, the desktop integration and word prediction, in that order. Any
        /// exception is logged as fatal and reported as false. If Stop is called before Start,
        /// pluginAgent is still null, so the call fails and returns false.
        /// </summary>
        public bool Stop()
        {
            try
            {
                //Stopping modules:
                _log.LogCritical(GetType(), "Called");
                pluginAgent.Close();
                desktopIntegration.Close();
                _wordPrediction.Close();
                _log.LogStandard(GetType(), "Completed");
                return true;
            }
            catch (Exception exc)
            {
                _log.LogFatalException(GetType(), "Program needs a running core to work", exc);
                return false;
            }
        }
    }
}
