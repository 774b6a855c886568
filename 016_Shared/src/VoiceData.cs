/*
 * A plain record of a voice's identifier, type, gender and locale. It is built either from raw
 * values or by copying from an IVoice.
 */
using Shared.Interfaces;

namespace Shared
{
	public class VoiceData
	{
		public string Identifier;
		public VoiceType VoiceType;
		public Gender Gender;
		public string Locale;

		/// <summary>
		/// Only the identifier is required; the locale defaults to an empty string, and both the
		/// type and the gender default to Unknown.
		/// </summary>
		public VoiceData(string identifier, string locale = "", VoiceType voiceType = VoiceType.Unknown, Gender gender = Gender.Unknown)
		{
			Identifier = identifier;
			Locale = locale;
			VoiceType = voiceType;
			Gender = gender;
		}

		/// <summary>
		/// The locale comes from the argument, not from voice.Locale, so it stays empty unless a
		/// locale is passed in.
		/// </summary>
		public VoiceData(IVoice voice, string locale = "")
		{
			Identifier = voice.Identifier;
			Locale = locale;
			VoiceType = voice.VoiceType;
			Gender = voice.Gender;
		}
	}
}
