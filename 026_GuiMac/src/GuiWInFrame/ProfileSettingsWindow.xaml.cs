/*
 * Backs a settings window for profile, reading, word-prediction, alternative-rule, translation,
 * hotkey and startup settings, and reports each user change by raising an event instead of
 * applying it itself. Incoming state arrives through the public ...Changed methods, which store
 * the given config objects in fields and redraw toggles and lists from them. Click and selection
 * handlers then change those same config objects and raise the matching ...Updated event with
 * them. Alternative rules are flattened into three observable lists whose filtered views show the
 * sub-groups of the selected main group and the rules of the selected sub-group. Closing only
 * hides the window, so the same instance can be shown again.
 */
using GuiWInFrame.Profile;
using Microsoft.Win32;
using Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Resources;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using GuiWInFrame.ExtensionMethods;

namespace GuiWInFrame
{
    public partial class ProfileSettingsWindow : Window, IProfileGui
    {
        /// <summary>
        /// Current-user registry key whose values Windows runs at logon; GetAutoStartStatus and
        /// SetAutoStart open it under HKEY_CURRENT_USER.
        /// </summary>
        private readonly string _registryHive = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Set once in the constructor and written as the registry value's data when auto-start is
        /// switched on.
        /// </summary>
        private readonly string _autoStartExecuteablePath;

        /// <summary>
        /// Auto-start state read from the registry at construction. AutoStartToggle_MouseUp flips
        /// it after writing the registry, and the toggle image follows this flag rather than a
        /// fresh registry read.
        /// </summary>
        private bool _autoStartStatus;
        /// <summary>
        /// Name of the registry value; its mere presence under the Run key counts as auto-start
        /// being enabled.
        /// </summary>
        private readonly string _autoStartKey = "IntoWords";
        /// <summary>
        /// Mirrors _resourceManager.DoSearchGoogleImages and is re-read from it each time the
        /// window is activated.
        /// </summary>
        private bool _useGoogleImageSearchStatus;
        /// <summary>
        /// Local hotkey state that ShortcutsToggle_MouseUp flips; Window_Activated replaces it with
        /// the resource manager's current object.
        /// </summary>
        private HotkeysState hotkeysState = new HotkeysState();

        private readonly ToolbarWindow parentWindow;
        private readonly ILog log;
        private readonly WordPredictionWindow wordPredictionWindow;
        /// <summary>
        /// Shared switch images used by every toggle; both come from application resources, so
        /// these keys must exist when the window is constructed.
        /// </summary>
        private readonly ImageSource _onImage = Application.Current.FindResource("switch_onDrawingImage") as ImageSource;
        private readonly ImageSource _offImage = Application.Current.FindResource("switch_offDrawingImage") as ImageSource;
        /// <summary>
        /// Last read-tooltips state pushed in through ReadToolTipsChanged; the click handler asks
        /// for its opposite instead of changing it.
        /// </summary>
        private bool _readToolTips;
        /// <summary>
        /// Null until ReadingSpeedChanged runs, and SpeedSlider_ChangeDowork sends nothing while it
        /// is null.
        /// </summary>
        private Shared.ReadingSpeedConfig speedConfig;
        /// <summary>
        /// One-shot delay between hovering over a control and reading its text aloud; see
        /// Speech_MouseEnter and MouseLeave.
        /// </summary>
        private readonly Timer _timer;
        /// <summary>
        /// Text captured on the latest hover; the timer's Elapsed handler reads it, so a newer
        /// hover replaces what a pending timer will read.
        /// </summary>
        private string _textToRead;

        /// <summary>
        /// The three collections hold every main group, sub-group and rule at once; the
        /// CollectionView fields wrap them with filters that decide what is shown, and they must be
        /// refreshed after the selection ids change.
        /// </summary>
        private CollectionViewSource mainGroupView = new CollectionViewSource();
        private ObservableCollection<RulesMainGroupViewModel> mainGroupRules = new ObservableCollection<RulesMainGroupViewModel>();
        private CollectionView maingroupRulesCollectionView;

        private CollectionViewSource subGroupView = new CollectionViewSource();
        private ObservableCollection<RulesSubGroupViewModel> subGroupRules = new ObservableCollection<RulesSubGroupViewModel>();
        private CollectionView subgroupRulesCollectionView;

        private CollectionViewSource rulesView = new CollectionViewSource();
        private ObservableCollection<RulesViewModel> rules = new ObservableCollection<RulesViewModel>();
        private CollectionView ruleRulesCollectionView;

        /// <summary>
        /// Config objects are replaced whole by the ...Changed methods and then changed in place by
        /// the click handlers, which pass the same instance with each Updated event.
        /// </summary>
        private WordPredictionConfig wordPredictionConfig = new WordPredictionConfig();
        private ReaderConfig readerConfig = new ReaderConfig();
        private TranslationConfig translationConfig = new TranslationConfig();
        /// <summary>
        /// A plain List is used as the profile combo box source; because it raises no change
        /// notifications, ProfileListChanged refreshes profileCollectionView after refilling it.
        /// </summary>
        private List<ProfileListViewModel> currentProfiles = new List<ProfileListViewModel>();
        private CollectionView profileCollectionView;
        private List<AlternativeRule> alternativeRules = new List<AlternativeRule>();
        /// <summary>
        /// Id of the active profile as last reported by ProfileChanged; Guid.Empty until then, and
        /// it is the id that rename and delete act on.
        /// </summary>
        private Guid currentProfileId = Guid.Empty;
        private string currentProfileName = "";
        private List<IVoice> _voices = new List<IVoice>();

        /// <summary>
        /// True between the slider's DragStarted and DragCompleted; while set, value changes only
        /// update the text box and the speed is sent once when the drag ends.
        /// </summary>
        private bool DragStarted = false;
        /// <summary>
        /// Id of the main group whose sub-groups are shown; -1 matches no group, so the sub-group
        /// and rule lists start empty.
        /// </summary>
        private int mainRuleSelectedId = -1;
        /// <summary>
        /// Source sub-group id, not the internal one, whose rules are shown together with
        /// mainRuleSelectedId; reset to -1 whenever another main group is chosen.
        /// </summary>
        private int subgroupRuleSelectedId = -1;

        private TermsListWindow termsListWindow;
        private readonly IResourceManager _resourceManager;
        private readonly List<IVoice> _availableVoices;
        private readonly IVoiceProvider _voiceProvider;

        /// <summary>
        /// Outbound notifications: handlers in this class raise them with the updated config or the
        /// chosen profile id and leave storing and applying the change to the subscribers.
        /// </summary>
        public event EventHandler<WordPredictionConfig> PredictionConfigUpdated;
        public event EventHandler<ReaderConfig> ReaderConfigUpdated;
        public event EventHandler<ReadingSpeedConfig> ReadingSpeedUpdated;
        public event EventHandler<AlternativeRulesConfig> AlternativeRulesUpdated;
        public event EventHandler<List<AlternativeRulesUser>> AlternativeRulesUserUpdated;
        public event EventHandler TextChanged;
        public event EventHandler<ActivatedTermsList> ActivatedTermsListChanged;
        public event EventHandler<ActivatedMyTermsList> ActivatedMyTermsListChanged;
        public event EventHandler<bool> ShouldShowTermsList;
        public event EventHandler<Guid> ResetProfile;
        public event EventHandler RestoreAllProfiles;
        public event EventHandler<SimpleReadRequest> GuiTextRequest;
        public event EventHandler<HotkeysState> HotKeysStateUpdated;
        public event EventHandler<TranslationConfig> TranslationConfigUpdated;
        public event EventHandler<CreateProfileInfo> CreateProfile;
        public event EventHandler<(Guid, string)> RenameProfile;
        public event EventHandler<Guid> DeleteProfile;
        public event EventHandler<Guid> ChangeProfile;
        public event EventHandler<OCRConfig> OcrConfigUpdated;
        public event EventHandler SaveCurrentProfile;
        public event EventHandler<bool> ReadToolTipsUpdated;
        public event EventHandler<bool> ImageSearchStateChanged;
        public event EventHandler<string> ReadTooltipsText;
        

