/*
 * Finds the installed and enabled SAPI voices, optionally for one locale, and wraps each one in a
 * SAPIVoice with letter-sound info for its language. It also sets the registry value that switches
 * a voice whose identifier starts with "SW" between plain and math reading. LoadVoices runs
 * synchronously even though it is async, and it always returns true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Speech.Synthesis;
using System.Threading.Tasks;
using Microsoft.Win32;
using Shared;

namespace ReaderWin.SAPI
{
    internal class SAPIVoiceProvider : BaseVoiceProvider
    {
        #region Members

        private readonly List<IVoice> _allVoices = new List<IVoice>();

        #endregion Members

        #region Constructors

        public SAPIVoiceProvider(ILog log, IResourceManager resourceManager) : base(log, resourceManager)
        {
        }

        #endregion Constructors

        public async Task<bool> LoadVoices(bool forceLoad = false, string voiceLocale = "")
        {
            // Without forceLoad, earlier voices stay in the list and each call appends what it
            // finds again.
            if (forceLoad)
            {
                _allVoices.Clear();
            }
            using (var ss = new SpeechSynthesizer())
            {
                // Nynorsk is looked up as Bokmål.
                if (voiceLocale == "nn-NO")
                {
                    voiceLocale = "nb-NO";
                }

                // An empty locale returns every installed voice. Otherwise only voices of that
                // culture are returned.
                ReadOnlyCollection<InstalledVoice> voices = string.IsNullOrEmpty(voiceLocale) ? ss.GetInstalledVoices() : ss.GetInstalledVoices(new CultureInfo(voiceLocale));
                if (voices?.Count > 0)
                {
                    foreach (InstalledVoice voice in voices)
                    {
                        if (voice.Enabled)
                        {
                            // The letter folder comes from the voice's culture name through
                            // GetLetterFolder.
                            var letterSoundInfo = new LetterSoundInfo(GetLetterFolder(voice?.VoiceInfo.Culture.Name));
                            _allVoices.Add(new SAPIVoice(Log, voice, letterSoundInfo));
                        }
                    }
                }
            }

            return true;
        }

        internal override List<IVoice> GetAvailableVoices()
        {
            // The same list instance is returned, not a copy, so later LoadVoices calls change
            // what callers already hold.
            return _allVoices;
        }


        internal static bool? IsFestival(string identifier)
        {
            // Null for a null identifier. Otherwise true when it starts with "SW", ignoring case.
            return identifier?.StartsWith("SW", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="readMathematics"></param>
        /// <param name="performVoiceTypeCheck">When called from the UI, the voice type has already been determined and checked, so it should not repeat</param>
        /// <returns></returns>
        internal bool EnsureReadMathematics(string identifier, bool readMathematics, bool performVoiceTypeCheck = false)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                throw new ArgumentNullException(nameof(identifier));
            }

            if (performVoiceTypeCheck)
            {
                var isFestival = IsFestival(identifier);
                if (isFestival != true)
                {
                    return false;
                }
            }

            // In register you search for voicename without the prefix,
            //To see the different options to set texttype under this key,
            // 0 = Read simple
            // 1 = Read math
            var voiceName = identifier.Substring(2);

            // The first two characters of the identifier are dropped to get the key name, so an
            // identifier shorter than two characters throws. The key is opened for writing. A
            // missing key returns false.
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\mikrov\" + voiceName, true))
            {
                if (key == null)
                {
                    return false;
                }

                var value = readMathematics ? "1" : "0";
                // The texttype value is written only when it differs from the wanted "1" (math) or
                // "0" (plain). Existing data that is not a string is compared as its string form.
                if (string.Compare(Convert.ToString(key.GetValue("texttype")), value, true) == 0)
                {
                    // No changes needed
                    return true;
                }
                else
                {
                    try
                    {
                        key.SetValue("texttype", value);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        // Only an access error is turned into false here. Other exceptions from
                        // opening or writing the key reach the caller.
                        Log.LogException(GetType(), $"Unauthorized access to key in registry {voiceName}", ex);
                        return false;
                    }
                    return true;
                }
            }
        }
    }
}
