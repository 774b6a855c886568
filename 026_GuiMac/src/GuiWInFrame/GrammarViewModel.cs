/*
 * Holds the grammar display switches for a word list shown in an ItemsControl: which parts of
 * speech or tenses get coloured, whether subjects and predicates get icons, and which icon set the
 * language uses. Word items read these switches whenever their brushes and icons are computed.
 * Each switch setter therefore refreshes the default collection view of View.ItemsSource before
 * raising PropertyChanged, so the list rebuilds its items and reads them again. The parent window
 * supplies the drawing resources that SetImageSources picks by language.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace GuiWInFrame
{
    public class GrammarViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Icon lookups go through this window, so its resources must hold the drawing keys used in
        /// SetImageSources.
        /// </summary>
        private readonly Window _parent;

        public ItemsControl View { get; }

        /// <summary>
        /// Assigning the language picks new icons first, then raises the change directly rather
        /// than through OnPropertyChanged, so it does not refresh the item view; items already
        /// built keep the icons they chose when they were constructed.
        /// </summary>
        public string Language
        {
            get => _language;

            set
            {
                _language = value;
                SetImageSources();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Language"));
            }
        }

        /// <summary>
        /// The icon properties stay null until Language is first assigned, because neither this
        /// initializer nor the constructor calls SetImageSources.
        /// </summary>
        private string _language = "da";

        public GrammarViewModel(Window parent, ItemsControl view)
        {
            View = view;
            _parent = parent;
        }

        public bool ReadAloud
        {
            get => _readAloud;

            set
            {
                _readAloud = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Part-of-speech colouring is offered only while both tense switches are off, which
        /// matches the word Background, where the part-of-speech switches are ignored whenever
        /// either tense switch is on.
        /// </summary>
        public bool GrammarPosIsEnabled => MarkPast == false && MarkPresent == false;

        public bool MarkPast
        {
            get => _markPast;

            set
            {
                _markPast = value;
                OnPropertyChanged();
                // Also raised because GrammarPosIsEnabled is computed from this switch and has no
                // setter of its own to notify.
                OnPropertyChanged(nameof(GrammarPosIsEnabled));
            }
        }

        public bool MarkPresent
        {
            get => _markPresent;

            set
            {
                _markPresent = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(GrammarPosIsEnabled));
            }
        }

        public bool MarkNouns
        {
            get => _markNouns;

            set
            {
                _markNouns = value;
                OnPropertyChanged();
            }
        }

        public bool MarkPronouns
        {
            get => _markPronouns;

            set
            {
                _markPronouns = value;
                OnPropertyChanged();
            }
        }

        public bool MarkVerbs
        {
            get => _markVerbs;

            set
            {
                _markVerbs = value;
                OnPropertyChanged();
            }
        }

        public bool MarkAdjectives
        {
            get => _markAdjectives;

            set
            {
                _markAdjectives = value;
                OnPropertyChanged();
            }
        }

        public bool MarkConjuctions
        {
            get => _markConjections;

            set
            {
                _markConjections = value;
                OnPropertyChanged();
            }
        }

        public bool MarkAdverbs
        {
            get => _markAdverbs;

            set
            {
                _markAdverbs = value;
                OnPropertyChanged();
            }
        }

        public bool MarkPreposition
        {
            get => _markPreposition;

            set
            {
                _markPreposition = value;
                OnPropertyChanged();
            }
        }

        public bool MarkSubjects
        {
            get => _markSubjects;

            set
            {
                _markSubjects = value;
                OnPropertyChanged();
            }
        }

        public bool MarkPredicates
        {
            get => _markPredicates;

            set
            {
                _markPredicates = value;
                OnPropertyChanged();
            }
        }

        public MarkupLegend Legend
        {
            get => _legend;

            set
            {
                _legend = value;
                OnPropertyChanged();
            }
        }

        public ImageSource ImageSourceSubject
        {
            get => _imageSourceSubject;

            set
            {
                _imageSourceSubject = value;
                OnPropertyChanged();
            }
        }

        public ImageSource ImageSourcePredicate
        {
            get => _imageSourcePredicate;

            set
            {
                _imageSourcePredicate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only "nb" selects the S and V icon set; every other value, including the default "da",
        /// selects X and O.
        /// </summary>
        public ConstituentImageType ConstituentImageType =>
            _language == "nb" ? ConstituentImageType.S_AND_V : ConstituentImageType.X_AND_O;

        /// <summary>
        /// Example: with Language "nb" the icons are subject_sDrawingImage and
        /// predicate_vDrawingImage; with "da" they are subject_xDrawingImage and
        /// predicate_oDrawingImage. Each assignment refreshes the item view.
        /// </summary>
        private void SetImageSources()
        {
            ImageSourceSubject = this.ConstituentImageType == ConstituentImageType.S_AND_V
                ? _parent.FindResource("subject_sDrawingImage") as ImageSource
                : _parent.FindResource("subject_xDrawingImage") as ImageSource;
            ImageSourcePredicate = this.ConstituentImageType == ConstituentImageType.S_AND_V
                ? _parent.FindResource("predicate_vDrawingImage") as ImageSource
                : _parent.FindResource("predicate_oDrawingImage") as ImageSource;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Refreshing before notifying makes the list regenerate its items, so their computed
        /// Background and ImageSource are read again; when ItemsSource is null the default view is
        /// null and only the event is raised.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            ((CollectionView)CollectionViewSource.GetDefaultView(View.ItemsSource))?.Refresh();
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private bool _readAloud;

        private bool _markNouns = true;

        private bool _markPronouns = true;

        private bool _markVerbs = true;

        private bool _markPast;

        private bool _markPresent;

        private bool _markAdjectives = true;

        private bool _markConjections;

        private bool _markAdverbs;

        private bool _markPreposition;

        private bool _markSubjects = true;

        private bool _markPredicates = true;

        private ImageSource _imageSourceSubject;

        private ImageSource _imageSourcePredicate;

        private MarkupLegend _legend;
    }
}
