/*
 * Edits one named list of terms, held in a Terms.MyTerms object as a word-to-frequency dictionary,
 * and saves it either to a local file (offline client) or through MyTermsService. Every add,
 * delete, rename or import changes _myTerms.Words first, then RefreshWordList rebuilds the bound
 * WordItem rows from that dictionary. The Save button is re-evaluated after these changes and
 * after key presses in the name box. On a successful save the parent TermsListWindow is given the
 * list id and the window closes.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using GuiWInFrame.Properties;
using QuadeRex;
using Shared;
using SpeechToText;

namespace GuiWInFrame {
    /// <summary>
    /// One row in the list: Text is a dictionary key, IsChecked marks it for deletion, and
    /// IsEditing is flipped by the row's edit button, with IsViewing as its inverse.
    /// </summary>
    internal class WordItem {
        public string Text { get; set; }
        public bool IsChecked { get; set; }
        public bool IsEditing { get; set; }
        public bool IsViewing => !IsEditing;
    }

    /// <summary>
    /// Interaction logic for MyTermsEditWindow.xaml
    /// </summary>
    public partial class MyTermsEditWindow : Window
    {
        private readonly Shared.ILog _log;
        private readonly Shared.IResourceManager _resourceManager;
        private readonly bool _isOffline;
        private string _id;
        private string _name;
        private readonly string _imageLink;
        private readonly int _maxWords;
        private readonly Terms.MyTerms _myTerms;
        private readonly bool _isEditingExisting;

        /// <summary>
        /// Only mirrors the dictionary's keys, and frequencies are not shown; it is cleared and
        /// refilled rather than edited item by item.
        /// </summary>
        private ObservableCollection<WordItem> _termsCollection = new();

        private readonly TermsListWindow _parent;

        public MyTermsEditWindow(Shared.ILog log, Shared.IResourceManager resourceManager, string id, string imageLink, string name, int maxWords, Terms.MyTerms terms, bool isEditingExisting, TermsListWindow parent)
        {
            InitializeComponent();
            _parent = parent;
            this._log = log;
            _resourceManager = resourceManager;
            // Decides at save time whether the list is written to a file or sent to the online
            // service.
            _isOffline = _resourceManager.GetClientType() == ClientType.TALKING_WORD_OFFLINE;
            this._id = id;
            this._name = name;
            this._imageLink = imageLink;
            this._maxWords = maxWords;
            _myTerms = terms;
            _isEditingExisting = isEditingExisting;
            TermsListItemsControl.ItemsSource = _termsCollection;

            // Rows start unchecked and not in edit mode.
            foreach (var v in terms.Words)
            {
                _termsCollection.Add(new WordItem { Text = v.Key, IsChecked = false });
            }

            NameTextbox.Text = name;
            // Stays disabled until EnableSaveButtonIfReadyToSave sees a name and at least one
            // word.
            SaveButton.IsEnabled = false;
        }

        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // A name of only spaces passes the enable rule (Length > 0) but is rejected here.
            if (string.IsNullOrWhiteSpace(NameTextbox.Text) || _myTerms.Words.Count < 1) {
                AlertWindow.ShowModal(this, Resource.CdOrdLabel, Resource.PleaseEnterNameAndTerms, AlertWindowButton.OK, MessageBoxImage.None);
                return;
            }
            _name = NameTextbox.Text;
            // Both inputs are disabled while the awaits run, and each failure path turns them back
            // on.
            NameTextbox.IsEnabled = false;
            TextBasisTextbox.IsEnabled = false;
            var mytermsService = new Online.Services.MyTermsService(_log, _resourceManager);

            if (_isEditingExisting)
            {
                //Editing an existing
                if (_isOffline)
                {
                    // The kept id must be an integer string here, otherwise int.Parse throws.
                    _myTerms.SaveToFile(_name, int.Parse(_id));
                }
                else
                {
                    // The payload carries the kept id, image link and max words, plus one OneWord
                    // per dictionary entry with its frequency.
                    var uploadTerms = new Online.Services.DataClasses.Terms.Terms
                    {
                        id = _id,
                        name = _name,
                        imageLink = _imageLink,
                        maxWords = _maxWords,
                        words = new()
                    };

                    foreach (var word in _myTerms.Words)
                    {
                        uploadTerms.words.Add(new() { word = word.Key, freq = word.Value });
                    }

                    
                    var result = await mytermsService.UpdateAsync(uploadTerms);
                    // On failure the window stays open with inputs re-enabled, and the parent is
                    // not notified.
                    if (result.Item1 != ErrorTypes.NoError)
                    {
                        _log.LogStandard(GetType(), "Error updating myterms.");
                        AlertWindow.ShowModal(this, Resource.CdOrdLabel, "The list could not be saved.", AlertWindowButton.OK, MessageBoxImage.None);
                        NameTextbox.IsEnabled = true;
                        TextBasisTextbox.IsEnabled = true;
                        return;
                    }
                }
            }
            else
            {
                if (_isOffline) {
                    //Local saving
                    var availableId = _parent._termsListsController.GetMaxIdMyTerms() + 1;
                    // The new local id is one above the highest id known to the parent's
                    // controller, e.g. a maximum of 7 gives 8. _id is updated so the parent
                    // receives it.
                    _id = availableId.ToString();
                    _myTerms.SaveToFile(_name, availableId);
                }
                else
                {
                    //Create the list online before uploading its words
                    var createResult = await mytermsService.CreateAsync(NameTextbox.Text);
                    // The created list's id is kept in _id and used for the follow-up upload of
                    // the words.
                    if (createResult.Item1 == ErrorTypes.NoError)
                    {
                        //Online creation worked, upload.
                        var uploadTerms = new Online.Services.DataClasses.Terms.Terms();
                        _id = createResult.Item2.id.ToString();
                        uploadTerms.id = createResult.Item2.id;
                        uploadTerms.name = _name;
                        uploadTerms.imageLink = _imageLink;
                        uploadTerms.maxWords = _maxWords;
                        uploadTerms.words = new System.Collections.Generic.List<Online.Services.DataClasses.Terms.OneWord>();
                        
                        foreach (var word in _myTerms.Words)
                        {
                            uploadTerms.words.Add(new() { word = word.Key, freq = word.Value});
                        }

                        
                        var result = await mytermsService.UpdateAsync(uploadTerms);
                        // After a successful create, a failed word upload is only logged, and the
                        // flow still notifies the parent and closes.
                        if (result.Item1 != ErrorTypes.NoError)
                        {
                            _log.LogStandard(GetType(), "Error updating myterms.");
                        }
                    }
                    else
                    {
                        _log.LogStandard(GetType(), "Error creating myterms.");
                        AlertWindow.ShowModal(this, Resource.CdOrdLabel, "The list could not be saved.", AlertWindowButton.OK, MessageBoxImage.None);
                        NameTextbox.IsEnabled = true;
                        TextBasisTextbox.IsEnabled = true;
                        return;
                    }
                }
            }
            // Reached by every successful path, with either the existing id or the newly assigned
            // one.
            _parent.MyTermsListUpdated(_id);
            Close();
        }

        private void RefreshWordList()
        {
            // Because rows are recreated, any checked or editing state on them is lost.
            _termsCollection.Clear();

            foreach (var v in _myTerms.Words)
            {
                _termsCollection.Add(new WordItem { Text = v.Key, IsChecked = false });
            }
        }

        private void TextBasisTextbox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return in the input box behaves like the Add button.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                AddWord();
            }
        }

        private void AddWordButton_Click(object sender, RoutedEventArgs e)
        {
            AddWord();
        }

        private void AddWord()
        {
            // The text goes to _myTerms.AddWords. The box is then cleared and the rows rebuilt
            // from the updated dictionary.
            _myTerms.AddWords(TextBasisTextbox.Text, true);
            TextBasisTextbox.Text = string.Empty;
            RefreshWordList();
            EnableSaveButtonIfReadyToSave();
        }

        private void DeleteSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            // Loops over the control's rows, not the dictionary, so words can be removed from the
            // dictionary during the loop.
            foreach (var tiC in TermsListItemsControl.Items) {
                var wordItem = (WordItem) tiC;
                if (wordItem.IsChecked) {
                    _myTerms.DeleteWord(wordItem.Text);
                }
            }
            RefreshWordList();
            // Reset because the rebuilt rows all start unchecked.
            SelectAllCheckBox.IsChecked = false;
            EnableSaveButtonIfReadyToSave();
        }

        private void SelectAllCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var v in _termsCollection)
            {
                v.IsChecked = true;
            }

            // WordItem raises no change notifications, so the view is refreshed to show the new
            // IsChecked values.
            TermsListItemsControl.Items.Refresh();
        }

        private void SelectAllCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (var v in _termsCollection)
            {
                v.IsChecked = false;
            }
            TermsListItemsControl.Items.Refresh();
        }

        private void NameTextbox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            EnableSaveButtonIfReadyToSave();
        }

        private void EnableSaveButtonIfReadyToSave()
        {
            // Enable rule: a non-empty name and at least one word, e.g. name "Animals" with zero
            // words keeps Save disabled.
            if (NameTextbox.Text.Length > 0 && _myTerms.Words.Count > 0)
            {
                SaveButton.IsEnabled = true;
            }
            else
            {
                SaveButton.IsEnabled = false;
            }
        }

        private void WordItemEditButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Button clicked)
            {
                // The button's Tag holds the row's word. Single throws unless exactly one row
                // matches; rows come from dictionary keys, so texts are unique.
                var item = _termsCollection.Single(x => x.Text == clicked.Tag.ToString());
                item.IsEditing = !item.IsEditing;
            }

            TermsListItemsControl.Items.Refresh();
        }

        private void WordItemTextBox_OnKeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            if (sender is System.Windows.Controls.TextBox tb) {
                if (e.Key == System.Windows.Input.Key.Return) {
                    var tag = tb.Tag.ToString();
                    var change = tb.Text;
                    // Renames only when the text changed and the new word is not already a key, so
                    // no entry is overwritten. E.g. "cat" → "kat" keeps cat's frequency.
                    if (change != tag && !_myTerms.Words.ContainsKey(change))
                    {
                        var kvp = _myTerms.Words.SingleOrDefault(x => x.Key == tag);
                        var count = kvp.Value;
                        _myTerms.Words.Remove(kvp.Key);
                        _myTerms.Words.Add(change, count);
                        RefreshWordList();
                        EnableSaveButtonIfReadyToSave();
                    }
                }
            }
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            var result = dialog.ShowDialog();
            if (result != true) {
                return;
            }
            // The list name is the file name up to its first dot, e.g. "animals.v2.csv" gives
            // "animals".
            _name = dialog.SafeFileName.Split('.')[0];
            NameTextbox.Text = _name;

            var lines = File.ReadAllLines(dialog.FileName);
            foreach (var line in lines)
            {
                // Only lines of the form word,integer are used, e.g. "cat,5" sets cat to 5; "cat"
                // or "cat,x" is skipped. Existing words get their frequency replaced.
                var parts = line.Split(',');
                if (parts.Length == 2 && int.TryParse(parts[1], out var frequency))
                {
                    if (_myTerms.Words.ContainsKey(parts[0]))
                    {
                        _myTerms.Words[parts[0]] = frequency;
                    }
                    else
                    {
                        _myTerms.Words.Add(parts[0], frequency);
                    }
                }
            }

            EnableSaveButtonIfReadyToSave();
            RefreshWordList();
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog
            {
                FileName = _name + ".csv"
            };
            var result = dialog.ShowDialog();
            if (result != true)
            {
                return;
            }

            // Writes one word,frequency line per entry, the same format the import reads.
            File.WriteAllLines(dialog.FileName, _myTerms.Words.Select(x => x.Key + "," + x.Value.ToString()).ToArray());
        }
    }
}
