/*
 * Exposes one installed macOS speech voice through IVoice. It speaks text aloud or to a file with
 * NSSpeechSynthesizer, and plays recorded letter sounds through a shared audio player. All
 * instances share one static synthesizer, and each speaking, pausing or stopping call first runs
 * Load, which rebuilds that synthesizer for the calling instance when another voice or delegate
 * holds it. Because the instance is also the synthesizer's delegate, finish, error and sync
 * callbacks arrive here and are turned into the IVoice events. InitVoiceService must run before
 * letter sounds are played, since the audio player is static and set only there.
 */
using AppKit;
using Foundation;
using ObjCRuntime;
using Reader;
using Shared;
using Shared.Interfaces;
using System.Collections.Concurrent;

namespace ReaderMac.SystemVoices
{
    public class SystemVoiceMac : NSSpeechSynthesizerDelegate, IVoice
    {
        /// <summary>
        /// Identifier the shared synthesizer was last built for; Load compares it with this
        /// instance's identifier to decide whether a rebuild is needed.
        /// </summary>
        static string _activeIdentifier = string.Empty;
        /// <summary>
        /// Single synthesizer shared by every instance; Load replaces it, so it may belong to a
        /// different voice until this instance calls Load.
        /// </summary>
        static NSSpeechSynthesizer _activeVoice = new NSSpeechSynthesizer();
        private string name;
        private string identifier;
        private string locale;
        private int age;
        private Gender gender;
        readonly ILog _log;

        private readonly VoiceConfiguration _configuration;

        public LetterSoundInfo LetterSoundInfo { get; set; }

        public event EventHandler<ErrorTypes> CallServiceError;
        public VoiceType VoiceType { get => VoiceType.System; }
        public bool SupportsSentenceBuffering { get; }
        public BlockingCollection<string> ReadySentences { get; }
        public bool HasReceivedFinalSentence { get; set; }
        public bool IsSpeaking
        {
            // Reports whether any application on the system is speaking, not just this voice or
            // this app.
            get { return NSSpeechSynthesizer.IsAnyApplicationSpeaking; }
        }

        public string Name { get => name; }
        public string Identifier { get => identifier; }
        public string Locale { get => locale; }
        public int Age { get => age; }

        static IAudioPlayer _audioPlayer { get; set; }

        public event SpeechEventHandler EncounterSync;
        public event Action StoppedSpeaking;
        public event Action StartedSpeaking;
        public event Action PausedSpeaking;
        public event Action ContinuedSpeech;

        float volume;
        float rate;

        public Gender Gender { get => gender; }
        /// <summary>
        /// Stores the caller's value and pushes the configuration-converted value to whichever
        /// synthesizer is currently shared; Load applies the stored value again when this voice
        /// takes the synthesizer over.
        /// </summary>
        public float Volume { get => volume; set { volume = value; _activeVoice.Volume = _configuration.ConvertVolume(value); } }
        /// <summary>
        /// Same pattern as Volume, with the value converted by ConvertSpeed.
        /// </summary>
        public float Rate { get => rate; set { rate = value; _activeVoice.Rate = _configuration.ConvertSpeed(value); } }
        public bool Mathematics { get; set; }
        public Highlight HighlightStrategy { get; set; }
        public bool EnableHighlightTimer { get; set; }
        public AudioFormat[] SaveAudioFileFormats { get => []; }

        public SystemVoiceMac(string identifier, VoiceConfiguration configuration, ILog log)
        {
            _log = log;
            _configuration = configuration;
            // Name, identifier, locale and gender all come from this attribute dictionary, while
            // rate and volume start at 1 until set.
            NSDictionary attribute = NSSpeechSynthesizer.AttributesForVoice(identifier);

            name = $"{attribute["VoiceName"]} (Apple)";
            this.identifier = attribute["VoiceIdentifier"].ToString();
            // macOS locales use underscores, so "en_US" becomes "en-US" to match the hyphenated
            // locales the providers compare against.
            locale = attribute["VoiceLocaleIdentifier"].ToString().Replace("_", "-");
            rate = 1;
            volume = 1f;

            // Maps the system gender strings to Gender; any other value gives Unknown, and
            // SystemVoiceProviderMac keeps only Male and Female voices.
            switch (attribute["VoiceGender"].ToString())
            {
                case "VoiceGenderNeuter":
                    gender = Gender.Neutral; break;
                case "VoiceGenderMale":
                    gender = Gender.Male; break;
                case "VoiceGenderFemale":
                    gender = Gender.Female; break;
                default:
                    gender = Gender.Unknown; break;
            }
        }

