/*
 * String keys stored under "type" in the count events that StatisticsEventsHelper.GetCountEvent
 * builds; StatisticsEvents picks which key each user action or setting change reports.
 */
namespace Statistics
{
    public static class CountProperties
    {
        public const string ProfileChange = "profilechange";
        public const string WordPrediction = "wordprediction";
        public const string ReadingStrategyChange = "readingstrategichange";
        public const string WriteStrategiChange = "writestrategichange";
        /// <summary>
        /// Raised by ReaderConfigChangedEventHandler only when the highlight setting's text differs
        /// from the previous one, never on the first config.
        /// </summary>
        public const string HightlightChange = "highlightchange";
        public const string SoundFileSave = "soundfilesave";
        /// <summary>
        /// PictureRead and MakeOCR are chosen by MakeOCREventHandler from the OCR processing mode;
        /// PictureReadClick and OCRClick instead come from toolbar clicks.
        /// </summary>
        public const string PictureRead = "pictureread";
        public const string PictureReadClick = "pictureclick";
        public const string MakeOCR = "makeocr";
        public const string SettingsChange = "settingschange";
        /// <summary>
        /// Emitted both by ToggleWordpredictionEventHandler and by ActiveProgramsChanged when the
        /// ToggleOn bit of the topic word prediction state flips.
        /// </summary>
        public const string ToggleWordpredictionOn = "togglewordpredictionon";
        public const string ToggleWordpredictionOff = "togglewordpredictionoff";
        public const string CreateTerm = "createterm";
        public const string OpenTerms = "openterms";
        public const string ToggleShortcutsOn = "toggleshortcutson";
        public const string ToggleShortcutsOff = "toggleshortcutsoff";
        public const string ToggleTermsOn = "toggletermson";
        public const string ToggleTermsOff = "toggletermsoff";
        public const string HashtagWildcard = "hashtagwildcard";
        public const string AsterixWildcard = "asterixwildcard";
        public const string GrammarActivated = "grammaractivated";
        public const string ProfileClick = "profileclick";
        public const string SpeedClick = "speedclick";
        /// <summary>
        /// More1Click and More2Click come from the left and right more buttons respectively.
        /// </summary>
        public const string More1Click = "more1click";
        public const string More2Click = "more2click";
        public const string MivoLinkClick = "mivolinkclick";
        public const string TemplatesLinkClick = "templateslinkclick";
        public const string PDFLinkClick = "pdflinkclick";
        public const string Educational = "educationallinkclick";
        /// <summary>
        /// Counted on every close, after a used-time event when at least one whole minute has
        /// passed.
        /// </summary>
        public const string Closing = "closing";
        public const string ClosedClick = "closedclick";
        public const string DictionaryClick = "dictionaryclick";
        public const string OCRClick = "ocrclick";
        public const string SaveSoundClick = "savesoundclick";
        public const string ConverterClick = "converterclick";
        public const string PlayClick = "playclick";
        public const string PauseClick = "pauseclick";
        public const string ReadSettingClick = "readsettingclick";
        public const string ProfileSettingsClick = "profilesettingsclick";
        public const string SpeechToTextClick = "speechtotextclick";




    }
}
