// Stand-in (macOS frameworks): AppKit.NSSpeechSynthesizer, a speech device without sound. It offers one system voice;
// speaking reports to the delegate right away each embedded [[sync N]] command of the text (its number, in order), then
// done; speaking to a file writes a WAV file of silence.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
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
        static readonly Regex SyncCommand = new Regex(@"\[\[\s*sync\s+(?:0x([0-9a-fA-F]{1,8})|([0-9]{1,10}))\s*\]\]");

        public NSSpeechSynthesizer() : this(DefaultVoice)
        {
        }

        /// <summary>
        /// The voice identifier is ignored, so any string, known or not, gives a working
        /// synthesizer.
        /// </summary>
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
            var messages = new List<string>();
            foreach (Match command in SyncCommand.Matches(text ?? ""))
            {
                var number = command.Groups[1].Success ? Convert.ToInt64(command.Groups[1].Value, 16) : long.Parse(command.Groups[2].Value);
                messages.Add(number.ToString());
            }
            ReportDone(messages);
            return true;
        }

        public bool StartSpeakingStringtoURL(string text, NSUrl url)
        {
            AVFoundation.Silence.WriteWav(url.Path, 22050, 1, 16);
            ReportDone(new List<string>());
            return true;
        }

        public void PauseSpeaking(NSSpeechBoundary boundary)
        {
        }

        public void ContinueSpeaking()
        {
        }

        /// <summary>
        /// These do nothing, so speech that has already started still reports DidFinishSpeaking
        /// with true. AppKit instead reports false for speech that was stopped.
        /// </summary>
        public void StopSpeaking()
        {
        }

        public void StopSpeaking(NSSpeechBoundary boundary)
        {
        }

        void ReportDone(List<string> syncMessages)
        {
            var listener = Delegate;
            if (listener != null)
            {
                BeginInvokeOnMainThread(() =>
                {
                    foreach (var message in syncMessages)
                    {
                        listener.DidEncounterSyncMessage(this, message);
                    }
                    // The value is always true here because no speech is ever cut short.
                    listener.DidFinishSpeaking(this, true);
                });
            }
        }
    }
}
