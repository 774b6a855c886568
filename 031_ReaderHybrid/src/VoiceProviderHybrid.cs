/*
 * Merges an offline and an online voice provider into one voice list and sends each feature query
 * to the provider that owns the voice. LoadVoices rebuilds the shared _allVoices list, and every
 * lookup method reads only that list, so nothing is found until LoadVoices has run.
 * GetVoiceFromVoiceData resolves a requested voice through a chain of fallbacks and writes the
 * chosen voice back into the caller's VoiceData. The Support* methods find the voice through a
 * one-entry cache and then ask the online or offline provider, depending on its VoiceType.
 */
using Reader;
using Shared;
using Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Online.Services;
using VoiceService = Online.Services.VoiceService;
using VoiceType = Shared.VoiceType;

namespace ReaderHybrid
{
    public class VoiceProviderHybrid : VoiceProvider
    {
        private readonly IVoiceProvider _voiceProviderOnline;
        private readonly IVoiceProvider _voiceProviderOffline;
        private readonly ILog _log;
        private readonly Shared.IResourceManager _resourceManager;
        /// <summary>
        /// Holds the voice last resolved by GetCurrentVoice, or null when that lookup found
        /// nothing.
        /// </summary>
        private IVoice _lastVoice;

        /// <summary>
        /// Filled by LoadVoices. GetAllAvailableVoices returns this list itself, not a copy.
        /// </summary>
        private readonly List<IVoice> _allVoices = new List<IVoice>();

        public VoiceProviderHybrid(ILog log, Shared.IResourceManager resourceManager, IAudioPlayer audioPlayer, IVoiceProviderFactory voiceProviderFactory)
        {
            _voiceProviderOffline = voiceProviderFactory.GetVoiceProviderOffline();
            _voiceProviderOnline = voiceProviderFactory.GetVoiceProviderOnline();
            _log = log;
            _resourceManager = resourceManager;
        }

        /// <summary>
        /// Matches on exact locale string equality and returns a new list each call.
        /// </summary>
        public override List<IVoice> AvailableVoices(string voiceLocale)
        {
            return GetAllAvailableVoices().Where(voice => voice.Locale == voiceLocale).ToList();
        }

        public override List<IVoice> GetAllAvailableVoices()
        {
            return _allVoices;
        }

        /// <summary>
        /// Fallback order: exact identifier match, then any voice in the same locale, then the
        /// first voice in the list. Whatever is chosen is copied into voiceData.
        /// </summary>
        public override IVoice GetVoiceFromVoiceData(VoiceData voiceData)
        {
            IVoice retrievedVoice = null;

            retrievedVoice = GetAllAvailableVoices().FirstOrDefault(voice => voice.Identifier == voiceData.Identifier);

            // The identifier matched an online voice, but the caller asked for a non-online type.
            // An offline voice with the same locale and gender replaces it if one exists. Sorting
            // by name descending picks the last name alphabetically: of offline names "A" and "B",
            // "B" wins.
            if (retrievedVoice?.VoiceType == VoiceType.Online && voiceData.VoiceType != VoiceType.Online)
            {
                var firstSameLocaleOfflineVoice = GetAllAvailableVoices().OrderByDescending(voice => voice.Name).FirstOrDefault(voice => voice.VoiceType != VoiceType.Online && voice.Locale == voiceData.Locale && voice.Gender == retrievedVoice.Gender);
                if (firstSameLocaleOfflineVoice != null)
                {
                    retrievedVoice = firstSameLocaleOfflineVoice;
                    _log.LogDebug(GetType(), "Offline Voice " + voiceData.Identifier + " is missing, falling back to offline voice with identifier: " + firstSameLocaleOfflineVoice.Identifier);
                }
            }

            // LoadVoices sorts online voices first, so an online voice of the locale is taken
            // ahead of an offline one when both exist.
            if (retrievedVoice == null)
            {
                var voices = GetAllAvailableVoices().Where(voice => voice.Locale == voiceData.Locale).ToList();
                voices = _allVoices.Where(voice => voice.Locale == voiceData.Locale).ToList();

                if (voices.Count > 0)
                {
                    retrievedVoice = voices.First();
                    _log.LogDebug(GetType(), "No voice with identifier: " + voiceData.Identifier + " was found, defaulting to voice of same Locale: " + retrievedVoice.Identifier);
                }
            }

            // An empty list, such as before LoadVoices or after both providers failed, gives null
            // with only a warning.
            if (retrievedVoice == null)
            {
                retrievedVoice = _allVoices.FirstOrDefault();
                if (retrievedVoice == null)
                {
                    _log.LogWarning(GetType(), "No voices was found");
                    return retrievedVoice;
                }

                _log.LogDebug(GetType(), "No voices with Locale: " + voiceData.Locale + " was found, defaulting to first available voice: " + retrievedVoice?.Identifier);
            }

            // The argument is changed in place so the caller's voice data describes the voice
            // actually returned.
            voiceData.VoiceType = retrievedVoice.VoiceType;
            voiceData.Locale = retrievedVoice.Locale;
            voiceData.Identifier = retrievedVoice.Identifier;
            voiceData.Gender = retrievedVoice.Gender;
            return retrievedVoice;
        }

