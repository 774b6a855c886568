/*
 * These IVoice members of ConsoleVoice report the Console voice type and keep the highlight
 * settings. The voice has no sentence buffering, so every buffering member throws
 * NotSupportedException.
 */
using System;
using System.Collections.Concurrent;
using Shared;

namespace Reader
{
    partial class ConsoleVoice
    {
        public VoiceType VoiceType => VoiceType.Console;
        public Highlight HighlightStrategy { get; set; }
        public bool EnableHighlightTimer { get; set; }

        /// <summary>
        /// The false here tells callers not to use the members below, which all throw.
        /// </summary>
        public bool SupportsSentenceBuffering => false;
        public BlockingCollection<string> ReadySentences => throw new NotSupportedException();
        public bool HasReceivedFinalSentence { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public void StartBufferingSentences() => throw new NotSupportedException();
        public void SpeakToAudioDeviceFromQueue() => throw new NotSupportedException();
    }
}
