/*
 * Adds extension methods that produce inline sync and silence markers for remote voices. Other
 * voice types get empty strings.
 */
using Shared;
using Shared.Interfaces;

namespace Reader
{
    public static class VoiceExtension
    {
        public static string SynchronizeMark(this IVoice voice, int id)
        {
            if (voice.VoiceType == VoiceType.Remote)
            {
                // The id is written as eight lower-case hex digits, so id 255 gives "[[sync
                // 0x000000ff]]".
                return string.Format("[[sync 0x{0:x8}]]", id);
            }
            else
            {
                return string.Empty;
            }
        }

        public static bool HasSynchronizeMark(this IVoice voice)
        {
            return voice.VoiceType == VoiceType.Remote;
        }

        /// <summary>
        /// This gives the same result as HasSynchronizeMark, since both depend only on VoiceType
        /// being Remote.
        /// </summary>
        public static bool HasSilenceMark(this IVoice voice)
        {
            return voice.VoiceType == VoiceType.Remote;
        }

        public static string SilenceMark(this IVoice voice, int duration)
        {
            if (voice.VoiceType == VoiceType.Remote)
            {
                // The duration is inserted as a decimal number, so 300 gives "[[slnc 300]]".
                return string.Format("[[slnc {0}]]", duration);
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
