/*
 * IVoice for Windows SAPI voices. Every instance shares one static SpeakEngine and one audio
 * player, so InitSpeakEngine must run before any voice speaks. Speaking sets this voice as the
 * engine's active voice, and the engine calls back into TriggerEncounterSync and
 * TriggerStoppedSpeaking, which raise this voice's events. Letter sounds are played as .wav files
 * through the shared audio player instead of being synthesized. The sentence-buffering members
 * throw NotSupportedException.
 */
using Shared;
using System;
using System.Collections.Concurrent;
using System.Speech.Synthesis;
using System.Text;
using System.Threading.Tasks;

namespace ReaderWin.SAPI
{
    /// <summary>
    /// IVoice implementation for SAPI voices
    /// </summary>
    public class SAPIVoice : IVoice
    {
        /// <summary>
        /// Static, so all SAPIVoice instances speak through one synthesizer. Only the voice set as
        /// active in the engine counts as speaking.
        /// </summary>
        private static SpeakEngine _speakEngine;
        private static IAudioPlayer _audioPlayer;
        private readonly ILog _log;
        private readonly System.Speech.Synthesis.InstalledVoice _installedVoice;

        public event EventHandler<ErrorTypes> CallServiceError;

        /// <summary>
        /// This must be called once to initialize the Speech Synthesizer
        /// </summary>
        /// <param name="log"></param>
        public static void InitSpeakEngine(ILog log, IAudioPlayer audioPlayer)
        {
            // The engine is created only on the first call. The audio player is replaced on every
            // call.
            if (_speakEngine == null)
            {
                _speakEngine = new SpeakEngine(log);
            }
            _audioPlayer = audioPlayer;
        }

        /// <summary>
        /// Create instance of a voice
        /// </summary>
        /// <param name="log"></param>
        /// <param name="installedVoice"></param>
        /// <param name="letterSoundInfo"></param>
        public SAPIVoice(ILog log, InstalledVoice installedVoice, LetterSoundInfo letterSoundInfo)
        {
            _log = log;
            _installedVoice = installedVoice;
            VoiceInfo = installedVoice.VoiceInfo;
            LetterSoundInfo = letterSoundInfo;
        }

        #region Properties

        internal VoiceInfo VoiceInfo { get; set; }

        public LetterSoundInfo LetterSoundInfo { get; set; }

        /// <summary>
        ///     Volume
        /// </summary>
        public float Volume { get; set; }

        /// <summary>
        ///     Rate
        /// </summary>
        public float Rate { get; set; }
        public bool Mathematics { get; set; }
        /// <summary>
        /// True only if this instance is the engine's active voice and a prompt is still in
        /// progress. Reading it before InitSpeakEngine throws.
        /// </summary>
        public bool IsSpeaking => _speakEngine.IsSpeaking(this);

        public string Name => VoiceInfo?.Name;

        public string Identifier => VoiceInfo?.Id;

        public string Locale => VoiceInfo.Culture.Name;

        public int Age => (int)VoiceInfo.Age;

        /// <summary>
        /// SAPI's gender enum is cast to the shared Gender by numeric value.
        /// </summary>
        public Gender Gender => (Gender)VoiceInfo.Gender;

        public Highlight HighlightStrategy { get; set; }

        public AudioFormat[] SaveAudioFileFormats => new AudioFormat[] { AudioFormat.WAV };

        public VoiceType VoiceType => VoiceType.SAPI;

        public bool EnableHighlightTimer { get; set; }

        /// <summary>
        /// False tells callers not to use ReadySentences, HasReceivedFinalSentence or the two
        /// buffering methods, which all throw.
        /// </summary>
        public bool SupportsSentenceBuffering => false;

        public BlockingCollection<string> ReadySentences => throw new NotSupportedException();

