/*
 * Defines the abstract contract for a voice provider: loading voices, listing them by locale,
 * resolving a voice from VoiceData, reporting feature support by identifier, and stopping. Only
 * identifier lookup and the list of save formats are implemented here.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared;
using Shared.Interfaces;

namespace Reader
{
    public abstract class VoiceProvider : IVoiceProvider
    {
        public abstract Task<bool> LoadVoices();
        public abstract List<IVoice> AvailableVoices(string voiceLocale);
        public abstract IVoice GetVoiceFromVoiceData(VoiceData voiceData);
        /// <summary>
        /// Wraps the identifier and locale in VoiceData, so subclasses implement only one
        /// resolution path.
        /// </summary>
        public IVoice GetVoiceWithIdentifier(string identifier, string voiceLocale) => GetVoiceFromVoiceData(new VoiceData(identifier, voiceLocale));
        public abstract bool SupportLetterName(string identifier);
        public abstract  List<IVoice> GetAllAvailableVoices();
        public abstract bool SupportLetterSound(string identifier);
        public abstract bool SupportMathematics(string identifier);
        public abstract bool SupportTts(string identifier);
        public abstract void Stop();
        public virtual AudioFormat[] GetSaveAudioFormats(ReaderConfig readerConfig)
        {
            // A null config or a config without a voice gives an empty array, never null. The
            // voice's own SaveAudioFileFormats is returned directly.
            return readerConfig?.Voice == null ? new AudioFormat[0] : readerConfig.Voice.SaveAudioFileFormats;
        }
    }
}
