/*
 * Wraps one System.Speech SpeechSynthesizer that all SAPI voices share. Callers first name the
 * active voice with SetActiveVoice; Speak and SpeakToFile read its name and rate, and progress and
 * completion are reported back to it. Speak plays to the default audio device and returns at once.
 * SpeakToFile writes a fixed PCM WAV format and blocks on a wait handle until SpeakCompleted
 * signals it. Pause and IsSpeaking act only for the active voice. Stop cancels every queued
 * prompt.
 */
using Shared;
using System;
using System.Speech.AudioFormat;
using System.Speech.Synthesis;
using System.Threading;

namespace ReaderWin.SAPI
{
    /// <summary>
    ///     Provides the functionality for speaking text by using SAPI speech synthesis
    /// </summary>
    public class SpeakEngine
    {
        #region Constructors

        public SpeakEngine(ILog log)
        {
            _log = log;
            InitSpeechSynthesizer();
        }

        #endregion Constructors

        #region Variables

        /// <summary>
        /// The log
        /// </summary>
        private readonly ILog _log;

        private SpeechSynthesizer _speechSynthesizer;

        /// <summary>
        /// Set by SetActiveVoice. It is null until then, so Speak, SpeakToFile and the progress
        /// handler need SetActiveVoice to have been called first.
        /// </summary>
        private SAPIVoice _activeVoice;

        public void SetActiveVoice(SAPIVoice voice)
        {
            // The voice is reselected only when the synthesizer's current voice ID differs. The
            // integer rate set here is replaced by GetSpeed in Speak and SpeakToFile.
            if (_speechSynthesizer.Voice.Id != voice.Identifier)
            {
                _speechSynthesizer.SelectVoice(voice.Name);
                _speechSynthesizer.Rate = Convert.ToInt32(voice.Rate);
                _speechSynthesizer.SetOutputToDefaultAudioDevice();
            }
            _activeVoice = voice;
        }
        #endregion Variables

        /// <summary>
        /// 22050 samples per second × 2 bytes per 16-bit mono sample = 44100 bytes per second, with
        /// a 2-byte block.
        /// </summary>
        private readonly SpeechAudioFormatInfo _synthFormat = new SpeechAudioFormatInfo(EncodingFormat.Pcm,
                                                                                        22050, // Sampling rate (samples per second)
                                                                                        16,    // Bits per sample
                                                                                        1,     // Number of channels
                                                                                        44100, // Average number of bytes per second
                                                                                        2,     // Number of bytes of data block
                                                                                        null);
        /// <summary>
        /// Released by SpeakCompleted so that SpeakToFile can return. An AutoResetEvent clears
        /// itself after releasing one waiter.
        /// </summary>
        private EventWaitHandle _waitHandle = new AutoResetEvent(false);

        #region Functions

        private void InitSpeechSynthesizer()
        {
            if (_speechSynthesizer != null)
            {
                // The old synthesizer is disposed before a new one is made.
                _speechSynthesizer.Dispose();
                _speechSynthesizer = null;
            }

            _speechSynthesizer = new SpeechSynthesizer();
            _speechSynthesizer.SpeakProgress += SpeechSynthesizer_SpeakProgress;
            _speechSynthesizer.SpeakCompleted += SpeechSynthesizer_SpeakCompleted;
        }

        private void SpeechSynthesizer_SpeakCompleted(object sender, SpeakCompletedEventArgs e)
        {
            _log.LogDebug(GetType(), "Completed");
            // When a prompt completes while the synthesizer is still speaking or paused, the
            // remaining prompts are cancelled, and StoppedSpeaking is not raised for this
            // completion. Otherwise output is detached and the active voice is told it stopped.
            if (_speechSynthesizer.State == SynthesizerState.Speaking ||
                _speechSynthesizer.State == SynthesizerState.Paused)
            {
                _speechSynthesizer.SpeakAsyncCancelAll();
            }
            else
            {
                _speechSynthesizer.SetOutputToNull();
                _activeVoice?.TriggerStoppedSpeaking();
            }
            // Signalled on every completion, both branches included, so a waiting SpeakToFile is
            // always released once its prompt completes.
            _waitHandle.Set();
        }

        private void SpeechSynthesizer_SpeakProgress(object sender, SpeakProgressEventArgs e)
        {
            _log.LogDebug(GetType(), "Data Read " + e.Text);
            _activeVoice.TriggerEncounterSync(e.Text.Length, e.CharacterCount);
        }

