/*
 * Plays audio files on Windows through NAudio: the constructor creates one WaveOutEvent device,
 * and each Play opens the file with a MediaFoundationReader and binds it to that device. A counter
 * of started plays goes down on each PlaybackStopped event, and StopPlaying is raised only when it
 * returns to zero. Pause, Resume and Stop pass straight to the device and log exceptions instead
 * of throwing them.
 */
using System;
using NAudio.Utils;
using NAudio.Wave;
using Shared;

namespace ReaderWin
{
    /// <summary>
    /// Use the IAudioplayer interface to Resume, Pause, Stop, Play audiofiles.
    /// </summary>
    /// <remarks>
    /// Implementation for Windows.
    /// </remarks>
    public class AudioPlayerWin : IAudioPlayer
    {
        #region Variables

        /// <summary>
        /// Number of successful Play calls not yet matched by a PlaybackStopped event. It goes up
        /// in Play after outputDevice.Play and down in OutputDevice_PlaybackStopped.
        /// </summary>
        private int _soundLinkCount;
        private readonly ILog _log;

        private WaveOutEvent outputDevice;
        /// <summary>
        /// The reader bound to outputDevice. InitAudioDevice disposes it when a new file replaces
        /// it.
        /// </summary>
        private MediaFoundationReader currentAudioFile;

        #endregion Variables

        #region Events

        /// <summary>
        /// Signals that the playback has stopped
        /// </summary>
        public event EventHandler StopPlaying;

        /// <summary>
        /// StartPlaying
        /// </summary>
        public event EventHandler StartPlaying;

        #endregion Events

        #region Properties

        /// <summary>
        /// Is Playing
        /// </summary>
        public bool IsPlaying => outputDevice.PlaybackState == PlaybackState.Playing;

        /// <summary>
        /// Playposition 
        /// </summary>
        public double Position => outputDevice.GetPositionTimeSpan()
                                              .TotalSeconds;

        #endregion Properties

        #region Functions

        /// <summary>
        /// Initialize a new instance of AudioPlayerWin
        /// </summary>
        public AudioPlayerWin(ILog log)
        {
            _log = log;
            outputDevice = new WaveOutEvent();
            // Every stop of playback reaches the handler below: the end of a file, or the Stop
            // method further down.
            outputDevice.PlaybackStopped += OutputDevice_PlaybackStopped;
        }

        private void OutputDevice_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            _log.LogDebug(GetType(), $"SoundLinkCount: {_soundLinkCount}");
            // Example: Play is called twice before any stop, so the count is 2. The first stop
            // event leaves 1 and raises nothing. The second leaves 0 and raises StopPlaying.
            _soundLinkCount -= 1;
            if (_soundLinkCount == 0)
            {
                TriggerStopPlaying();
            }
        }

        /// <summary>
        /// Pause
        /// </summary>
        public void Pause()
        {
            try
            {
                outputDevice?.Pause();
            }
            catch (Exception ex)
            {
                _log.LogException(GetType(), "Audioplayer failed to Pause", ex);
            }
        }

        private void TriggerStopPlaying()
        {
            _log.LogDebug(GetType(), "Called");
            StopPlaying?.Invoke(this, EventArgs.Empty);
            _log.LogDebug(GetType(), "Completed");
        }

        /// <summary>
        /// The new file is opened and bound before the old reader is disposed. If Init throws, only
        /// the new reader is disposed, and currentAudioFile stays as it was. An unreadable link or
        /// a failed Init is logged and gives false, so Play then does nothing.
        /// </summary>
        private bool InitAudioDevice(string soundLink)
        {
            try
            {
                _log.LogDebug(GetType(), $"Soundlink {soundLink}");
                var audioFile = new MediaFoundationReader(soundLink);
                try
                {
                    outputDevice.Init(audioFile);
                }
                catch
                {
                    audioFile.Dispose();
                    throw;
                }
                currentAudioFile?.Dispose();
                currentAudioFile = audioFile;
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(GetType(), nameof(InitAudioDevice), ex);
            }
            return false;
        }

        /// <summary>
        /// Start Playback
        /// </summary>
        public void Play(string soundLink)
        {
            _log.LogDebug(GetType(), $"Called, SoundLinkCount: {_soundLinkCount}");
            if (InitAudioDevice(soundLink))
            {
                // StartPlaying is raised before playback begins. The counter goes up only after
                // outputDevice.Play returns, so if Play throws, the count is unchanged.
                StartPlaying?.Invoke(this, EventArgs.Empty);
                outputDevice.Play();
                _soundLinkCount += 1;
            }
            _log.LogDebug(GetType(), "Completed");
        }

        /// <summary>
        /// Resume
        /// </summary>
        public void Resume()
        {
            try
            {
                outputDevice?.Play();
            }
            catch (Exception ex)
            {
                _log.LogException(GetType(), "Audioplayer failed to resume", ex);
            }
        }

        /// <summary>
        /// Stop Playback
        /// </summary>
        public void Stop()
        {
            try
            {
                // Stopping makes the device raise PlaybackStopped, which is what lowers the
                // counter.
                outputDevice?.Stop();
            }
            catch (Exception ex)
            {
                _log.LogException(GetType(), "Audioplayer failed to Stop", ex);
            }
        }

        #endregion Functions
    }
}
