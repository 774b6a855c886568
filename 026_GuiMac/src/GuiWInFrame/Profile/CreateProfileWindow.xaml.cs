/*
 * Builds a dialog where the user picks a name, a language and a voice for a new profile, and hands
 * the choice to the owning ProfileSettingsWindow. The constructor turns the supplied voices into
 * VoiceModel items, and into one LanguageModel per locale found in the resource manager's language
 * map. It binds both lists to combo boxes through a CreateProfileViewModel. The voice list is
 * filtered through its default collection view by the selected language, and changing the language
 * refreshes that view and selects the first matching voice. As the name is typed, disallowed
 * characters are stripped and the length is capped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using GuiWInFrame.Properties;
using QuadeRex;
using Shared;

namespace GuiWInFrame.Profile
{


    internal class LanguageModel
    {
        public string Icon { get; set; }
        public string Name { get; set; }
        public string Locale { get; set; }
        public System.Windows.Media.ImageSource Image { get; set; }
    }
    internal class VoiceModel
    {
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string Locale { get; set; }
    }
     
    /// <summary>
    /// Interaction logic for CreateProfileWindow.xaml
    /// </summary>
    public partial class CreateProfileWindow : Window
    {
        readonly List<IVoice>  _voices;
        readonly IResourceManager _resourceManager;
        private readonly CreateProfileViewModel _createProfileViewModel;
        private CollectionView _itemsViewVoiceComboBox;

 
        /// <summary>
        /// Matches any character that is not a word character, dot, hyphen, underscore or space;
        /// matches are removed from the profile name.
        /// </summary>
        private string _filterRegexPattern = @"[^\w\.\-_ ]";
        /// <summary>
        /// Longest profile name kept; longer text is cut to this many characters.
        /// </summary>
        private int _stringMaxLength = 24;

        public CreateProfileWindow(IResourceManager resourceManager, List<IVoice> availableVoices)
        {
            InitializeComponent();
             
            _voices = availableVoices;
            _resourceManager  = resourceManager;

            System.Resources.ResourceManager rm = new System.Resources.ResourceManager("GuiWInFrame.Properties.Resource", typeof(GuiWInFrame.Properties.Resources).Assembly);
            
            var languageMap = _resourceManager.GetLanguageMap(rm);

            var voiceModels = new List<VoiceModel>();
            var languageModels = new List<LanguageModel>();

            List<string> addedLanguages = new List<string>();
            foreach (var voice in _voices)
            {
                var voiceModel = new VoiceModel
                { 
                    Identifier = voice.Identifier, 
                    Name = voice.Name,
                    Locale = voice.Locale
                };

                // Puts the locale in the language map's key form, e.g. "en-US" becomes "EN_US".
                var lang = voice.Locale.Replace("-","_").ToUpper();

                // A voice whose locale has no entry in the map is left out of both the voice list
                // and the language list.
                if (languageMap.ContainsKey(lang))
                {
                    // The image resource key is the locale with underscores plus "DrawingImage",
                    // e.g. "en_USDrawingImage"; the as cast yields null if the resource is not an
                    // ImageSource.
                    var lanuageModel = new LanguageModel
                    {
                        Name = languageMap[lang].displayName,
                        Icon = voice.Locale,
                        Locale = voice.Locale,
                        Image = Application.Current.FindResource(voice.Locale.Replace('-', '_')+"DrawingImage") as System.Windows.Media.ImageSource
                    };

                    voiceModels.Add(voiceModel);
                    // Only the first voice of each language adds a language entry, so several
                    // voices sharing a locale produce a single language item.
                    if (!addedLanguages.Contains(lang))
                        languageModels.Add(lanuageModel);

                    addedLanguages.Add(lang);
                }
               
            }

            _createProfileViewModel = new CreateProfileViewModel();
            _createProfileViewModel.Voices = voiceModels;
            _createProfileViewModel.Languages = languageModels;
          
            this.DataContext = _createProfileViewModel;

            VoiceComboBox.ItemsSource = _createProfileViewModel.Voices;
            LanguageComboBox.ItemsSource = _createProfileViewModel.Languages;
          
            VoiceComboBox.SelectedIndex = 0;
            LanguageComboBox.SelectedIndex = 0;

            _itemsViewVoiceComboBox = CollectionViewSource.GetDefaultView(VoiceComboBox.ItemsSource) as CollectionView;
            // Shows only voices whose locale equals the selected language's locale, and hides
            // every voice when no language is selected; it is evaluated again only when the view
            // is refreshed.
            _itemsViewVoiceComboBox.Filter = item =>
            {
                var currentLanguage = LanguageComboBox.SelectedItem as LanguageModel;
                if (currentLanguage == null) return false;

                else return (item as VoiceModel).Locale == currentLanguage.Locale ;
               
            };

        }
 

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_createProfileViewModel.ProfileName))
            {
                MessageBox.Show("Missing profile name");
                return;
            }

            var currentLanguage = LanguageComboBox.SelectedItem as LanguageModel;
            var currentVoice = VoiceComboBox.SelectedItem as VoiceModel;
            if (currentLanguage == null || currentVoice == null)
            {
                MessageBox.Show("Missing language or voice");
                return;
            }

            CreateProfileInfo createProfileInfo = new CreateProfileInfo
            {
                Category = UserCategory.ADULT,
                ProfileLocale = currentLanguage.Locale,
                ProfileName = _createProfileViewModel.ProfileName,
                SetAsActive = true,
                VoiceId = currentVoice.Identifier,
            };

            // Owner must be a ProfileSettingsWindow; the create request goes through it before
            // this dialog closes.
            var parentWindow = Owner as ProfileSettingsWindow;
            parentWindow.InvokeCreateProfile(createProfileInfo);

            Close();

        }

        private void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The view is null until the constructor assigns it, so the null check skips the
            // refresh for any earlier selection change, such as the initial selection set in the
            // constructor.
            _itemsViewVoiceComboBox?.Refresh();
            // After the refresh, index 0 is the first voice matching the new language.
            VoiceComboBox.SelectedIndex = 0;
        }

        private void ProfileNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_filterRegexPattern))
            {

                string orginalText = ProfileNameTextBox.Text;
                // For example, "ab#c" becomes "abc", and a 30-character valid name is cut to its
                // first 24 characters.
                string filteredText = Regex.Replace(ProfileNameTextBox.Text, _filterRegexPattern, "");

                if (filteredText.Length > _stringMaxLength)
                {
                    filteredText = filteredText.Substring(0, _stringMaxLength);

                }

                if (orginalText.Length != filteredText.Length)
                {
                    // Moves the caret back by the number of removed characters, e.g. "ab#c" with
                    // the caret at 4 becomes "abc" with the caret at 3; setting Text raises this
                    // handler again, but the text then needs no change.
                    int selectionIndex = ProfileNameTextBox.SelectionStart - (orginalText.Length - filteredText.Length);

                    ProfileNameTextBox.Text = filteredText;
                    ProfileNameTextBox.SelectionStart = selectionIndex;
                }
            }    
        }
    }
}