        public void Speak(string text)
        {
            _speechSynthesizer.Rate = GetSpeed(_activeVoice.Rate);
            // A paused synthesizer is resumed first, so the new prompt is not queued behind a
            // paused one.
            Resume();

            try
            {
                _speechSynthesizer.SelectVoice(_activeVoice.Name);
                var promptBuilder = new PromptBuilder();
                promptBuilder.StartVoice(_activeVoice.Name);
                promptBuilder.StartSentence();
                promptBuilder.AppendText(text);
                promptBuilder.EndSentence();
                promptBuilder.EndVoice();
                _speechSynthesizer.SetOutputToDefaultAudioDevice();
                // SpeakAsync returns at once. The end of the prompt is reported through
                // SpeakCompleted.
                _speechSynthesizer.SpeakAsync(promptBuilder);
            }
            catch (Exception ex)
            {
                _log.LogException(GetType(), "Could not read", ex);
            }
        }

        /// <summary>
        /// Make the speech is synthesized and saved to file
        /// </summary>
        /// <param name="text">The text.</param>
        public void SpeakToFile(string fileName, string text)
        {
            _log.LogDebug(GetType(), "Called");
            Resume();
            try
            {
                _speechSynthesizer.Rate = GetSpeed(_activeVoice.Rate);
                _speechSynthesizer.SelectVoice(_activeVoice.Name);
                var promptBuilder = new PromptBuilder();
                promptBuilder.StartVoice(_activeVoice.Name);
                promptBuilder.StartSentence();
                promptBuilder.AppendText(text);
                promptBuilder.EndSentence();
                promptBuilder.EndVoice();

                _speechSynthesizer.SetOutputToWaveFile(fileName, _synthFormat);
                // Reset right before SpeakAsync, so a signal left over from an earlier prompt
                // cannot release the WaitOne below early.
                _waitHandle.Reset();
                _speechSynthesizer.SpeakAsync(promptBuilder);
                // Blocks the calling thread until SpeakCompleted runs for this or a cancelled
                // prompt.
                _waitHandle.WaitOne();
            }
            catch (Exception ex)
            {
                _log.LogException(GetType(), "Could not save audio file", ex);
            }
        }

        /// <summary>
        /// Pause the system voice reading
        /// </summary>
        /// <param name="voice"></param>
        /// <returns></returns>
        public bool Pause(SAPIVoice voice)
        {
            // Returns false, without pausing, when another voice is active or nothing is in
            // progress.
            if (!IsSpeaking(voice))
            {
                return false;
            }

            _speechSynthesizer.Pause();
            return true;
        }

        /// <summary>
        /// Stop the system voice reading
        /// </summary>
        /// <returns></returns>
        public bool Stop()
        {
            //Don't check if speaking, Voice may have finished by now, but the speechsynthesizer still has the last item to stop
            _speechSynthesizer.SpeakAsyncCancelAll();
            // The stop is reported even if nothing was playing. SpeakCompleted may also fire for
            // the cancelled prompt.
            _activeVoice?.TriggerStoppedSpeaking();
            return true;
        }

        /// <summary>
        /// Resume the system voice reading
        /// </summary>
        /// <returns></returns>
        public bool Resume()
        {
            if (_speechSynthesizer.State == SynthesizerState.Paused)
            {
                _speechSynthesizer.Resume();
                return true;
            }
            return false;
        }

        // Determine if this is the Active voice and if any voice are speaking
        public bool IsSpeaking(SAPIVoice voice)
        {
            if (voice != _activeVoice)
            {
                return false;
            }
            return IsAnyVoiceSpeaking();
        }

        // Determine if any voices are speaking
        private bool IsAnyVoiceSpeaking()
        {
            // A prompt counts as speaking only while it exists and has not completed, whichever
            // voice started it.
            return _speechSynthesizer.GetCurrentlySpokenPrompt() != null &&
                   !_speechSynthesizer.GetCurrentlySpokenPrompt().IsCompleted;
        }

        // Converts the speedRate to a valid SAPI Speed
        // Which should be between -10 and 10
        private int GetSpeed(float speedRate)
        {
            // Rate 0.8 maps to SAPI 0, and each ×5 step changes the result by 10. For example, 4.0
            // gives 10, 0.16 gives −10, and 1.0 gives 10·ln(1.25)/ln(5) ≈ 1.39, which rounds to 1.
            // Rate 0 gives −∞, which the clamp turns into −10.
            double result = 10 * Math.Log(speedRate / 0.8) / Math.Log(5);
            result = Math.Round(result, 0);

            if (result < -10)
            {
                result = -10;
            }
            if (result > 10)
            {
                result = 10;
            }

            return (int)result;
        }

        #endregion Functions
    }
}
