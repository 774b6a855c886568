/*
 * Shows the grammar error currently selected on a tagged inline of the correction rich text box,
 * and lets the user accept or ignore it. UpdatePopup reads the inline's ICorrectionErrorItem and
 * fills the popup view model with the error's text, its correction and translated labels.
 * Accepting rewrites Run texts according to which form enum the error label parses as. Both
 * accepting and ignoring then remove the error id from every inline that carries it and call
 * MarkErrors. Init must run before either button is used, because both go through the correction
 * view model. Hovering an element for one second raises TextToRead with that element's text.
 */
using GuiWInFrame.ExtensionMethods;
using GuiWInFrame.ViewModels;
using Shared;
using Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using ToolTip = System.Windows.Controls.ToolTip;
using Timer = System.Timers.Timer;

namespace GuiWInFrame.GrammarCorrection.Views
{
    public partial class CorrectionPopup : UserControl
    {
        /// <summary>
        /// Application-wide manager whose current UI culture name picks the culture for every
        /// resource lookup.
        /// </summary>
        private readonly IResourceManager _resourceManager;
        private CorrectionPopupViewModel _correctionPopupVM;
        private CorrectionViewModel _correctionVM;
        /// <summary>
        /// The inline passed to the last UpdatePopup call; the Accept and Ignore handlers read its
        /// Tag, so UpdatePopup must have run first.
        /// </summary>
        private Inline _inlineStart;
        private Timer _readTimer;
        /// <summary>
        /// Text captured on mouse enter and sent when the timer elapses.
        /// </summary>
        private string _textToRead;
        /// <summary>
        /// Looks up translated labels, keyed by error type name or error label, in the embedded
        /// "GuiWInFrame.Properties.Resource" resources.
        /// </summary>
        private ResourceManager _translator;

        /// <summary>
        /// Raised at most once per Start of the read timer, carrying the hovered element's text.
        /// </summary>
        public event EventHandler<string> TextToRead;

        public CorrectionPopup()
        {
            _correctionPopupVM = new CorrectionPopupViewModel();
            DataContext = _correctionPopupVM;
            // AutoReset false makes each Start fire a single time after 1000 ms; Enabled false
            // keeps it idle until the first hover.
            _readTimer = new Timer
            {
                Enabled = false,
                Interval = 1000,
                AutoReset = false
            };
            _readTimer.Elapsed += ReadTimer_Elapsed;
            InitializeComponent();
            _translator = new ResourceManager("GuiWInFrame.Properties.Resource", typeof(Properties.Resources).Assembly);
            _resourceManager = ((App)Application.Current).ResourceManager;
        }

        private void ReadTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            TextToRead?.Invoke(this, _textToRead);
        }

        /// <summary>
        /// Stores the view model that supplies GrammarErrors, the CorrectionRichTextBox and
        /// MarkErrors, which the Accept and Ignore handlers depend on.
        /// </summary>
        public void Init(CorrectionViewModel correctionViewModel)
        {
            _correctionVM = correctionViewModel;
        }

