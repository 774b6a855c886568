/*
 * Implements IVoice on top of a speech service and audio player that are static and shared by
 * every instance, so InitVoiceService must run before any instance speaks. Text requests go to the
 * service, and the returned sound file is played under the static PlayLock. Word timestamps from
 * the result drive a 10 ms highlight timer that raises EncounterSync as the player position passes
 * each word. Player start and stop events start and stop that timer. Letter sounds come from
 * prerecorded files instead of the service. `_timerLock` guards each create, dispose, start and
 * stop of the timer against its own callbacks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Timers;
using Util;
using Shared;
using Reader;
using Shared.Interfaces;

namespace DorveRia
{
    public class NuanceVoice : IVoice
    {
        /// <summary>
        /// Static, so the format passed to InitVoiceService applies to letter-sound lookups in
        /// every instance.
        /// </summary>
        private static AudioFormat _letterSoundFilesFormat = AudioFormat.Mp3;

        /// <summary>
        /// Static rather than per instance, so only one voice at a time can stop the shared player
        /// and start new audio.
        /// </summary>
        private static readonly object PlayLock = new object();
        private static IAudioPlayer _audioPlayer;
        private static INuanceVoiceService _voiceService;
        private readonly ILog _log;

        private readonly NuanceVoiceInfo _voiceInfo;
        public VoiceType VoiceType => VoiceType.Neural;

        public LetterSoundInfo LetterSoundInfo { get; set; }

        public float Volume { get; set; }
        public float Rate { get; set; }
        /// <summary>
        /// Reads the shared player, so it is true while any instance's audio plays, not only this
        /// one's.
        /// </summary>
        public bool IsSpeaking => _audioPlayer.IsPlaying;
        public string Name => _voiceInfo.Name + " (IntoWords)";
        public string Identifier => _voiceInfo.ID;
        public string Locale => _voiceInfo.LangCode;

        public NuanceVoiceInfo NuanceVoiceInfo => _voiceInfo;

        public int Age => 30;
        public Gender Gender
        {
            get
            {
                switch (_voiceInfo.Gender)
                {
                    case VoiceGender.Male:
                        return Gender.Male;
                    case VoiceGender.Female:
                        return Gender.Female;
                    default:
                        return Gender.Unknown;
                }
            }
        }

        public event SpeechEventHandler EncounterSync;
        public event Action StoppedSpeaking;
        public event Action StartedSpeaking;
        public event Action PausedSpeaking;
        public event Action ContinuedSpeech;
        public bool Mathematics { get; set; }
        public Highlight HighlightStrategy { get; set; }

        public bool EnableHighlightTimer { get; set; }

        /// <summary>
        /// Mp3 is the only save format advertised.
        /// </summary>
        public AudioFormat[] SaveAudioFileFormats => new[] { AudioFormat.Mp3 };

        public bool SupportsSentenceBuffering => false;

        /// <summary>
        /// These members throw because SupportsSentenceBuffering is false, so callers are expected
        /// not to use the sentence queue path.
        /// </summary>
        public BlockingCollection<string> ReadySentences => throw new NotSupportedException();

        public bool HasReceivedFinalSentence { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        
        public NuanceVoice(ILog log, NuanceVoiceInfo voiceInfo, LetterSoundInfo letterSoundInfo)
        {
            _log = log;
            _voiceInfo = voiceInfo;
            LetterSoundInfo = letterSoundInfo;
        }

        public event EventHandler<ErrorTypes> CallServiceError;

        /// <summary>
        /// Resumes the player before restarting the highlight timer; PauseSpeaking does the reverse
        /// order.
        /// </summary>
        public void ContinueSpeaking()
        {
            _log.LogDebug(GetType(), "ContinueSpeaking Called");
            _audioPlayer?.Resume();
            lock (_timerLock) {
                try
                {
                    _highlightTimer?.Start();
                }
                catch (ObjectDisposedException)
                {
                    _log.LogCritical(GetType(), "ContinueSpeaking: timer was disposed");
                }
            }
        }

        public IVoice CopyVoice()
        {
            // The copy shares the same voice info and letter-sound objects, but Rate, Volume,
            // Mathematics, HighlightStrategy and EnableHighlightTimer start at their defaults.
            IVoice newVoice = new NuanceVoice(_log, _voiceInfo, LetterSoundInfo);
            return newVoice;
        }

        public void PauseSpeaking()
        {
            _log.LogDebug(GetType(), "PauseSpeaking Called");
            lock (_timerLock) {
                try
                {
                    _highlightTimer?.Stop();
                }
                catch (ObjectDisposedException)
                {
                    _log.LogCritical(GetType(), "PauseSpeaking, Timer was disposed");
                }
            }
            // The timer is stopped first so no highlight tick reads the position while the player
            // is pausing.
            _audioPlayer?.Pause();
        }

        public async Task StartSpeakingLetterNamesToAudioDevice(string letter)
        {
            _log.LogDebug(GetType(), "StartSpeakingLetterNamesToAudioDevice Called");
            await StartSpeakingLetterName(letter);
            _log.LogDebug(GetType(), "StartSpeakingLetterNamesToAudioDevice Completed");
        }

        public Task StartSpeakingLetterSoundsToAudioDevice(string letter)
        {
            _log.LogDebug(GetType(), "StartSpeakingLetterSoundsToAudioDevice Called");
            if (LetterSoundInfo == null)
            {
                _log.LogCritical(GetType(), "StartSpeakingLetterSoundsToAudioDevice, LetterSoundInfo is not set");
                _log.LogDebug(GetType(), "StartSpeakingLetterSoundsToAudioDevice Completed");
                return Task.CompletedTask;
            }

            if (LetterSoundInfo?.IsSupported == false)
            {
                _log.LogCritical(GetType(), "StartSpeakingLetterSoundsToAudioDevice, LetterSoundInfo is not supported");
                _log.LogDebug(GetType(), "StartSpeakingLetterSoundsToAudioDevice Completed");
                return Task.CompletedTask;
            }

            // The voice gender picks which recorded file is used; a null or empty path ends the
            // call without raising StartedSpeaking.
            string alfa = LetterSoundInfo?.GetLetterFilePath(Gender, letter, _letterSoundFilesFormat);

            if (string.IsNullOrEmpty(alfa))
            {
                _log.LogCritical(GetType(), "StartSpeakingLetterSoundsToAudioDevice, Could not get letter file");
                return Task.CompletedTask;
            }

            // No highlight timer or timestamps are involved for letter sounds; only the start and
            // stop events surround the Play call.
            StartedSpeaking?.Invoke();
            _audioPlayer.Play(alfa);
            StoppedSpeaking?.Invoke();

            _log.LogDebug(GetType(), "StartSpeakingLetterSoundsToAudioDevice Completed");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Asks the service for audio, then, under PlayLock, stops any current playback, loads new
        /// timestamps, rebuilds the highlight timer, re-attaches the player handlers and plays the
        /// file; Player_StartPlaying then resets the word index and starts the timer. A service
        /// error raises CallServiceError and plays nothing, and a null SpeakInfo also plays
        /// nothing.
        /// </summary>
        public async Task StartSpeakingToAudioDevice(string text)
        {
            _log.LogDebug(GetType(), "StartSpeakingToAudioDevice Called");
            NuanceSpeakRequest speakRequest = new NuanceSpeakRequest()
            {
                Text = text,
                Speed = Rate,
                VoiceID = Identifier,
                Type = (Mathematics ? VoiceFeature.Maths : VoiceFeature.Text),
                VoiceInfo = _voiceInfo
            };

            // The flag stays true only while the service call is pending, which is when
            // CancelSpeak calls BatchExecute.CancelCurrent.
            _isAudioFileRunning = true;
            var result = await _voiceService.SpeakAsync(speakRequest);
            _isAudioFileRunning = false;

            if (result.Error != ErrorTypes.None)
            {
                CallServiceError?.Invoke(this, result.Error);
                return;
            }

            if (result.SpeakInfo != null)
            {
                lock (PlayLock)
                {
                    _log.LogDebug(GetType(), "StartSpeakingToAudioDevice, Lock start");
                    _audioPlayer.Stop();
                    // StopSpeaking also detaches the player handlers and raises StoppedSpeaking
                    // before the new audio starts.
                    StopSpeaking();
                    // Zero-length entries are dropped so every remaining timestamp maps to visible
                    // text; a null SpeakTimestamps leaves `_timestamp` null, and the highlight
                    // callback then returns at once.
                    _timestamp = result.SpeakInfo.SpeakTimestamps?.FindAll(x => x.Length != 0);
                    if (_timestamp != null)
                    {
                        foreach(var di in _timestamp) _log.LogDebug(GetType(), $"{di.Start} {di.Length} - {di.Time}");
                        _log.LogDebug(GetType(), $"StartSpeakingToAudioDevice, Number of timestamps {_timestamp.Count}");
                    }

                    // The old timer is unhooked, disposed and set to null under the lock, so any
                    // of its callbacks still in flight fail the sender check in
                    // HighlightTimer_Elapsed.
                    lock (_timerLock) {
                        if (_highlightTimer != null) {
                            _highlightTimer.Stop();
                            _highlightTimer.Elapsed -= HighlightTimer_Elapsed;
                            _highlightTimer.Dispose();
                            _highlightTimer = null;
                        }
                        if (EnableHighlightTimer) {
                            // Created disabled; it starts only when the player raises
                            // StartPlaying. With EnableHighlightTimer false there is no timer, and
                            // only the final sync from Player_StopPlaying is sent.
                            _highlightTimer = new Timer(10) {
                                Enabled = false
                            };
                            _highlightTimer.Elapsed += HighlightTimer_Elapsed;
                        }
                    }

                    // Removing before adding keeps each handler attached exactly once, however
                    // many times this method runs.
                    _audioPlayer.StopPlaying -= Player_StopPlaying;
                    _audioPlayer.StartPlaying -= Player_StartPlaying;
                    _audioPlayer.StopPlaying += Player_StopPlaying;
                    _audioPlayer.StartPlaying += Player_StartPlaying;
                    // The exception leaves the async method as a faulted task while PlayLock is
                    // released by the lock block.
                    if (!File.Exists(result.SpeakInfo.SoundLink))
                        throw new Exception("StartSpeakingToAudioDevice, Could not find file");
                    _audioPlayer.Play(result.SpeakInfo.SoundLink);
                    _log.LogDebug(GetType(), "StartSpeakingToAudioDevice, Lock end");
                }
            }
            _log.LogDebug(GetType(), "StartSpeakingToAudioDevice Completed");
        }

        /// <summary>
        /// Always requests plain Text, whatever Mathematics is set to. Returns true only for a
        /// non-null response with no error. The finally block raises StoppedSpeaking on every path,
        /// including exceptions, and StartedSpeaking is never raised here.
        /// </summary>
        public async Task<bool> StartSpeakingToFile(string filename, string text)
        {
            _log.LogDebug(GetType(), "StartSpeakingToFile Called");
            NuanceSpeakRequest speakRequest = new NuanceSpeakRequest()
            {
                Text = text,
                Speed = Rate,
                VoiceID = Identifier,
                Type = VoiceFeature.Text,
                VoiceInfo = _voiceInfo,
                FileName = filename
            };

            try
            {
                _isAudioFileRunning = true;
                var response = await _voiceService.SpeakAudioFileAsync(speakRequest);
                _isAudioFileRunning = false;
                if (response != null)
                {
                    if (response.Error != ErrorTypes.None)
                    {
                        CallServiceError?.Invoke(this, response.Error);
                        _log.LogDebug(GetType(), "StartSpeakingToFile, Service could not generate audio file");
                        return false;
                    }
                    return true;
                }
                return false;
            }
            finally
            {
                _log.LogDebug(GetType(), "StartSpeakingToFile, Stop speaking to audio file");
                _isAudioFileRunning = false;
                StoppedSpeaking?.Invoke();
            }
        }

        /// <summary>
        /// Stops the timer, then the shared player, then detaches this instance's player handlers,
        /// and always raises StoppedSpeaking.
        /// </summary>
        public void StopSpeaking(bool now = true)
        {
            _log.LogDebug(GetType(), "StopSpeaking Called");
            lock (_timerLock) {
                try {
                    _highlightTimer?.Stop();
                } catch (ObjectDisposedException) {
                    _log.LogCritical(GetType(), "StopSpeaking, Timer was disposed");
                }
            }
            _audioPlayer.Stop();
            _audioPlayer.StopPlaying -= Player_StopPlaying;
            _audioPlayer.StartPlaying -= Player_StartPlaying;
            StoppedSpeaking?.Invoke();
            _log.LogDebug(GetType(), "StopSpeaking Completed");
        }

        /// <summary>
        /// Cancellation of the service job is tried only while a request is pending, and a failure
        /// there is logged; StopSpeaking runs in every case.
        /// </summary>
        public void CancelSpeak()
        {
            _log.LogDebug(GetType(), "CancelSpeak Called");
            if (_isAudioFileRunning)
            {
                try
                {
                    BatchExecute.CancelCurrent();
                }
                catch (Exception ex)
                {
                    _log.LogException(GetType(), "CancelSpeak, Could not cancel Speak", ex);
                }

                _isAudioFileRunning = false;
            }
            StopSpeaking(false);
        }

        public void SpeakToAudioDeviceFromQueue() => throw new NotSupportedException();

        public void StartBufferingSentences() => throw new NotSupportedException();

        /// <summary>
        /// Replaces the shared player, service and letter-sound format for all existing and future
        /// instances.
        /// </summary>
        public static void InitVoiceService(IAudioPlayer audioPlayer, INuanceVoiceService voiceService, AudioFormat letterSoundFilesFormat = AudioFormat.Mp3)
        {
            _audioPlayer = audioPlayer;
            _voiceService = voiceService;
            _letterSoundFilesFormat = letterSoundFilesFormat;
        }

        /// <summary>
        /// Does nothing unless the voice lists LetterName as a feature. Speed is fixed at 1.0
        /// whatever Rate is, and no highlight timer is set up.
        /// </summary>
        private async Task StartSpeakingLetterName(string letter)
        {
            _log.LogDebug(GetType(), "StartSpeakingLetterName Called " + letter);
            if (_voiceInfo.Features.Contains(VoiceFeature.LetterName))
            {
                NuanceSpeakRequest speakRequest = new NuanceSpeakRequest()
                {
                    Text = letter,
                    Speed = 1.0F,
                    VoiceID = Identifier,
                    Type = VoiceFeature.LetterName,
                    VoiceInfo = _voiceInfo
                };
                var result = await _voiceService.SpeakAsync(speakRequest);
                if (result.Error != ErrorTypes.None)
                {
                    CallServiceError?.Invoke(this, result.Error);
                    return;
                }

                if (result.SpeakInfo != null)
                {
                    lock (PlayLock)
                    {
                        _audioPlayer.Stop();
                        StartedSpeaking?.Invoke();
                        _audioPlayer.Play(result.SpeakInfo.SoundLink);
                        StoppedSpeaking?.Invoke();
                    }
                }
            }

            _log.LogDebug(GetType(), "StartSpeakingLetterName Completed");
        }

        /// <summary>
        /// Each tick first stops its own timer so ticks cannot overlap. It then raises
        /// EncounterSync for every timestamp whose Time is below the player position, and restarts
        /// the timer only while the player is still playing and this timer is still current.
        /// Example: Times 0.2, 0.5 and 0.9 with the position at 0.6 and the index at 0 raise events
        /// for the first two and leave the index at 2; a later tick at 1.0 raises the third.
        /// </summary>
        private void HighlightTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _log.LogDebug(GetType(), "HighlightTimer_Elapsed Called");

            if (!EnableHighlightTimer) {
                _log.LogDebug(GetType(), "HighlightTimer_Elapsed, EnableHighlightTimer is false: skipping highlight timer work");
                return;
            }

            lock (_timerLock) {
                // A callback from a timer that was replaced is ignored, so an old timer cannot
                // drive highlights for new audio.
                if (sender != _highlightTimer) {
                    _log.LogCritical(GetType(), "HighlightTimer_Elapsed, Stale timer callback ignored");
                    return;
                }
                try {
                    _highlightTimer.Stop();
                } catch (ObjectDisposedException) {
                    _log.LogCritical(GetType(), "HighlightTimer_Elapsed, Timer was disposed during callback");
                    return;
                }
            }

            if (_timestamp == null)
            {
                return;
            }

            // Only the Word and None strategies receive per-word sync events from this timer.
            if (HighlightStrategy.Word || HighlightStrategy.None)
            {
                int index = _currentTimestamp;
                // If reading Position throws, pos stays -1, and only timestamps with a Time below
                // -1 would pass the loop test.
                double pos = -1;
                try
                {
                    pos = _audioPlayer.Position;
                }
                catch (Exception ex)
                {
                    _log.LogException(GetType(), "HighlightTimer_Elapsed, Error in audio player", ex);
                }

                _log.LogDebug(GetType(), $"HighlightTimer_Elapsed, Player pos {pos}");

                // The loop stops at the first entry whose Time is not below pos, so the entries
                // are expected in ascending Time order.
                while (index < _timestamp.Count && _timestamp[index].Time < pos)
                {
                    try
                    {
                        EncounterSync?.Invoke(this, new EncounterSyncInfo(_timestamp[index].Start, _timestamp[index].Length, false));
                        index += 1;
                        _currentTimestamp = index;
                    }
                    catch (Exception ex)
                    {
                        _log.LogException(GetType(), "HighlightTimer_Elapsed, Uncaught exception when highlighting", ex);
                        // Breaking leaves `_currentTimestamp` at the failing entry, so the next
                        // tick tries it again.
                        break;
                    }
                }

                if (_audioPlayer.IsPlaying)
                {
                    lock (_timerLock) {
                        try {
                            // The sender check is repeated because the timer may have been
                            // replaced while the events above were being raised.
                            if (sender == _highlightTimer) _highlightTimer?.Start();
                        } catch (ObjectDisposedException) {
                            _log.LogCritical(GetType(), "HighlightTimer_Elapsed, Timer was disposed during callback");
                        }
                    }
                }
            }
        }

        private void Player_StartPlaying(object sender, EventArgs e)
        {
            _log.LogDebug(GetType(), "Player_StartPlaying Called");
            // Each new playback restarts highlighting from the first timestamp.
            _currentTimestamp = 0;
            lock (_timerLock) {
                try {
                    _highlightTimer?.Start();
                } catch (ObjectDisposedException) {
                    _log.LogCritical(GetType(), "Player_StartPlaying, Timer was disposed");
                }
            }
        }
           

        private void Player_StopPlaying(object sender, EventArgs e)
        {
            _log.LogDebug(GetType(), "Player_StopPlaying Called");
            lock (_timerLock) {
                try {
                    _highlightTimer?.Stop();
                } catch (ObjectDisposedException) {
                    _log.LogCritical(GetType(), "Player_StopPlaying, Timer was disposed");
                }
            }
            // The end-of-speech signal: a zero start and length with the flag true, unlike the
            // per-word events, which pass false.
            EncounterSync?.Invoke(this, new EncounterSyncInfo(0, 0, true));
            _log.LogDebug(GetType(), "Player_StopPlaying Completed");
        }

        /// <summary>
        /// Set per utterance in StartSpeakingToAudioDevice and read by the highlight callback.
        /// </summary>
        private List<SpeakTimestamp> _timestamp;
        private int _currentTimestamp;
        private Timer _highlightTimer;
        /// <summary>
        /// True only while a service call is pending; CancelSpeak reads it to decide whether to
        /// cancel the service job.
        /// </summary>
        private bool _isAudioFileRunning;
        /// <summary>
        /// Per-instance lock, unlike the static PlayLock.
        /// </summary>
        private readonly object _timerLock = new object();
    }
}
