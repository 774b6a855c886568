/*
 * Runs the "create profile" form: it lists the languages of all installed voices, fills a voice
 * list for the chosen language, checks the typed name, and then hands the result to the parent
 * controller. ViewWillAppear fills the data first with PopulateWithData and then with
 * PopulateVoicePopup. That order matters because the voice list reads localeList, which only
 * PopulateWithData builds. Choosing a language later rebuilds only the voices. On Create, the
 * modal session stops with a code that carries the "set as active" choice, and a CreateProfileInfo
 * is sent to Parent.TriggerCreateProfile.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using GuiMac.Utils;
using Shared;
using Shared.Interfaces;
using Util;

namespace GuiMac.SettingsDialog.NewProfile
{
	[Register("CreateProfileViewController")]
	public class CreateProfileViewController : NSViewController
	{
		public SettingsProfileViewController Parent { get; set; }

		/// <summary>
		/// Existing profiles, read only to reject duplicate names; it must be set before Create is
		/// clicked.
		/// </summary>
		public List<(Guid ID, string ProfileName, string ProfileLocale)> Profiles { get; set; }

		public string CurrentProfileLocale { get; set; }

		public delegate void SelectionChangedDelegate();

		/// <summary>
		/// Maps voice locale to display name; used to find the popup title for
		/// CurrentProfileLocale.
		/// </summary>
		SortedDictionary<string, string> voiceList;
		/// <summary>
		/// Maps display name to voice locale; its keys are exactly the language popup titles.
		/// </summary>
		SortedDictionary<string, string> localeList;
		/// <summary>
		/// Maps voice name to voice; its keys are exactly the voice popup titles, so the selected
		/// title can be turned back into an IVoice.
		/// </summary>
		private Dictionary<string, IVoice> _voiceDictionary;

		private List<IVoice> _voices;
		ILog log;
		private IResourceManager _resourceManager;
		private IVoiceProvider _voiceProvider;

		[Outlet]
		private NSButton CreateButton { get; set; }

		[Outlet]
		private NSTextField LabelProfileLanguage { get; set; }

		[Outlet]
		private NSTextField LabelProfileName { get; set; }

		[Outlet]
		private NSPopUpButton LanguagePopupButton { get; set; }

		[Outlet]
		private NSButton SetAsActiveCheckbox { get; set; }

		[Outlet]
		private AlphaNumericTextField TextBoxProfileName { get; set; }

		[Outlet]
		private NSPopUpButton VoicePopupButton { get; set; }

		/// <summary>
		/// The services come from the application delegate, which must be an AppDelegate or the
		/// cast throws.
		/// </summary>
		public CreateProfileViewController(NativeHandle handle) : base(handle)
		{
			var appDelegate = (AppDelegate)NSApplication.SharedApplication.Delegate;
			log = AppDelegate.Log;
			_resourceManager = appDelegate.ResourceManager;
			_voiceProvider = appDelegate.voiceProvider;
		}

		public void Init(ViewController viewController, ILog log, Dictionary<string, ProfileInformation> profiles, string currentProfileLocale)
		{
			//nop
		}

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();
			VoicePopupButton.Activated += new EventHandler(VoicePopupButton_Activated);
			LanguagePopupButton.Activated += new EventHandler(LanguagePopupButton_Activated);
		}
		/// <summary>
		/// Update the voices for the language
		/// </summary>
		private void LanguagePopupButton_Activated(object sender, EventArgs e)
		{
			PopulateVoicePopup();
		}

		private void VoicePopupButton_Activated(object sender, EventArgs e)
		{
		}

		public override void ViewWillAppear()
		{
			base.ViewWillAppear();
			RetranslateGui();

			TextBoxProfileName.TextAdjusted += TextBoxProfileName_TextAdjusted;

			// Prepare the data for the GUI the first time
			PopulateWithData();

			// Update the gui with the new data
			PopulateVoicePopup();
		}

		private void RetranslateGui()
		{
			CreateButton.Title = Resources.CreateProfile;
			LabelProfileLanguage.StringValue = Resources.AvailableLanguages;
			LabelProfileName.StringValue = Resources.ProfileName;

			SetAsActiveCheckbox.Title = Resources.SetAsActiveProfile;
		}

		/// <summary>
		/// Shows a sheet saying that illegal characters were taken out of the name.
		/// </summary>
		private void TextBoxProfileName_TextAdjusted(object sender, EventArgs e)
		{
			var alert = new NSAlert()
			{
				MessageText = Resources.IllegalCharacters,
				InformativeText = Resources.IllegalCharactersRemoved
			};
			alert.RunSheetModal(View.Window);
		}

		public override void ViewDidDisappear()
		{
			base.ViewDidDisappear();
		}

		/// <summary>
		///  Create button clicked
		///  (Action setup with UI Builder)
		/// </summary>
		[Action("CreateButtonClicked:")]
		private void CreateButtonClicked(NSObject sender)
		{
			// Whitespace-only names become empty and are rejected just below.
			string profileName = TextBoxProfileName.StringValue.Trim();
			bool setAsActive = SetAsActiveCheckbox.State == NSCellStateValue.On;
			if(profileName == string.Empty)
			{
				var alert = new NSAlert()
				{
					MessageText = Resources.NoNameGiven,
					InformativeText = Resources.PleaseEnterName
				};
				alert.RunSheetModal(View.Window);
				return;
			}
			if(ProfileNameExists(profileName))
			{
				var alert = new NSAlert()
				{
					MessageText = Resources.ProfileNameAlreadyExists,
					InformativeText = Resources.PleaseChooseAnotherName
				};
				alert.RunSheetModal(View.Window);
				//keep the already entered name
				TextBoxProfileName.StringValue = profileName;
				return;
			}

			// Close the window modal
			NSApplication.SharedApplication.StopModalWithCode(setAsActive ? 1 : 0);
			View.Window.Close();

			// The user pressed the "Create" button. Return the info in 
			// properties in the parent class
			var profileInfo = new CreateProfileInfo();

			//Return creation info
			var selectedTitle = LanguagePopupButton.TitleOfSelectedItem;
			// The selected title is one of the localeList keys added in PopulateWithData, so this
			// lookup gives back its locale.
			var locale = localeList[selectedTitle];

			var voiceData = _voiceDictionary[VoicePopupButton.TitleOfSelectedItem];

			profileInfo.ProfileLocale = locale;
			profileInfo.ProfileName = profileName;
			profileInfo.VoiceData = new VoiceData(voiceData, locale);
			profileInfo.SetAsActive = setAsActive;

			RaiseCreateProfile(profileInfo);
		}

		/// <summary>
		/// Add voice to the popup button, if not present already
		/// </summary>
		/// <param name="voice"></param>
		private void AddVoice(IVoice voice)
		{
			// Voices are unique by name; a second voice with the same name is skipped, so the
			// popup and the dictionary stay one-to-one.
			if (_voiceDictionary.ContainsKey(voice.Name))
			{
				return;
			}

			VoicePopupButton.AddItem(voice.Name);
			_voiceDictionary.Add(voice.Name, voice);
		}

		/// <summary>
		/// Initiate the voice popup list with the correct voices
		/// </summary>
		private void PopulateVoicePopup()
		{
			//Reset dictionary
			_voiceDictionary = new Dictionary<string, IVoice>();

			//Reset combobox
			VoicePopupButton?.RemoveAllItems();

			// Both collections are cleared before these checks, so any early return leaves an
			// empty voice popup.
			var selectedLanguage = LanguagePopupButton?.TitleOfSelectedItem;
			if (string.IsNullOrEmpty(selectedLanguage)) return;
			if (!localeList.TryGetValue(selectedLanguage, out string locale)) return;
			if (locale.IsNullOrEmpty()) return;
			

			// Get voices for certain locale write it to boxes.
			VoiceListUtils.PopulateVoiceList(_voiceProvider, locale, AddVoice);
			
			// The default voice for the locale is chosen only after every voice has been added.
			VoiceListUtils.SetDefaultVoice(VoicePopupButton, locale);
		}

		/// <summary>
		/// Prepare the data for the GUI the first time
		/// </summary>
		private void PopulateWithData()
		{
			LanguagePopupButton.RemoveAllItems();

			// Get voices for certain locale
			_voices = _voiceProvider.GetAllAvailableVoices();

			voiceList = new SortedDictionary<string, string>();
			localeList = new SortedDictionary<string, string>();

			// The display names come from the resource language map, so a locale with no name gets
			// an empty display name.
			var languageSupport = new ResourceManagerMac.ResourceManagerMac(log);
			var languageNames = languageSupport.GetLanguageMap(Utility.GetResources());
			LanguageConvert convert = new LanguageConvert(languageNames);
			convert.ToDisplayNameFromISO("nn-NO"); //Monkeying to get the Norwegian locale to start out with the proper name
			foreach (IVoice voice in _voices)
			{
				// List all available languages in popup
				var displayName = convert.ToDisplayNameFromISO(voice.Locale);
				// The first voice seen for each locale or name wins, and empty display names are
				// left out. Two voices with the same locale therefore give one language entry.
				if (!voiceList.ContainsKey(voice.Locale) && !string.IsNullOrEmpty(displayName))
					voiceList.Add(voice.Locale, displayName);

				if (!localeList.ContainsKey(displayName) && !string.IsNullOrEmpty(displayName))
					localeList.Add(displayName, voice.Locale);
			}

			// Add all languages to the popup
			foreach (var item in localeList)
			{
				// The items appear sorted by display name, because localeList is a
				// SortedDictionary. Each flag image is looked up by the locale string and resized
				// to the standard flag size.
				LanguagePopupButton.AddItem(item.Key);
				LanguagePopupButton.ItemWithTitle(item.Key).Image = NSImage.ImageNamed(item.Value);
				LanguagePopupButton.ItemWithTitle(item.Key).Image.Size = new CGSize(ImageUtils.DefaultFlagWidth, ImageUtils.DefaultFlagHeight);
			}

			//Select language based on current profile
			if (voiceList.TryGetValue(CurrentProfileLocale, out string currLocaleDisplay))
			{
				// If the current locale has no entry, no item is selected by this code.
				LanguagePopupButton.SelectItem(currLocaleDisplay);
			}
		}

		public event SelectionChangedDelegate SelectionChanged;
		public event EventHandler<CreateProfileInfo> CreateProfile;

		/// <summary>
		/// Event hooks
		/// </summary>
		internal void RaiseSelectionChanged()
		{
			// The event fires only when at least one handler is subscribed.
			if (SelectionChanged != null)
			{
				SelectionChanged();
			}
		}

		internal void RaiseCreateProfile(CreateProfileInfo profileInfo)
		{
			// Parent must be set before this is called.
			Parent.TriggerCreateProfile(profileInfo);
		}

		/// <summary>
		/// Uses exact string equality, so "Work" and "work" count as different names.
		/// </summary>
		private bool ProfileNameExists(string profileName)
		{
			foreach (var profile in Profiles)
			{
				if (profile.ProfileName == profileName)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Disposes each outlet that is still connected and clears its reference.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (CreateButton != null)
			{
				CreateButton.Dispose();
				CreateButton = null;
			}

			if (LabelProfileLanguage != null)
			{
				LabelProfileLanguage.Dispose();
				LabelProfileLanguage = null;
			}

			if (LabelProfileName != null)
			{
				LabelProfileName.Dispose();
				LabelProfileName = null;
			}

			if (LanguagePopupButton != null)
			{
				LanguagePopupButton.Dispose();
				LanguagePopupButton = null;
			}

			if (SetAsActiveCheckbox != null)
			{
				SetAsActiveCheckbox.Dispose();
				SetAsActiveCheckbox = null;
			}

			if (TextBoxProfileName != null)
			{
				TextBoxProfileName.Dispose();
				TextBoxProfileName = null;
			}

			if (VoicePopupButton != null)
			{
				VoicePopupButton.Dispose();
				VoicePopupButton = null;
			}
		}
	}
}
