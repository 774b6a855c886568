/*
 * Shows word predictions for the text the user is editing elsewhere and raises events so the host
 * can insert, read aloud, translate and update hotkeys. The host pushes text context, prediction
 * lists and settings in through the public handler methods; PredictionUpdated lays every
 * prediction list out as 30 fixed slots in _words (three pages of ten), and a CollectionViewSource
 * filter shows only the slots of _currentPageIndex. Insertion, by click or prediction hotkey,
 * edits the IText held in _prediction_DTO, so nothing is inserted until ContextChanged or
 * PredictionChanged has set it. Hovering words, the translation button or page buttons starts
 * single-shot timers; the word and translation timers raise their read requests on the UI thread, the
 * page-button timer on a timer thread.
 */
using GuiWInFrame.Controls;
using GuiWInFrame.ExtensionMethods;
using MVLicense;
using sentenceparser;
using Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace GuiWInFrame
{
    public partial class WordPredictionWindow : Window, IWordPredictionGui, INotifyPropertyChanged
    {
        /// <summary>
        /// Outgoing notifications to the host. Several are raised from System.Timers.Timer
        /// callbacks, so handlers must not assume the UI thread.
        /// </summary>
        public event EventHandler<HotKeyConfig> HotKeyConfigUpdated;
        public event EventHandler TextChanged;
        public event EventHandler<SimpleReadRequest> GuiTextRequest;
        public event EventHandler<IText> TriggerPrediction;
        public event EventHandler<WpStatsContext> WordInserted;
        public event EventHandler<BState> WordPredictionToggled;
        public event EventHandler<WordPredictionConfig> WordPredictionConfigUpdated;
        public event EventHandler<ActivatedTermsList> ActivatedTermsListChanged;
        public event EventHandler ButtonPushed;
        public event EventHandler<TranslationConfig> TranslationConfigUpdated;
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<string> ReadTooltipsText;

        /// <summary>
        /// Maps each prediction hotkey to a zero-based row on the visible page, e.g.
        /// PredictionOpt04 gives 3; HotKeyPressed adds the page offset to it.
        /// </summary>
        private readonly Dictionary<HotKeys, int> _hotKeyToInt = new Dictionary<HotKeys, int>();
        /// <summary>
        /// Filtered view over _words that the list view binds to. Its source and filter are
        /// attached in Window_Loaded, so View is null before the window loads.
        /// </summary>
        private readonly CollectionViewSource _view = new CollectionViewSource();
        /// <summary>
        /// After a non-empty update this holds exactly _predictionHotKeys.Count * 3 = 30 entries,
        /// with blank placeholders keeping every slot in place; the page-button checks index slots
        /// up to 29 on that basis.
        /// </summary>
        private readonly ObservableCollection<WordEntryViewModel> _words = new ObservableCollection<WordEntryViewModel>();
        /// <summary>
        /// Ordered list of the ten prediction hotkeys. Its count times three sets how many slots
        /// PredictionUpdated builds, and SetPredicionHotKeys toggles the Ignore flag on exactly
        /// these keys.
        /// </summary>
        private readonly List<HotKeys> _predictionHotKeys = new List<HotKeys>();
        /// <summary>
        /// Latest target text and prediction list. PredictionUpdated compares incoming lists
        /// against it, and both insert methods use its text.
        /// </summary>
        private Prediction_DTO _prediction_DTO;
        private HotKeyConfig _hotKeyConfig;
        private readonly ILog _log;

        private IDictionaryGui _dictionaryGui;
        private bool _allowDictionaryLookup;
        /// <summary>
        /// Zero-based page shown, 0 to 2, matching the Tag values of the three page buttons.
        /// </summary>
        private int _currentPageIndex;
        private bool _isShortCutsActive;
        /// <summary>
        /// Rows per page, used by the view filter, by hotkey index maths and by the shortcut-label
        /// cycle; the page-button visibility checks use fixed ranges of ten.
        /// </summary>
        private int _itemsPerPage = 10;
        /// <summary>
        /// Last WordPrediction state seen, so WordPredictionToggled fires only when the ON bit
        /// actually changes.
        /// </summary>
        private BState _previousState;
        private readonly ToolbarWindow _parentWindow;
        /// <summary>
        /// Word most recently read on hover; a word equal to it is not read again until the pointer
        /// leaves the whole list.
        /// </summary>
        private string _lastWordRead;
        private WordPredictionConfig _wordPredictionConfig = new WordPredictionConfig();
        private string dictionaryLanguage = string.Empty;
        private string _wordToRead;
        /// <summary>
        /// Shared by word hover and translation-button hover, so creating either timer disposes
        /// whichever one was pending.
        /// </summary>
        private Timer _readTimer;
        /// <summary>
        /// One-second single-shot timer for reading page-button text, created once and restarted on
        /// each hover.
        /// </summary>
        private Timer _timer;
        private string _textToRead;

        private string _translationToRead = "";
        private string _translationLanguage = "";

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ActiveProgram ActivePrograms { get; private set; }

        public bool TestMode { get; set; }

        /// <summary>
        /// translate and dictionaryGui are optional; with no translator the translate section is
        /// disabled and hidden, which SetHeight then leaves out of the height.
        /// </summary>
        public WordPredictionWindow(ILog log, ToolbarWindow parent, ITranslate translate = null, IDictionaryGui dictionaryGui = null)
        {
            _log = log;
            _timer = new Timer()
            {
                AutoReset = false,
                Enabled = false,
                Interval = 1000
            };
            // Elapsed is raised on a thread-pool thread, so ReadTooltipsText is raised off the UI
            // thread.
            _timer.Elapsed += ReadTimer_Elapsed;
            InitializeComponent();
            _parentWindow = parent;
            _previousState = BState.OFF;

            // Fills the hotkey tables before any hotkey or prediction handler can use them.
            InitHotKeyDictionaries();

            _dictionaryGui = dictionaryGui;

            if (translate != null)
            {
                InitTranslate(translate);
            }
            else
            {
                translateControl.IsEnabled = false;
                translateControl.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Wires the translate control: hovering its insert button reads the translation aloud,
        /// insertion requests go to InsertTranslation, and configuration changes and lookups are
        /// passed on.
        /// </summary>
        private void InitTranslate(ITranslate translate)
        {
            translateControl.SetController(translate);

            translateControl.insertTranslationButton.MouseLeave += TranslateTextBox_MouseLeave;
            translateControl.insertTranslationButton.MouseUp += TranslateTextBox_MouseUp;
            translateControl.insertTranslationButton.MouseEnter += TranslateTextBox_MouseEnter;

            translateControl.TextInsertionRequested += (_, text) =>
            {
                InsertTranslation(text);
            };

            translateControl.TranslateConfigUpdated += (object sender, TranslationConfig config) =>
            {
                TranslationConfigUpdated?.Invoke(sender, config);
            };
            translateControl.LookupInDictionary += TranslateControl_LookupInDictionary;
        }

        /// <summary>
        /// Looks up only when both tuple items are non-empty; they are passed to Search in the same
        /// order.
        /// </summary>
        private async void TranslateControl_LookupInDictionary(object sender, (string item1, string item2) e)
        {
            if (!string.IsNullOrEmpty(e.item1) && !string.IsNullOrEmpty(e.item2))
            {
                await _dictionaryGui.Search(this, e.item1, e.item2);
            }
        }

        /// <summary>
        /// Decides whether hovering a prediction shows the dictionary lookup image.
        /// </summary>
        public bool AllowDictionaryLookup
        {
            get => _allowDictionaryLookup;
            set
            {
                _allowDictionaryLookup = value;

                NotifyPropertyChanged("AllowDictionaryLookUp");
            }
        }

        /// <summary>
        /// Reads the button's text in the language chosen in the target-language combo; with
        /// nothing chosen no timer starts, since the language code is required for the read
        /// request.
        /// </summary>
        private void TranslateTextBox_MouseEnter(object sender, MouseEventArgs e)
        {
            _log.LogDebug(GetType(), "Enter translate... start reading");

            Button button = sender as Button;

            LanguagueComboBoxItem comboItem = translateControl.toLanguageCombo.SelectedItem as LanguagueComboBoxItem;
            if (comboItem != null)
            {
                _translationLanguage = comboItem.Language.LanguageCountryCode;
                _translationToRead = button.Content.ToString();

                CreateTranslateReadTimer();
            }
            else
            {
                _log.LogDebug(GetType(), "Undefined target language");
            }
        }

        private void TranslateTextBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _log.LogDebug(GetType(), "Mouse pressed insert word");
        }

        /// <summary>
        /// Stopping the pending timer and clearing the text means a quick pass over the button
        /// triggers no reading.
        /// </summary>
        private void TranslateTextBox_MouseLeave(object sender, MouseEventArgs e)
        {
            _log.LogDebug(GetType(), "Leave translate... stop reading");
            _readTimer?.Stop();
            _translationToRead = "";
        }

        /// <summary>
        /// Disposes any pending hover timer first, including a word-hover one, so only the latest
        /// hover can lead to a read; the 300 ms delay ignores brief passes of the pointer.
        /// </summary>
        private void CreateTranslateReadTimer()
        {
            DisposeTranslateReadTimer();
            _readTimer = new Timer
            {
                Enabled = false,
                Interval = 300,
                AutoReset = false
            };
            _readTimer.Elapsed -= HandleTranslateReadTimerElapsed;
            _readTimer.Elapsed += HandleTranslateReadTimerElapsed;
            _readTimer.Start();
        }

        /// <summary>
        /// Event handler invoked when the timer started by hovering the insert translation button
        /// has finished, triggering a TextRequest.
        /// This should start the reading process.
        /// </summary>
        public void HandleTranslateReadTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Handled on the UI thread, and a timer that has since been replaced is ignored; the
            // timer disposes itself before the request so the field is free for the next hover.
            Dispatcher.Invoke(() =>
            {
                if (sender != _readTimer)
                {
                    return;
                }
                DisposeTranslateReadTimer();
                _log.LogDebug(GetType(), "Translation Read Timer has run out");
                _log.LogDebug(GetType(), "about to read: " + _translationToRead);
                GuiTextRequest?.Invoke(this, new SimpleReadRequest(_translationLanguage, _translationToRead));
                _translationToRead = "";
            });
        }

        private void DisposeTranslateReadTimer()
        {
            if (_readTimer != null)
            {
                _readTimer.Stop();
                _readTimer.Dispose();
                _readTimer = null;
            }
        }

        /// <summary>
        /// Rows are zero-based in _hotKeyToInt, while the order of _predictionHotKeys matches the
        /// one-based PredictionOpt numbering GetShortCut builds.
        /// </summary>
        private void InitHotKeyDictionaries()
        {
            _hotKeyToInt.Add(HotKeys.PredictionOpt01, 0);
            _hotKeyToInt.Add(HotKeys.PredictionOpt02, 1);
            _hotKeyToInt.Add(HotKeys.PredictionOpt03, 2);
            _hotKeyToInt.Add(HotKeys.PredictionOpt04, 3);
            _hotKeyToInt.Add(HotKeys.PredictionOpt05, 4);
            _hotKeyToInt.Add(HotKeys.PredictionOpt06, 5);
            _hotKeyToInt.Add(HotKeys.PredictionOpt07, 6);
            _hotKeyToInt.Add(HotKeys.PredictionOpt08, 7);
            _hotKeyToInt.Add(HotKeys.PredictionOpt09, 8);
            _hotKeyToInt.Add(HotKeys.PredictionOpt10, 9);

            _predictionHotKeys.Add(HotKeys.PredictionOpt01);
            _predictionHotKeys.Add(HotKeys.PredictionOpt02);
            _predictionHotKeys.Add(HotKeys.PredictionOpt03);
            _predictionHotKeys.Add(HotKeys.PredictionOpt04);
            _predictionHotKeys.Add(HotKeys.PredictionOpt05);
            _predictionHotKeys.Add(HotKeys.PredictionOpt06);
            _predictionHotKeys.Add(HotKeys.PredictionOpt07);
            _predictionHotKeys.Add(HotKeys.PredictionOpt08);
            _predictionHotKeys.Add(HotKeys.PredictionOpt09);
            _predictionHotKeys.Add(HotKeys.PredictionOpt10);
        }

        /// <summary>
        /// A null program record is ignored and leaves the previous state untouched.
        /// </summary>
        public void ActiveProgramsChanged(object sender, ActiveProgram activeProgram)
        {
            if (activeProgram == null)
            {
                return;
            }

            ActivePrograms = activeProgram;
            InvokeWordPredictionToggled();
        }

        /// <summary>
        /// Compares only the ON bit of the old and new states. Example: OFF then ON raises ON; ON
        /// then ON again raises nothing, though _previousState is still updated.
        /// </summary>
        protected virtual void InvokeWordPredictionToggled()
        {
            var currentStateOn = (ActivePrograms.WordPrediction & BState.ON) == BState.ON;
            var previousStateOn = (_previousState & BState.ON) == BState.ON;
            _previousState = ActivePrograms.WordPrediction;
            if (currentStateOn != previousStateOn)
            {
                BState state = currentStateOn ? BState.ON : BState.OFF;
                WordPredictionToggled?.Invoke(this, state);
            }
        }

        /// <summary>
        /// Pairs the new text with an empty word list, so insertions target the new text at once
        /// and the next non-empty prediction differs from the stored one and is laid out.
        /// </summary>
        public void ContextChanged(object sender, IText text)
        {
            _prediction_DTO = new Prediction_DTO(text, new WordList());
        }

        /// <summary>
        /// Forces a rebuild so the shortcut labels beside each word show the new key bindings.
        /// </summary>
        public void HotKeyConfigChanged(object sender, HotKeyConfig hotKeyConfig)
        {
            _hotKeyConfig = hotKeyConfig;

            if (_prediction_DTO != null)
            {
                PredictionUpdated(_prediction_DTO, true);
            }
        }

        /// <summary>
        /// Called from another thread; Dispatcher.Invoke blocks until the update has run on the UI
        /// thread. The update is not forced, so an identical list is skipped.
        /// </summary>
        public void PredictionChanged(object sender, Prediction_DTO textAndWordList)
        {
            Dispatcher.Invoke(() =>
            {
                PredictionUpdated(textAndWordList);
            });
        }

        /// <summary>
        /// The flag itself is not read; the call only forces a rebuild from the stored prediction.
        /// </summary>
        public void ShouldShowTermsList(object sender, bool shouldShow)
        {
            if (_prediction_DTO != null)
            {
                PredictionUpdated(_prediction_DTO, true);
            }
        }

        public void TermsConfigChanged(object sender, ActiveTermsListConfig config)
        {
        }

        /// <summary>
        /// Read later for ReadOnInsert and ReadFromWordList, so a new setting applies from the next
        /// insert or hover.
        /// </summary>
        public void WordPredictionConfigChanged(object sender, WordPredictionConfig wpConfig)
        {
            _wordPredictionConfig = wpConfig;
        }

        /// <summary>
        /// Awaits the control's configuration before resizing, because SetHeight depends on whether
        /// the translate section is visible.
        /// </summary>
        public async void TranslationConfigChanged(object sender, TranslationConfig translationConfig)
        {
            await translateControl.Configure(translationConfig);

            SetHeight();
        }

        /// <summary>
        /// A new row count changes page boundaries and shortcut cycling, so the list is rebuilt and
        /// reset to page 1.
        /// </summary>
        public void WordPredictionSettingsChanged(object sender, WordPredictionSettings settings)
        {
            _itemsPerPage = settings.NumberOfRowsInMainList;
            if (_prediction_DTO != null)
            {
                PredictionUpdated(_prediction_DTO, true);
            }
        }

        /// <summary>
        /// Updates the Ignore flags on the prediction hotkeys and rebuilds so shortcut labels
        /// appear or vanish with the new state.
        /// </summary>
        public void HotkeysStateChanged(object sender, HotkeysState hotkeysState)
        {
            _isShortCutsActive = hotkeysState.State;

            SetPredicionHotKeys();
            if (_prediction_DTO != null)
            {
                PredictionUpdated(_prediction_DTO, true);
            }
        }

        #region WindowEvents

        /// <summary>
        /// The view is attached here, after the template exists, which is why other methods refresh
        /// it with a null check.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _view.Source = _words;
            _view.Filter += View_Filter;
            wordPredictionsListView.DataContext = _view;

            // Raises TextChanged once, about 200 ms after load, from a timer thread.
            var timer = new Timer
            {
                Interval = 200,
                AutoReset = false
            };
            timer.Start();
            timer.Elapsed += (object send, ElapsedEventArgs args) =>
            {
                TextChanged?.Invoke(this, EventArgs.Empty);
                ((Timer)send).Stop();
            };
        }

        #endregion WindowEvents

        /// <summary>
        /// Expects _hotKeyConfig to be set; its only caller checks that first.
        /// </summary>
        private void SetIgnoreHotKey(HotKeys key, bool state)
        {
            HotkeyModel hotkey = _hotKeyConfig.GetHotkey(key);
            hotkey.Ignore = state;
            _hotKeyConfig.UpdateHotkey(key, hotkey);
        }

        /// <summary>
        /// Without a hotkey configuration there is nothing to update and no event is raised.
        /// </summary>
        private void SetPredicionHotKeys()
        {
            if (_hotKeyConfig == null)
            {
                return;
            }

            foreach (var item in _predictionHotKeys)
            {
                // Prediction keys are ignored whenever shortcuts are off or the window is not
                // visible, so they only work while the list can be seen.
                SetIgnoreHotKey(item, !_isShortCutsActive || Visibility != Visibility.Visible);
            }

            HotKeyConfigUpdated?.Invoke(this, _hotKeyConfig);
        }

        /// <summary>
        /// Lays the predictions out as 30 slots. Without force, a list equal element by element to
        /// the stored one is skipped; with no stored prediction the comparison yields null, which
        /// is not true, so the list is always built.
        /// </summary>
        private void PredictionUpdated(Prediction_DTO prediction_DTO, bool force = false)
        {
            if (_prediction_DTO?.wordList.Predictions.SequenceEqual(prediction_DTO.wordList.Predictions) != true || force)
            {
                // Every rebuild returns to page 1, so new predictions always start on the first
                // page.
                _currentPageIndex = 0;
                _prediction_DTO = prediction_DTO;
                List<WordEntry> wordEntries = prediction_DTO.wordList.Predictions;
                Predicate<int> predicate = (int shortCut) => true;

                // An empty prediction list clears all slots and hides all three page buttons.
                if (_prediction_DTO.wordList.Predictions?.Count == 0)
                {
                    _words.Clear();
                    Page1Button.Visibility = Visibility.Hidden;
                    Page2Button.Visibility = Visibility.Hidden;
                    Page3Button.Visibility = Visibility.Hidden;
                    _view.View?.Refresh();
                    return;
                }

                // Normal words are capped at 15 when topic words share the pages and at 20 when
                // topic prediction is OFF.
                var nrOfTopshowItems = 15;
                if (ActivePrograms.TopicWordPrediction == BState.OFF)
                {
                    nrOfTopshowItems = 20;
                }

                
                //Limit number of normal words
                WordEntryViewModel[] nonTopicWordPredictions = wordEntries
                    .Where(x => x.WordOrigin != WordOrigin.Topic).Take(nrOfTopshowItems)
                    .Select(x => new WordEntryViewModel { Word = x.Word, WordClass = x.WordClass, WordOrigin = x.WordOrigin }).ToArray();


                // These 15 null slots are only a default; when topic prediction is not ON the
                // predicate accepts every slot, so this array is never read.
                WordEntryViewModel[] topicWordPredictions =
                    new WordEntryViewModel[15];
                if (ActivePrograms.TopicWordPrediction == BState.ON)
                {
                    topicWordPredictions = wordEntries
                        .Where(x => x.WordOrigin == WordOrigin.Topic).Take(15)
                        .Select(x => new WordEntryViewModel { Word = x.Word, WordClass = x.WordClass, WordOrigin = x.WordOrigin }).ToArray();

                    // With topic words on, the first five rows of each page take normal words and
                    // the last five take topic words; e.g. slot 12 is normal and slot 17 is topic.
                    predicate = (int i) =>
                    {
                        return ((i >= 0 && i < 5)
                            || (i >= 10 && i < 15)
                            || (i >= 20 && i < 25));
                    };
                }

                _words.Clear();
                var shortCut = 1;
                int nonTopicWordListIndex = 0, topicWordListIndex = 0;
                // Example with topic prediction OFF and 12 normal words: slots 0 to 11 get words,
                // slots 12 to 29 get blanks, so page 2 shows and page 3 is collapsed.
                for (int i = 0; i < _predictionHotKeys.Count * 3; i++)
                {
                    // Shortcut labels repeat per page: with ten rows, slots 0, 10 and 20 all show
                    // the PredictionOpt01 key.
                    var target = GetShortCut(shortCut);

                    if (predicate(i))
                    {
                        // A blank placeholder keeps slot positions fixed when fewer words exist,
                        // so pages and hotkey rows stay aligned.
                        WordEntryViewModel wordEntry = new WordEntryViewModel { Word = "", Shortcut = "", WordClass = WordClass.Other, WordOrigin = WordOrigin.Normal };

                        if (nonTopicWordListIndex < nonTopicWordPredictions.Length)
                        {
                            wordEntry = nonTopicWordPredictions[nonTopicWordListIndex];
                        }

                        // The counter advances even for placeholders, making ListIndex the
                        // one-based position within the normal-word list, e.g. the third normal
                        // slot gets 3.
                        nonTopicWordListIndex++;

                        wordEntry.Shortcut = _isShortCutsActive ? target : "";
                        wordEntry.ListIndex = nonTopicWordListIndex;

                        _words.Add(wordEntry);
                    }
                    else
                    {
                        WordEntryViewModel wordEntry = new WordEntryViewModel { Word = "", Shortcut = "", WordClass = WordClass.Other, WordOrigin = WordOrigin.Topic };
                        if (topicWordListIndex < topicWordPredictions.Length)
                        {
                            wordEntry = topicWordPredictions[topicWordListIndex];
                        }

                        // Topic slots count separately, so ListIndex is the position among topic
                        // words only.
                        topicWordListIndex++;
                        wordEntry.ListIndex = topicWordListIndex;
                        wordEntry.Shortcut = _isShortCutsActive ? target : "";
                        _words.Add(wordEntry);
                    }

                    // Wraps from _itemsPerPage back to 1, so each page restarts its shortcut
                    // numbering.
                    shortCut++;
                    if (shortCut > _itemsPerPage)
                    {
                        shortCut = 1;
                    }
                }

                if (_currentPageIndex != 0)
                {
                    if ((_currentPageIndex * _itemsPerPage) >= _words.Count)
                    {
                        _currentPageIndex = 0;
                    }
                }

                // Page 1 is always shown for a non-empty list; pages 2 and 3 show only if their
                // fixed ten-slot range holds a non-blank word.
                Page1Button.Visibility = Visibility.Visible;
                bool page2HasValue = false;
                for (int i = 10; i < 20; i++)
                {
                    if (!string.IsNullOrWhiteSpace(_words[i].Word))
                    {
                        page2HasValue = true;
                    }
                }
                Page2Button.Visibility = page2HasValue ? Visibility.Visible : Visibility.Collapsed;
                
                bool page3HasValue = false;
                for (int i = 20; i < 30; i++)
                {
                    if (!string.IsNullOrWhiteSpace(_words[i].Word))
                    {
                        page3HasValue = true;
                    }
                }
                

                Page3Button.Visibility = page3HasValue ? Visibility.Visible : Visibility.Collapsed;

                ApplyStyleToPagingButtons();

                // Refresh reapplies the page filter to the rebuilt collection.
                _view.View?.Refresh();
            }
        }

        /// <summary>
        /// Turns a row number into the name of its hotkey, e.g. 3 gives PredictionOpt03, and
        /// returns that key's display text, or empty when no configuration is loaded or the key is
        /// inactive.
        /// </summary>
        private string GetShortCut(int rowNumber)
        {
            var result = "";
            var shortcutKey = string.Format("PredictionOpt{0:00}", rowNumber);
            if (_hotKeyConfig != null)
            {
                var hotkeyModel = _hotKeyConfig.GetHotkey(ConvertStringToEnum<HotKeys>(shortcutKey));
                result = hotkeyModel.HotKeyAsString();

                if (!hotkeyModel.Active)
                {
                    result = "";
                }
            }
            return result;
        }

        /// <summary>
        /// Example: third page (index 2), ten rows, row 3 gives slot 23.
        /// </summary>
        private int GetWordListIndex(int elementNum)
        {
            return _currentPageIndex * _itemsPerPage + elementNum;
        }

        /// <summary>
        /// Throws ArgumentException for a non-enum type or empty string, and FormatException when
        /// the text matches no member.
        /// </summary>
        private static T ConvertStringToEnum<T>(string str) where T : struct
        {
            if (!typeof(T).IsEnum || str.Length == 0)
            {
                throw new ArgumentException("Type is not an enum or string is empty.");
            }

            if (!Enum.TryParse(str, out T res))
            {
                throw new FormatException();
            }

            return res;
        }

        /// <summary>
        /// Accepts an item only if its slot lies on the current page; e.g. page index 1 with ten
        /// rows accepts slots 10 to 19.
        /// </summary>
        private void View_Filter(object sender, FilterEventArgs e)
        {
            var index = _words.IndexOf((WordEntryViewModel)e.Item);
            e.Accepted = (index >= (_itemsPerPage * _currentPageIndex)) && (index < _itemsPerPage * (_currentPageIndex + 1));
        }

        /// <summary>
        /// The active page's button gets the bold style; the others get the plain one.
        /// </summary>
        private void ApplyStyleToPagingButtons()
        {
            Page1Button.Style = (_currentPageIndex == 0 ? Resources["WordPredictionPagingButtonActiveStyle"] : Resources["WordPredictionPagingButtonStyle"]) as Style;
            Page2Button.Style = (_currentPageIndex == 1 ? Resources["WordPredictionPagingButtonActiveStyle"] : Resources["WordPredictionPagingButtonStyle"]) as Style;
            Page3Button.Style = (_currentPageIndex == 2 ? Resources["WordPredictionPagingButtonActiveStyle"] : Resources["WordPredictionPagingButtonStyle"]) as Style;
        }

        /// <summary>
        /// Buttons carry their zero-based page as a string Tag; a Tag that does not parse falls
        /// back to page 1.
        /// </summary>
        private void PageButton_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse((sender as Button).Tag as string, out _currentPageIndex))
            {
                _currentPageIndex = 0;
            }

            ApplyStyleToPagingButtons();
            _view.View.Refresh();
        }

        /// <summary>
        /// DragMove requires the left button to be held, hence the check before calling it.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Inserts into the host text: focuses it, parses up to 100 characters past the caret, and
        /// walks back one word. If the caret lies within that word, the word is replaced,
        /// completing a partly typed word, e.g. "hel" becomes "hello "; otherwise the word goes in
        /// at the caret. A trailing space is always added.
        /// </summary>
        private void InsertWord(WordEntryViewModel wordEntry)
        {
            if (wordEntry == null)
            {
                _log.LogCritical(GetType(), "Wordentry is null");
                return;
            }

            if (_prediction_DTO != null)
            {
                _prediction_DTO.text.SetFocus();
                if (_prediction_DTO.text.HasCaret)
                {
                    int caret = _prediction_DTO.text.Caret;
                    if (caret >= 0)
                    {
                        IText text = _prediction_DTO.text;
                        int docEnd = text.Document.End;
                        // Parsing stops at the document end or 100 characters past the caret,
                        // whichever comes first, so the word around the caret is seen without
                        // reading the whole document.
                        TextIterator iter = new TextParser(text.Text(0, Math.Min(caret + 100, docEnd))).CreateIterator(caret, Element.WORD, Direction.BACKWARD);
                        if (iter.next() && (caret >= iter.from && caret <= iter.to))
                        {
                            try
                            {
                                text.Replace(iter.from, iter.to, wordEntry.Word + " ");
                            }
                            catch (Exception e)
                            {
                                // A failed replace is logged and the method returns before any
                                // event is raised, so nothing is counted or read aloud for it.
                                _log.LogException(GetType(), "Error inserting text", e);
                                return;
                            }
                        }
                        else
                        {
                            try
                            {
                                text.Replace(caret, caret, wordEntry.Word + " ");
                            }
                            catch (Exception e)
                            {
                                _log.LogException(GetType(), "Error inserting text", e);
                                return;
                            }
                        }
                        _log.LogDebug(GetType(), "Word inserted: " + wordEntry.Word);
                        TextChanged?.Invoke(this, EventArgs.Empty);
                        InvokeWordInserted(wordEntry);
                        // Handle Speech
                        if (_wordPredictionConfig.ReadOnInsert)
                        {
                            GuiTextRequest?.Invoke(this, new SimpleReadRequest(wordEntry.Word));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a translation with no trailing space: a selection is replaced as a whole;
        /// otherwise a word the caret touches is replaced, and with no such word it is inserted at the caret.
        /// </summary>
        private void InsertTranslation(string translationToInsert)
        {
            if (string.IsNullOrWhiteSpace(translationToInsert))
            {
                _log.LogCritical(GetType(), "Translation to insert is empty.");
                return;
            }

            if (_prediction_DTO == null)
            {
                _log.LogCritical(GetType(), "Prediction DTO not set.");
                return;
            }

            _prediction_DTO.text.SetFocus();
            // With a selection the caret is taken as the selection's end, not the insertion point.
            int caret = _prediction_DTO.text.HasSelection ? _prediction_DTO.text.Selection.End : _prediction_DTO.text.Caret;
            IText text = _prediction_DTO.text;

            if (_prediction_DTO.text.HasSelection)
            {
                try
                {
                    text.Replace(text.Selection.Start, text.Selection.End, translationToInsert);
                }
                catch (Exception e)
                {
                    _log.LogException(GetType(), "Error inserting text", e);
                    return;
                }
            }
            else if (caret > 0)
            {
                int docEnd = text.Document.End;
                TextParser parser = new TextParser(text.Text(0, Math.Min(caret + 100, docEnd)));
                caret = Math.Min(caret, docEnd);
                TextIterator iter = parser.CreateIterator(caret, Element.WORD, Direction.BACKWARD);
                // The extra position lets a caret one character after the word still count, e.g.
                // word at 4 to 8 with the caret at 9.
                if (iter.next() && (caret >= iter.from && caret <= iter.to + 1))
                {
                    try
                    {
                        text.Replace(iter.from, iter.to, translationToInsert);
                    }
                    catch (Exception e)
                    {
                        _log.LogException(GetType(), "Error inserting text", e);
                        return;
                    }
                }
                else
                {
                    try
                    {
                        text.Replace(caret, caret, translationToInsert);
                    }
                    catch (Exception e)
                    {
                        _log.LogException(GetType(), "Error inserting text", e);
                        return;
                    }
                }
            }
            else
            {
                try
                {
                    text.Replace(caret, caret, translationToInsert);
                }
                catch (Exception e)
                {
                    _log.LogException(GetType(), "Error inserting text", e);
                    return;
                }
            }


            _log.LogDebug(GetType(), "Translation inserted: " + translationToInsert);
            TextChanged?.Invoke(this, EventArgs.Empty);
            InvokeWordInserted(new WordEntryViewModel { Word = translationToInsert });
            if (_wordPredictionConfig.ReadOnInsert)
            {
                // The translation is read in the language chosen in the target-language combo, not
                // the default reading language.
                var language = (translateControl.toLanguageCombo.SelectedItem as LanguagueComboBoxItem).Language.LanguageCountryCode;
                GuiTextRequest?.Invoke(this, new SimpleReadRequest(language, translationToInsert));
            }
        }

        /// <summary>
        /// Turns the inserted entry into a statistics context with its list position; any failure
        /// is logged so statistics never stop an insertion.
        /// </summary>
        protected virtual void InvokeWordInserted(WordEntryViewModel wordEntryViewModel)
        {
            try
            {
                var wordEntry = new WordEntry(wordEntryViewModel.Word, wordEntryViewModel.WordClass, wordEntryViewModel.WordOrigin);
                var wpStatsContext = new WpStatsContext(wordEntryViewModel.ListIndex, wordEntry, _wordPredictionConfig);
                _log.LogDebug(GetType(), $"Stats called on Word: {wordEntry.Word} Index: {wordEntryViewModel.ListIndex}");
                WordInserted?.Invoke(this, wpStatsContext);
            }
            catch (Exception ex)
            {
                _log.LogException(GetType(), "Could not log to statistics.", ex);
            }
        }

        /// <summary>
        /// Per the template the sender is the DockPanel, whose textToRead block is found through
        /// the template's name scope; a TextBlock sender is handled the same way.
        /// </summary>
        private void WordPredictionItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var wordToInsert = "";
            WordEntryViewModel wordEntryToInsert = null;

            TextBlock item = sender as TextBlock;
            if (item != null)
            {
                wordToInsert = item.Text;
                wordEntryToInsert = item.DataContext as WordEntryViewModel;
            }

            DockPanel dockPanel = sender as DockPanel;
            if (dockPanel != null)
            {
                TextBlock textBlock = dockPanel.FindName("textToRead") as TextBlock;
                if (textBlock != null)
                {
                    wordToInsert = textBlock.Text;
                    wordEntryToInsert = textBlock.DataContext as WordEntryViewModel;
                }
            }

            // Placeholder slots have empty text, so clicking a blank row does nothing.
            if (string.IsNullOrEmpty(wordToInsert))
            {
                return;
            }
            _log.LogDebug(GetType(), "Prediction clicked: " + wordToInsert);
            if (wordEntryToInsert != null)
            {
                InsertWord(wordEntryToInsert);
            }
        }

        /// <summary>
        /// Ignored while shortcuts are off; otherwise the key's row is offset by the current page
        /// and the slot is inserted only if it exists.
        /// </summary>
        public void HotKeyPressed(HotKeys hotKey)
        {
            _log.LogDebug(GetType(), string.Format("hotkey pressed {0}", hotKey));
            if (_isShortCutsActive == false)
            {
                return;
            }

            if (_hotKeyToInt.TryGetValue(hotKey, out int element))
            {
                var index = GetWordListIndex(element);
                if (_words.Count > index)
                {
                    InsertWord(_words[index]);
                }
            }
        }

        /// <summary>
        /// The lookup image is found by name inside the item's template; hide collapses it.
        /// </summary>
        private void SetDictionaryLookup(StackPanel stackPanel, bool hide)
        {
            Image lookupBtn = stackPanel?.FindName("imgSearchDictionary") as Image;

            if (lookupBtn != null)
            {
                lookupBtn.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Everything here depends on ReadFromWordList, including showing the lookup image. A read
        /// is scheduled only for a non-empty word different from the last one read, so placeholders
        /// are never read.
        /// </summary>
        private void WordPredictionIem_MouseEnter(object sender, MouseEventArgs e)
        {
            _log.LogDebug(GetType(), "Called");

            if (_wordPredictionConfig.ReadFromWordList)
            {
                StackPanel stackPanel = sender as StackPanel;
                if (stackPanel != null)
                {
                    SetDictionaryLookup(stackPanel, !AllowDictionaryLookup);

                    TextBlock textBlock = stackPanel.FindName("textToRead") as TextBlock;

                    if (textBlock != null)
                    {
                        _wordToRead = textBlock.Text;
                        _log.LogDebug(GetType(), "Prediction hovered: " + _wordToRead);
                        _log.LogDebug(GetType(), "Word to read: " + _wordToRead + ", Last word read: " + _lastWordRead);

                        if (!string.IsNullOrEmpty(_wordToRead) && !_wordToRead.Equals(_lastWordRead))
                        {
                            CreateReadTimer();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Leaving an item hides its lookup image and cancels a pending read, so only a hover held
        /// past 300 ms is read.
        /// </summary>
        private void WordPredictionItem_MouseLeave(object sender, MouseEventArgs e)
        {
            SetDictionaryLookup(sender as StackPanel, true);

            _log.LogDebug(GetType(), "Called");

            _readTimer?.Stop();
            _wordToRead = "";
        }

        /// <summary>
        /// Replaces any pending hover timer, including a translation-button one, so only the most
        /// recently hovered item can be read.
        /// </summary>
        private void CreateReadTimer()
        {
            DisposeReadTimer();
            _readTimer = new Timer
            {
                Enabled = false,
                Interval = 300,
                AutoReset = false
            };
            _readTimer.Elapsed -= HandleTimerElapsed;
            _readTimer.Elapsed += HandleTimerElapsed;
            _readTimer.Start();
        }

        /// <summary>
        /// Event handler invoked when the timer has finished making the wordPredictionItem.MouseOver
        /// trigger a TextRequest.
        /// This should start the reading process.
        /// </summary>
        public void HandleTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Handled on the UI thread, and a timer that has since been replaced is ignored.
            // Recording the word as last read stops it being read again on re-entry until the
            // pointer leaves the list.
            Dispatcher.Invoke(() =>
            {
                if (sender != _readTimer)
                {
                    return;
                }
                DisposeReadTimer();
                _log.LogDebug(GetType(), "Timer has run out");
                _log.LogDebug(GetType(), "about to read: " + _wordToRead);
                _lastWordRead = _wordToRead;
                GuiTextRequest?.Invoke(this, new SimpleReadRequest(_wordToRead));
                _wordToRead = "";
            });
        }

        /// <summary>
        /// Stores the window position in the parent's location record, truncating fractional
        /// coordinates to whole numbers.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            _parentWindow.LocationsWindow.Prediction.X = (int)Left;
            _parentWindow.LocationsWindow.Prediction.Y = (int)Top;
        }

        private void DisposeReadTimer()
        {
            if (_readTimer != null)
            {
                _readTimer.Stop();
                _readTimer.Dispose();
                _readTimer = null;
            }
        }

        /// <summary>
        /// Hotkey Ignore flags depend on visibility, so they are refreshed on every show and hide.
        /// </summary>
        private void Window_IsVisibleChanged(object d, DependencyPropertyChangedEventArgs e)
        {
            SetPredicionHotKeys();

            // Test mode only lasts while the window stays shown: showing it with TestMode on
            // predicts from the test box text and reveals the box, while any other change hides
            // the box and clears TestMode.
            if ((bool)e.NewValue && TestMode)
            {
                var text = "";
                if (!string.IsNullOrEmpty(TestModeTextBox.Text))
                {
                    text = TestModeTextBox.Text;
                }

                IText wpDemoText = new WpDemoText("DK", text);
                TriggerPrediction?.Invoke(this, wpDemoText);

                TestModeBorder.Visibility = Visibility.Visible;
                TestModeTextBox.Visibility = Visibility.Visible;
            }
            else
            {
                TestModeBorder.Visibility = Visibility.Hidden;
                TestModeTextBox.Visibility = Visibility.Hidden;
                TestMode = false;
            }
            SetHeight();

        }

        /// <summary>
        /// Fixes the height at a base plus each visible optional section; e.g. test mode with
        /// translation visible gives 432 + 32 + 100 = 564. Setting MinHeight and MaxHeight stops
        /// vertical resizing.
        /// </summary>
        private void SetHeight()
        {
            int windowHeight = 432;
            int testModeSectionHeight = 32;
            int translateSectionHeight = 100;

            if (TestMode)
            {
                windowHeight += testModeSectionHeight;
            }

            if (translateControl.Visibility == Visibility.Visible)
            {
                windowHeight += translateSectionHeight;
            }

            MaxHeight = windowHeight;
            MinHeight = windowHeight;
            Height = windowHeight;
        }

        /// <summary>
        /// Every edit in the test box triggers a new prediction for the demo text.
        /// </summary>
        private void TestModeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = TestModeTextBox.Text;

            IText wpDemoText = new WpDemoText("DK", text);
            TriggerPrediction?.Invoke(this, wpDemoText);
        }

        /// <summary>
        /// Leaving the whole list forgets the last word read, so hovering it again reads it again.
        /// </summary>
        private void WordPredictionsListView_MouseLeave(object sender, MouseEventArgs e)
        {
            _log.LogDebug(GetType(), "Called");
            _lastWordRead = "";
        }

        /// <summary>
        /// Called from another thread; the update runs on the UI thread before this returns.
        /// </summary>
        public void TranslationChanged(object sender, TranslateContext translateContext)
        {
            Dispatcher.Invoke(() =>
            {
                translateControl.TranslationChanged(translateContext);
            });
        }

        /// <summary>
        /// The image's Tag is bound to the row's word, so it is looked up in the language last set
        /// by AllowDictionaryLookupChanged. Marking the event handled stops it from bubbling
        /// further up the item's ancestors.
        /// </summary>
        private async void imgSearchDictionary_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _log.LogDebug(GetType(), "Called");

            Image btn = sender as Image;
            if (btn != null)
            {
                _log.LogDebug(GetType(), $"Called on {btn.Tag}");

                if (!string.IsNullOrEmpty(btn.Tag.ToString()))
                {
                    await _dictionaryGui.Search(this, btn.Tag.ToString(), dictionaryLanguage);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Applies one permission to both this list and the translate control and records the
        /// language used for lookups from the list.
        /// </summary>
        public void AllowDictionaryLookupChanged(object sender, (bool isAllowed, string language) languageSupported)
        {
            AllowDictionaryLookup = languageSupported.isAllowed;
            dictionaryLanguage = languageSupported.language;
            translateControl.AllowDictionaryLookup = languageSupported.isAllowed;
        }

        /// <summary>
        /// Fires on a timer thread one second after a page button is hovered, sending the text
        /// captured on entry.
        /// </summary>
        private void ReadTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ReadTooltipsText?.Invoke(this, _textToRead);
        }

        /// <summary>
        /// A null text means nothing readable was found, so the timer is not started and only a
        /// debug entry is written.
        /// </summary>
        private void Speech_MouseEnter(object sender, MouseEventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element != null)
            {
                _textToRead = element.GetUIElementText();
                if (_textToRead != null)
                {
                    _timer.Start();
                }
                else
                {
                    _log.LogDebug(GetType(), $"GetUIElementText could not find any text in element: {element.GetType()}");
                }
            }
        }

        /// <summary>
        /// Leaving before the second has passed cancels the reading.
        /// </summary>
        private void Speech_MouseLeave(object sender, MouseEventArgs e)
        {
            _timer.Stop();
        }

        private void Speech_ReadTooltipsText(object sender, string e)
        {
            ReadTooltipsText?.Invoke(this, e);
        }
    }
}
