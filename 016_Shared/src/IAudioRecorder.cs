using System;

namespace Shared
{
    /// <summary>
    /// Records sound from the microphone (speech to text).
    /// </summary>
    public interface IAudioRecorder
    {
        event EventHandler<bool> Recording;
        event EventHandler<string> FinishedRecording;
        event EventHandler ErrorRecording;

        void StartRecording(object sender, EventArgs e);
        void StopRecording(object sender, EventArgs e);
        void AbortRecording();
        void SpeechToTextActiveStateChanged(object sender, bool isActive);
    }
}