        public ProfileSettingsWindow(ToolbarWindow parentWindow, TermsListWindow termsListWindow, ILog log, WordPredictionWindow wordPredictionWindow, IResourceManager resourceManager)
        {

            this.parentWindow = parentWindow;
            this.termsListWindow = termsListWindow;
            this.log = log;
            this.wordPredictionWindow = wordPredictionWindow;
            // Element 0 of the command-line arguments is the program itself; it is kept as the
            // command that auto-start registers.
            _autoStartExecuteablePath = Environment.GetCommandLineArgs()[0];
            // The registry is read once here; the auto-start toggle image set further down depends
            // on this value.
            _autoStartStatus = GetAutoStartStatus();
            _useGoogleImageSearchStatus = resourceManager.DoSearchGoogleImages;

            // AutoReset false makes the timer fire once, 1000 ms after each Start, rather than
            // repeatedly.
            _timer = new Timer
            {
                AutoReset = false,
                Enabled = false,
                Interval = 1000 //Timeout 1sec
            };
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so ReadTooltipsText
            // subscribers are called off the UI thread.
            _timer.Elapsed += ReadTimer_Elapsed;
            // The named controls used below exist only after InitializeComponent, so every control
            // access follows this call.
            InitializeComponent();
            // The voice provider is taken from the running App instance, so the window can only be
            // built inside that application.
            _voiceProvider = ((App)Application.Current).voiceProvider;
            _availableVoices = _voiceProvider.GetAllAvailableVoices();

            AutoStartToggle.Source = _autoStartStatus ? _onImage : _offImage;
            GoogleImageSearchToggle.Source = _useGoogleImageSearchStatus ? _onImage : _offImage;

            // Each list control is bound to its collection first; the default views fetched next
            // are the ones the controls display, so setting Filter on them filters what the user
            // sees.
            RulesMainGroupListView.ItemsSource = mainGroupRules;
            RulesSubGroupListView.ItemsSource = subGroupRules;
            RulesListView.ItemsSource = rules;

            maingroupRulesCollectionView = (CollectionView)CollectionViewSource.GetDefaultView(RulesMainGroupListView.ItemsSource);
            // Main groups are always shown; only the sub-group and rule views depend on the
            // current selection.
            maingroupRulesCollectionView.Filter = MaingroupRulesFilter;
            subgroupRulesCollectionView = (CollectionView)CollectionViewSource.GetDefaultView(RulesSubGroupListView.ItemsSource);
            subgroupRulesCollectionView.Filter = SubgroupRulesFilter;
            ruleRulesCollectionView = (CollectionView)CollectionViewSource.GetDefaultView(RulesListView.ItemsSource);
            ruleRulesCollectionView.Filter = RulesFilter;

            // Initial ranges before any config arrives are 2 to 99 for longest and 1 to 99 for
            // shortest; UpdateLimits narrows them once real limits are known.
            PopulateLongestWordComboBox(2, 99);
            PopulateShortestWordComboBox(1, 99);
            // Fills the alternative-suggestion choices with 1 through 10.
            for (int i = 1; i < 11; i++)
            {
                CharsBeforeAlternativeComboBox.Items.Add(i);
            }

            _resourceManager = resourceManager;
            // In the offline client the translations section is both hidden and disabled.
            if (_resourceManager.GetClientType() == ClientType.Offline)
            {
                TranslationsDockPanel.Visibility = Visibility.Collapsed;
                TranslationsDockPanel.IsEnabled = false;
            }

            //Profiles
            ProfileNameComboBox.ItemsSource = currentProfiles;
            // The default view is kept so ProfileListChanged can refresh it after changing the
            // list.
            profileCollectionView = (CollectionView)CollectionViewSource.GetDefaultView(ProfileNameComboBox.ItemsSource);

            //AutoStart
            if (_resourceManager.GetClientType() == ClientType.WinFrame)
            {
                AutoStartDockPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Filter for the main-group view; it accepts every item.
        /// </summary>
        private bool MaingroupRulesFilter(object item)
        {
            return true;
        }

        /// <summary>
        /// Shows only sub-groups of the selected main group; while mainRuleSelectedId is -1 nothing
        /// passes.
        /// </summary>
        private bool SubgroupRulesFilter(object item)
        {
            return (((RulesSubGroupViewModel)item).MainGroupId == mainRuleSelectedId); 
        }

        /// <summary>
        /// A rule passes only when both its source sub-group id and its main-group id match the
        /// selection; the main-group check keeps out rules of a same-numbered sub-group in another
        /// main group.
        /// </summary>
        private bool RulesFilter(object item)
        {
            var itemVM = ((RulesViewModel)item);
            return (itemVM.SubgroupId == subgroupRuleSelectedId && itemVM.MainGroupId == mainRuleSelectedId);
        }
        
        /// <summary>
        /// Runs on a timer thread once the hover delay has passed and forwards whatever text the
        /// last hover stored.
        /// </summary>
        private void ReadTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ReadTooltipsText?.Invoke(this, _textToRead);
        }

        /// <summary>
        /// Keeps the two limit lists consistent: shortest offers 1 up to the current longest, and
        /// longest offers the current shortest up to 99. Example: shortest 3 and longest 10 give a
        /// shortest list of 1 to 10 and a longest list of 3 to 99.
        /// </summary>
        private void UpdateLimits()
        {
            PopulateShortestWordComboBox(1, wordPredictionConfig.LongestWord);
            PopulateLongestWordComboBox(wordPredictionConfig.ShortestWord, 99);
        }

        /// <summary>
        /// Rebuilds the longest-word choices from minValue to maxValue inclusive and reselects the
        /// configured value; the handler is detached meanwhile so clearing and reselecting are not
        /// taken as a user change.
        /// </summary>
        private void PopulateLongestWordComboBox(int minValue, int maxValue)
        {
            LimitLongestWordComboBox.SelectionChanged -= LimitLongestWordComboBox_SelectionChanged;
            LimitLongestWordComboBox.Items.Clear();
            for (int i = minValue; i <= maxValue; i++)
            {
                LimitLongestWordComboBox.Items.Add(i);
            }
            LimitLongestWordComboBox.SelectedItem = wordPredictionConfig.LongestWord;
            LimitLongestWordComboBox.SelectedItem = wordPredictionConfig.LongestWord;
            LimitLongestWordComboBox.SelectionChanged += LimitLongestWordComboBox_SelectionChanged;
        }

        /// <summary>
        /// Same pattern for the shortest-word choices; the items are boxed ints, so the selection
        /// handler can cast SelectedItem back to int.
        /// </summary>
        private void PopulateShortestWordComboBox(int minValue, int maxValue)
        {
            LimitShortestWordComboBox.SelectionChanged -= LimitShortestWordComboBox_SelectionChanged;
            LimitShortestWordComboBox.Items.Clear();
            for (int i = minValue; i <= maxValue; i++)
            {
                LimitShortestWordComboBox.Items.Add(i);
            }
            LimitShortestWordComboBox.SelectedItem = wordPredictionConfig.ShortestWord;
            LimitShortestWordComboBox.SelectionChanged += LimitShortestWordComboBox_SelectionChanged;
        }

        /// <summary>
        /// Rebuilds the four vocabulary entries; their order maps SelectedIndex to
        /// DictionaryNumber, with index 0 being dictionary 1. Only the first entry depends on the
        /// dictionary language.
        /// </summary>
        private void PopulateVocabularyComboBox()
        {
            VocabularyComboBox.SelectionChanged -= VocabularyComboBox_SelectionChanged;
            VocabularyComboBox.Items.Clear();

            // For dictionary language "da" the first entry is the MainDictJunior text instead of
            // MainDict1.
            if (wordPredictionConfig.DictionaryLanguage == "da")
            {
                VocabularyComboBox.Items.Add(GuiWInFrame.Properties.Resource.MainDictJunior);
            }
            else
            {
                VocabularyComboBox.Items.Add(GuiWInFrame.Properties.Resource.MainDict1);
            }           
            VocabularyComboBox.Items.Add(GuiWInFrame.Properties.Resource.MainDict2);
            VocabularyComboBox.Items.Add(GuiWInFrame.Properties.Resource.MainDict3);
            VocabularyComboBox.Items.Add(GuiWInFrame.Properties.Resource.MainDict4);
            VocabularyComboBox.SelectionChanged += VocabularyComboBox_SelectionChanged;
        }

        /// <summary>
        /// Inbound read-tooltips state; updates the flag and the switch image that
        /// ReadTooltips_MouseUp relies on.
        /// </summary>
        public void ReadToolTipsChanged(object sender, bool readToolTips)
        {
            _readToolTips = readToolTips;
            ReadToolTipsToggle.Source = _readToolTips ? _onImage : _offImage;
        }

        /// <summary>
        /// Rebuilds the three rule lists from the main group, sub-group and rule tree; a null list
        /// leaves all three empty.
        /// </summary>
        public void AlternativeRulesChanged(object sender, List<AlternativeRule> alternativeRules)
        {
            log.LogDebug(GetType(), "called");

            mainGroupRules.Clear();
            subGroupRules.Clear();
            rules.Clear();
            // Both counters run across the whole tree, not per group. Example: main group A with
            // sub-groups 1 and 2 and main group B with sub-group 1 get internal sub-group ids 1, 2
            // and 3, so the internal id separates sub-groups that share a source id.
            var subgroupInternalCounter = 1;
            var internalRuleId = 1;
            if (alternativeRules != null)
            {
                foreach (var group in alternativeRules)
                {
                    var mainGroupRule = new RulesMainGroupViewModel();
                    mainGroupRule.Id = group.Group;
                    mainGroupRule.Rulename = group.Name;
                    mainGroupRule.Enabled = group.Enabled;
                    mainGroupRule.DefaultEnabled = group.DefaultEnabled;
                    mainGroupRule.Open = false;
                    mainGroupRules.Add(mainGroupRule);
                    foreach (var subgroup in group.children)
                    {
                        var subGroupRule = new RulesSubGroupViewModel();
                        subGroupRule.MainGroupId = group.Group;
                        subGroupRule.Id = subgroup.Subgroup;
                        subGroupRule.Rulename = subgroup.Name;
                        subGroupRule.Enabled = subgroup.Enabled;
                        subGroupRule.DefaultEnabled = subgroup.DefaultEnabled;
                        subGroupRule.Open = false;
                        // A sub-group's ParentEnabled copies its main group's Enabled, and rules
                        // copy the sub-group's ParentEnabled, so at this point a rule's parent
                        // flag reflects only the main group, not the sub-group's own Enabled.
                        subGroupRule.ParentEnabled = mainGroupRule.Enabled;
                        subGroupRule.InternalSubgroupId = subgroupInternalCounter;
                        subGroupRules.Add(subGroupRule);
                        foreach (var rule in subgroup.children)
                        {
                            var rulesViewModel = new RulesViewModel();
                            rulesViewModel.SubgroupId = subgroup.Subgroup;
                            rulesViewModel.MainGroupId = group.Group;
                            rulesViewModel.Id = rule.Rule;
                            rulesViewModel.Rulename = rule.GetName();
                            rulesViewModel.Enabled = rule.Enabled;
                            rulesViewModel.DefaultEnabled = rule.DefaultEnabled;
                            rulesViewModel.FromStart = rule.FromStart;
                            rulesViewModel.Written = rule.Written;
                            rulesViewModel.Alternative = rule.Alternative;
                            rulesViewModel.ParentEnabled = subGroupRule.ParentEnabled;
                            rulesViewModel.InternalSubgroupId = subgroupInternalCounter;
                            // Internal rule ids run 1, 2, 3 and on in tree order across all
                            // groups.
                            rulesViewModel.InternalRuleId = internalRuleId++;
                            rules.Add(rulesViewModel);
                        }
                        subgroupInternalCounter++;
                    }
                }
            }
            // Views are refreshed so the filters re-check the new items against the current
            // selection ids, which are not reset here.
            maingroupRulesCollectionView?.Refresh();
            subgroupRulesCollectionView?.Refresh();
            ruleRulesCollectionView?.Refresh();
        }

        public void AlternativeRulesUserChanged(object sender, List<AlternativeRulesUser> alternativeRules)
        {
        }

        /// <summary>
        /// Replaces the profile list and maps each icon name to an application resource: icon "a-b"
        /// looks up "a_bDrawingImage". FindResource throws when the key does not exist.
        /// </summary>
        public void ProfileListChanged(object sender, List<(Guid id, string name, string icon)> profiles)
        {
            currentProfiles.Clear();
            foreach (var profile in profiles)
            {
                var newProfile = new ProfileListViewModel()
                {
                    Name = profile.name,
                    Id = profile.id,
                    Image = Application.Current.FindResource((profile.icon.Replace('-', '_') + "DrawingImage")) as ImageSource
                };
                currentProfiles.Add(newProfile);
            }
            // Detached so that reselecting currentProfileId after the refresh is not reported as
            // the user switching profile.
            ProfileNameComboBox.SelectionChanged -= ProfileNameComboBox_SelectionChanged;
            profileCollectionView?.Refresh();
            ProfileNameComboBox.SelectedValue = currentProfileId;
            ProfileNameComboBox.SelectionChanged += ProfileNameComboBox_SelectionChanged;
        }

        /// <summary>
        /// Loads the voices for the profile's language and reselects the voice from the current
        /// reader config; the handler is detached so this raises no ReaderConfigUpdated.
        /// </summary>
        public void ProfileLanguageChanged(object sender, string profileLanguage)
        {
            var voiceProvider = ((App)Application.Current).voiceProvider;
            _voices = voiceProvider.AvailableVoices(profileLanguage);
            VoiceNameComboBox.SelectionChanged -= VoiceNameComboBox_SelectionChanged;
            VoiceNameComboBox.ItemsSource = _voices;
            // Voices are shown by their Name property.
            VoiceNameComboBox.DisplayMemberPath = "Name";
            VoiceNameComboBox.SelectedItem = readerConfig.Voice;
            VoiceNameComboBox.SelectionChanged += VoiceNameComboBox_SelectionChanged;
        }

        public void ProfileUpdated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Adopts a new reader config, with null keeping the current one, then redraws the reading
        /// toggles and panels.
        /// </summary>
        public void ReaderConfigChanged(object sender, ReaderConfig config)
        {
            if (config != null)
            {
                readerConfig = config;
            }

            // Writing word and sentence settings are kept equal to the reading ones; if the
            // incoming config differs, it is corrected here and sent back with ReaderConfigUpdated
            // before the menu is drawn.
            if (readerConfig.Writing.Sentence != readerConfig.Reading.Sentence ||
                readerConfig.Writing.Word != readerConfig.Reading.Word)
            {
                readerConfig.Writing.Sentence = readerConfig.Reading.Sentence;
                readerConfig.Writing.Word = readerConfig.Reading.Word;
                ReaderConfigUpdated?.Invoke(this, readerConfig);
            }



            UpdateReadingMenu();
            // Both panels are shown first and hidden again only for the online system voice
            // provider when the selected voice lacks letter-sound or mathematics support; with any
            // other provider they stay visible.
            ReadLetterSoundPanel.Visibility = Visibility.Visible;
            ReadMathPanel.Visibility = Visibility.Visible;
            if (_voiceProvider is ReaderOnline.SystemVoiceProviderOnline && !_voiceProvider.SupportLetterSound(readerConfig.Voice.Identifier))
            {
                ReadLetterSoundPanel.Visibility = Visibility.Collapsed;
            }

            if (_voiceProvider is ReaderOnline.SystemVoiceProviderOnline && !_voiceProvider.SupportMathematics(readerConfig.Voice.Identifier))
            {
                ReadMathPanel.Visibility = Visibility.Collapsed;
            }

            // Reselects the voice; VoiceNameComboBox_SelectionChanged ignores it when the
            // identifier matches the config, so this is not sent back.
            VoiceNameComboBox.SelectedItem = readerConfig.Voice;

        }

        /// <summary>
        /// Stores the speed and moves the slider and text box to it; the null check skips the
        /// controls if they do not exist yet.
        /// </summary>
        public void ReadingSpeedChanged(object sender, ReadingSpeedConfig speed)
        {
            speedConfig = speed;
            if (SpeedSlider != null)
            {
                var sliderValue = SpeedValueConverter.ConvertToSliderValue(speedConfig.ReadingSpeed);
                // Setting the slider raises SpeedSlider_ValueChanged, but SpeedSlider_ChangeDowork
                // sends nothing when the converted value equals the stored speed.
                SpeedSlider.Value = sliderValue;
                SpeedTextBox.Text = speedConfig.ReadingSpeed.ToString();
            }
        }

        public void Start()
        {
        }

        public void TermsConfigChanged(object sender, ActiveTermsListConfig config)
        {
        }

        public void MyTermsConfigChanged(object sender, ActiveMyTermsListConfig config)
        {
        }

        /// <summary>
        /// Takes a new prediction config and redraws every prediction control from it. The previous
        /// dictionary language is read before the field is replaced, so a language change can be
        /// detected.
        /// </summary>
        public void WordPredictionConfigChanged(object sender, WordPredictionConfig wpConfig)
        {
            var oldDictionaryLanguage = wordPredictionConfig.DictionaryLanguage;
            wordPredictionConfig = wpConfig;

            var _onImage = Application.Current.FindResource("switch_onDrawingImage") as ImageSource;
            var _offImage = Application.Current.FindResource("switch_offDrawingImage") as ImageSource;

            // The images reflect the incoming config; the click handlers that flip these flags
            // leave the images alone until a config comes back through this method.
            ReadSuggestionsToggle.Source = wpConfig.ReadFromWordList ? _onImage : _offImage;
            ReadOnInsertToggle.Source = wpConfig.ReadOnInsert ? _onImage : _offImage;
            SuggestNextWordToggle.Source = wpConfig.PredictNextWord ? _onImage : _offImage;
            SuggestAlternativeToggle.Source = wpConfig.SpellingAid ? _onImage : _offImage;

            // Only these two radio buttons are set here, so a config without dictation mode always
            // shows the Normal option.
            if (wpConfig.DictationMode)
            {
                DictationRadioButton.IsChecked = true;
            }
            else
            {
                NormalRadioButton.IsChecked = true;
            }

            LimitLongestWordComboBox.SelectedItem = wpConfig.LongestWord;
            LimitShortestWordComboBox.SelectedItem = wpConfig.ShortestWord;
            CharsBeforeAlternativeComboBox.SelectedItem = wpConfig.AlternativeNumberOfChars;

            // Re-ranges both limit lists around the new shortest and longest values, which also
            // reselects them.
            UpdateLimits();

            // The vocabulary list is rebuilt only when the language changed, since only its first
            // entry depends on language.
            if (oldDictionaryLanguage != wpConfig.DictionaryLanguage)
            {
                PopulateVocabularyComboBox();
            }

            // DictionaryNumber is 1-based and SelectedIndex 0-based, so dictionary 3 selects index
            // 2; the index is set only when it differs.
            if (VocabularyComboBox.SelectedIndex + 1 != wpConfig.DictionaryNumber)
            {
                VocabularyComboBox.SelectedIndex = wpConfig.DictionaryNumber - 1;
            }
        }

        /// <summary>
        /// Keeps the translation config for the toggle handler and redraws its switch.
        /// </summary>
        public void TranslationConfigChanged(object sender, TranslationConfig translationConfig)
        {
            this.translationConfig = translationConfig;
            var onImage = Application.Current.FindResource("switch_onDrawingImage") as ImageSource;
            var offImage = Application.Current.FindResource("switch_offDrawingImage") as ImageSource;
            TranslationsToggle.Source = translationConfig.TranslationsEnabled ? onImage : offImage;
        }
        #region ControlEvents

        /// <summary>
        /// Each prediction toggle flips one flag on the shared config and sends the whole config;
        /// the image changes only when WordPredictionConfigChanged redraws it.
        /// </summary>
        private void ReadSuggestionsToggle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            wordPredictionConfig.ReadFromWordList = !wordPredictionConfig.ReadFromWordList;
            PredictionConfigUpdated?.Invoke(this, wordPredictionConfig);
        }

