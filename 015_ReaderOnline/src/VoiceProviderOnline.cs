/*
 * Fetches a voice configuration asynchronously from VoiceService and wraps each configured voice
 * in a SystemVoiceOnline that shares this provider's logger, service and audio player. The wrapped
 * voices live in one list, and every lookup method queries that list. LoadVoices must finish
 * before any lookup finds a voice. Voice selection falls back from identifier to locale to the
 * first loaded voice, and feature checks read the feature list of the voice with the matching
 * identifier.
 */
using System;
using System.Collections.Generic; 
using System.Linq;              
using System.Threading.Tasks;   
using Shared;                   
using Reader;                  
using Shared.Interfaces;        
using Online.Services;          

namespace ReaderOnline
{
    public class VoiceProviderOnline : VoiceProvider
    {
        private readonly ILog _log;
        private VoiceService _voiceService;
        private VoiceConfig _voiceConfiguration;
        private readonly IAudioPlayer _player;
        /// <summary>
        /// Filled only by LoadVoices, which clears it first, so loading twice does not duplicate
        /// voices.
        /// </summary>
        private readonly List<IVoice> _allVoices = new List<IVoice>();
        
        public VoiceProviderOnline(ILog log, IResourceManager resourceManager, IAudioPlayer player)
        {
            _log = log;            
            _voiceService = new VoiceService(log, resourceManager);
            _player = player;
        }

        public override async Task<bool> LoadVoices()
        {
            _log.LogDebug(this.GetType(), "Called");

            // The configuration is awaited before the list is cleared, so if the fetch throws, the
            // previously loaded voices stay in place.
            _voiceConfiguration = await _voiceService.GetVoiceConfigAsync();

            _allVoices.Clear();
            foreach (var voice in _voiceConfiguration.Voices)
            {
                _allVoices.Add(new SystemVoiceOnline(_log, voice, _voiceService, _player));
            }

            _log.LogDebug(this.GetType(), "Completed");
            return true;
        }

        public override List<IVoice> AvailableVoices(string voiceLocale)
        {
            _log.LogDebug(GetType(), "Enter");

            _log.LogDebug(GetType(), "Completed");
            // Returns a new list on each call, which is empty when no voice has exactly this
            // locale.
            return _allVoices.Where(voice => voice.Locale == voiceLocale).ToList();
        }

        public override List<IVoice> GetAllAvailableVoices()
        {
            // Returns the internal list itself rather than a copy, so changes a caller makes to it
            // affect later lookups.
            return _allVoices;
        }

        public override IVoice GetVoiceFromVoiceData(VoiceData voiceData)
        {
            _log.LogDebug(GetType(), "Enter");

            IVoice result = null;
            List<IVoice> voices = null;

            // Lookup order is identifier, then locale, then any voice; for example, an unknown
            // identifier with a known locale yields the first voice of that locale.
            voices = _allVoices.Where(voice => voice.Identifier == voiceData.Identifier).ToList();
            if (voices.Count > 0)
            {
                result = voices.First();
            }
            if (result == null)
            {
                voices = _allVoices.Where(voice => voice.Locale == voiceData.Locale).ToList();
                if (voices.Count > 0)
                {
                    result = voices.First();
                }
            }
            if (result == null)
            {                
                // First() throws InvalidOperationException if no voices have been loaded.
                result = _allVoices.First();
            }

            _log.LogDebug(GetType(), "Completed");
            return result;
        }

        public override bool SupportLetterName(string identifier)
        {
            return SupportFeature(identifier, VoiceFeature.LetterName);
        }

        public override bool SupportLetterSound(string identifier)
        {
            return SupportFeature(identifier, VoiceFeature.LetterSound);
        }

        public override bool SupportMathematics(string identifier)
        {
            return SupportFeature(identifier, VoiceFeature.Mathematics);
        }

        public override bool SupportTts(string identifier)
        {
            return SupportFeature(identifier, VoiceFeature.TTS);
        }

        private bool SupportFeature(string identifier, VoiceFeature feature)
        {
            bool result = false;
            List<IVoice> voices = null;

            voices = _allVoices.Where(voice => voice.Identifier == identifier).ToList();
            // Only the first voice with this identifier is checked, and an unknown identifier
            // gives false; the cast relies on LoadVoices adding only SystemVoiceOnline instances.
            if (voices.Count > 0 && (voices.First() as SystemVoiceOnline).VoiceInfo.Features.Contains(feature))
            {
                result = true;
            }

            return result;
        }

        public override void Stop()
        {
            _log.LogDebug(GetType(), "Stopped");
        }
    }
}
