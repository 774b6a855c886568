/*
 * Describes one language's letter-sound folder and resolves the audio file path for a spoken
 * letter. The constructor scans for "female" and "male" subfolders. GetLetterFilePath then maps
 * the letter to a file name, picks a gender folder and checks that the file exists.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Shared;

namespace Reader
{
    public class LetterSoundInfo
    {
        public LetterSoundInfo(string letterSoundPath)
        {
            LetterSoundPath = letterSoundPath;
            InitSupportedGenders();
        }

        public Gender[] SupportedGenders { get; set; }

        /// <summary>
        /// False when neither gender subfolder exists, which makes every path lookup return an
        /// empty string.
        /// </summary>
        public bool IsSupported => SupportedGenders != null && SupportedGenders.Length > 0;


        public string LetterSoundPath { get; set; }

        private void InitSupportedGenders()
        {
            var genders = new List<Gender>();

            if (Directory.Exists(Path.Combine(LetterSoundPath, "female")))
            {
                genders.Add(Gender.Female);
            }

            if (Directory.Exists(Path.Combine(LetterSoundPath, "male")))
            {
                genders.Add(Gender.Male);
            }

            // Female is added before male, so Female becomes the fallback gender when both folders
            // exist.
            SupportedGenders = genders.ToArray();
        }

        /// <summary>
        /// Returns an empty string instead of null when unsupported or when the file is absent. For
        /// example, gender Male, letter "Ø" and Mp3 give &lt;path&gt;/male/oe.mp3.
        /// </summary>
        public string GetLetterFilePath(Gender gender, string letterSound,
            AudioFormat format = AudioFormat.Mp3)
        {
            if (!IsSupported)
            {
                return string.Empty;
            }

            var fileName = GetLetterSoundFileName(letterSound);
            var path = Path.Combine(LetterSoundPath, GetLetterSoundGenderPath(gender), fileName + "." + format.ToString().ToLower());
            if (!File.Exists(path)) return string.Empty;
            return path;
        }

        private string GetLetterSoundFileName(string letterSound)
        {
            // Lowercasing first lets upper-case letters match. Both "æ" and "ä" map to "ae", and
            // both "ø" and "ö" map to "oe", so these pairs share one file.
            switch (letterSound.ToLower())
            {
                case "å":
                    return "aa";
                case "ø":
                    return "oe";
                case "æ":
                    return "ae";
                case "ä":
                    return "ae";
                case "ö":
                    return "oe";
                default:
                    return letterSound.ToLower();
            }
        }

        private string GetLetterSoundGenderPath(Gender gender)
        {
            var genderValue = gender;
            // A requested gender without a folder falls back to the first supported one. First()
            // is only safe because GetLetterFilePath checks IsSupported before calling this.
            if (!SupportedGenders.Any(t => t == genderValue))
            {
                genderValue = SupportedGenders.First();
            }
            return genderValue.ToString().ToLower();
        }
    }
}