        /// <summary>
        /// Measures the explanation wrapped at the block's actual width and shows the More button
        /// when the measured height exceeds MaxHeight (for example 180 px against 150). It never
        /// collapses the button; UpdatePopup does that.
        /// </summary>
        public void ShouldShowMoreButton()
        {
            var typeface = new Typeface(ExplanationTextBlock.FontFamily, ExplanationTextBlock.FontStyle, ExplanationTextBlock.FontWeight, ExplanationTextBlock.FontStretch);
            var pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            var formattedText = new FormattedText(ExplanationTextBlock.Text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, ExplanationTextBlock.FontSize, Brushes.Black, pixelsPerDip)
  {
    MaxTextWidth = ExplanationTextBlock.ActualWidth
  };
            formattedText.BuildGeometry(new Point(0, 0));

            if (formattedText.Height > ExplanationTextBlock.MaxHeight)
            {
                MoreButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Resets the explanation height limit to 150 and hides More, then shows the error at
        /// ShownErrorIndex in the inline's error list. If the tag is not an ICorrectionErrorItem,
        /// or the item has no errors, the view model keeps its previous values.
        /// </summary>
        public void UpdatePopup(Inline inlineStart, Dictionary<int, IGrammarError> grammarErrors)
        {
            ExplanationTextBlock.MaxHeight = 150;
            MoreButton.Visibility = Visibility.Collapsed;
            _inlineStart = inlineStart;
            if (_inlineStart.Tag is ICorrectionErrorItem correctionErrorItem && correctionErrorItem.HasErrors)
            {
                var errorId = correctionErrorItem.Errors[correctionErrorItem.ShownErrorIndex];
                // The error id must be a key in grammarErrors; a missing key throws
                // KeyNotFoundException.
                var error = grammarErrors[errorId];
                _correctionPopupVM.CurrentText = error.Text.Trim();
                _correctionPopupVM.CorrectionText = error.CorrectionText;
                _correctionPopupVM.Explanation = GetExplanation(error.ErrorLabel);
                // The error type's enum name is used as the resource key.
                _correctionPopupVM.ErrorType = _translator.GetString(error.ErrorType.ToString(), new CultureInfo(_resourceManager.GetCurrentUiCulture()));
            }
        }

        /// <summary>
        /// The label "NotSet" gives an empty explanation; any other label is used as a resource
        /// key, and ResourceManager.GetString returns null for a key it does not hold.
        /// </summary>
        private string GetExplanation(string errorLabel)
        {
            if (errorLabel == "NotSet")
            {
                return "";
            }
            return _translator.GetString(errorLabel, new CultureInfo(_resourceManager.GetCurrentUiCulture()));
        }

        private void Accept_Button_Click(object sender, RoutedEventArgs e)
        {
            // Fjern fejlmarkering og lav det element Run eller flere der er af den korrigerede tekst
            var correctionErrorItem = _inlineStart.Tag as ICorrectionErrorItem;
            // The error is taken from the correction view model's GrammarErrors, not from the
            // dictionary passed to UpdatePopup.
            var error = _correctionVM.GrammarErrors[correctionErrorItem.Errors[correctionErrorItem.ShownErrorIndex]];
            var errorId = correctionErrorItem.Errors[correctionErrorItem.ShownErrorIndex];

            // Every inline tagged with this id, in document order; the form handlers use positions
            // in this list, so index 0 is the first tagged inline.
            var inlinesWithError = FindInlinesWithErrorId(correctionErrorItem.Errors[correctionErrorItem.ShownErrorIndex]);

            // Each TryParse check is independent, so a label that parses in more than one of these
            // enums runs every matching handler in turn.
            if (Enum.TryParse(error.ErrorLabel, out CompoundForms compoundError))
                HandleCompoundError(error, inlinesWithError);
            if (Enum.TryParse(error.ErrorLabel, out PunctationForms punctuationForm))
                HandlePunctuationError(error, inlinesWithError);
            // The checks short-circuit: the first enum that matches is enough, and all five route
            // to the same single-word handler.
            if (Enum.TryParse(error.ErrorLabel, out VerbForms verbForm) ||
                Enum.TryParse(error.ErrorLabel, out AndetForms andetError) ||
                Enum.TryParse(error.ErrorLabel, out EneEndeForms eneEndeForm) ||
                Enum.TryParse(error.ErrorLabel, out AtOgForms atOgForm) ||
                Enum.TryParse(error.ErrorLabel, out EtEdeForms etEdeForm))
                HandleSingleWordErrors(error, inlinesWithError);

            // Errors and ErrorTypes are parallel lists, so the same index is removed from both to
            // keep them aligned.
            foreach (var inline in inlinesWithError)
            {
                var correctionErrorItem1 = inline.Tag as ICorrectionErrorItem;
                var indexOf = correctionErrorItem1.Errors.IndexOf(errorId);
                if (indexOf != -1)
                {
                    correctionErrorItem1.ErrorTypes.RemoveAt(indexOf);
                    correctionErrorItem1.Errors.RemoveAt(indexOf);
                }
            }
            // Highlighting is redrawn from the error lists that remain.
            _correctionVM.MarkErrors();
        }

        /// <summary>
        /// Replaces the first tagged Run with the trimmed correction and restores its trailing
        /// punctuation. For example, "runned," with the correction "ran" becomes "ran,". The first
        /// inline must be a Run whose trimmed text is not empty.
        /// </summary>
        private void HandleSingleWordErrors(IGrammarError error, List<Inline> inlinesWithError)
        {
            var run = inlinesWithError[0] as Run;
            var word = run.Text.Trim();
            var lastChar = word[word.Length - 1];
            run.Text = error.CorrectionText.Trim();
            if (!Char.IsLetterOrDigit(lastChar))
                run.Text += lastChar;
        }

        /// <summary>
        /// Chooses the edit by the parsed punctuation form: appending a period and capitalising,
        /// removing marks, setting the semicolon correction and turning the following run into a
        /// space, or otherwise appending a comma.
        /// </summary>
        private void HandlePunctuationError(IGrammarError error, List<Inline> inlinesWithError)
        {
            if (Enum.TryParse(error.ErrorLabel, out PunctationForms form))
            {
                // Appends "." to the first tagged run and capitalises the first character of the
                // run after the second tagged inline, so at least two tagged inlines are required.
                if (form == PunctationForms.noperiodAfterU0001)
                {
                    var end = inlinesWithError[0] as Run;
                    end.Text += ".";
                    var start = inlinesWithError[1].NextInline as Run;
                    start.Text = start.Text[0].ToString().ToUpper() + start.Text.Substring(1);
                }
                else if ((int)form >= 12 && (int)form <= 17)
                {
                    // For forms numbered 12 to 17, a run starting with a non-alphanumeric
                    // character is emptied when the next run is exactly " ", and otherwise becomes
                    // " ". For example, the runs "word", ",", " " leave "word", "", " ".
                    foreach (var inlineRun in inlinesWithError)
                    {
                        var run = inlineRun as Run;
                        if (!char.IsLetterOrDigit(run.Text[0]))
                        {
                            if ((inlineRun.NextInline as Run)?.Text == " ")
                                run.Text = "";
                            else
                                run.Text = " ";
                        }
                    }
                }
                else if (form == PunctationForms.multipartSemicolon3U0001)
                {
                    (inlinesWithError[0] as Run).Text = error.CorrectionText;
                    (inlinesWithError[0].NextInline as Run).Text = " ";
                }
                else
                {
                    // Any other punctuation form appends a comma to the first tagged run.
                    var run = inlinesWithError[0] as Run;
                    run.Text += ",";
                }

            }
        }

        /// <summary>
        /// Hyphen-related forms join the word parts by emptying one space run. The reversed forms
        /// replace the first tagged run with the correction, and any other compound form changes no
        /// text.
        /// </summary>
        private void HandleCompoundError(IGrammarError error, List<Inline> inlinesWithError)
        {
            if (Enum.TryParse(error.ErrorLabel, out CompoundForms form))
            {
                if (form == CompoundForms.wordHasErroneousMidHyphenU0001 ||
                    form == CompoundForms.wordHasErroneousMidHyphenPunctuatedU0001 ||
                    form == CompoundForms.wordHasErroneousMidHyphenCompoundU0001 ||
                    form == CompoundForms.wordHasErroneousMidHyphenHyphenU0001 ||
                    form == CompoundForms.wordHasErroneousMidHyphenDashU0001 ||
                    form == CompoundForms.wordHasErroneousMidHyphenHyphenCompoundPunctuationU0001 ||
                    form == CompoundForms.wordHasRedundantMidHyphenU0001 ||
                    form == CompoundForms.wordIsMissingMidHyphenU0001 ||
                    form == CompoundForms.wordIsMissingMidHyphenHyphenU0001 ||
                    form == CompoundForms.wordIsMissingMidHyphenPunctuatedU0001)
                {
                    foreach (var inlineRun in inlinesWithError)
                    {
                        var run = inlineRun as Run;
                        if (run.Text == " ")
                        {
                            run.Text = "";
                            // Only the first run that is exactly one space is cleared.
                            break;
                        }
                    }
                }
                else if (form == CompoundForms.wordHyphenSpaceReversedU0001 || form == CompoundForms.wordHyphenReversedU0001)
                {
                    (inlinesWithError[0] as Run).Text = error.CorrectionText;
                }
            }
        }

        /// <summary>
        /// Only the top-level inlines of Paragraph blocks are scanned; inlines nested inside spans,
        /// and blocks of other types, are not visited.
        /// </summary>
        private List<Inline> FindInlinesWithErrorId(int errorId)
        {
            var inlinesWithError = new List<Inline>();
            foreach (var block in _correctionVM.CorrectionRichTextBox.Document.Blocks)
            {
                if (block is Paragraph paragraph)
                {
                    if (paragraph is Paragraph par)
                    {
                        foreach (var inline in paragraph.Inlines)
                        {
                            if (inline.Tag is ICorrectionErrorItem correctionErrorItem)
                            {
                                if (correctionErrorItem.Errors.Contains(errorId))
                                {
                                    inlinesWithError.Add(inline);
                                }
                            }
                        }
                    }
                }
            }

            return inlinesWithError;
        }

        /// <summary>
        /// Removes the error from every tagged inline exactly as accepting does, but leaves the
        /// text unchanged.
        /// </summary>
        private void Ignore_Button_Click(object sender, RoutedEventArgs e)
        {
            var correctionErrorItem = _inlineStart.Tag as ICorrectionErrorItem;
            var errorId = correctionErrorItem.Errors[correctionErrorItem.ShownErrorIndex];

            var inlinesWithError = FindInlinesWithErrorId(correctionErrorItem.Errors[correctionErrorItem.ShownErrorIndex]);

            foreach (var inline in inlinesWithError)
            {
                var correctionErrorItem1 = inline.Tag as ICorrectionErrorItem;
                var indexOf = correctionErrorItem1.Errors.IndexOf(errorId);
                correctionErrorItem1.ErrorTypes.RemoveAt(indexOf);
                correctionErrorItem1.Errors.RemoveAt(indexOf);
            }
            _correctionVM.MarkErrors();
        }

        // TEXT TO SPEECH

        private void Speech_MouseEnter(object sender, MouseEventArgs e)
        {
            // A null text means there is nothing to read, so the timer is not started.
            if (sender is UIElement element)
            {
                _textToRead = element.GetUIElementText();
                if (_textToRead != null)
                    _readTimer.Start();
            }
        }

        /// <summary>
        /// Stopping the timer here cancels the pending read when the pointer leaves within the
        /// second.
        /// </summary>
        private void MouseLeave(object sender, MouseEventArgs e)
        {
            _readTimer.Stop();
        }

        /// <summary>
        /// If the hidden part is shorter than the button height plus 15, the limit grows by that
        /// amount; otherwise it becomes the current actual height. For example, with a 25 px
        /// button, ActualHeight 150 and MaxHeight 150, the difference 0 is below 40, so MaxHeight
        /// and Height become 190.
        /// </summary>
        private void MoreButton_Click(object sender, RoutedEventArgs e)
        {
            var buttonHeight = MoreButton.ActualHeight + 15;
            if ((ExplanationTextBlock.ActualHeight - ExplanationTextBlock.MaxHeight) < buttonHeight)
            {
                ExplanationTextBlock.MaxHeight += buttonHeight;
                ExplanationTextBlock.Height = ExplanationTextBlock.MaxHeight;
            }
            else
            {
                ExplanationTextBlock.MaxHeight = ExplanationTextBlock.ActualHeight;
                ExplanationTextBlock.Height = ExplanationTextBlock.MaxHeight;
            }
            // One click expands the text once, after which the button is hidden.
            MoreButton.Visibility = Visibility.Collapsed;
        }
    }
}
