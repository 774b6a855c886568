/*
 * Records microphone audio to a fixed temporary WAV file and, once the inner recorder reports that
 * it has stopped, reads the whole file and raises FinishedRecording with its Base64 text. Start
 * and stop requests arrive as event handlers, and deactivating speech-to-text also stops
 * recording. Recording is raised with true after recording begins and with false before stop is
 * requested, while ErrorRecording is raised only when starting fails.
 */
namespace GuiWin.Audio;

using Shared;
using System;
using System.IO;

public class AudioRecorder : IAudioRecorder
{        
    #region Fields (4) 

    // Private
    private readonly ILog _log;
    private bool _isRecording;
    private string _audioFilePath;
    private AudioRecorderWin _audioRecorder = new AudioRecorderWin();
    #endregion Fields 

    #region Events (3) 

    public event EventHandler<bool> Recording;

    public event EventHandler<string> FinishedRecording ;

    public event EventHandler ErrorRecording;

    #endregion Events 
    #region C'tors and Dtors (1)

    public AudioRecorder(ILog log)
    {
        _log = log;
        // Subscribed once for the life of this object, and this handler is the only place where
        // the recorded file is read and delivered.
        _audioRecorder.Stopped += AudioRecorder_Stopped;
    }

    #endregion C'tors and Dtors 
    #region Methods (10) 

    private void AudioRecorder_Stopped(object sender, EventArgs e)
    {
        try
        {
            // Reads whatever was written to the path set at the last start; if reading fails, the
            // failure is only logged and FinishedRecording is not raised.
            var base64 = Convert.ToBase64String(File.ReadAllBytes(_audioFilePath));
            OnFinishedRecording(base64);
        }
        catch (Exception ex)
        {
            _log.LogException(this.GetType(), "Error reading STT recording.", ex);
        }
    }

    public void StartRecording(object sender, EventArgs e)
    {
        InternalStartRecording();
    }

    public void StopRecording(object sender, EventArgs e) 
    {
        InternalStopRecording();
    }

    private void InternalStartRecording()
    {
        try
        {
            // Every recording reuses the same path, so an older file is deleted first; a delete
            // that throws is handled like any other start failure.
            _audioFilePath = Path.Combine(Path.GetTempPath(), "intowords_stt.wav");
            if (File.Exists(_audioFilePath))
            {
                File.Delete(_audioFilePath);
            }

            BeginRecording();
        }
        catch (Exception ex)
        {
            _log.LogException(this.GetType(), "Error starting STT recording.", ex);
            // On a start failure, the recorder is stopped and Recording is raised with false
            // before ErrorRecording, so listeners see the state reset first.
            InternalStopRecording();
            ErrorRecording?.Invoke(this, EventArgs.Empty);   
        }
    }


    private void BeginRecording()
    {
        _audioRecorder.BeginMonitoring(0);      // default audio source
        _audioRecorder.BeginRecording(_audioFilePath);      
        _isRecording = true;
        OnIsRecordingChanged(_isRecording);
    }
    

    private void InternalStopRecording()
    {
        try
        {
            _log.LogDebug(this.GetType(), "Stop recording.");
            // State and notification come before Stop, so listeners are told recording ended even
            // when Stop throws.
            _isRecording = false;
            OnIsRecordingChanged(_isRecording);
            _audioRecorder.Stop();
        }
        catch (Exception ex)
        {
            _log.LogException(this.GetType(), "Error stopping STT recording", ex);
        }            
    }

    protected virtual void OnFinishedRecording(string base64String)
    {
        FinishedRecording?.Invoke(this, base64String);
    }

    public void SpeechToTextActiveStateChanged(object sender, bool isActive)
    {
        // An activation (true) is ignored here; recording starts only through StartRecording.
        if (!isActive)
        {
            InternalStopRecording();
        }
    }

    protected virtual void OnIsRecordingChanged(bool isRecording)
    {
        Recording?.Invoke(this, isRecording);
    }
    #endregion Methods 
}
