// Stand-in (macOS frameworks): AVFoundation's audio recorder and capture permission. The stand-in has a microphone
// that hears nothing, or what the WAV file named by the environment variable MICROPHONE_WAV holds: access is authorized
// and a recording is that file or a WAV file of silence.
using System;
using System.IO;
using Foundation;

namespace AVFoundation
{
    public enum AVAuthorizationMediaType
    {
        Audio = 1
    }

    public enum AVAuthorizationStatus : long
    {
        NotDetermined = 0,
        Restricted = 1,
        Denied = 2,
        Authorized = 3
    }

    public static class AVCaptureDevice
    {
        public static AVAuthorizationStatus GetAuthorizationStatus(AVAuthorizationMediaType mediaType) => AVAuthorizationStatus.Authorized;
    }

    public class AudioSettings
    {
        public double? SampleRate { get; set; }

        public int? NumberChannels { get; set; }

        public int? EncoderBitDepthHint { get; set; }
    }

    public class AVAudioRecorder : NSObject
    {
        readonly NSUrl _url;
        readonly AudioSettings _settings;

        AVAudioRecorder(NSUrl url, AudioSettings settings)
        {
            _url = url;
            _settings = settings;
        }

        bool _recording;

        public static AVAudioRecorder Create(NSUrl url, AudioSettings settings, out NSError error)
        {
            error = null;
            return new AVAudioRecorder(url, settings);
        }

        public bool Record()
        {
            _recording = true;
            return true;
        }

        public void Stop()
        {
            if (_recording)
            {
                _recording = false;
                var heard = Environment.GetEnvironmentVariable("MICROPHONE_WAV");
                if (File.Exists(heard))
                {
                    File.Copy(heard, _url.Path, true);
                    return;
                }
                Silence.WriteWav(_url.Path, (int)(_settings.SampleRate ?? 44100), _settings.NumberChannels ?? 1, _settings.EncoderBitDepthHint ?? 16);
            }
        }
    }
}
