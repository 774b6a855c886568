/*
 * Keeps a per-word map of suggestion arrays and exposes the list for the current Word to bound WPF
 * views. Callers fill the map with UpdateSuggestions, then set Word to choose which list
 * Suggestions and HasWord report. Suggestions is computed from Word and the map, so a change to
 * either raises a notice for Suggestions.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GuiWInFrame
{
    public class SuggestionsPopupViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Keys use the default case-sensitive comparer, so "Cat" and "cat" hold separate lists.
        /// </summary>
        private Dictionary<string, string[]> _suggestionsDictionary;
        private string _word = string.Empty;
        

        public event PropertyChangedEventHandler PropertyChanged;
        public string Text { get; set; } = "";

        public SuggestionsPopupViewModel()
        {
            _suggestionsDictionary = new Dictionary<string, string[]>();
        }


        public string[] Suggestions
        {
            get
            {
                // An empty word and an unknown word both yield a new empty array, never null.
                if (string.IsNullOrEmpty(Word))
                {
                    return new string[0];
                }
                else
                {
                    if (!_suggestionsDictionary.ContainsKey(Word))
                    {
                        return new string[0];
                    }
                    else
                    {
                        // Returns the stored array itself, so later edits to its elements appear
                        // here without any notice.
                        return _suggestionsDictionary[Word];
                    }
                }
            }
        }
        public string Word
        {
            get { return _word; }
            set
            {
                _word = value;
                // Called with no name, so CallerMemberName supplies "Word".
                OnPropertyChanged();
                OnPropertyChanged("Suggestions");
                OnPropertyChanged("HasWord");
            }
        }

        /// <summary>
        /// A null word throws from ContainsKey; for a known word the array is replaced, not merged.
        /// </summary>
        public void UpdateSuggestions(string word, string[] suggestions)
        {
            if (!_suggestionsDictionary.ContainsKey(word))
            {
                _suggestionsDictionary.Add(word, suggestions);
            }
            else
            {
                _suggestionsDictionary[word] = suggestions;
            }
            OnPropertyChanged("Suggestions");
            OnPropertyChanged("HasWord");
        }

        public bool HasWord
        {
            get
            {
                if (string.IsNullOrEmpty(Word))
                {
                    return false;
                }
                else
                {
                    return _suggestionsDictionary.ContainsKey(Word);
                }
            }
        }
        public void Clear()
        {
            _suggestionsDictionary.Clear();
            // With Word null, HasWord is false and Suggestions is empty.
            Word = null;
            OnPropertyChanged("Suggestions");
        }

        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
