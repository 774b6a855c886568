/*
 * Exposes one voice from the registry as an IVoice. Speaking builds a NuanceSpeakRequest, awaits
 * the static NuanceVoiceService to synthesize a WAV file with word timestamps, and plays that file
 * on the static audio player. InitVoiceService must run before any speak call, because both
 * statics stay null until then. During playback, a 100 ms timer compares the player position with
 * the timestamps and raises EncounterSync for each word already passed. The player's stop event
 * then raises a last sync whose third argument is true.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;
using Shared;
using Util;

namespace ReaderWin.Nuance;

public class NuanceVoice : IVoice  {
	private readonly object _playLock = new();
	/// <summary>
	/// Static, so every NuanceVoice shares one player. It is set only by InitVoiceService.
	/// </summary>
	private static IAudioPlayer? _audioPlayer;
	private readonly ILog _log;
	private readonly NuanceVoiceInfo _voiceInfo;
	private static NuanceVoiceService? _voiceService;

	public NuanceVoice(ILog log, NuanceVoiceInfo voiceInfo, LetterSoundInfo? letterSoundInfo) {
		this._log = log;
		this._voiceInfo = voiceInfo;
		this.LetterSoundInfo = letterSoundInfo;
	}

	public LetterSoundInfo? LetterSoundInfo { get; set; }

	public float Volume { get; set; }
	public float Rate { get; set; }

	public bool IsSpeaking => _audioPlayer.IsPlaying;
	public string Name => _voiceInfo.Name;
	public string Identifier => _voiceInfo.ID;
	public string Locale => _voiceInfo.LangCode;
	public int Age => 30;

	public Gender Gender =>
		_voiceInfo.Gender switch {
			VoiceGender.Male => Gender.Male,
			VoiceGender.Female => Gender.Female,
			_ => Gender.Unknown
		};

	public bool Mathematics { get; set; }
	public Highlight HighlightStrategy { get; set; }
	public AudioFormat[] SaveAudioFileFormats => new[] { AudioFormat.Wav };
	public VoiceType VoiceType => VoiceType.Nuance;
	public bool EnableHighlightTimer { get; set; }
	/// <summary>
	/// Sentence buffering is not offered: ReadySentences, HasReceivedFinalSentence,
	/// StartBufferingSentences and SpeakToAudioDeviceFromQueue all throw NotSupportedException.
	/// </summary>
	public bool SupportsSentenceBuffering => false;
	public BlockingCollection<string> ReadySentences => throw new NotSupportedException();
	public bool HasReceivedFinalSentence { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

	public event SpeechEventHandler EncounterSync;
	public event Action StoppedSpeaking;
	public event Action StartedSpeaking;
	public event Action PausedSpeaking;
	public event Action ContinuedSpeech;
	public event EventHandler<ErrorTypes>? CallServiceError;
	
	/// <summary>
	/// Sets the player shared by all voices and creates a new service. Constructing the service
	/// also replaces the service's static directory cleaner.
	/// </summary>
	public static void InitVoiceService(ILog log, IAudioPlayer audioPlayer, IResourceManager resourceManager) {
		_audioPlayer = audioPlayer;
		_voiceService = new NuanceVoiceService(log, resourceManager);
	}

	/// <summary>
	/// The highlight timer is null until the first StartSpeakingToAudioDevice, hence the
	/// null-conditional call.
	/// </summary>
	public void ContinueSpeaking() {
		_audioPlayer?.Resume();
		_highlightTimer?.Start();
	}

	/// <summary>
	/// The copy keeps the voice info and letter-sound info. Volume, Rate, Mathematics,
	/// HighlightStrategy and EnableHighlightTimer revert to their defaults.
	/// </summary>
	public IVoice CopyVoice() => new NuanceVoice(this._log, this._voiceInfo, this.LetterSoundInfo);

	public void PauseSpeaking() {
		_highlightTimer?.Stop();
		_audioPlayer?.Pause();
	}

	/// <summary>
	/// StartSpeakingLetterName is async void, so this task completes as soon as the letter request
	/// starts, not when the letter has played.
	/// </summary>
	public async Task StartSpeakingLetterNamesToAudioDevice(string letter) {
		this._log.LogDebug(GetType(), "Called");
		this.StartSpeakingLetterName(letter);
		this._log.LogDebug(GetType(), "Completed");
	}

	/// <summary>
	/// Plays a prerecorded file chosen by gender and letter instead of synthesizing. It returns
	/// without sound when LetterSoundInfo is null or reports no support.
	/// </summary>
	public async Task StartSpeakingLetterSoundsToAudioDevice(string letter) {
		this._log.LogDebug(GetType(), "Called");
		this._log.LogDebug(GetType(), "Completed");

		if (this.LetterSoundInfo?.IsSupported != true) return;
		var letterFilePath = this.LetterSoundInfo.GetLetterFilePath(this.Gender, letter);
		if (string.IsNullOrEmpty(letterFilePath)) {
			this._log.LogCritical(GetType(), "Could not get letterfile");
			return;
		}
		_audioPlayer.Play(letterFilePath);
	}

	/// <summary>
	/// _isAudioFileRunning is true only while the service call is awaited, which lets CancelSpeak
	/// cancel the external process during that window.
	/// </summary>
	public async Task StartSpeakingToAudioDevice(string text) {
		this._log.LogDebug(GetType(), "Called");
		var request = new NuanceSpeakRequest {
			Text = text,
			Speed = this.Rate,
			VoiceID = this.Identifier,
			Type = this.Mathematics ? VoiceFeature.Mathematics : VoiceFeature.Speech,
			VoiceInfo = this._voiceInfo
		};

		this._isAudioFileRunning = true;
		var response = await _voiceService.SpeakAsync(request);
		this._isAudioFileRunning = false;

		// On a service error nothing is stopped or played; whatever was playing continues.
		if (response.Error != ErrorTypes.NoError) {
			this.CallServiceError?.Invoke(this, response.Error);
			return;
		}

		if (response.SpeakInfo != null) {
			lock (_playLock) {
				this._log.LogDebug(GetType(), "Lock start");
				// StopSpeaking also detaches this voice's player handlers before they are attached
				// again below, so each handler is attached once per playback. It also raises
				// StoppedSpeaking for the previous playback.
				_audioPlayer.Stop();
				//stops timer, closeses player etc.
				StopSpeaking();

				// Zero-length timestamps are dropped so they never produce a sync event.
				this._timestamp = response.SpeakInfo.SpeakTimestamps?.FindAll(x => x.Length != 0);
				if (_timestamp != null) {
					foreach (var ts in this._timestamp) {
						this._log.LogDebug(this.GetType(),
							$"{ts.Start} {ts.Length} - {ts.Time}");
					}

					this._log.LogDebug(this.GetType(), $"Number of timestamps {this._timestamp.Count}");
				}

				// Creates a new timer that ticks every 100 miliseconds
				this._highlightTimer = new System.Timers.Timer(100);
				// Each speech gets a new, disabled timer. Player_StartPlaying starts it once the
				// player reports playback, and the old timer was stopped by StopSpeaking.
				this._highlightTimer.Enabled = false;
				this._highlightTimer.Elapsed += this.HighlightTimer_Elapsed;

				// Prepare for speaking and start speaking
				_audioPlayer.StopPlaying += this.Player_StopPlaying;
				// The handlers must be attached before Play so the start event can reset the
				// cursor and start the timer.
				_audioPlayer.StartPlaying += this.Player_StartPlaying;
				_audioPlayer.Play(response.SpeakInfo.SoundLink);
				this._log.LogDebug(GetType(), "Lock end");
			}
		}

		this._log.LogDebug(GetType(), "Completed");
	}

	/// <summary>
	/// Always uses speech mode, ignoring Mathematics. Returns true only when the service answers
	/// without error. The finally block clears the running flag and raises StoppedSpeaking on every
	/// path, including exceptions.
	/// </summary>
	public async Task<bool> StartSpeakingToFile(string filename, string text) {
		this._log.LogDebug(GetType(), "Called");
		try {
			var request = new NuanceSpeakRequest {
				Text = text,
				Speed = Rate,
				VoiceID = this.Identifier,
				Type = VoiceFeature.Speech,
				VoiceInfo = this._voiceInfo,
				FileName = filename
			};

			this._isAudioFileRunning = true;
			var response = await _voiceService.SpeakAudioFileAsync(request);
			this._isAudioFileRunning = false;
			if (response != null) {
				if (response.Error != ErrorTypes.NoError) {
					this.CallServiceError?.Invoke(this, response.Error);
					this._log.LogDebug(GetType(), "Service could not generate audio file");
					return false;
				}

				return true;
			}

			return false;
		} finally {
			this._log.LogDebug(GetType(), "Stop speaking to audiofile");
			this._isAudioFileRunning = false;
			StoppedSpeaking?.Invoke();
		}
	}

	/// <summary>
	/// Raises StoppedSpeaking even when nothing was playing. Detaching the handlers means a later
	/// stop event from the player no longer sends the end sync for this voice.
	/// </summary>
	public void StopSpeaking(bool now = true) {
		this._log.LogDebug(GetType(), "Called");
		_highlightTimer?.Stop();
		if (_audioPlayer.IsPlaying) _audioPlayer.Stop();
		//Unsubscription ensures that a second click in debug mode
		//does not cause duplicate event handlers:
		_audioPlayer.StopPlaying -= this.Player_StopPlaying;
		_audioPlayer.StartPlaying -= this.Player_StartPlaying;
		StoppedSpeaking?.Invoke();
		this._log.LogDebug(GetType(), "Completed");
	}

	/// <summary>
	/// Runs only if the voice lists LetterNames. Speed 1 becomes rate "100" in the service (1 ×
	/// 100, inside the 50–400 range). Unlike normal speech, no highlight timer or player handlers
	/// are set up.
	/// </summary>
	private async void StartSpeakingLetterName(string letter) {
		this._log.LogDebug(GetType(), "Called " + letter);
		//Do nothing if LetterNames is not supported in Voice
		if (this._voiceInfo.Features.Contains(VoiceFeature.LetterNames)) {
			//Set up the SpeakRequest 
			var request = new NuanceSpeakRequest {
				Text = letter,
				//Speed static for Letters
				Speed = 1, 
				VoiceID = this.Identifier,
				Type = VoiceFeature.LetterNames,
				VoiceInfo = this._voiceInfo
			};
			var response = await _voiceService.SpeakAsync(request);

			if (response.Error != ErrorTypes.NoError) {
				this.CallServiceError?.Invoke(this, response.Error);
				return;
			}

			if (response.SpeakInfo != null) {
				lock (_playLock) {
					_audioPlayer.Stop();
					_audioPlayer.Play(response.SpeakInfo.SoundLink);
				}
			}
		}

		this._log.LogDebug(GetType(), "Completed");
	}

	/// <summary>
	/// The timer is stopped on entry so ticks cannot overlap, and restarted at the end only while
	/// the player still plays. It is not restarted when there are no timestamps or the strategy is
	/// neither Word nor None. Example: cursor 0, timestamp times 0.2, 0.5, 0.9 and player position
	/// 0.6 fire syncs for the first two and leave the cursor at 2.
	/// </summary>
	private void HighlightTimer_Elapsed(object sender, ElapsedEventArgs e) {
		this._log.LogDebug(GetType(), "Called");
		this._highlightTimer.Stop();

		if (this._timestamp == null) return;

		if (this.HighlightStrategy.Word || this.HighlightStrategy.None) {
			var ts = this._currentTimestamp;
			var playerPos = _audioPlayer.Position;
			this._log.LogDebug(GetType(), $"player pos {playerPos}");

			//Highlight des fürs Vorlesen anstehende Wort
			for (; ts < this._timestamp.Count && this._timestamp[ts].Time < playerPos; ts++) {
				this.EncounterSync?.Invoke(this, new(this._timestamp[ts].Start, this._timestamp[ts].Length, false));
				this._currentTimestamp = ts + 1;
			}

			//if the player is already stopped but timer has been trigerred 
			//just before or during stopping the player, then Timer shouldnt start again 
			if (_audioPlayer.IsPlaying) this._highlightTimer.Start();
		}
	}

	/// <summary>
	/// Every playback start rewinds the timestamp cursor before highlighting begins.
	/// </summary>
	private void Player_StartPlaying(object sender, EventArgs e) {
		this._currentTimestamp = 0;
		this._highlightTimer.Start();
	}

	/// <summary>
	/// A zero start and length with true as the third argument marks the end of playback, unlike
	/// the false sent for each word.
	/// </summary>
	private void Player_StopPlaying(object sender, EventArgs e) {
		this._log.LogDebug(GetType(), "Called");
		this._highlightTimer.Stop();
		this.EncounterSync?.Invoke(this, new(0, 0, true));
		this._log.LogDebug(GetType(), "Completed");
	}

	/// <summary>
	/// Cancels the running external synthesis only while a service call is being awaited.
	/// StopSpeaking runs in either case.
	/// </summary>
	public void CancelSpeak() {
		if (_isAudioFileRunning) {
			try {
				BatchExecute.CancelCurrent();
			}
			catch (Exception e) {
				this._log.LogException(GetType(), "Could not cancel Speak", e);
			}
			this._isAudioFileRunning = false;
		}
		StopSpeaking(false);
	}

	public void StartBufferingSentences() => throw new NotSupportedException();
	public void SpeakToAudioDeviceFromQueue() => throw new NotSupportedException();
	

	/// <summary>
	/// Word timestamps of the current speech; _currentTimestamp is the index of the next one not
	/// yet synced.
	/// </summary>
	private List<SpeakTimestamp>? _timestamp;
	private int _currentTimestamp;



	/// <summary>
	/// System.Timers.Timer raises Elapsed on a thread-pool thread, so EncounterSync is raised off
	/// the caller's thread.
	/// </summary>
	private Timer _highlightTimer;
	private bool _isAudioFileRunning;
}