        public bool HasReceivedFinalSentence { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        #endregion Properties

        #region Events

        /// <summary>
        ///     Sends Sync Information
        /// </summary>
        public event SpeechEventHandler EncounterSync;

        /// <summary>
        ///     Signals that the speech has stopped
        /// </summary>
        public event Action StoppedSpeaking;

        /// <summary>
        ///     StartedSpeaking
        /// </summary>
        public event Action StartedSpeaking;

        /// <summary>
        ///     PausedSpeaking
        /// </summary>
        public event Action PausedSpeaking;

        /// <summary>
        ///     ContinuedSpeech
        /// </summary>
        public event Action ContinuedSpeech;

        public void TriggerStoppedSpeaking()
        {
            // Listeners get a sync built from (0, 0, true) before StoppedSpeaking.
            EncounterSync?.Invoke(this, new EncounterSyncInfo(0, 0, true));
            StoppedSpeaking?.Invoke();
        }

        public void TriggerEncounterSync(int start, int length)
        {
            EncounterSync?.Invoke(this, new EncounterSyncInfo());
        }

        #endregion Events

        #region Functions

        public void ContinueSpeaking()
        {
            _log.LogDebug(GetType(), "Called");
            _log.LogDebug(GetType(), "Completed");
            // ContinuedSpeech is raised only if the synthesizer was actually paused and has now
            // resumed.
            if (_speakEngine.Resume())
            {
                ContinuedSpeech?.Invoke();
            }
        }

        public IVoice CopyVoice()
        {
            // The copy shares the installed voice and letter-sound info. Volume, Rate, Mathematics
            // and the highlight settings start at their defaults.
            return new SAPIVoice(_log, _installedVoice, LetterSoundInfo);
        }

        public void PauseSpeaking()
        {
            _log.LogDebug(GetType(), "Called");
            if (_speakEngine.Pause(this))
            {
                PausedSpeaking?.Invoke();
            }
            _log.LogDebug(GetType(), "Completed");
        }

        /// <summary>
        /// Speak each letter by its name on the audio device
        /// </summary>
        /// <param name="letter"></param>
        public async Task StartSpeakingLetterNamesToAudioDevice(string letter)
        {
            _log.LogDebug(GetType(), "Called");
            if (string.IsNullOrEmpty(letter))
            {
                return;
            }

            var sb = new StringBuilder();
            // Send space between each letter to ensure it is spoken as a single letter
            for (int idx = 0; idx < letter.Length; idx++)
            {
                // Example: "abc" becomes " a b c", so each character is spoken on its own.
                sb.Append(' ').Append(letter.Substring(idx, 1));
            }

            await StartSpeakingToAudioDevice(sb.ToString());
            _log.LogDebug(GetType(), "Completed");
        }

        public async Task StartSpeakingLetterSoundsToAudioDevice(string letter)
        {
            _log.LogDebug(GetType(), "Called");
            _log.LogDebug(GetType(), "Completed");

            // Returns without sound when no letter-sound folder exists for this voice's language,
            // or when no file exists for the letter.
            if (LetterSoundInfo?.IsSupported != true)
            {
                return;
            }
            var letterFile = LetterSoundInfo.GetLetterFilePath(Gender, letter);
            if (string.IsNullOrEmpty(letterFile))
            {
                _log.LogCritical(GetType(), "Could not get letterfile");
                return;
            }
            _audioPlayer.Play(letterFile);
        }

        public async Task StartSpeakingToAudioDevice(string text)
        {
            _log.LogDebug(GetType(), "Called");
            // This voice is made active before IsSpeaking is read, so the check is about this
            // voice. A call while it is already speaking is ignored.
            _speakEngine.SetActiveVoice(this);
            if (!IsSpeaking)
            {
                _speakEngine.Speak(text);
            }
            _log.LogDebug(GetType(), "Completed");
        }

        public async Task<bool> StartSpeakingToFile(string filename, string text)
        {
            // The engine's SpeakToFile blocks until synthesis completes, so it runs on a pool
            // thread. The result is true even if saving failed, because the engine logs the
            // exception instead of throwing it.
            await Task.Run(async () =>
            {
                _log.LogDebug(GetType(), "Started");
                _speakEngine.SetActiveVoice(this);
                _speakEngine.SpeakToFile(filename, text);
                _log.LogDebug(GetType(), "Completed");
                return;
            });
            return true;
        }


        /// <summary>
        /// Stop speaking
        /// </summary>
        /// <param name="now"></param>
        public void StopSpeaking(bool now = true)
        {
            // The stop runs on a pool thread and is not awaited, so StopSpeaking returns before
            // the synthesizer is cancelled.
            var task = Task.Run(() =>
            {
                _log.LogDebug(GetType(), "Called");
                _speakEngine.Stop();
                _log.LogDebug(GetType(), "Completed");
                return;
            });
        }

        public void CancelSpeak()
        {
            // Same stop as StopSpeaking.
            StopSpeaking(false);
        }

        public void StartBufferingSentences() => throw new NotSupportedException();

        public void SpeakToAudioDeviceFromQueue() => throw new NotSupportedException();

        #endregion Functions
    }
}
