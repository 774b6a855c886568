// Stand-in (macOS frameworks): AppKit.NSSpeechSynthesizer, a speech device without sound. It offers one system voice;
// speaking reports done to the delegate right away, speaking to a file writes a WAV file of silence.
using System;
using Foundation;

namespace AppKit
{
    public enum NSSpeechBoundary
    {
        Immediate = 0,
        Sentence = 2
    }

    public class NSSpeechSynthesizerDelegate : NSObject
    {
        public NSSpeechSynthesizerDelegate()
        {
        }

        protected NSSpeechSynthesizerDelegate(NSObjectFlag t) : base(t)
        {
        }

        protected NSSpeechSynthesizerDelegate(IntPtr handle) : base(handle)
        {
        }

        public virtual void DidFinishSpeaking(NSSpeechSynthesizer sender, bool finishedSpeaking)
        {
        }

        public virtual void DidEncounterError(NSSpeechSynthesizer sender, nuint characterIndex, string theString, string message)
        {
        }

        public virtual void DidEncounterSyncMessage(NSSpeechSynthesizer sender, string message)
        {
        }

        public virtual void WillSpeakPhoneme(NSSpeechSynthesizer sender, short phonemeOpcode)
        {
        }

        public virtual void WillSpeakWord(NSSpeechSynthesizer sender, NSRange wordCharacterRange, string ofString)
        {
        }
    }

    public class NSSpeechSynthesizer : NSObject
    {
        const string DefaultVoice = "com.apple.speech.synthesis.voice.sara";

        public NSSpeechSynthesizer() : this(DefaultVoice)
        {
        }

        public NSSpeechSynthesizer(string voiceIdentifier)
        {
        }

        public static string[] AvailableVoices => new[] { DefaultVoice };

        public static bool IsAnyApplicationSpeaking => false;

        public NSSpeechSynthesizerDelegate Delegate { get; set; }

        public float Rate { get; set; } = 175;

        public float Volume { get; set; } = 1;

        public static NSDictionary AttributesForVoice(string voice)
        {
            var attributes = new NSDictionary();
            if (voice == DefaultVoice)
            {
                attributes.Items[new NSString("VoiceName")] = new NSString("Sara");
                attributes.Items[new NSString("VoiceIdentifier")] = new NSString(DefaultVoice);
                attributes.Items[new NSString("VoiceLocaleIdentifier")] = new NSString("da_DK");
                attributes.Items[new NSString("VoiceGender")] = new NSString("VoiceGenderFemale");
                attributes.Items[new NSString("VoiceAge")] = new NSNumber(35);
            }
            return attributes;
        }

        public bool StartSpeakingString(string text)
        {
            ReportDone();
            return true;
        }

        public bool StartSpeakingStringtoURL(string text, NSUrl url)
        {
            AVFoundation.Silence.WriteWav(url.Path, 22050, 1, 16);
            ReportDone();
            return true;
        }

        public void PauseSpeaking(NSSpeechBoundary boundary)
        {
        }

        public void ContinueSpeaking()
        {
        }

        public void StopSpeaking()
        {
        }

        public void StopSpeaking(NSSpeechBoundary boundary)
        {
        }

        void ReportDone()
        {
            var listener = Delegate;
            if (listener != null)
            {
                BeginInvokeOnMainThread(() => listener.DidFinishSpeaking(this, true));
            }
        }
    }
}
