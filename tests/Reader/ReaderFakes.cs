/*
 * Provides two scripted test doubles. Page is a text field over a fixed string that records each
 * highlight asked of it. TimestampVoice records what it is asked to speak and which control calls
 * it gets, and lets the test raise its sync, stop and error events by hand. Through these events
 * the test decides when words are reached and when texts end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared;

namespace Tests.ReaderTests
{
    /// <summary>
    /// A text field of some program: its text, caret and selection, and the highlights asked of it.
    /// </summary>
    class Page : IText
    {
        private readonly string _text;

        /// <summary>
        /// A caret of -1 means no caret (HasCaret false). Without a selection, an empty range at
        /// the caret is used, so caret 5 gives (5,5) and HasSelection is false.
        /// </summary>
        public Page(string text, int caret = -1, TextRange selection = null)
        {
            _text = text;
            Caret = caret;
            Selection = selection ?? new TextRange(caret, caret);
        }

        /// <summary>
        /// Records every Highlight call in order, including the empty (n,n) ranges the reader sends
        /// at the end. Tests compare the whole list.
        /// </summary>
        public List<(int, int)> Highlights { get; } = new List<(int, int)>();

        public string Name => "Page";
        public string Language => "da-DK";
        public bool Editable => true;
        public bool HasCaret => Caret >= 0;
        public bool CanReadText => true;
        public int Caret { get; }
        public bool HasSelection => Selection.Length > 0;
        public TextRange Selection { get; }
        public Point SelectionCoordinates => null;
        public TextRange Document => new TextRange(0, _text.Length);
        public bool PortAvailable => false;
        /// <summary>
        /// The end is exclusive, e.g. Text(4,7) of "Hej med" is "med". Substring throws if the
        /// range goes past the text.
        /// </summary>
        public string Text(int start, int end) => _text.Substring(start, end - start);

        public bool Highlight(int start, int end)
        {
            Highlights.Add((start, end));
            return true;
        }

        /// <summary>
        /// Refuses every replacement.
        /// </summary>
        public bool Replace(int start, int end, string text) => false;
        public bool Connected() => true;
        public Programs SourceProgram() => Programs.Other;
        public void SetFocus() { }
    }

    /// <summary>
    /// A voice that reports timestamps, as the online voice does: it says it stopped as it starts a text, and the test
    /// reports the words reached and the end of the text.
    /// </summary>
    class TimestampVoice : IVoice
    {
        public List<string> Said { get; } = new List<string>();
        public List<string> Calls { get; } = new List<string>();
        /// <summary>
        /// Drives IsSpeaking. The save test sets it to false.
        /// </summary>
        public bool Speaking { get; set; } = true;
        /// <summary>
        /// The result StartSpeakingToFile reports; true unless a test changes it.
        /// </summary>
        public bool SaveResult { get; set; } = true;

        public event SpeechEventHandler EncounterSync;
        public event Action StoppedSpeaking;
        public event Action PausedSpeaking;
        public event Action ContinuedSpeech;
        public event Action StartedSpeaking;
        public event EventHandler<ErrorTypes> CallServiceError;

        public VoiceType VoiceType => VoiceType.Online;
        public float Volume { get; set; }
        public float Rate { get; set; }
        public bool Mathematics { get; set; }
        public Highlight HighlightStrategy { get; set; }
        public bool EnableHighlightTimer { get; set; }
        public AudioFormat[] SaveAudioFileFormats => new[] { AudioFormat.Mp3 };
        public bool IsSpeaking => Speaking;
        public string Name => "Timestamps";
        public string Identifier => "timestamps";
        public string Locale => "da-DK";
        public int Age => 30;
        public bool SupportsSentenceBuffering => false;
        public BlockingCollection<string> ReadySentences => null;
        public bool HasReceivedFinalSentence { get; set; }
        public Gender Gender => Gender.Female;

        /// <summary>
        /// Returns the same instance, so anything the reader does through a copy lands in the same
        /// Said and Calls lists the test inspects.
        /// </summary>
        public IVoice CopyVoice() => this;

        /// <summary>
        /// Raises StoppedSpeaking before recording the text, the way a voice that reports a stop as
        /// it starts would behave.
        /// </summary>
        public Task StartSpeakingToAudioDevice(string text)
        {
            StoppedSpeaking?.Invoke();
            Said.Add(text);
            return Task.CompletedTask;
        }

        public Task StartSpeakingLetterSoundsToAudioDevice(string letter)
        {
            Said.Add("sound:" + letter);
            return Task.CompletedTask;
        }

        public Task StartSpeakingLetterNamesToAudioDevice(string letter)
        {
            Said.Add("name:" + letter);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Records the file name and text as "file:text" and finishes at once with SaveResult. No
        /// stop is raised; the test raises it with Stop.
        /// </summary>
        public Task<bool> StartSpeakingToFile(string filename, string text)
        {
            Said.Add(filename + ":" + text);
            return Task.FromResult(SaveResult);
        }

        /// <summary>
        /// The four control methods only record their names in Calls, which lets tests check the
        /// order of pause, continue, stop and cancel.
        /// </summary>
        public void PauseSpeaking() => Calls.Add("pause");
        public void ContinueSpeaking() => Calls.Add("continue");
        public void StopSpeaking(bool now = true) => Calls.Add("stop");
        public void CancelSpeak() => Calls.Add("cancel");
        public void StartBufferingSentences() { }
        public void SpeakToAudioDeviceFromQueue() { }

        /// <summary>
        /// Reports a word reached at an offset and length within the current text. End sends an
        /// empty mark flagged as the end of the text.
        /// </summary>
        public void Reach(int start, int length) => EncounterSync?.Invoke(this, new EncounterSyncInfo(start, length, false));
        public void End() => EncounterSync?.Invoke(this, new EncounterSyncInfo(0, 0, true));
        /// <summary>
        /// Stop and Fail let a test raise the voice's stop and service error events whenever it
        /// chooses.
        /// </summary>
        public void Stop() => StoppedSpeaking?.Invoke();
        public void Fail(ErrorTypes error) => CallServiceError?.Invoke(this, error);
    }
}
