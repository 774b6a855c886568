/*
 * These IVoice members make NullVoice a Dummy-type voice that keeps highlight settings. It has no
 * sentence buffering, and its saving to file writes nothing and reports failure.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Shared;

namespace Reader
{
    public partial class NullVoice
    {
        public VoiceType VoiceType => VoiceType.Dummy;
        public Highlight HighlightStrategy { get; set; }
        public bool EnableHighlightTimer { get; set; }

        public bool SupportsSentenceBuffering => false;
        public BlockingCollection<string> ReadySentences => throw new NotSupportedException();
        public bool HasReceivedFinalSentence { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        /// <summary>
        /// Saves nothing.
        /// </summary>
        public Task<bool> StartSpeakingToFile(string filename, string text)
        {
            // False tells a caller such as ReaderControllerBase.SaveAudio that nothing was saved,
            // which it reports as Failed.
            return Task.FromResult(false);
        }

        public void StartBufferingSentences() => throw new NotSupportedException();
        public void SpeakToAudioDeviceFromQueue() => throw new NotSupportedException();
    }
}
