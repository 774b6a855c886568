/*
 * Describes synthesized speech. It defines the sync information passed while speaking and a voice
 * contract that covers playback control, output to a file, voice metadata and an optional
 * sentence-buffering path. Buffered sentences pass through a BlockingCollection, so one thread can
 * add sentences while another takes them.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Shared.Interfaces
{
	public enum SyncInfo
	{
		SyncMark,
		HighligtIndex
	}

	/// <summary>
	/// Built either as a bare sync mark, which leaves Start and Length at zero and Last false, or
	/// as a highlight range with a start, a length and a Last flag. Type records which constructor
	/// was used.
	/// </summary>
	public class EncounterSyncInfo
	{
		public EncounterSyncInfo()
		{
			Type = SyncInfo.SyncMark;
		}

		public EncounterSyncInfo(int start, int length, bool last)
		{
			Type = SyncInfo.HighligtIndex;
			Start = start;
			Length = length;
			Last = last;
		}
		public SyncInfo Type { get; set; }
		public int Start { get; set; }
		public int Length { get; set; }
		public bool Last { get; set; }
	}

	public interface IVoice
	{
		event SpeechEventHandler EncounterSync;
		event Action StoppedSpeaking;
		event Action PausedSpeaking;
		event Action ContinuedSpeech;
		event Action StartedSpeaking;
		event EventHandler<ErrorTypes> CallServiceError;
		VoiceType VoiceType { get; }

		float Volume { get; set; }

		float Rate { get; set; }

		bool Mathematics { get; set; }

		Highlight HighlightStrategy { get; set; }

		bool EnableHighlightTimer { get; set; }

		AudioFormat[] SaveAudioFileFormats { get; }

		bool IsSpeaking { get; }

		string Name { get; }

		string Identifier { get; }

		string Locale { get; }

		int Age { get; }

		bool SupportsSentenceBuffering { get; }

		/// <summary>
		/// BlockingCollection is thread-safe for concurrent adding and taking, and a Take call
		/// blocks while the collection is empty.
		/// </summary>
		BlockingCollection<string> ReadySentences { get; }

		bool HasReceivedFinalSentence { get; set; }

		Gender Gender { get; }

		IVoice CopyVoice();

		Task StartSpeakingToAudioDevice(string text);

		Task StartSpeakingLetterSoundsToAudioDevice(string letter);

		Task StartSpeakingLetterNamesToAudioDevice(string letter);

		Task<bool> StartSpeakingToFile(string filename, string text);

		void PauseSpeaking();

		void ContinueSpeaking();

		void StopSpeaking(bool now = true);

		void StartBufferingSentences();

		void SpeakToAudioDeviceFromQueue();

		void CancelSpeak();
	}
}
