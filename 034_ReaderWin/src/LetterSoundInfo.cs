/*
 * Describes the letter-sound recordings in one language folder. The constructor checks for
 * "female" and "male" subfolders. A language counts as supported if at least one exists.
 * GetLetterFilePath maps a letter to a .wav file name, picks a gender folder and returns the path
 * only if that file exists; otherwise it returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Shared;

namespace ReaderWin
{
    public class LetterSoundInfo
    {
        public LetterSoundInfo(string letterSoundPath)
        {
            LetterSoundPath = letterSoundPath;
            InitSupportedGenders();
        }

        private void InitSupportedGenders()
        {
            var supportedGenders = new List<Gender>();
            if (Directory.Exists(Path.Combine(LetterSoundPath, "female")))
            {
                supportedGenders.Add(Gender.Female);
            }
            if (Directory.Exists(Path.Combine(LetterSoundPath, "male")))
            {
                supportedGenders.Add(Gender.Male);
            }
            // Female is added before male, so when both exist, Female is the fallback that
            // GetLetterSoundGenderPath picks.
            SupportedGenders = supportedGenders.ToArray();
        }

        public Gender[] SupportedGenders { get; set; }

        public bool IsSupported => SupportedGenders?.Length > 0;

        public string LetterSoundPath { get; set; }

        /// <summary>
        /// Example: a folder with only "male", called with Gender.Female and "Å", gives
        /// &lt;LetterSoundPath&gt;\male\aa.wav if that file exists.
        /// </summary>
        public string GetLetterFilePath(Gender gender, string lettersound)
        {
            if (!IsSupported)
            {
                return string.Empty;
            }
            var ls = GetLetterSoundFileName(lettersound);
            var path = Path.Combine(LetterSoundPath, GetLetterSoundGenderPath(gender), $"{ls}.wav");
            if (!File.Exists(path))
            {
                return string.Empty;
            }
            return path;
        }

        private string GetLetterSoundFileName(string lettersound)
        {
            // Letters with diacritics become two ASCII letters: both "ø" and "ö" map to "oe", and
            // both "æ" and "ä" map to "ae".
            switch (lettersound.ToLower())
            {
                case "å":
                    return "aa";

                case "ø":
                    return "oe";

                case "æ":
                case "ä":
                    return "ae";

                case "ö":
                    return "oe";

                default:
                    return lettersound.ToLower();
            }
        }

        private string GetLetterSoundGenderPath(Gender gender)
        {
            var genderValue = gender;
            // A gender with no folder falls back to the first supported one. IsSupported has
            // already been checked, so First cannot run on an empty array.
            if (!SupportedGenders.Any(t => t == genderValue))
            {
                genderValue = SupportedGenders.First();
            }
            return genderValue.ToString().ToLower();
        }
    }
}
