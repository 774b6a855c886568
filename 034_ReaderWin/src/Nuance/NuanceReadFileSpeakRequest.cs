/*
 * Holds the paths, voice, rate and speak type of one Nuance text-to-speech request, and builds the
 * command-line arguments for the external reader from them. Command writes raw audio plus an index
 * file. AudioFileCommand writes straight to SaveAudioFile with no index. HasSpeak checks
 * afterwards that the index and audio files were produced. Both commands need Voice to be set,
 * because they read its Name, NuanceML flag and ID.
 */
using System;
using System.IO;
using Shared;

namespace ReaderWin.Nuance
{
    /// <summary>
    /// Class used for getting the command line parameters for the the reader
    /// </summary>
    internal class NuanceReadFileSpeakRequest
    {
        #region Members

        private const string _nuanceVoiceGuardKey = "YOUR_VOICE_GUARD_KEY";

        public string Id { get; set; }

        /// <summary>
        /// The speaktype
        /// </summary>
        /// <example>
        /// text, math, ssml
        /// </example>
        public string SpeakType { get; set; }

        public string SpeedText
        {
            // The rate wrapped in an inline control sequence that starts with the escape character
            // (U+001B). For example, SpeechRate "100" gives ESC followed by \rate =100\.
            get { return $"\u001B\\rate ={SpeechRate}\\"; }
        }

        public string SpeechRate { get; set; }

        public string TextInFile { get; set; }

        public string AudioFile { get; set; }

        public string RawAudioFile { get; set; }

        public string SaveAudioFile { get; set; }

        public string IndexFile { get; set; }

        public string TextFile { get; set; }

        public string RawText { get; set; }

        public string TextFileName
        {
            get { return Id + ".txt"; }
        }

        public NuanceVoiceInfo Voice { get; set; }

        public void SetSpeakType(NuanceSpeakRequest speakRequest)
        {
            // Only Math gives "math". Text, Ssml, LetterSound and any other type all give "text".
            switch (speakRequest.Type)
            {
                case VoiceFeature.Text:
                    SpeakType = "text";
                    break;
                case VoiceFeature.Math:
                    SpeakType = "math";
                    break;
                case VoiceFeature.Ssml:
                    SpeakType = "text";
                    break;
                case VoiceFeature.LetterSound:
                    SpeakType = "text";
                    break;
                default:
                    SpeakType = "text";
                    break;
            }
        }

        /// <summary>
        /// True only when both IndexFile and AudioFile exist and are not empty. A null path makes
        /// the FileInfo constructor throw.
        /// </summary>
        public bool HasSpeak()
        {
            var indexFile = new FileInfo(IndexFile);
            if (!indexFile.Exists || indexFile.Length <= 0)
            {
                return false;
            }

            var audioFile = new FileInfo(AudioFile);
            if (!audioFile.Exists || audioFile.Length <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The part of the voice id after the first underscore is the native language
        /// </summary>
        /// <returns></returns>
        public string GetNativeLangCode()
        {
            if (Voice == null)
            {
                throw new ArgumentNullException("langcode");
            }
            // Example: an ID of "X_nor_f" gives "nor". An ID with no underscore makes index 1
            // throw IndexOutOfRangeException.
            return Voice.ID.Split(new char[] { '_' })[1];
        }

        #endregion Members

        #region Commands

        public string Command(string voicesResourcesPath)
        {
            // Voices flagged NuanceML are passed with an "-ML" suffix on their name.
            var voice = Voice.Name;
            if (Voice.NuanceML)
            {
                voice = voice + "-ML";
            }
            
            // Setting the guard key for the voice
            string cmdCommand = $"-I {voicesResourcesPath} -R {SpeechRate} " +
                   $"-l {GetNativeLangCode()} -v {voice} " +
                   $"-i \"{TextFile}\" " +
                   $"-o \"{RawAudioFile}\" " +
                   $"-e -T 2 " +
                   $"-X \"{IndexFile}\" " +
                   $"-w -G {_nuanceVoiceGuardKey}";

            // The returned string holds only the arguments, not the program name. Paths that
            // contain spaces are quoted, but the resources path is not.
            return cmdCommand;
        }

        /// <summary>
        /// Same as Command, except that output goes to SaveAudioFile and the -X index argument is
        /// left out.
        /// </summary>
        public string AudioFileCommand(string voiceResourcesPath)
        {
            var voice = Voice.Name;
            if (Voice.NuanceML)
            {
                voice = voice + "-ML";
            }

            // Setting the guard key for the voice
            string cmdCommand = $"-I {voiceResourcesPath} -R {SpeechRate} " +
                   $"-l {GetNativeLangCode()} -v {voice} " +
                   $"-i \"{TextFile}\" " +
                   $"-o \"{SaveAudioFile}\" " +
                   $"-e -T 2 " +
                   $"-w -G {_nuanceVoiceGuardKey}";

            return cmdCommand;
        }

        #endregion Commands
    }
}