        public override async Task<bool> LoadVoices()
        {
            // Clearing first keeps repeated loads from adding voices twice.
            _allVoices.Clear();
            var loadedSuccessfully = false;
            // Through && short-circuiting, the offline provider is not loaded at all for an Online
            // client.
            if (_resourceManager.GetClientType() != ClientType.Online &&
                await _voiceProviderOffline.LoadVoices())
            {
                var allOfflineVoices = _voiceProviderOffline.GetAllAvailableVoices();
                _allVoices.AddRange(allOfflineVoices);
                loadedSuccessfully = true;
            }
            // A new VoiceService checks readiness on every load, whatever the offline result was.
            var hasNetwork = (await new VoiceService(_log, _resourceManager).CheckServiceReadyAsync()).ServiceReady;

            if (hasNetwork && await _voiceProviderOnline.LoadVoices())
            {
                loadedSuccessfully = true;


                foreach (var onlineVoice in _voiceProviderOnline.GetAllAvailableVoices())
                {
                    // An online voice is skipped when any voice already in the list shares its
                    // name or identifier. Offline voices win on such clashes, and repeats within
                    // the online list are dropped too.
                    var existingVoice =
                        _allVoices.FirstOrDefault(voiceModel => voiceModel.Name == onlineVoice.Name
                                                                || voiceModel.Identifier == onlineVoice.Identifier);
                    if (existingVoice == null)
                    {
                        _allVoices.Add(onlineVoice);
                    }
                }
            }

            // For an online a and an offline b, false.CompareTo(true) is -1, so a sorts first.
            // List.Sort is not stable, so order inside each group may change.
            _allVoices.Sort(delegate (IVoice a, IVoice b) { return (b.VoiceType == VoiceType.Online).CompareTo(a.VoiceType == VoiceType.Online); });
            // True when at least one provider loaded.
            return loadedSuccessfully;
        }

        /// <summary>
        /// Both providers are stopped, whichever one is speaking.
        /// </summary>
        public override void Stop()
        {
            _voiceProviderOffline.Stop();
            _voiceProviderOnline.Stop();
        }

        /// <summary>
        /// An unknown identifier gives false. Otherwise the call goes to the provider matching the
        /// voice's VoiceType, with the voice's own identifier.
        /// </summary>
        public override bool SupportLetterName(string identifier)
        {
            var voice = GetCurrentVoice(identifier);
            if (voice == null)
            {
                return false;
            }

            if (voice.VoiceType == VoiceType.Online)
            {
                return _voiceProviderOnline.SupportLetterName(voice.Identifier);
            }
            else
            {
                return _voiceProviderOffline.SupportLetterName(voice.Identifier);
            }
        }
        /// <summary>
        /// Same lookup and routing as SupportLetterName.
        /// </summary>
        public override bool SupportLetterSound(string identifier)
        {
            var voice = GetCurrentVoice(identifier);
            if (voice == null)
            {
                return false;
            }

            if (voice.VoiceType == VoiceType.Online)
            {
                return _voiceProviderOnline.SupportLetterSound(voice.Identifier);
            }
            else
            {
                return _voiceProviderOffline.SupportLetterSound(voice.Identifier);
            }
        }
        /// <summary>
        /// Same lookup and routing as SupportLetterName.
        /// </summary>
        public override bool SupportMathematics(string identifier)
        {
            var voice = GetCurrentVoice(identifier);
            if (voice == null)
            {
                return false;
            }

            if (voice.VoiceType == VoiceType.Online)
            {
                return _voiceProviderOnline.SupportMathematics(voice.Identifier);
            }
            else
            {
                return _voiceProviderOffline.SupportMathematics(voice.Identifier);
            }
        }
        /// <summary>
        /// Same lookup and routing as SupportLetterName.
        /// </summary>
        public override bool SupportTts(string identifier)
        {
            var voice = GetCurrentVoice(identifier);
            if (voice == null)
            {
                return false;
            }

            if (voice.VoiceType == VoiceType.Online)
            {
                return _voiceProviderOnline.SupportTts(voice.Identifier);
            }
            else
            {
                return _voiceProviderOffline.SupportTts(voice.Identifier);
            }
        }

        /// <summary>
        /// A repeated identifier reuses the cached voice. Any other identifier triggers a linear
        /// search, and its result, including null, replaces the cache.
        /// </summary>
        private IVoice GetCurrentVoice(string identifier)
        {
            var voice = _lastVoice != null && _lastVoice.Identifier == identifier 
                ? _lastVoice 
                : GetAllAvailableVoices().Where(candidate => candidate.Identifier == identifier).FirstOrDefault();
            
            _lastVoice = voice;
            return voice;
        }
    }
}
