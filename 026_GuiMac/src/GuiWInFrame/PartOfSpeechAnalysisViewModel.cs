/*
 * Represents one analysed word for display: its text, part of speech, tense and grammar
 * constituent, plus computed Background and ImageSource values that a list binds to. Both computed
 * values are worked out from the shared GrammarViewModel switches each time they are read. This
 * class never raises a change for them, so they update on screen only when GrammarViewModel
 * refreshes the list view. The constructor loads one icon set from the parent window's resources,
 * chosen by the grammar model's language at that moment, and keeps it for the item's lifetime.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using Shared;

namespace GuiWInFrame
{
    internal class PartOfSpeechAnalysisViewModel : INotifyPropertyChanged, IPosInterface
    {
        /// <summary>
        /// The eight constituent icons are set only in the constructor; FindResource throws when a
        /// key is missing, while the as cast leaves a field null if the resource is not an
        /// ImageSource.
        /// </summary>
        private readonly ImageSource subjectXImage;

        private readonly ImageSource subjectRightImage;

        private readonly ImageSource subjectLeftImage;

        private readonly ImageSource subjectCenterImage;

        private readonly ImageSource predicateOImage;

        private readonly ImageSource predicateRightImage;

        private readonly ImageSource predicateLeftImage;

        private readonly ImageSource predicateCenterImage;

        public int PosType { get; set; }

        // ---------------------------
        // Past/Present
        // ---------------------------

        private readonly SolidColorBrush verbPast = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#DA7CC7"));

        /// <summary>
        /// Each instance creates its own brushes; the two tense brushes replace the part-of-speech
        /// colours whenever a tense switch is on.
        /// </summary>
        private readonly SolidColorBrush varbPresent = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#70D4FF"));

        // ---------------------------
        // POS
        // ---------------------------

        private readonly SolidColorBrush nounBrush = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#cfe7fc"));

        private readonly SolidColorBrush pronounBrush = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#e2d7f4"));

        private readonly SolidColorBrush verbBrush = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#fbdbda"));

        private readonly SolidColorBrush adjectiveBrush = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#d6ebd7"));

        private readonly SolidColorBrush conjuctionBrush = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#fad7bb"));

        private readonly SolidColorBrush adverbBrush = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#bae9ef"));

        private readonly SolidColorBrush prepositionBrush = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#fae3bb"));

        /// <summary>
        /// Default background, returned for any word that no enabled switch matches, including a
        /// Pos value with no case in Background.
        /// </summary>
        private readonly SolidColorBrush noneBrush = new SolidColorBrush(Colors.White);

        /// <summary>
        /// The grammar model is assigned through its property, so PropertyChanged is raised before
        /// anyone can subscribe; it must not be null, since its ConstituentImageType is read right
        /// after.
        /// </summary>
        public PartOfSpeechAnalysisViewModel(Window parent, GrammarViewModel grammarViewModel)
        {
            GrammarViewModel = grammarViewModel;

            // The icon set is fixed here; changing Language later affects only items built
            // afterwards, not this one.
            if (grammarViewModel.ConstituentImageType == ConstituentImageType.S_AND_V)
            {
                // S_AND_V
                subjectXImage = parent.FindResource("subject_sDrawingImage") as ImageSource;
                subjectLeftImage = parent.FindResource("subject_s_leftDrawingImage") as ImageSource;
                subjectRightImage = parent.FindResource("subject_s_rightDrawingImage") as ImageSource;
                subjectCenterImage = parent.FindResource("subject_s_bothDrawingImage") as ImageSource;

                predicateOImage = parent.FindResource("predicate_vDrawingImage") as ImageSource;
                predicateLeftImage = parent.FindResource("predicate_v_leftDrawingImage") as ImageSource;
                predicateRightImage = parent.FindResource("predicate_v_rightDrawingImage") as ImageSource;
                predicateCenterImage = parent.FindResource("predicate_v_bothDrawingImage") as ImageSource;
            }
            else
            {
                // X_AND_O
                subjectXImage = parent.FindResource("subject_xDrawingImage") as ImageSource;
                subjectLeftImage = parent.FindResource("subject_x_leftDrawingImage") as ImageSource;
                subjectRightImage = parent.FindResource("subject_x_rightDrawingImage") as ImageSource;
                subjectCenterImage = parent.FindResource("subject_x_bothDrawingImage") as ImageSource;

                predicateOImage = parent.FindResource("predicate_oDrawingImage") as ImageSource;
                predicateLeftImage = parent.FindResource("predicate_o_leftDrawingImage") as ImageSource;
                predicateRightImage = parent.FindResource("predicate_o_rightDrawingImage") as ImageSource;
                predicateCenterImage = parent.FindResource("predicate_0_bothDrawingImage") as ImageSource;
            }
        }

        // ---------------------------
        // Model
        // ---------------------------

        private GrammarViewModel grammarViewModel;

        /// <summary>
        /// Assigning the same instance raises nothing. A different instance raises PropertyChanged,
        /// but Background and ImageSource are not notified, so the screen keeps old values until
        /// the list is refreshed, and the icons stay the set loaded by the constructor.
        /// </summary>
        public GrammarViewModel GrammarViewModel
        {
            get => grammarViewModel;

            set
            {
                if (grammarViewModel != value)
                {
                    grammarViewModel = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Text, Pos, PosFeatures, Constituent and TenseForms are plain auto-properties with no
        /// change notification, so changes made after binding show only once the list is refreshed.
        /// </summary>
        public string Text { get; set; }

        // ---------------------------
        // POS Type
        // ---------------------------

        public POS Pos { get; set; }

        public PosFeatures PosFeatures { get; set; }

#pragma warning disable SA1623 // Property summary documentation should match accessors
        /// <summary>   Gets and sets the parsing data for the meaning constituent. </summary>
        ///
        /// <value> The constituent. </value>
        public Constituents Constituent { get; set; }

        /// <summary>   Gets or sets the tense forms. </summary>
        ///
        /// <value> The tense forms. </value>
        public TenseForms TenseForms { get; set; }

        // ---------------------------
        // Background
        // ---------------------------
        public Brush Background
        {
            // Tense marking takes priority: while either tense switch is on, the part-of-speech
            // switches are ignored entirely.
            get
            {
                var brush = noneBrush;

                if (this.GrammarViewModel.MarkPast || this.GrammarViewModel.MarkPresent)
                {
                    // Example: MarkPast on, MarkPresent off and a word in the present tense:
                    // neither branch matches and the word stays white, even if it is a verb and
                    // MarkVerbs is on.
                    if (this.TenseForms == TenseForms.Present && this.GrammarViewModel.MarkPresent)
                    {
                        brush = this.varbPresent;
                    }
                    else if (this.TenseForms == TenseForms.Past && this.GrammarViewModel.MarkPast)
                    {
                        brush = this.verbPast;
                    }
                }
                else
                {
                    // Each part of speech is coloured only if its own switch is on; conjunctions,
                    // adverbs and prepositions start switched off in GrammarViewModel, so they
                    // show white until enabled.
                    switch (this.Pos)
                    {
                        case POS.verb:
                            if (this.GrammarViewModel.MarkVerbs)
                            {
                                brush = this.verbBrush;
                            }

                            break;
                        case POS.noun:
                            if (this.GrammarViewModel.MarkNouns)
                            {
                                brush = this.nounBrush;
                            }

                            break;
                        case POS.pronoun:
                            if (this.GrammarViewModel.MarkPronouns)
                            {
                                brush = this.pronounBrush;
                            }

                            break;
                        case POS.adjective:
                            if (this.GrammarViewModel.MarkAdjectives)
                            {
                                brush = this.adjectiveBrush;
                            }

                            break;
                        case POS.conjuction:
                            if (this.GrammarViewModel.MarkConjuctions)
                            {
                                brush = this.conjuctionBrush;
                            }

                            break;
                        case POS.adverb:
                            if (this.GrammarViewModel.MarkAdverbs)
                            {
                                brush = this.adverbBrush;
                            }

                            break;
                        case POS.preposition:
                            if (this.GrammarViewModel.MarkPreposition)
                            {
                                brush = this.prepositionBrush;
                            }

                            break;
                    }
                }

                return brush;
            }
        }

        // ----------------------------------
        // Grammar constituents
        // ----------------------------------

        public ImageSource ImageSource
        {
            // Returns null, meaning no icon, when the constituent has no case below or its switch
            // is off; the four subject shapes follow MarkSubjects and the four predicate shapes
            // follow MarkPredicates.
            get
            {
                ImageSource imageSource = null;
                switch (this.Constituent)
                {
                    // A lone constituent gets the single icon; the Left, Right and Both cases pick
                    // the left, right or two-sided variants loaded in the constructor, so
                    // predicateBoth maps to predicateCenterImage.
                    case Constituents.subjectX:
                        if (this.grammarViewModel.MarkSubjects)
                        {
                            imageSource = this.subjectXImage;
                        }

                        break;
                    case Constituents.predicateO:
                        if (this.grammarViewModel.MarkPredicates)
                        {
                            imageSource = this.predicateOImage;
                        }

                        break;
                    case Constituents.predicateRight:
                        if (this.grammarViewModel.MarkPredicates)
                        {
                            imageSource = this.predicateRightImage;
                        }

                        break;
                    case Constituents.predicateBoth:
                        if (this.grammarViewModel.MarkPredicates)
                        {
                            imageSource = this.predicateCenterImage;
                        }

                        break;
                    case Constituents.predicateLeft:
                        if (this.grammarViewModel.MarkPredicates)
                        {
                            imageSource = this.predicateLeftImage;
                        }

                        break;
                    case Constituents.subjectLeft:
                        if (this.grammarViewModel.MarkSubjects)
                        {
                            imageSource = this.subjectLeftImage;
                        }

                        break;
                    case Constituents.subjectRight:
                        if (this.grammarViewModel.MarkSubjects)
                        {
                            imageSource = this.subjectRightImage;
                        }

                        break;
                    case Constituents.subjectBoth:
                        if (this.grammarViewModel.MarkSubjects)
                        {
                            imageSource = this.subjectCenterImage;
                        }

                        break;
                }

                return imageSource;
            }
        }

        // #################################
        // Plumbing for INofifyPropertyChanged
        // #################################
        public event PropertyChangedEventHandler PropertyChanged;

        // plumbing for INotifyPropertyChanged
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            // In this class only the GrammarViewModel setter calls this, so that is the only
            // change the item reports.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
