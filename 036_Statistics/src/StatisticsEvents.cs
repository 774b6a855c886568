/*
 * Turns application notifications, received through its public handler methods, into StatDataEvent
 * objects built by StatisticsEventsHelper, and raises each one through EventAdded; it stores
 * nothing itself. A little state lets it report changes rather than raw values: the startup time
 * for minutes of use at close, the last highlight setting, and the last topic word prediction
 * state. The first highlight config and the first active-program update only set a baseline and
 * emit nothing. Events raised while EventAdded has no subscriber are discarded.
 */
using System;
using System.Collections.Generic;
using Shared;
using Shared.Interfaces;

namespace Statistics
{
    public class StatisticsEvents : IStatisticsEvents
    {
        private readonly StatisticsEventsHelper _eventsHelper;

        /// <summary>
        /// Set by StartupEventHandler and read by ClosedEventHandler to work out whole minutes of
        /// use.
        /// </summary>
        private DateTime _startupTime;
        /// <summary>
        /// Last highlight setting as text; null until the first ReaderConfig arrives.
        /// </summary>
        private string _highLightStrategy;
        private readonly ILog _log;
        /// <summary>
        /// Snapshot of the topic word prediction state from the previous ActiveProgramsChanged
        /// call; null until the first one.
        /// </summary>
        private ActiveProgram _currentState;

        public StatisticsEvents(ILog log)
        {
            _log = log;
            _eventsHelper = new StatisticsEventsHelper();
        }

        /// <summary>
        /// Raised once per statistic; handlers receive the finished StatDataEvent, whose Data is
        /// null for start and login events.
        /// </summary>
        public event EventHandler<StatDataEvent> EventAdded;


        private void AddEvent(StatDataEvent evnt)
        {
            // Subscribers run synchronously on the caller's thread, so their exceptions reach
            // whoever called the handler.
            EventAdded?.Invoke(this, evnt);
        }

        public void StartupEventHandler(object sender, EventArgs args)
        {
            _startupTime = DateTime.Now;
            AddEvent(_eventsHelper.GetStartupEvent());

        }

        public void ClosedEventHandler(object sender, EventArgs args)
        {
            // The cast truncates: 59 seconds gives 0 and no used-time event, while 150 seconds
            // gives 2.
            var minutes = (int)DateTime.Now.Subtract(_startupTime).TotalMinutes;
            if (minutes > 0)
            {
                AddEvent(_eventsHelper.GetTimeUsedEvent(minutes));
            }
            AddEvent(_eventsHelper.GetCountEvent(CountProperties.Closing));
        }

        public void MakeOCREventHandler(object sender, OCRProcessSettings setting)
        {
            // Only MakeOCR mode counts as makeocr; every other mode counts as pictureread.
            if (setting.Mode == OCRProcessingModes.MakeOCR)
            {
                AddEvent(_eventsHelper.GetCountEvent(CountProperties.MakeOCR));
            }
            else
            {
                AddEvent(_eventsHelper.GetCountEvent(CountProperties.PictureRead));
            }

        }

        public void ReaderConfigChangedEventHandler(object sender, ReaderConfig config)
        {
            var oldStrategy = _highLightStrategy;
            _highLightStrategy = config.Highlight.ToString();

            // The first config only records the baseline, so the initial value does not count as a
            // change.
            if (oldStrategy == null)
            {
                return;
            }

            // For example, switching between two different highlight values emits one
            // highlightchange; receiving the same value again emits nothing.
            if (_highLightStrategy.ToString() != oldStrategy.ToString())
            {
                _log.LogDebug(GetType(), "Hightlight strategy changed");
                AddEvent(_eventsHelper.GetCountEvent(CountProperties.HightlightChange));
            }
        }





        public void PredictionEventHandler(object sender, WpStatsContext context)
        {
            // A null context or a missing WordEntry is logged and skipped, since the helper reads
            // WordEntry without checking it.
            if (context?.WordEntry == null)
            {
                _log.LogDebug(GetType(),
                    "Could not add prediction to statistics... Predictiondata is null");
                return;
            }
            AddEvent(_eventsHelper.GetWordPredictionEvent(context));
        }

        public void ToggleWordpredictionEventHandler(object sender, BState state)
        {
            // Uses the same on and off keys that ActiveProgramsChanged reports.
            AddCountEvent(CountProperties.ToggleWordpredictionOn, CountProperties.ToggleWordpredictionOff, state);
        }

        /// <summary>
        /// BState is tested as flags and ToggleOn is checked first, so a value with both bits set
        /// counts as on; with neither bit set, nothing is emitted.
        /// </summary>
        private void AddCountEvent(string onKey, string offKey, BState state)
        {
            if ((state & BState.ToggleOn) == BState.ToggleOn)
            {
                _log.LogDebug(GetType(), "toogle:on " + onKey);
                AddEvent(_eventsHelper.GetCountEvent(onKey));
            }
            else if ((state & BState.ToggleOff) == BState.ToggleOff)
            {
                _log.LogDebug(GetType(), "toogle:off " + offKey);
                AddEvent(_eventsHelper.GetCountEvent(offKey));
            }
        }

        public void CreateTermEventHandler(object sender, EventArgs args)
        {
            _log.LogDebug(GetType(), "Term Create");
            AddEvent(_eventsHelper.GetCountEvent(CountProperties.CreateTerm));
        }

        [Obsolete("Use OnPrediction")]
        public void AddWordPredictionEvent(string type, string dictionaryLanguage, bool isSpellingHelp)
        {
            // Exceptions from building the event or from EventAdded subscribers are logged instead
            // of thrown.
            try
            {
                AddEvent(
                    _eventsHelper.GetWordPredictionEvent(
                        type,
                        dictionaryLanguage,
                        isSpellingHelp
                    )
                );
            }
            catch (Exception ex)
            {
                _log.LogStandard(GetType(),
                    "Could not add WordPredictionEvent");
                _log.LogDebug(GetType(), "Exception:" + ex.Message);
            }
        }

