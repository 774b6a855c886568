/*
 * Holds the shared UI state: the active program's feature states, the toolbar layout and the
 * reader config. It turns toolbar button pushes and hotkeys into state changes and outgoing
 * events. Input handlers go through ResolveButtonTrigger or the Trigger methods, which update
 * ActiveProgram and then raise events such as ActiveProgramsChanged and ReaderCommandSend. Start
 * should run after listeners subscribe, because it fills the default layout and raises the first
 * layout, active-state and hotkey events. Most events pass null as the sender.
 */
using System;
using System.Collections.Generic;
using Shared;

namespace QuadeRex
{
    public class State : IState
    {
        #region Properties
        /// <summary>
        /// Start assigns the same sizes, 40 and 30, as literals, so changing these constants alone
        /// does not change the layout.
        /// </summary>
        public const int DefaultIconSize = 30, DefaultButtonSize = 40;

        #region Profile
        public ActiveProgram ActiveProgram { get; set; } = new ActiveProgram();
        #endregion

        #region Layout
        public Layout Layout { get; set; } = new Layout();
        #endregion

        #region Reader
        public ReaderConfig ReaderConfig { get; set; } = new ReaderConfig();
        #endregion

        #region Events
        public event EventHandler<ActiveProgram> ActiveProgramsChanged;
        public event EventHandler HotKeysChanged;
        public event EventHandler<HotKeys> HotkeysPressed;
        public event EventHandler<Layout> LayoutChanged;
        public event EventHandler<ReaderCommands> ReaderCommandSend;
        public event EventHandler SaveAudioSend;
        public event EventHandler ImageReaderSend;
        /// <summary>
        /// Reports the kind of toolbar action (play, pause, dictionary, OCR, image reader or save
        /// audio), with this State as the sender.
        /// </summary>
        public event EventHandler<ToolbarClickType> _toolbarButtonClicked;
        #endregion

        #region Logging
        /// <summary>
        /// Both stay null until Start. Every log call uses ?., so the handlers also run before
        /// Start without logging.
        /// </summary>
        private ILog _log;
        private IResourceManager _resources;
        #endregion

        #endregion

        #region Methods

        #region Start/stop
        public void Start(ILog log, IResourceManager resources)
        {
            _log = log;
            _resources = resources;
            _log?.LogCritical(GetType(), "Called");

            //Layout:
            Layout.ButtonsProfileFull = new List<BName> {BName.More, BName.ProfileOpen, BName.ProfileSettings, BName.ReadSpeedSetting, BName.Speed, BName.WordPrediction, BName.BtnPredictionLowercase, BName.Grammar, BName.TTSSettings, BName.Support, BName.SpeechToText, BName.Minimized};
            // The short toolbar holds two of the twelve buttons in the full list.
            Layout.ButtonsProfileShort = new List<BName> {BName.ReadSpeedSetting, BName.WordPrediction };
            Layout.ShowTitle = false;
            Layout.ButtonSizeWidthMin = 40;
            // Minimum sizes are square: buttons are 40 by 40 and icons 30 by 30. All outer view
            // padding follows ViewPadTop, which is 0.
            Layout.ButtonSizeHeightMin = Layout.ButtonSizeWidthMin;
            Layout.IconSizeWidthMin = 30;
            Layout.IconSizeHeightMin = Layout.IconSizeWidthMin;
            Layout.ViewPadTopAlt = 0;
            Layout.ViewPadTop = 0; 
            Layout.ViewPadBottom = Layout.ViewPadTop;
            Layout.ViewPadLeft = Layout.ViewPadTop;
            Layout.ViewPadRight = Layout.ViewPadTop;
            Layout.SubViewPadLeft = 10;
            Layout.ButtonSizeHeightMaxSubView = 25; //Maximal button height for toolbar in the subView
            Layout.ButtonSizeHeightMinSubView = 23; //Minimal height for buttons in the toolbar
            Layout.ColorBack = new List<float> { 255f, 255f, 255f, 1f }; //White
            Layout.ColorEdge = new List<float> { 0f, 0f, 0f, 0.12f };
            // Announced in this order: layout, then active program, then hotkeys.
            TriggerLayoutChanged();
            TriggerActiveStateChanged();
            TriggerHotKeysChanged();
            _log?.LogStandard(GetType(), "Completed");
        }

        public void Close()
        {
        }
        #endregion

        #region Input
        public void ButtonPushed(object sender, EventArgs e)
        {
            _log?.LogDebug(GetType(), "Called");
            // The sender is the ButtonClick itself; a sender of any other type makes the cast
            // throw.
            var bc = (ButtonClick)sender;
            _log?.LogVariable(GetType(), "Name", bc.Name.ToString());
            _log?.LogVariable(GetType(), "OnOff", bc.OnOff.ToString());

            ResolveButtonTrigger(bc.Name, bc.OnOff);
        }

