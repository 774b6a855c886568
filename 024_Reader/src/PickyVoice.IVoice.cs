/*
 * These IVoice members make PickyVoice a Dummy-type voice without sentence buffering. Its saving
 * to file only speaks the text to the audio device, and the file name goes unused.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Shared;

namespace Reader
{
    public partial class PickyVoice
    {
        public VoiceType VoiceType => VoiceType.Dummy;
        public Highlight HighlightStrategy { get; set; }
        public bool EnableHighlightTimer { get; set; }

        public bool SupportsSentenceBuffering => false;
        public BlockingCollection<string> ReadySentences => throw new NotSupportedException();
        public bool HasReceivedFinalSentence { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        /// <summary>
        /// Chokes on the taboo strings, like the speech to the audio device.
        /// </summary>
        public async Task<bool> StartSpeakingToFile(string filename, string text)
        {
            // If the speech throws, the exception passes to the caller;
            // ReaderControllerBase.SaveAudio logs it and reports Failed.
            await StartSpeakingToAudioDevice(text);
            // True as soon as the speech call completes without an exception.
            return true;
        }

        public void StartBufferingSentences() => throw new NotSupportedException();
        public void SpeakToAudioDeviceFromQueue() => throw new NotSupportedException();
    }
}
