/*
 * Speech settings page with a reading speed slider, its minus and plus buttons, and four switches
 * for reading and highlighting words and sentences. The owner pushes state in through
 * UpdateReaderState and UpdateReaderSpeed, which may arrive before the view has loaded; the values
 * are kept and shown when ViewWillAppear runs. Each switch flips the stored ReaderConfig and sends
 * the whole config to Parent, and speed changes go out through the slider manager's callback.
 * Every label forwards its ReadTextEvent to Parent.
 */
using System;
using AppKit;
using Foundation;
using GuiMac.Utils.SliderManagers;
using Shared;
namespace GuiMac.SettingsDialog
{
	[Register ("SettingsSpeechViewController")]
	public class SettingsSpeechViewController : NSViewController
	{
		/// <summary>
		/// Set in ViewDidLoad. Until then the outlets are not connected, so the Update methods only
		/// store values.
		/// </summary>
		bool _initialized = false;
		public ProfileSettingsViewController Parent{ get; set; }
		[Outlet]
		TrackableTextField HeadingLabel { get; set; }
		[Outlet]
		TrackableTextField SpeedLabel { get; set; }
		[Outlet]
		NSSlider SpeedSlider { get; set; }
		[Outlet]
		NSTextField SpeedValueLabel { get; set; }
		[Outlet]
		NSButton SpeedMinusButton { get; set; }
		[Outlet]
		NSButton SpeedPlusButton { get; set; }
		[Outlet]
		TrackableTextField ReadWordLabel { get; set; }
		[Outlet]
		NSSwitch ReadWordSwitch { get; set; }
		[Outlet]
		TrackableTextField ReadSentenceLabel { get; set; }
		[Outlet]
		NSSwitch ReadSentenceSwitch { get; set; }
		[Outlet]
		TrackableTextField HighlightWordLabel { get; set; }
		[Outlet]
		NSSwitch HighlightWordSwitch { get; set; }
		[Outlet]
		TrackableTextField HighlightSentenceLabel { get; set; }
		[Outlet]
		NSSwitch HighlightSentenceSwitch { get; set; }
		ReaderConfig _readerConfig = new ReaderConfig ();
		/// <summary>
		/// This same instance is handed to the slider manager, so its ReadingSpeed is changed in
		/// place rather than the object being replaced.
		/// </summary>
		ReadingSpeedConfig _readingSpeedConfig = new ReadingSpeedConfig (1.0, false);
		ReadingSpeedSliderManager _speedSliderManager;

		public SettingsSpeechViewController (IntPtr handle) : base (handle)
		{
		}
		public override void ViewDidLoad ()
		{
			_initialized = true;
			// Each speed the manager reports is passed to Parent, and the call is skipped while
			// Parent is null.
			_speedSliderManager = new ReadingSpeedSliderManager (SpeedSlider, SpeedValueLabel, _readingSpeedConfig, speed => Parent?.TriggerReadingSpeedUpdated (speed));
			SpeedMinusButton.Activated += _speedSliderManager.Minus_Activated;
			SpeedPlusButton.Activated += _speedSliderManager.Plus_Activated;
			HeadingLabel.ReadTextEvent += HandleReadTextEvent;
			SpeedLabel.ReadTextEvent += HandleReadTextEvent;
			ReadWordLabel.ReadTextEvent += HandleReadTextEvent;
			ReadSentenceLabel.ReadTextEvent += HandleReadTextEvent;
			HighlightWordLabel.ReadTextEvent += HandleReadTextEvent;
			HighlightSentenceLabel.ReadTextEvent += HandleReadTextEvent;
			ReadWordSwitch.Activated += ReadWordSwitch_Activated;
			ReadSentenceSwitch.Activated += ReadSentenceSwitch_Activated;
			HighlightWordSwitch.Activated += HighlightWordSwitch_Activated;
			HighlightSentenceSwitch.Activated += HighlightSentenceSwitch_Activated;
		}

		/// <summary>
		/// Redraws from the stored configs each time the page is shown, then sets the label texts
		/// in the current UI language.
		/// </summary>
		public override void ViewWillAppear ()
		{
			ShowReaderState ();
			ShowReaderSpeed ();
			RetranslateGui ();
		}

