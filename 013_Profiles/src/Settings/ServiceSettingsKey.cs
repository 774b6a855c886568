/*
 * Gives each settings-service value of a profile a fixed string key. Every constant's text equals
 * its own identifier. Changing a constant's text changes the key used for lookups, so values
 * already stored under the old text are no longer found through it.
 */
namespace Settings
{
    /// <summary>
    /// The keys of a profile's settings values (AllSettings.values) in the settings service.
    /// </summary>
    public static class ServiceSettingsKey
    {
        /// <summary>
        /// These are const, so their text is copied at build time into each assembly that uses
        /// them; a changed value reaches other assemblies only when they are rebuilt.
        /// </summary>
        public const string PrimaryProfile = "PrimaryProfile";
        public const string UserLanguage = "UserLanguage";
        public const string DictLanguage = "DictLanguage";
        public const string VoiceId = "VoiceId";
        public const string VoiceSpeed = "VoiceSpeed";
        public const string ShowSpelling = "ShowSpelling";
        public const string MinSpellingLength = "MinSpellingLength";
        public const string PredictNextWord = "PredictNextWord";
        public const string MinPrefixLength = "MinPrefixLength";
        public const string MaxWordLength = "MaxWordLength";
        public const string MinWordLength = "MinWordLength";
        public const string ReadFromWordList = "ReadFromWordList";
        public const string Dictation = "Dictation";
        public const string OcrFormat = "OcrFormat";
        public const string OcrOpenAfterSafe = "OcrOpenAfterSafe";
        public const string OcrPdfFormat = "OcrPdfFormat";
        public const string DictionaryType = "DictionaryType";
        public const string NumberOfWords = "NumberOfWords";
        public const string WriteLetter = "WriteLetter";
        public const string WriteLetterSound = "WriteLetterSound";
        public const string WriteLetterName = "WriteLetterName";
        public const string WriteWord = "WriteWord";
        public const string WriteSentence = "WriteSentence";
        public const string ReadWord = "ReadWord";
        public const string ReadSentence = "ReadSentence";
        public const string ReadParagraph = "ReadParagraph";
        public const string ReadForward = "ReadForward";
        public const string ReadLetterWordSentence = "ReadLetterWordSentence";
        public const string HighlightWord = "HighlightWord";
        public const string HighlightSentence = "HighlightSentence";
        public const string HighlightParagraph = "HighlightParagraph";
        public const string TtsMode = "TtsMode";
        public const string TranslationsEnabled = "TranslationsEnabled";
    }
}
