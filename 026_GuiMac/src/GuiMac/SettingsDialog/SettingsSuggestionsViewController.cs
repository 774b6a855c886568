/*
 * Word prediction settings page with switches for predicting the next word, reading from the word
 * list and translation, plus a button that opens the terms list window. As on the speech page, the
 * owner pushes configs in through the Update methods, which redraw only after ViewDidLoad has run,
 * and ViewWillAppear redraws from the stored values. Each switch flips its config field and sends
 * the whole config to Parent. The translation label and switch are hidden whenever the
 * application's ResourceManager reports no access to translation.
 */
using System;
using AppKit;
using Foundation;
using GuiMac.SettingsDialog.Terms;
using Shared;
namespace GuiMac.SettingsDialog
{
	[Register ("SettingsSuggestionsViewController")]
	public class SettingsSuggestionsViewController : NSViewController
	{
		/// <summary>
		/// Stops the Update methods from touching outlets before the view has loaded.
		/// </summary>
		bool _initialized = false;
		public ProfileSettingsViewController Parent{ get; set; }
		public TermsListWindowController TermsListWindow { get; set; }
		[Outlet]
		TrackableTextField HeadingLabel { get; set; }
		[Outlet]
		TrackableTextField PredictNextWordLabel { get; set; }
		[Outlet]
		NSSwitch PredictNextWordSwitch { get; set; }
		[Outlet]
		TrackableTextField ReadFromWordlistLabel { get; set; }
		[Outlet]
		NSSwitch ReadFromWordlistSwitch { get; set; }
		[Outlet]
		TrackableTextField TranslationLabel { get; set; }
		[Outlet]
		NSSwitch TranslationSwitch { get; set; }
		[Outlet]
		TrackableButton TermsButton { get; set; }
		WordPredictionConfig _wordPredictionConfig = new WordPredictionConfig ();
		TranslationConfig _translationConfig = new TranslationConfig ();

		public SettingsSuggestionsViewController (IntPtr handle) : base (handle)
		{
		}
		public override void ViewDidLoad ()
		{
			_initialized = true;
			HeadingLabel.ReadTextEvent += HandleReadTextEvent;
			PredictNextWordLabel.ReadTextEvent += HandleReadTextEvent;
			ReadFromWordlistLabel.ReadTextEvent += HandleReadTextEvent;
			TranslationLabel.ReadTextEvent += HandleReadTextEvent;
			TermsButton.ReadTextEvent += HandleReadTextEvent;
			PredictNextWordSwitch.Activated += PredictNextWordSwitch_Activated;
			ReadFromWordlistSwitch.Activated += ReadFromWordlistSwitch_Activated;
			TranslationSwitch.Activated += TranslationSwitch_Activated;
			TermsButton.Activated += TermsButton_Activated;
		}

		public override void ViewWillAppear ()
		{
			// Access is checked each time the page appears, so a change shows the next time the
			// page opens.
			var hasAccessToTranslation = ((AppDelegate)NSApplication.SharedApplication.Delegate).ResourceManager.HasAccessToTranslation ();
			TranslationLabel.Hidden = !hasAccessToTranslation;
			TranslationSwitch.Hidden = !hasAccessToTranslation;
			ShowWordPredictionSettings ();
			ShowTranslationSettings ();
			RetranslateGui ();
		}

		void RetranslateGui ()
		{
			HeadingLabel.StringValue = Resources.WordPredictionLabel;
			PredictNextWordLabel.StringValue = Resources.PredictNextWordLabel;
			ReadFromWordlistLabel.StringValue = Resources.ReadFromWordlistLabel;
			TranslationLabel.StringValue = Resources.TranslationLabel;
			TermsButton.Title = Resources.TermsLabel;
		}

		void HandleReadTextEvent (object sender, string e)
		{
			Parent?.TriggerReadTextEvent(sender, e);
		}

		void PredictNextWordSwitch_Activated (object sender, EventArgs e)
		{
			// Flips the stored flag rather than reading the switch; Parent is called without a
			// null check, so it must be set first.
			_wordPredictionConfig.PredictNextWord = !_wordPredictionConfig.PredictNextWord;
			Parent.TriggerWordPredictionUpdated (_wordPredictionConfig);
		}
		void ReadFromWordlistSwitch_Activated (object sender, EventArgs e)
		{
			_wordPredictionConfig.ReadFromWordList = !_wordPredictionConfig.ReadFromWordList;
			Parent.TriggerWordPredictionUpdated (_wordPredictionConfig);
		}
		void TranslationSwitch_Activated (object sender, EventArgs e)
		{
			// Flips TranslationsEnabled and reports that same TranslationConfig object to Parent.
			_translationConfig.TranslationsEnabled = !_translationConfig.TranslationsEnabled;
			Parent.TriggerTanslationConfigUpdated (_translationConfig);
		}
		void TermsButton_Activated (object sender, EventArgs e)
		{
			// Does nothing when no terms window has been assigned.
			TermsListWindow?.ShowWindow (this);
		}
		internal void UpdateWordPredictionSettings (WordPredictionConfig wpConfig)
		{
			// Stores the caller's object, so later switch toggles modify it directly.
			_wordPredictionConfig = wpConfig;
			if (_initialized) {
				ShowWordPredictionSettings ();
			}
		}

		internal void UpdateTranslationsConfigSettings (TranslationConfig translationConfig)
		{
			_translationConfig = translationConfig;
			if (_initialized) {
				ShowTranslationSettings ();
			}
		}

		void ShowWordPredictionSettings ()
		{
			// The switch State is 1 for on and 0 for off.
			PredictNextWordSwitch.State = _wordPredictionConfig.PredictNextWord ? 1 : 0;
			ReadFromWordlistSwitch.State = _wordPredictionConfig.ReadFromWordList ? 1 : 0;
		}

		void ShowTranslationSettings ()
		{
			TranslationSwitch.State = _translationConfig.TranslationsEnabled ? 1 : 0;
		}
	}
}