		void RetranslateGui ()
		{
			HeadingLabel.StringValue = Resources.TTSSettings;
			SpeedLabel.StringValue = Resources.SpeedLabel;
			ReadWordLabel.StringValue = Resources.ReadingWordLabel;
			ReadSentenceLabel.StringValue = Resources.ReadingSentLabel;
			HighlightWordLabel.StringValue = Resources.HighlightWordLabel;
			HighlightSentenceLabel.StringValue = Resources.HighlightSentLabel;
		}

		void HandleReadTextEvent (object sender, string e)
		{
			Parent?.TriggerReadTextEvent(sender, e);
		}

		/// <summary>
		/// Flips the stored value instead of reading the switch, so the config must already match
		/// what the switch shows. Writing is set equal to reading, and Parent must be set, since it
		/// is called without a null check.
		/// </summary>
		void ReadWordSwitch_Activated (object sender, EventArgs e)
		{
			_readerConfig.Reading.Word = !_readerConfig.Reading.Word;
			_readerConfig.Writing.Word = _readerConfig.Reading.Word;
			Parent.TriggerReaderConfigUpdated (_readerConfig);
		}
		void ReadSentenceSwitch_Activated (object sender, EventArgs e)
		{
			_readerConfig.Reading.Sentence = !_readerConfig.Reading.Sentence;
			_readerConfig.Writing.Sentence = _readerConfig.Reading.Sentence;
			Parent.TriggerReaderConfigUpdated (_readerConfig);
		}
		/// <summary>
		/// Turning word highlight on calls SetWord and turning it off calls SetNone;
		/// ShowReaderState then redraws all four switches, so the sentence switch shows whatever
		/// SetWord left behind.
		/// </summary>
		void HighlightWordSwitch_Activated (object sender, EventArgs e)
		{
			if (_readerConfig.Highlight.Word) {
				_readerConfig.Highlight.SetNone ();
			} else {
				_readerConfig.Highlight.SetWord ();
			}
			ShowReaderState ();
			Parent.TriggerReaderConfigUpdated (_readerConfig);
		}
		void HighlightSentenceSwitch_Activated (object sender, EventArgs e)
		{
			if (_readerConfig.Highlight.Sentence) {
				_readerConfig.Highlight.SetNone ();
			} else {
				_readerConfig.Highlight.SetSentence ();
			}
			ShowReaderState ();
			Parent.TriggerReaderConfigUpdated (_readerConfig);
		}
		internal void UpdateReaderState (ReaderConfig readerConfig)
		{
			// Keeps the caller's object itself, so later switch toggles change that same
			// ReaderConfig.
			_readerConfig = readerConfig;
			if (_initialized) {
				ShowReaderState ();
			}
		}

		internal void UpdateReaderSpeed (ReadingSpeedConfig readingSpeedConfig)
		{
			// Copies only the speed into the object the slider manager holds, which keeps the
			// manager and this page in step.
			_readingSpeedConfig.ReadingSpeed = readingSpeedConfig.ReadingSpeed;
			if (_initialized) {
				ShowReaderSpeed ();
			}
		}

		void ShowReaderState ()
		{
			ReadWordSwitch.State = _readerConfig.Reading.Word ? 1 : 0;
			ReadSentenceSwitch.State = _readerConfig.Reading.Sentence ? 1 : 0;
			HighlightWordSwitch.State = _readerConfig.Highlight.Word ? 1 : 0;
			HighlightSentenceSwitch.State = _readerConfig.Highlight.Sentence ? 1 : 0;
		}

		void ShowReaderSpeed ()
		{
			// The slider position comes from SpeedValueConverter, and the label shows two decimals
			// in the current culture, so 1.0 appears as 1.00.
			SpeedSlider.DoubleValue = SpeedValueConverter.ConvertToSliderValue (_readingSpeedConfig.ReadingSpeed);
			SpeedValueLabel.StringValue = _readingSpeedConfig.ReadingSpeed.ToString ("f2");
		}
	}
}
