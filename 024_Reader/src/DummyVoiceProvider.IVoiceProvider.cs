/*
 * A voice provider that loads nothing: loading succeeds at once, and each lookup by identifier
 * returns a new ConsoleVoice. Of the four support checks only SupportTts answers true, Stop does
 * nothing, and no audio format is offered for saving.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared;

namespace Reader
{
    partial class DummyVoiceProvider
    {
        public Task<bool> LoadVoices()
        {
            return Task.FromResult(true);
        }

        public List<IVoice> GetAllAvailableVoices()
        {
            return AvailableVoices("");
        }

        public IVoice GetVoiceWithIdentifier(string identifier, string voiceLocale)
        {
            // Identifier and locale are ignored, and each call gives a fresh voice.
            return new ConsoleVoice();
        }

        public bool SupportLetterSound(string identifier) => false;
        public bool SupportLetterName(string identifier) => false;
        public bool SupportMathematics(string identifier) => false;
        public bool SupportTts(string identifier) => true;

        public void Stop()
        {
        }

        public AudioFormat[] GetSaveAudioFormats(ReaderConfig readerConfig)
        {
            return new AudioFormat[0];
        }
    }
}