        public void ReaderStarted(object sender, EventArgs e)
        {

            _log?.LogDebug(GetType(), "Called");
            // Only the reader's Started and Stopped reports set Play to Active or Inactive;
            // TriggerReaderCommandSend only adds the Enabled flag.
            ActiveProgram.Play = BState.Active;
            TriggerActiveStateChanged();
        }

        public void ReaderStopped(object sender, EventArgs e)
        {

            _log?.LogDebug(GetType(), "Called");
            ActiveProgram.Play = BState.Inactive;
            TriggerActiveStateChanged();
        }

        public void HotKeysPressed(object sender, HotKeys hotKey)
        {
            _log?.LogDebug(GetType(), "Called");
            _log?.LogVariable(GetType(), "hotKey", hotKey.ToString());
            switch (hotKey)
            {
                // Navigation, prediction and similar keys are forwarded unchanged to the GUI
                // through HotkeysPressed, the same as in the default branch.
                case HotKeys.PrevReadStructure:
                case HotKeys.NextReadStructure:
                case HotKeys.PrevReadChar:
                case HotKeys.NextReadChar:
                case HotKeys.PrevReadWord:
                case HotKeys.NextReadWord:
                case HotKeys.SelectedAllReadText:
                case HotKeys.ReadRow:
                case HotKeys.ResetRead:
                case HotKeys.SettingsTTS:
                case HotKeys.SaveAudioHere:
                case HotKeys.PrevPrediction:
                case HotKeys.NextPrediction:
                case HotKeys.RotateCorrect:
                case HotKeys.EnlargeImage:
                    TriggerHotkeysPressed(hotKey);
                    break;
                // Toggles on the current Play state. If Play is Active, this sends Pause with
                // false, which becomes a Stop command. If Play is Inactive, it sends Pause with
                // the default true, which becomes Read. Any other Play value leaves the key with
                // no effect.
                case HotKeys.PlayPause:
                case HotKeys.Read:
                    if (ActiveProgram.Play == BState.Active)
                    {
                        //Pause
                        ResolveButtonTrigger(BName.Pause, false);
                    }
                    else if (ActiveProgram.Play == BState.Inactive)
                    {
                        //Play
                        ResolveButtonTrigger(BName.Pause);
                    }
                    break;

                // Uses the same rules as the toolbar buttons, so switching prediction off this way
                // also switches off topic prediction.
                case HotKeys.PredictionPause:
                case HotKeys.WordPrediction:
                    if (ActiveProgram.WordPrediction == BState.Active)
                    {
                        ResolveButtonTrigger(BName.Prediction, false);
                    }
                    else if (ActiveProgram.WordPrediction == BState.Inactive)
                    {
                        ResolveButtonTrigger(BName.Prediction);
                    }
                    break;

                // Sends the Stop command regardless of the current Play state.
                case HotKeys.Stop:
                    TriggerReaderCommandSend(false);
                    break;

                case HotKeys.ImageReader:
                    ResolveButtonTrigger(BName.ImageReader);
                    break;

                default:
                    TriggerHotkeysPressed(hotKey);
                    break;
            }
        }
        #endregion

        #region Output
        /// <summary>
        /// Passes the current ActiveProgram object itself, with a null sender.
        /// </summary>
        public void TriggerActiveStateChanged()
        {
            _log?.LogDebug(GetType(), "Triggering");
            ActiveProgramsChanged?.Invoke(null, ActiveProgram);
        }

        public void TriggerHotKeysChanged()
        {
            _log?.LogDebug(GetType(), "Triggering");
            HotKeysChanged?.Invoke(null, EventArgs.Empty);
        }

        public void TriggerLayoutChanged()
        {
            _log?.LogDebug(GetType(), "Triggering");
            LayoutChanged?.Invoke(null, Layout);
        }

        /// <summary>
        /// ORs the Enabled flag into Play and announces it before the command. The toolbar click is
        /// reported as Play or Pause even when a hotkey caused it, and then Read or Stop goes to
        /// the reader and the desktop integration.
        /// </summary>
        public void TriggerReaderCommandSend(bool play)
        {
            _log?.LogDebug(GetType(), "Triggering");
            ActiveProgram.Play |= BState.Enabled;
            TriggerActiveStateChanged();
            if (play)
            {
                _toolbarButtonClicked?.Invoke(this, ToolbarClickType.Play);
                ReaderCommandSend?.Invoke(null, ReaderCommands.Read);
            }
            else
            {
                _toolbarButtonClicked?.Invoke(this, ToolbarClickType.Pause);
                ReaderCommandSend?.Invoke(null, ReaderCommands.Stop);
            }
        }