        [Obsolete("Use OnStartup")]
        public void AddStartupEvent()
        {
            // Logs only; startup statistics are emitted by StartupEventHandler.
            _log.LogDebug(GetType(), "Obsolete method called");
        }

        public void LoginSuccessEventHandler(object sender, EventArgs args)
        {

            _log.LogDebug(GetType(),
                "Login succeeded");
            AddEvent(_eventsHelper.GetLoginEvent());

        }

        public void LicenseActivatedEventHandler(object sender, EventArgs args)
        {
            // Only logged; no statistic is raised for license activation.
            _log.LogDebug(GetType(),
                "License activated");
        }

        public void GrammarActivatedEventHandler(object sender, EventArgs args)
        {
            _log.LogDebug(GetType(),
                "Grammar activated");
            AddEvent(_eventsHelper.GetCountEvent(CountProperties.GrammarActivated));
        }

        public void ReadSpeakCalledEventHandler(object sender, ReadStatsContext context)
        {
            _log.LogDebug(GetType(),
                "ReadSpeakCalled");
            // A null context also returns here, because context?.VoiceId is then null.
            if (string.IsNullOrEmpty(context?.VoiceId))
            {
                return;
            }

            // A text length of zero or less is not recorded.
            if (context?.TextLength <= 0)
            {
                return;
            }

            AddEvent(_eventsHelper.GetReadingEvent(context));
        }

        public void ProfilePopupOpenedEventHandler(object sender, EventArgs args)
        {
            AddEvent(_eventsHelper.GetCountEvent(CountProperties.ProfileClick));
        }

        public void SpeedSliderPopupOpenedEventHandler(object sender, EventArgs args)
        {
            AddEvent(_eventsHelper.GetCountEvent(CountProperties.SpeedClick));
        }

        public void ReadingSettingsPopupOpened(object sender, EventArgs args)
        {
            AddEvent(_eventsHelper.GetCountEvent(CountProperties.ReadSettingClick));
        }

        public void ActiveProgramsChanged(object sender, ActiveProgram active)
        {

            // The first call only records the baseline, as with the highlight setting.
            if (_currentState == null)
            {
                _currentState = new ActiveProgram { TopicWordPrediction = active.TopicWordPrediction };
                return;
            }

            // Only the ToggleOn bit decides: states that differ in other bits but agree on
            // ToggleOn emit nothing, and a flip from on to off emits togglewordpredictionoff.
            if (active.TopicWordPrediction != _currentState?.TopicWordPrediction)
            {
                var isOn = (active.TopicWordPrediction & BState.ToggleOn) == BState.ToggleOn;
                var wasOn = (_currentState.TopicWordPrediction & BState.ToggleOn) == BState.ToggleOn;
                if (isOn != wasOn)
                {
                    // Turning the flip into a single ToggleOn or ToggleOff value lets
                    // AddCountEvent pick the matching key.
                    var state = isOn ? BState.ToggleOn : BState.ToggleOff;
                    AddCountEvent(CountProperties.ToggleWordpredictionOn, CountProperties.ToggleWordpredictionOff, state);
                }
            }
            // A new ActiveProgram holding just this state is stored instead of the caller's
            // instance.
            _currentState = new ActiveProgram { TopicWordPrediction = active.TopicWordPrediction };


        }

        public void MoreLeftClickedEventHandler(object sender, EventArgs args)
        {
            AddEvent(_eventsHelper.GetCountEvent(CountProperties.More1Click));
        }

        public void MoreRightClickedEventHandler(object sender, EventArgs args)
        {
            AddEvent(_eventsHelper.GetCountEvent(CountProperties.More2Click));
        }

        public void ToolbarClickEventHandler(object sender, ToolbarClickType linkType)
        {
            // Toolbar types without a case keep the empty key and are dropped below.
            string statKey = string.Empty;
            switch (linkType)
            {
                case ToolbarClickType.Mivo:
                    statKey = CountProperties.MivoLinkClick;
                    break;
                case ToolbarClickType.Templates:
                    statKey = CountProperties.TemplatesLinkClick;
                    break;
                case ToolbarClickType.Pdf:
                    statKey = CountProperties.PDFLinkClick;
                    break;
                case ToolbarClickType.Educational:
                    statKey = CountProperties.Educational;
                    break;
                case ToolbarClickType.PictureRead:
                    statKey = CountProperties.PictureReadClick;
                    break;
                case ToolbarClickType.MakeOCR:
                    statKey = CountProperties.OCRClick;
                    break;
                case ToolbarClickType.Dictionary:
                    statKey = CountProperties.DictionaryClick;
                    break;
                case ToolbarClickType.SaveSound:
                    statKey = CountProperties.SaveSoundClick;
                    break;
                case ToolbarClickType.Close:
                    statKey = CountProperties.ClosedClick;
                    break;
                case ToolbarClickType.PlayText:
                    statKey = CountProperties.PlayClick;
                    break;
                case ToolbarClickType.PauseText:
                    statKey = CountProperties.PauseClick;
                    break;
                case ToolbarClickType.SettingsPopup:
                    statKey = CountProperties.ProfileSettingsClick;
                    break;
                case ToolbarClickType.MicrophoneInput:
                    statKey = CountProperties.SpeechToTextClick;
                    break;
            }

            if (string.IsNullOrEmpty(statKey))
            {
                return;
            }
            // Each mapped click becomes one count event whose type is the chosen key.
            AddEvent(_eventsHelper.GetCountEvent(statKey));

        }
    }
}