        public SystemVoiceMac()
        {
        }

        protected internal SystemVoiceMac(nint handle) : base(handle)
        {
        }

        protected SystemVoiceMac(NSObjectFlag t) : base(t)
        {
        }

        /// <summary>
        /// Stores the player used by StartSpeakingLetterSoundsToAudioDevice for every instance;
        /// VoiceProviderMac calls this from its constructor.
        /// </summary>
        public static void InitVoiceService(IAudioPlayer audioPlayer)
        {
            _audioPlayer = audioPlayer;
        }

        /// <summary>
        /// Start voice in a speaking mode
        /// </summary>
        public Task StartSpeakingToAudioDevice(string text)
        {
            _log.LogStandard(GetType(), "Enter");
            // Load must come first so the shared synthesizer uses this voice, rate, volume and
            // delegate; the call returns once speaking starts, and completion is reported later
            // through DidFinishSpeaking.
            Load();
            _activeVoice.StartSpeakingString(text);
            _log.LogStandard(GetType(), "Leave");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Start voice in a saving to file mode
        /// </summary>
        public async Task<bool> StartSpeakingToFile(string filename, string text)
        {
            bool result = false;

            Load();
            // The synthesizer call runs on the main thread and its result is copied out through
            // the captured variable.
            InvokeOnMainThread(() =>
            {
                result = _activeVoice.StartSpeakingStringtoURL(text, new NSUrl(filename, false));
            });

            return result;
        }

        /// <summary>
        /// Pause speech playback
        /// </summary>
        public void PauseSpeaking()
        {
            Load();

            // Immediate pauses mid-word rather than at a word or sentence boundary, and
            // PausedSpeaking is raised right after the request.
            _activeVoice.PauseSpeaking(NSSpeechBoundary.Immediate);
            PausedSpeaking?.Invoke();
        }

        /// <summary>
        /// Continue speaking when paused
        /// </summary>
        public void ContinueSpeaking()
        {
            Load();
            _activeVoice.ContinueSpeaking();
            ContinuedSpeech?.Invoke();
        }

        /// <summary>
        /// Stop voice playback
        /// </summary>
        /// <param name="now"></param>
        public void StopSpeaking(bool now = true)
        {
            Load();

            // this has to be done in the main thread
            NSObject obj = new NSObject();
            // The stop request is sent on the main thread; with now true speech stops immediately,
            // otherwise at the end of the current sentence.
            obj.InvokeOnMainThread(() =>
            {
                _log.LogStandard(GetType(), "send stop");
                if (now)
                    _activeVoice.StopSpeaking();
                else
                    _activeVoice.StopSpeaking(NSSpeechBoundary.Sentence);
                _log.LogStandard(GetType(), "after stop");
            });
        }

        /// <summary>
        /// Letter sounds come from recorded files, not the synthesizer, so Load is not called; a
        /// missing LetterSoundInfo, an unsupported one or an empty file path each end the call
        /// without raising any event.
        /// </summary>
        public Task StartSpeakingLetterSoundsToAudioDevice(string letter)
        {
            _log.LogDebug(GetType(), "Called");
            if (LetterSoundInfo == null)
            {
                _log.LogCritical(GetType(), "LetterSoundInfo is not set");
                _log.LogDebug(GetType(), "Completed");
                return Task.CompletedTask;
            }

            if (LetterSoundInfo?.IsSupported == false)
            {
                _log.LogDebug(GetType(), "Completed");
                return Task.CompletedTask;
            }

            string file = LetterSoundInfo?.GetLetterFilePath(Gender, letter);

            if (string.IsNullOrEmpty(file))
            {
                _log.LogCritical(GetType(), "Could not get GetLetterFilePath");
                return Task.CompletedTask;
            }

            // StartedSpeaking and StoppedSpeaking are raised around the player call rather than
            // from synthesizer callbacks.
            StartedSpeaking?.Invoke();
            _audioPlayer.Play(file);
            StoppedSpeaking?.Invoke();
            return Task.CompletedTask;
        }

        public Task StartSpeakingLetterNamesToAudioDevice(string letters)
        {
            Load();


            // Prefixes each character with a space so the synthesizer reads the letters one by
            // one, for example "abc" becomes " a b c".
            string lettersWithSpaces = "";
            for(int i=0;i<letters.Length;i++)
            {
                lettersWithSpaces += " " + letters.Substring(i, 1);
            }

            StartSpeakingToAudioDevice(lettersWithSpaces);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Creates a fresh instance on the main thread for the same identifier; rate and volume
        /// start again at 1, and LetterSoundInfo is rebuilt from the same path rather than shared.
        /// </summary>
        IVoice IVoice.CopyVoice()
        {
            SystemVoiceMac newVoice = null;
            InvokeOnMainThread(() =>
            {
                newVoice = new SystemVoiceMac(identifier, _configuration, _log);
                if (LetterSoundInfo != null)
                {
                    newVoice.LetterSoundInfo = new LetterSoundInfo(LetterSoundInfo.LetterSoundPath);
                }
            });
            return newVoice;
        }

        public void StartBufferingSentences()
        {
        }

        public void SpeakToAudioDeviceFromQueue()
        {
        }

        /// <summary>
        /// Cancels at the next sentence boundary instead of immediately.
        /// </summary>
        public void CancelSpeak()
        {
            StopSpeaking(false);
        }

        public override void WillSpeakWord(NSSpeechSynthesizer sender, NSRange wordCharacterRange, string ofString)
        {
        }

        public override void WillSpeakPhoneme(NSSpeechSynthesizer sender, short phonemeOpcode)
        {

        }

        /// <summary>
        /// Called by the synthesizer on the instance currently set as its delegate, whether speech
        /// finished or was stopped.
        /// </summary>
        public override void DidFinishSpeaking(NSSpeechSynthesizer sender, bool finishedSpeaking)
        {
            _log.LogStandard(GetType(), "Enter");
            StoppedSpeaking?.Invoke();
        }

        /// <summary>
        /// Logs the synthesizer's message and stops speech immediately; no CallServiceError event
        /// is raised here.
        /// </summary>
        public override void DidEncounterError(NSSpeechSynthesizer sender, nuint characterIndex, string theString, string message)
        {
            _log.LogCritical(GetType(), "Mac SystemVoice encountered an error: " + message);
            StopSpeaking();
        }

        /// <summary>
        /// The sync message text is not passed on; subscribers get an empty EncounterSyncInfo.
        /// </summary>
        public override void DidEncounterSyncMessage(NSSpeechSynthesizer sender, string message)
        {
            _log.LogStandard(GetType(), "DidEncounterSyncMessage");
            EncounterSync?.Invoke(this, new EncounterSyncInfo());
        }

        /// <summary>
        /// Makes this instance the owner of the shared synthesizer. Nothing changes only when both
        /// the identifier and the delegate already match, so another instance of the same voice
        /// still forces a rebuild.
        /// </summary>
        private void Load()
        {
            _log.LogStandard(GetType(), "Load");
            // make sure we are using the correct identifier. check our static value
            if (_activeIdentifier == identifier && _activeVoice.Delegate == this)
            {
                return;
            }
            // Rebuilds on the main thread with a new synthesizer for this identifier, this
            // instance as delegate, and its own converted rate and volume, so settings from the
            // previous owner are dropped.
            InvokeOnMainThread(() =>
            {
                _activeIdentifier = identifier;
                _activeVoice = new NSSpeechSynthesizer(identifier)
                {
                    Delegate = this,
                    Rate = _configuration.ConvertSpeed(rate),
                    Volume = _configuration.ConvertVolume(Volume)
                };
            });
        }
    }
}
