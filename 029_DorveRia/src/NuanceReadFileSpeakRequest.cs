/*
 * Holds everything for one file-based speech job and builds the command-line argument strings
 * passed to the speech engine. The text, raw audio, save audio and index paths, the rate and the
 * voice are set by the caller. `Command` targets the raw audio file plus an index file, and
 * `AudioFileCommand` targets the save audio file with no index. Both take the language code from
 * the voice ID and add "-ML" to the model name when the voice is flagged NuanceML. `HasSpeak`
 * reports whether a previous run produced both outputs.
 */
using System;
using System.IO;

namespace DorveRia
{
    public class NuanceReadFileSpeakRequest
    {
        /// <summary>
        /// Passed to the engine as the value of the -G argument in both command builders.
        /// </summary>
        private const string NuanceVoiceGuardKey = "YOUR_GUARD_KEY";
        
        public string Id { get; set; }
        public string SpeakType { get; set; }

        /// <summary>
        /// An escape character followed by a rate tag that embeds SpeechRate, which lets the rate
        /// be set inline in the text rather than on the command line.
        /// </summary>
        public string SpeedText => $"\x1B\\rate ={SpeechRate}\\";

        public string SpeechRate { get; set; }

        public string TextInFile { get; set; }

        public string AudioFile { get; set; }
        public string RawAudioFile { get; set; }

        public string SaveAudioFile { get; set; }

        public string IndexFile { get; set; }

        public string TextFile { get; set; }
        public string RawText { get; set; }

        /// <summary>
        /// Built only from Id, so two requests with the same Id share the same text file name.
        /// </summary>
        public string TextFileName => Id + ".txt";
        
        public NuanceVoiceInfo Voice { get; set; }

        /// <summary>
        /// Only Maths maps to "math"; every other feature, including any unlisted one, maps to
        /// "text".
        /// </summary>
        public void SetSpeakType(NuanceSpeakRequest speakRequest)
        {
            switch (speakRequest.Type)
            {
                case Shared.VoiceFeature.LetterSound:
                    SpeakType = "text";
                    break;
                case Shared.VoiceFeature.LetterName:
                    SpeakType = "text";
                    break;
                case Shared.VoiceFeature.Maths:
                    SpeakType = "math";
                    break;
                case Shared.VoiceFeature.Text:
                    SpeakType = "text";
                    break;
                default:
                    SpeakType = "text";
                    break;
            }
        }

        /// <summary>
        /// True only when both the index file and the audio file exist and are non-empty; a missing
        /// or zero-length file in either makes it false.
        /// </summary>
        public bool HasSpeak()
        {
            var fi = new FileInfo(IndexFile);
            if (!fi.Exists) return false;
            if (fi.Length <= 0) return false;

            var fi2 = new FileInfo(AudioFile);
            if (!fi2.Exists) return false;
            return fi2.Length > 0;
        }

        public string GetNativeLangCode()
        {
            if (Voice == null)
            {
                throw new ArgumentNullException("Voice", "Voice cannot be null.");
            }

            // Takes the second underscore-separated part of the ID; for an ID of the form
            // "x_swe_y" this returns "swe". An ID without an underscore makes the [1] index throw
            // IndexOutOfRangeException.
            return Voice.ID.Split(new[] { '_' })[1];
        }

        /// <summary>
        /// Voice must be set, since Voice.Name is read before GetNativeLangCode can throw its
        /// ArgumentNullException.
        /// </summary>
        public string Command(string voicesResourcesPath)
        {
            var model = Voice.Name;
            if (Voice.NuanceML)
            {
                model += "-ML";
            }

            // The output goes to RawAudioFile, and IndexFile is passed after -X; AudioFileCommand
            // omits the -X part and writes to SaveAudioFile instead.
            var command = "-I " + voicesResourcesPath + " " +
                   "-R " + SpeechRate + " " +
                   "-l " + GetNativeLangCode() + " " +
                   "-v " + model + " " +
                   "-i \"" + TextFile + "\" " +
                   "-o \"" + RawAudioFile + "\" " +
                   "-e -T 2 -X \"" + IndexFile + "\" " +
                   "-w " +
                   "-G " + NuanceVoiceGuardKey;

            return command;
        }

        public string AudioFileCommand(string voiceResourcesPath)
        {
            var model = Voice.Name;
            if (Voice.NuanceML)
            {
                model += "-ML";
            }

            var command = "-I " + voiceResourcesPath + " " +
                   "-R " + SpeechRate + " " +
                   "-l " + GetNativeLangCode() + " " +
                   "-v " + model + " " +
                   "-i \"" + TextFile + "\" " +
                   "-o \"" + SaveAudioFile + "\" " +
                   "-e -T 2 -w " +
                   "-G " + NuanceVoiceGuardKey;

            return command;
        }
    }
}