        private void ReadOnInsertToggle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            wordPredictionConfig.ReadOnInsert = !wordPredictionConfig.ReadOnInsert;
            PredictionConfigUpdated?.Invoke(this, wordPredictionConfig);
        }

        /// <summary>
        /// Letter name and letter sound share one writing LetterMode: switching name on sets Name,
        /// and switching it off sets None even if sound was the active mode.
        /// </summary>
        private void ReadLetterName_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var readLetterName = !readerConfig.Reading.LetterName;
            readerConfig.Reading.SetLetterName(readLetterName);

            readerConfig.Writing.LetterMode = readLetterName ? LetterMode.Name : LetterMode.None;
            ReaderConfigUpdated?.Invoke(this, readerConfig);
        }

        /// <summary>
        /// Mirrors ReadLetterName_MouseUp for letter sound; the letter toggle clicked last decides
        /// LetterMode.
        /// </summary>
        private void ReadLetterSound_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var readLetterSound = !readerConfig.Reading.LetterSound;
            readerConfig.Reading.SetLetterSound(readLetterSound);
            readerConfig.Writing.LetterMode = readLetterSound ? LetterMode.Sound : LetterMode.None;
            ReaderConfigUpdated?.Invoke(this, readerConfig);
        }

        /// <summary>
        /// Writing.Word follows Reading.Word, keeping the rule that ReaderConfigChanged enforces.
        /// </summary>
        private void ReadWord_MouseUp(object sender, MouseButtonEventArgs e)
        {
            readerConfig.Reading.Word = !readerConfig.Reading.Word;
            readerConfig.Writing.Word = readerConfig.Reading.Word;
            ReaderConfigUpdated?.Invoke(this, readerConfig);
        }

        /// <summary>
        /// Writing.Sentence follows Reading.Sentence in the same way.
        /// </summary>
        private void ReadSentence_MouseUp(object sender, MouseButtonEventArgs e)
        {
            readerConfig.Reading.Sentence = !readerConfig.Reading.Sentence;
            readerConfig.Writing.Sentence = readerConfig.Reading.Sentence;
            ReaderConfigUpdated?.Invoke(this, readerConfig);
        }

        /// <summary>
        /// Only the reading flag changes; there is no writing counterpart for it.
        /// </summary>
        private void ReadContinuously_MouseUp(object sender, MouseButtonEventArgs e)
        {
            readerConfig.Reading.Forward = !readerConfig.Reading.Forward;
            ReaderConfigUpdated?.Invoke(this, readerConfig);
        }

        private void ReadMath_MouseUp(object sender, MouseButtonEventArgs e)
        {
            readerConfig.ReadMathematics = !readerConfig.ReadMathematics;
            ReaderConfigUpdated?.Invoke(this, readerConfig);
        }
        /// <summary>
        /// Switching word highlighting off calls SetNone rather than clearing only the word flag;
        /// switching it on goes through SetWord.
        /// </summary>
        private void UseHighLight_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (readerConfig.Highlight.Word)
            {
                readerConfig.Highlight.SetNone();
            }
            else
            {
                readerConfig.Highlight.SetWord();
            }

            ReaderConfigUpdated?.Invoke(this, readerConfig);
        }

        /// <summary>
        /// Sentence highlighting follows the same pattern with SetSentence.
        /// </summary>
        private void UseHighlightSentence_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (readerConfig.Highlight.Sentence)
            {
                readerConfig.Highlight.SetNone();
            }
            else
            {
                readerConfig.Highlight.SetSentence();
            }

            ReaderConfigUpdated?.Invoke(this, readerConfig);
        }

        /// <summary>
        /// Redraws the reading toggles from readerConfig. The letter toggles can be on only while
        /// Writing.Letter is set, and then at most one of them, chosen by LetterMode.
        /// </summary>
        private void UpdateReadingMenu()
        {
            if (readerConfig.Writing.Letter)
            {
                switch (readerConfig.Writing.LetterMode)
                {
                    case LetterMode.None:
                        ReadLetterNameToggle.Source = _offImage;
                        ReadLetterSoundToggle.Source = _offImage;
                        break;
                    case LetterMode.Sound:
                        ReadLetterNameToggle.Source = _offImage;
                        ReadLetterSoundToggle.Source = _onImage;
                        break;
                    case LetterMode.Name:
                        ReadLetterNameToggle.Source = _onImage;
                        ReadLetterSoundToggle.Source = _offImage;
                        break;
                }
            }
            else
            {
                ReadLetterNameToggle.Source = _offImage;
                ReadLetterSoundToggle.Source = _offImage;
            }

            ReadWordToggle.Source = readerConfig.Reading.Word ? _onImage : _offImage;
            ReadSentenceToggle.Source = readerConfig.Reading.Sentence ? _onImage : _offImage;
            ReadForwardToggle.Source = readerConfig.Reading.Forward ? _onImage : _offImage;
            HighlightToggle.Source = readerConfig.Highlight.Word ? _onImage : _offImage;
            HighlightSentenceToggle.Source = readerConfig.Highlight.Sentence ? _onImage : _offImage;
            ReadMathToggle.Source = readerConfig.ReadMathematics ? _onImage : _offImage;
        }

        /// <summary>
        /// Closing is cancelled and the window hidden instead, so this instance can be shown again;
        /// a prediction window left in test mode is hidden along with it.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            if (wordPredictionWindow.TestMode)
            {
                wordPredictionWindow.Hide();
            }
            // The current profile is saved only if the window was visible when closing was
            // requested.
            if (IsVisible)
            {
                SaveCurrentProfile?.Invoke(this, EventArgs.Empty);
            }

            // The parent is told before the window hides.
            parentWindow.ProfileSettingsAboutToClose();
            Hide();
        }

        /// <summary>
        /// The text box follows every slider move, but the speed itself is sent here only when no
        /// drag is in progress, so a drag sends one value at its end instead of one per step. The
        /// null check skips the text box if it does not exist yet.
        /// </summary>
        private void SpeedSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double readingSpeed = SpeedValueConverter.ConvertFromSliderValue(e.NewValue);
            if (SpeedTextBox != null)
            {
                SpeedTextBox.Text = readingSpeed.ToString();
            }
            if (!DragStarted)
            {
                SpeedSlider_ChangeDowork(readingSpeed);
            }
        }

        private void SpeedSlider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            DragStarted = true;
        }

        /// <summary>
        /// Sends the final value of a drag, then clears the flag.
        /// </summary>
        private void SpeedSlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            var slider = (Slider)sender;
            var readingSpeed = SpeedValueConverter.ConvertFromSliderValue(slider.Value);
            SpeedSlider_ChangeDowork(readingSpeed);
            DragStarted = false;
        }

        /// <summary>
        /// Sends only once a speed config has arrived and only when the value differs from the
        /// stored speed.
        /// </summary>
        private void SpeedSlider_ChangeDowork(double value)
        {
            if (speedConfig != null && speedConfig.ReadingSpeed != value)
            {
                parentWindow.SendReadingSpeed(value);
            }
        }

        /// <summary>
        /// TryParse is given the bounds 0.25 and 4.0; only on success is the slider moved and the
        /// speed sent, and otherwise the typed text stays as it is.
        /// </summary>
        private void SpeedTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (SpeedTextBox.Text.TryParse(0.25, 4.0, out double speed))
            {
                SpeedSlider.Value = SpeedValueConverter.ConvertToSliderValue(speed);
                parentWindow.SendReadingSpeed(speed);
            }
        }

        /// <summary>
        /// Selects all text when the box loses mouse capture, so after clicking into it the current
        /// speed can be typed over at once.
        /// </summary>
        private void SpeedTextBox_LostMouseCapture(object sender, MouseEventArgs e)
        {
            SpeedTextBox.SelectAll();
        }

        /// <summary>
        /// Runs for main-group, sub-group and rule checkboxes alike. It rebuilds the full list of
        /// user overrides, one entry per item whose Enabled differs from DefaultEnabled, opens the
        /// clicked group, updates parent flags and sends the list with AlternativeRulesUserUpdated.
        /// The checkbox Name tells the kinds apart, and its Tag must hold a boxed int.
        /// </summary>
        private void RuleCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            var alternativeRulesUserList = new List<AlternativeRulesUser>();

            if (sender is CheckBox cb)
            {
                foreach (RulesMainGroupViewModel mgngvm in mainGroupRules)
                {

                    // Main-group overrides carry an empty Subgroup and Rule and RuleIdx 0.
                    if (mgngvm.DefaultEnabled != mgngvm.Enabled)
                    {
                        var altVm = new AlternativeRulesUser()
                        {
                            DictLang = wordPredictionConfig.DictionaryLanguage,
                            UserLang = wordPredictionConfig.UserLanguage,
                            Group = mgngvm.Id.ToString(),
                            Subgroup = "",
                            RuleIdx = 0,
                            Enabled = mgngvm.Enabled,
                            Rule = "",
                        };
                        alternativeRulesUserList.Add(altVm);
                    }
                    mgngvm.Open = false;
                    // A main-group checkbox carries the main group's Id in Tag; clicking it opens
                    // and selects that group.
                    if ((cb.Name == "MainRuleCheckbox") && ((int)cb.Tag == mgngvm.Id))
                    {
                        mgngvm.Open = true;
                        mainRuleSelectedId = (int)cb.Tag;
                    }
                    foreach (RulesSubGroupViewModel sgngvm in subGroupRules)
                    {

                        if (sgngvm.DefaultEnabled != sgngvm.Enabled)
                        {
                            // A sub-group override is added only under its own main group, which
                            // also keeps it from being added once per main group, and only while
                            // that main group is enabled.
                            if (sgngvm.MainGroupId == mgngvm.Id && mgngvm.Enabled)
                            {
                                var altVm = new AlternativeRulesUser()
                                {
                                    DictLang = wordPredictionConfig.DictionaryLanguage,
                                    UserLang = wordPredictionConfig.UserLanguage,
                                    Group = sgngvm.MainGroupId.ToString(),
                                    Subgroup = sgngvm.Id.ToString(),
                                    RuleIdx = 0,
                                    Enabled = sgngvm.Enabled,
                                    Rule = "",
                                };
                                alternativeRulesUserList.Add(altVm);
                            }
                        }
                        sgngvm.Open = false;
                        // A sub-group checkbox carries the internal sub-group id in Tag, while the
                        // selection stores the source Id, which is what RulesFilter compares.
                        if ((cb.Name == "GroupCheckbox") && ((int)cb.Tag == sgngvm.InternalSubgroupId))
                        {
                            sgngvm.Open = true;
                            subgroupRuleSelectedId = sgngvm.Id;
                            subgroupRulesCollectionView?.Refresh();
                            ruleRulesCollectionView?.Refresh();
                        }

                        foreach (RulesViewModel rvm in rules)
                        {

                            if (rvm.DefaultEnabled != rvm.Enabled)
                            {
                                // A rule override needs its sub-group and main group enabled;
                                // matching both the internal sub-group id and the main-group id
                                // adds each rule at most once despite the nested loops.
                                if (rvm.InternalSubgroupId == sgngvm.InternalSubgroupId && rvm.MainGroupId == mgngvm.Id && mgngvm.Enabled && sgngvm.Enabled)
                                {
                                    var altVm = new AlternativeRulesUser()
                                    {
                                        DictLang = wordPredictionConfig.DictionaryLanguage,
                                        UserLang = wordPredictionConfig.UserLanguage,
                                        Group = rvm.MainGroupId.ToString(),
                                        Subgroup = rvm.SubgroupId.ToString(),
                                        RuleIdx = rvm.Id,
                                        Enabled = rvm.Enabled,
                                        Rule = rvm.Id.ToString(),
                                    };
                                    alternativeRulesUserList.Add(altVm);
                                }
                            }
                        }
                    }
                }
                // Passes a main-group check down to its sub-groups and, through each of them, to
                // their rules. Example: unchecking main group 4 sets ParentEnabled false on every
                // sub-group with MainGroupId 4 and on their rules.
                if (cb.Name == "MainRuleCheckbox")
                {
                    var maingroupId = (int)cb.Tag;
                    foreach (RulesSubGroupViewModel sgngvm in subGroupRules)
                    {
                        if (sgngvm.MainGroupId == maingroupId)
                        {
                            sgngvm.ParentEnabled = cb.IsChecked == true;
                        }

                        foreach (RulesViewModel rvm in rules)
                        {
                            if (rvm.MainGroupId == maingroupId && rvm.InternalSubgroupId == sgngvm.InternalSubgroupId)
                            {
                                rvm.ParentEnabled = sgngvm.ParentEnabled;
                            }
                        }
                    }
                }

                // A sub-group check sets ParentEnabled only on its own rules, matched by internal
                // id.
                if (cb.Name == "GroupCheckbox")
                {
                    var subGroupId = (int)cb.Tag;
                    foreach (RulesViewModel rvm in rules)
                    {
                        if (rvm.InternalSubgroupId == subGroupId)
                        {
                            rvm.ParentEnabled = cb.IsChecked == true;
                        }
                    }
                }

                // Views are refreshed so Open, ParentEnabled and filter changes appear; the
                // override list is sent last.
                maingroupRulesCollectionView?.Refresh();
                subgroupRulesCollectionView?.Refresh();
                ruleRulesCollectionView?.Refresh();
                AlternativeRulesUserUpdated?.Invoke(this, alternativeRulesUserList);
            }
        }

        /// <summary>
        /// Selecting a main group, by its image or its label, opens only that group, clears the
        /// sub-group selection so no rules are shown, and closes every sub-group. Both branches do
        /// the same with the Tag as main-group Id.
        /// </summary>
        private void MainGroupSelector_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is Image txt)
            {
                mainRuleSelectedId = (int)txt.Tag;
                subgroupRuleSelectedId = -1;
                foreach (var mtsvm in mainGroupRules)
                {
                    mtsvm.Open = false;
                    if (mtsvm.Id == mainRuleSelectedId)
                    {
                        mtsvm.Open = true;
                    }
                }
                foreach (RulesSubGroupViewModel sgngvm in subGroupRules)
                {
                    sgngvm.Open = false;
                }
                maingroupRulesCollectionView?.Refresh();
                subgroupRulesCollectionView?.Refresh();
                ruleRulesCollectionView?.Refresh();
            }

            if (sender is TextBlock rvtxt)
            {
                mainRuleSelectedId = (int)rvtxt.Tag;
                subgroupRuleSelectedId = -1;
                foreach (var mtsvm in mainGroupRules)
                {
                    mtsvm.Open = false;
                    if (mtsvm.Id == mainRuleSelectedId)
                    {
                        mtsvm.Open = true;
                    }
                }
                foreach (RulesSubGroupViewModel sgngvm in subGroupRules)
                {
                    sgngvm.Open = false;
                }
                maingroupRulesCollectionView?.Refresh();
                subgroupRulesCollectionView?.Refresh();
                ruleRulesCollectionView?.Refresh();
            }
        }

        /// <summary>
        /// Selecting a sub-group by image or label; Tag here holds the source sub-group Id, and the
        /// rule view then shows that sub-group's rules within the selected main group.
        /// </summary>
        private void SubGroupSelector_MouseUp(object sender, MouseButtonEventArgs e)
        {

            if (sender is Image txt)
            {
                subgroupRuleSelectedId = (int)txt.Tag;
                foreach (RulesSubGroupViewModel sgnvm in subGroupRules)
                {
                    sgnvm.Open = false;
                    if (sgnvm.Id == subgroupRuleSelectedId)
                    {
                        sgnvm.Open = true;
                    }
                }
                subgroupRulesCollectionView?.Refresh();
                ruleRulesCollectionView?.Refresh();
            }

            if (sender is TextBlock label)
            {
                subgroupRuleSelectedId = (int)label.Tag;
                foreach (RulesSubGroupViewModel sgnvm in subGroupRules)
                {
                    sgnvm.Open = false;
                    if (sgnvm.Id == subgroupRuleSelectedId)
                    {
                        sgnvm.Open = true;
                    }
                }
                subgroupRulesCollectionView?.Refresh();
                ruleRulesCollectionView?.Refresh();
            }
        }

        private void SuggestNextWordToggle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            wordPredictionConfig.PredictNextWord = !wordPredictionConfig.PredictNextWord;
            PredictionConfigUpdated?.Invoke(this, wordPredictionConfig);
        }

        private void SuggestAlternativeWordsToggle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            wordPredictionConfig.SpellingAid = !wordPredictionConfig.SpellingAid;
            PredictionConfigUpdated?.Invoke(this, wordPredictionConfig);
        }

        /// <summary>
        /// The radio button's Tag picks the mode: only "Dictation" turns dictation mode on,
        /// "Normal", "All" and "First" turn it off, and any other tag leaves it unchanged. The
        /// config is sent in every case.
        /// </summary>
        private void LetterCaseRulesChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton radioButton)
            {
                switch (radioButton.Tag as string)
                {
                    case "Normal":
                        wordPredictionConfig.DictationMode = false;
                        break;
                    case "Dictation":
                        wordPredictionConfig.DictationMode = true;
                        break;
                    case "All":
                        wordPredictionConfig.DictationMode = false;
                        break;
                    case "First":
                        wordPredictionConfig.DictationMode = false;
                        break;
                }
                PredictionConfigUpdated?.Invoke(this, wordPredictionConfig);
            }
        }

        /// <summary>
        /// Example: choosing shortest 12 while longest is 10 raises longest to 12, so shortest
        /// never exceeds longest.
        /// </summary>
        private void LimitShortestWordComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LimitShortestWordComboBox.SelectedItem == null) return;
            wordPredictionConfig.ShortestWord = (int)LimitShortestWordComboBox.SelectedItem;
            if (wordPredictionConfig.LongestWord < wordPredictionConfig.ShortestWord)
            {
                wordPredictionConfig.LongestWord = wordPredictionConfig.ShortestWord;
            }
            PredictionConfigUpdated?.Invoke(this, wordPredictionConfig);
        }

        /// <summary>
        /// Lowers shortest when needed, then re-ranges both lists around the new pair before
        /// sending.
        /// </summary>
        private void LimitLongestWordComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LimitLongestWordComboBox.SelectedItem == null) return;
            wordPredictionConfig.LongestWord = (int)LimitLongestWordComboBox.SelectedItem;
            if (wordPredictionConfig.ShortestWord > wordPredictionConfig.LongestWord)
            {
                wordPredictionConfig.ShortestWord = wordPredictionConfig.LongestWord;
            }
            UpdateLimits();
            PredictionConfigUpdated?.Invoke(this, wordPredictionConfig);
        }

        /// <summary>
        /// Stores the picked value, one of 1 to 10, and re-ranges the limit lists before sending.
        /// </summary>
        private void CharsBeforeAlternativeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            wordPredictionConfig.AlternativeNumberOfChars = (int)CharsBeforeAlternativeComboBox.SelectedItem;
            UpdateLimits();
            PredictionConfigUpdated?.Invoke(this, wordPredictionConfig);
        }

        /// <summary>
        /// SelectedIndex -1 means no selection and sends nothing; otherwise index 0 becomes
        /// dictionary 1.
        /// </summary>
        private void VocabularyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (VocabularyComboBox.SelectedIndex == -1)
                return;
            wordPredictionConfig.DictionaryNumber = VocabularyComboBox.SelectedIndex + 1;
            PredictionConfigUpdated?.Invoke(this, wordPredictionConfig);
        }

        /// <summary>
        /// Shows the terms window if hidden; otherwise restores it from minimized and brings it to
        /// the front.
        /// </summary>
        private void TermsButton_Click(object sender, RoutedEventArgs e)
        {

            if (!termsListWindow.IsVisible)
            {
                termsListWindow.Show();
                return;
            }
            else if (termsListWindow.WindowState == WindowState.Minimized)
            {
                termsListWindow.WindowState = WindowState.Normal;
            }

            termsListWindow.Activate();
        }
        private void ShowTermsToggle_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Sends the resource demo text as a read request, so the current voice and speed can be
        /// heard.
        /// </summary>
        private void DemoButton_Click(object sender, RoutedEventArgs e)
        {
            var demoText = GuiWInFrame.Properties.Resource.SpeechDemoText;
            GuiTextRequest?.Invoke(this, new SimpleReadRequest(demoText));
        }

        /// <summary>
        /// Hiding first and then showing with ShowActivated set brings the prediction window back
        /// activated in test mode; Window_Closing hides it again while TestMode is set.
        /// </summary>
        private void RulesTestButton_Click(object sender, RoutedEventArgs e)
        {
            wordPredictionWindow.Hide();
            wordPredictionWindow.TestMode = true;
            wordPredictionWindow.ShowActivated = true;
            wordPredictionWindow.Show();
        }

        /// <summary>
        /// Check where the slider is clicked.
        /// If slider is clicked next to the slider knob - then don't handle the click event.
        /// This way you don't change the setting if you only wants to know the white markers
        /// If the slider knob is clicked - then go ahead with drag/drop
        /// </summary>
        private void SpeedSlider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

            //Do not drag if not on the slider knob:
            var hitType = SpeedSlider.InputHitTest(e.GetPosition(SpeedSlider));
            // The hit test returns the element under the pointer; anything other than an Ellipse,
            // which the code treats as the knob, marks the press handled so the value does not
            // move.
            if (!(hitType is Ellipse))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Applies a newly chosen voice only when its identifier differs from the current one, so
        /// reselecting the same voice in code is not reported.
        /// </summary>
        private void VoiceNameComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox c && c.SelectedItem is IVoice v && v.Identifier != readerConfig.Voice.Identifier)
            {
                readerConfig.Voice = v;
                ReaderConfigUpdated?.Invoke(this, readerConfig);
            }
        }

        /// <summary>
        /// Flips the local hotkey state, stores it on the resource manager and announces it; the
        /// switch image is redrawn by HotKeysStateChanged.
        /// </summary>
        private void ShortcutsToggle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            hotkeysState.State = !hotkeysState.State;
            _resourceManager.HotkeysState = hotkeysState;
            HotKeysStateUpdated?.Invoke(this, hotkeysState);
        }

        /// <summary>
        /// Writes the incoming state to the resource manager only when its on/off value differs,
        /// then redraws the switch from it.
        /// </summary>
        public void HotKeysStateChanged(object sender, HotkeysState hotkeysState)
        {
            if (_resourceManager.HotkeysState.State != hotkeysState.State)
            {
                _resourceManager.HotkeysState = hotkeysState;
            }

            var onImage = Application.Current.FindResource("switch_onDrawingImage") as ImageSource;
            var offImage = Application.Current.FindResource("switch_offDrawingImage") as ImageSource;
            ShortcutsToggle.Source = hotkeysState.State ? onImage : offImage;
        }

        /// <summary>
        /// Flips and sends the translation flag; the image follows when TranslationConfigChanged
        /// runs.
        /// </summary>
        private void TranslationsToggle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            translationConfig.TranslationsEnabled = !translationConfig.TranslationsEnabled;
            TranslationConfigUpdated?.Invoke(this, translationConfig);
        }

        /// <summary>
        /// Opens a modal rename dialog owned by this window and filled with the current profile
        /// name.
        /// </summary>
        private void RenameProfileButton_Click(object sender, RoutedEventArgs e)
        {
            RenameProfileWindow inputBox = new RenameProfileWindow(currentProfileName)
            {
                Owner = this
            };
            inputBox.ShowDialog();
        }

        /// <summary>
        /// Deletes the current profile only after the user confirms with OK.
        /// </summary>
        private void DeleteProfileButton_Click(object sender, RoutedEventArgs e)
        {
            var deleteProfileResult = AlertWindow.ShowModal(this, GuiWInFrame.Properties.Resource.CdOrdLabel, GuiWInFrame.Properties.Resource.YouAreAboutToDeleteThisProfile, AlertWindowButton.OKCancel, MessageBoxImage.None);
            if (deleteProfileResult == AlertWindowResult.OK)
            {
                DeleteProfile?.Invoke(this, currentProfileId);
            }
        }

        /// <summary>
        /// Opens the modal profile-creation dialog with the resource manager and all available
        /// voices, not only those of the profile language.
        /// </summary>
        private async void CreateNewProfileButton_Click(object sender, RoutedEventArgs e)
        {
            var createProfileWindow = new CreateProfileWindow(_resourceManager, _availableVoices)
            {
                Owner = this
            };
            createProfileWindow.ShowDialog();
        }

        /// <summary>
        /// Shows the busy spinner and raises CreateProfile; ProfileCreated, ProfileAlreadyExist or
        /// ErrorCreatingProfile hide it again.
        /// </summary>
        public void InvokeCreateProfile(CreateProfileInfo createProfileInfo)
        {
            BusySpinner.Visibility = Visibility.Visible;
            CreateProfile?.Invoke(this, createProfileInfo );
        }

        public void ProfileCreated(object sender, string profileName)
        {
            BusySpinner.Visibility = Visibility.Hidden;
            AlertWindow.ShowModal(this, GuiWInFrame.Properties.Resource.CdOrdLabel, GuiWInFrame.Properties.Resource.ProfileCreated, AlertWindowButton.OK, MessageBoxImage.None);
        }

        public void ProfileAlreadyExist(object sender, string profileName)
        {
            BusySpinner.Visibility = Visibility.Hidden;
            AlertWindow.ShowModal(this, GuiWInFrame.Properties.Resource.CdOrdLabel, GuiWInFrame.Properties.Resource.ProfileNameAlreadyExists, AlertWindowButton.OK, MessageBoxImage.None);
        }

        public void ErrorCreatingProfile(object sender, EventArgs e)
        {
            BusySpinner.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Raises RenameProfile with the current id and new name, then ChangeProfile with the same
        /// id, in that order.
        /// </summary>
        public void InvokeRenameProfile(string newProfileName)
        {
            RenameProfile?.Invoke(this, (currentProfileId, newProfileName));
            ChangeProfile?.Invoke(this, currentProfileId);
        }

        /// <summary>
        /// A user pick in the profile list requests a switch to that profile's id; the selections
        /// this class makes in code are done with this handler detached.
        /// </summary>
        private void ProfileNameComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedProfile = (sender as ComboBox).SelectedItem as ProfileListViewModel;
            ChangeProfile?.Invoke(this, selectedProfile.Id);
        }

        /// <summary>
        /// Records the active profile, reselects it without raising ChangeProfile, and disables
        /// rename and delete for read-only profiles.
        /// </summary>
        public void ProfileChanged(object sender, (Guid id, string name, string icon, bool isReadOnly) profile)
        {
            currentProfileId = profile.id;
            currentProfileName = profile.name;
            ProfileNameComboBox.SelectionChanged -= ProfileNameComboBox_SelectionChanged;
            ProfileNameComboBox.SelectedValue = currentProfileId;
            ProfileNameComboBox.SelectionChanged += ProfileNameComboBox_SelectionChanged;
            RenameProfileButton.IsEnabled = !profile.isReadOnly;
            DeleteProfileButton.IsEnabled = !profile.isReadOnly;
        }

        /// <summary>
        /// Restores all profiles only after a Yes answer.
        /// </summary>
        private void ResetAllProfilesButton_Click(object sender, RoutedEventArgs e)
        {
            var restoreProfilesResult = AlertWindow.ShowModal(this, GuiWInFrame.Properties.Resource.CdOrdLabel, GuiWInFrame.Properties.Resource.RestoreProfilesPrompt, AlertWindowButton.YesNo, MessageBoxImage.None);
            if (restoreProfilesResult == AlertWindowResult.Yes)
            {
                log.LogDebug(GetType(), "Restore all profiles");
                RestoreAllProfiles?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Writes or removes the registry value for the opposite of the cached state, then flips
        /// the cache and the image.
        /// </summary>
        private void AutoStartToggle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SetAutoStart(!_autoStartStatus);
            _autoStartStatus = !_autoStartStatus;
            AutoStartToggle.Source = _autoStartStatus ? _onImage : _offImage;
        }

        /// <summary>
        /// Auto-start counts as enabled when the Run key exists and has a value named
        /// _autoStartKey; the value's content is not checked, and a missing key gives false.
        /// </summary>
        private bool GetAutoStartStatus()
        {
            var isAutoStartEnabled = false;

            using (var key = Registry.CurrentUser.OpenSubKey(_registryHive, true))
            {
                if (key != null)
                {
                    var valueNames = key.GetValueNames();
                    if (valueNames.Contains(_autoStartKey))
                    {
                        isAutoStartEnabled = true;
                    }
                }
            }

            return isAutoStartEnabled;
        }

        /// <summary>
        /// true writes the executable path as a string value and false removes the value; passing
        /// false to DeleteValue means a missing value raises no error. If the key cannot be opened,
        /// nothing is written.
        /// </summary>
        private void SetAutoStart(bool state)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(_registryHive, true))
            {
                if (key != null)
                {
                    if (state)
                    {
                        key.SetValue(_autoStartKey, _autoStartExecuteablePath, RegistryValueKind.String);
                    }
                    else
                    {
                        key.DeleteValue(_autoStartKey, false);
                    }
                }
            }
        }

        /// <summary>
        /// Flips image search, stores it on the resource manager, redraws the switch and announces
        /// the new state.
        /// </summary>
        private void GoogleImageSearchToggle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _useGoogleImageSearchStatus = !_useGoogleImageSearchStatus;
            _resourceManager.DoSearchGoogleImages = _useGoogleImageSearchStatus;
            GoogleImageSearchToggle.Source = _useGoogleImageSearchStatus ? _onImage : _offImage;
            ImageSearchStateChanged?.Invoke(this, _useGoogleImageSearchStatus);
        }

        /// <summary>
        /// On each activation the image-search switch and the hotkey state are re-read from the
        /// resource manager, so the window shows its current values.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            _useGoogleImageSearchStatus = _resourceManager.DoSearchGoogleImages;
            GoogleImageSearchToggle.Source = _useGoogleImageSearchStatus ? _onImage : _offImage;
            hotkeysState = _resourceManager.HotkeysState;
        }
        /// <summary>
        /// Requests the opposite of the current state; _readToolTips itself changes only when
        /// ReadToolTipsChanged reports back.
        /// </summary>
        private void ReadTooltips_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ReadToolTipsUpdated.Invoke(this, !_readToolTips);
        }

        /// <summary>
        /// Hovering over a control whose text can be found starts the one-second timer; if no text
        /// is found, nothing is read and the element type is logged.
        /// </summary>
        private void Speech_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is UIElement uIElement)
            {
                _textToRead = uIElement.GetUIElementText();
                if (_textToRead != null)
                {
                    _timer.Start();
                }
                else
                {
                    log.LogDebug(GetType(), $"GetUIElementText could not find any text in element: {uIElement.GetType()}");
                }
            }
        }

        /// <summary>
        /// Stops a pending read, so leaving a control within one second cancels reading it.
        /// </summary>
        private void MouseLeave(object sender, MouseEventArgs e)
        {
            _timer.Stop();
        }

        #endregion
    }
}
