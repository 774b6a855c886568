using System;

namespace Shared
{
    /// <summary>
    /// Plays sound files (e.g. speech made by an online voice).
    /// </summary>
    public interface IAudioPlayer
    {
        event EventHandler StartPlaying;
        event EventHandler StopPlaying;

        bool IsPlaying { get; }

        /// <summary>
        /// The position in the sound being played, in seconds.
        /// </summary>
        double Position { get; }

        void Play(string soundLink);
        void Pause();
        void Resume();
        void Stop();
    }
}
