/*
 * Turns user actions in the application into statistics events. Each handler method uses the
 * event-handler shape of a sender plus an argument, so it can be subscribed directly to the
 * matching event in another component. The handlers cover startup and close, OCR, popups, word
 * prediction, toolbar clicks, reader settings, login, licence and grammar activation, read-aloud
 * calls and changes to active programs. The results are raised through EventAdded.
 */
using System;

namespace Shared.Interfaces
{
    public interface IStatisticsEvents
    {
        /// <summary>
        /// Raises each built StatDataEvent. IStatisticsController.AddEvent has the matching
        /// signature, so it can be subscribed here to collect the events.
        /// </summary>
        event EventHandler<StatDataEvent> EventAdded;
        void StartupEventHandler(object sender, EventArgs args);
        void ClosedEventHandler(object sender, EventArgs args);
        void MakeOCREventHandler(object sender, OCRProcessSettings setting);
        void ProfilePopupOpenedEventHandler(object sender, EventArgs args);
        void ReadingSettingsPopupOpened(object sender, EventArgs args);
        void SpeedSliderPopupOpenedEventHandler(object sender, EventArgs args);
        void PredictionEventHandler(object sender, WpStatsContext context);
        void CreateTermEventHandler(object sender, EventArgs args);
        void MoreLeftClickedEventHandler(object sender, EventArgs args);
        void MoreRightClickedEventHandler(object sender, EventArgs args);
        void ToggleWordpredictionEventHandler(object sender, BState state);
        void ToolbarClickEventHandler(object sender, ToolbarClickType linkType);
        void ReaderConfigChangedEventHandler(object sender, ReaderConfig config);
        void LoginSuccessEventHandler(object sender, EventArgs args);
        void LicenseActivatedEventHandler(object sender, EventArgs args);
        void GrammarActivatedEventHandler(object sender, EventArgs args);
        void ReadSpeakCalledEventHandler(object sender, ReadStatsContext context);
        void ActiveProgramsChanged(object sender, ActiveProgram active);

        [Obsolete("Obsolete")]
        void AddWordPredictionEvent(string type, string dictionaryLanguage, bool isSpellingHelp);

        [Obsolete("Obsolete")]
        void AddStartupEvent();
    }
}