        /// <summary>
        /// The caller has already set ImageReader to Inactive; the state is announced before
        /// ImageReaderSend.
        /// </summary>
        public void TriggerImageReader()
        {
            _log?.LogDebug(GetType(), "Triggering");
            TriggerActiveStateChanged();
            ImageReaderSend?.Invoke(this, EventArgs.Empty);
        }

        public void TriggerSaveAudio()
        {
            _log?.LogDebug(GetType(), "Triggering");
            TriggerActiveStateChanged();
            SaveAudioSend?.Invoke(null, EventArgs.Empty);
        }

        //Forward event from gui:
        public void TriggerHotkeysPressed(HotKeys hotKey)
        {
            _log?.LogDebug(GetType(), "Triggering");
            HotkeysPressed?.Invoke(null, hotKey);
        }
        #endregion

        #region Helper functions
        /// <summary>
        /// Check button name for trigger
        /// </summary>
        private void ResolveButtonTrigger(BName name, bool onOff = true)
        {
            _log?.LogDebug(GetType(), "Called");
            _log?.LogVariable(GetType(), "name", name.ToString());
            _log?.LogVariable(GetType(), "onOff", onOff.ToString());
            // onOff maps to Active (true, the default) or Inactive (false). Only the prediction,
            // topic and dictionary cases use this mapped value, while Pause and ReadSpeedSetting
            // pass onOff on as play or stop.
            var boolState = BState.Active;
            if (!onOff)
            {
                boolState = BState.Inactive;
            }

            switch (name)
            {
                case BName.Minimize:
                    ActiveProgram.GuiState = GuiState.ToolbarOnly;
                    TriggerActiveStateChanged();
                    break;
                case BName.Open:
                    ActiveProgram.GuiState = GuiState.FullProgram;
                    TriggerActiveStateChanged();
                    break;
                case BName.Close:
                    ActiveProgram.GuiState = GuiState.ReaderOnly;
                    TriggerActiveStateChanged();
                    break;

                // ReadSpeedSetting shares the Pause path, so it starts or stops reading according
                // to onOff.
                case BName.Pause:
                case BName.ReadSpeedSetting:
                    TriggerReaderCommandSend(onOff);
                    break;

                // Switching prediction off also clears topic prediction. Starting with both
                // WordPrediction and TopicWordPrediction Active, Prediction with false leaves both
                // Inactive.
                case BName.Prediction:
                case BName.WordPrediction:
                    ActiveProgram.WordPrediction = boolState;
                    if (boolState == BState.Inactive)
                    {
                        //If DecWordPred is inactive, topic wordpred should be inactive
                        ActiveProgram.TopicWordPrediction = boolState;
                    }

                    TriggerActiveStateChanged();
                    break;

                // Switching topic prediction on forces word prediction on; switching it off leaves
                // word prediction unchanged.
                case BName.PredictionTopic:
                case BName.BtnPredictionLowercase:
                    ActiveProgram.TopicWordPrediction = boolState;
                    if (boolState == BState.Active)
                    {
                        //If TopicWordpred is active, DecWordPred should be active
                        ActiveProgram.WordPrediction = boolState;
                    }

                    TriggerActiveStateChanged();
                    break;

                case BName.TechnicalDictionary:
                case BName.Dictionary:
                    ActiveProgram.Dictionary = boolState;
                    _toolbarButtonClicked?.Invoke(this, ToolbarClickType.Dictionary);
                    TriggerActiveStateChanged();
                    break;

                // OCR, image reader and save audio set their state to Inactive whatever onOff is,
                // then report the toolbar click before acting.
                case BName.OCR:
                    ActiveProgram.OCR = BState.Inactive;
                    _toolbarButtonClicked?.Invoke(this, ToolbarClickType.OCR);
                    TriggerActiveStateChanged();
                    break;

                case BName.ImageReader:
                    ActiveProgram.ImageReader = BState.Inactive;
                    _toolbarButtonClicked?.Invoke(this, ToolbarClickType.ImageReader);
                    TriggerImageReader();
                    break;

                case BName.ProfileSettings:
                    ActiveProgram.GuiState = GuiState.ProfileSet;
                    TriggerActiveStateChanged();
                    break;
                case BName.Off:
                    ActiveProgram.GuiState = GuiState.Ready;
                    TriggerActiveStateChanged();
                    break;

                // These names, and any name not listed, change nothing and raise no event.
                case BName.BuildIn:
                case BName.ReadC:
                case BName.Rate:
                case BName.Voice:
                case BName.Stop:
                case BName.PrevWord:
                case BName.NextWord:
                case BName.Lettering:
                case BName.CdOrdDictionary:
                    break;

                case BName.SaveAudio:
                    ActiveProgram.SaveAsFile = BState.Inactive;
                    _toolbarButtonClicked?.Invoke(this, ToolbarClickType.SaveAudio);
                    TriggerSaveAudio();
                    break;

                default:
                    break;
            }
        }
        #endregion
        #endregion
    }
}
