/*
 * Windows system voice provider that puts Nuance and SAPI voices into one list. The constructor
 * creates both providers and sets up the static Nuance voice service and SAPI speak engine with
 * the shared audio player. LoadVoices fills the list, Nuance voices first. The lookup methods
 * search it by identifier or locale. EnsureConfiguration writes the math-reading setting only for
 * voices whose identifier starts with "SW".
 */
using Reader;
using ReaderWin.Nuance;
using ReaderWin.SAPI;
using Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ReaderWin
{
    /// <summary>
    /// SystemVoiceProvider for Windows
    /// </summary>
    public class SystemVoiceProviderWin : SystemVoiceProvider
    {
        #region Members

        private readonly ILog _log;
        private readonly SAPIVoiceProvider _sapiVoiceProvider;
        private readonly NuanceVoiceProvider _nuanceVoiceProvider;
        private readonly List<IVoice> _allVoices;

        #endregion Members

        #region Constructors

        public SystemVoiceProviderWin(ILog log, IResourceManager resourceManager, IAudioPlayer audioPlayer)
        {
            _log = log;
            _sapiVoiceProvider = new SAPIVoiceProvider(log, resourceManager);
            _nuanceVoiceProvider = new NuanceVoiceProvider(log, resourceManager);
            // These static setups must run before any NuanceVoice or SAPIVoice speaks.
            NuanceVoice.InitVoiceService(log, audioPlayer, resourceManager);
            SAPIVoice.InitSpeakEngine(log, audioPlayer);
            _allVoices = new List<IVoice>();
        }

        #endregion Constructors

        public override List<IVoice> AvailableVoices(string voiceLocale)
        {
            _log.LogDebug(GetType(), "Enter");
            // Exact, case-sensitive locale match. Returns a new list, so changing the result does
            // not change _allVoices.
            var voices = _allVoices.Where(voice => voice.Locale == voiceLocale).ToList();
            _log.LogDebug(GetType(), "Completed");
            return voices;
        }

        public override List<IVoice> GetAllAvailableVoices()
        {
            // The internal list itself.
            return _allVoices;
        }

        public override IVoice GetVoiceWithIdentifier(string identifier, string voiceLocale)
        {
            IVoice voice = null;
            List<IVoice> voices = null;

            if (_allVoices == null || _allVoices?.Count == 0)
            {
                // With no voices loaded, a NullVoice is returned instead of null or an exception.
                return new NullVoice();
            }

            // The fallback order is exact identifier, then first voice of the locale, then first
            // voice overall. For example, an unknown identifier with "nb-NO" gives the first
            // loaded nb-NO voice, or the first voice of all if there is none.
            voices = _allVoices.Where(v => v.Identifier == identifier).ToList();
            if (voices.Count > 0)
            {
                voice = voices.First();
            }

            // Default option 1 voice for that language
            if (voice == null)
            {
                voices = _allVoices.Where(v => v.Locale == voiceLocale).ToList();
                if (voices.Count > 0)
                {
                    voice = voices.First();
                }
            }

            // Default option 2, use the first voice in the list
            if (voice == null)
            {
                // Because Nuance voices are added first, this falls on a Nuance voice whenever any
                // was loaded.
                voice = _allVoices.First();
            }

            _log.LogDebug(GetType(), "Completed");
            return voice;
        }

        public async override Task<bool> LoadVoices()
        {
            // Each call appends to _allVoices without clearing it, and the SAPI provider's own
            // list also keeps earlier results.
            if (await _nuanceVoiceProvider.LoadVoices(false))
            {
                var nuanceVoices = _nuanceVoiceProvider.GetAvailableVoices();
                if (nuanceVoices?.Count > 0)
                {
                    _allVoices.AddRange(nuanceVoices);
                }
            }

            if (await _sapiVoiceProvider.LoadVoices())
            {
                var sapiVoices = _sapiVoiceProvider.GetAvailableVoices();
                if (sapiVoices?.Count > 0)
                {
                    _allVoices.AddRange(sapiVoices);
                }
            }

            return true;
        }

        public override bool SupportLetterSound(string identifier)
        {
            // Only SAPI voices can report letter-sound support. An unknown identifier or a Nuance
            // voice gives false.
            var sapiVoice = GetAllAvailableVoices().FirstOrDefault(v => v.Identifier == identifier) as SAPIVoice;
            if (sapiVoice == null)
            {
                return false;
            }
            return sapiVoice.LetterSoundInfo.IsSupported;
        }

        public override bool SupportMathematics(string identifier)
        {
            // Only festival support mathematics
            return IsFestival(identifier) ?? false;
        }

        public bool EnsureConfiguration(ReaderConfig readerConfig)
        {
            try
            {
                bool? isFestival = IsFestival(readerConfig.Voice.Identifier);
                // Only an explicit false skips the registry. A null identifier gives null, so it
                // reaches EnsureReadMathematics, whose ArgumentNullException is caught below, and
                // the method returns false. The SW prefix has already been checked, so the
                // voice-type check is not repeated there.
                if (isFestival == false)
                {
                    return true;
                }
                return _sapiVoiceProvider.EnsureReadMathematics(readerConfig.Voice.Identifier,
                    readerConfig.ReadMathematics);
            }
            catch (Exception ex)
            {
                _log.LogException(GetType(), "Error ensuring configuration for voice", ex);
            }
            return false;
        }

        private bool? IsFestival(string identifier)
        {
            return SAPIVoiceProvider.IsFestival(identifier);
        }
    }
}
