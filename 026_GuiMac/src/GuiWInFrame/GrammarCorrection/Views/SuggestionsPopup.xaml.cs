/*
 * Shows spelling suggestions for a tagged inline and applies or dismisses them. UpdatePopup sets
 * the word and asks the controller for suggestions in the parent view's grammar language. The
 * controller answers through its finished or failed event, whose handlers update the list, label
 * and spinner. Choosing a suggestion rewrites the Run, and Ignore leaves the text as it is. Both
 * then clear the tag, remark errors and tell the parent view the check is finished.
 */
using GuiWInFrame.Controls;
using Shared;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GuiWInFrame.GrammarCorrection.Views
{
  public partial class SuggestionsPopup : UserControl
  {
    private SuggestionsPopupViewModel _suggestionsPopupViewModel;
    private ISuggestionsController _suggestionsController;
    private ILog _log;
    private Inline _inlineStart;
    private CorrectionView _parentView;

    public SuggestionsPopup()
    {
      InitializeComponent();
      _suggestionsPopupViewModel = new SuggestionsPopupViewModel();
      DataContext = _suggestionsPopupViewModel;
    }

    /// <summary>
    /// Must run before UpdatePopup or CleanUp, which use the controller and the parent view.
    /// </summary>
    public void Init(ILog log, ISuggestionsController suggestionsController, CorrectionView parentView)
    {
      _suggestionsController = suggestionsController;
      _suggestionsController.GetSuggestionsFinished += GetSuggestionsFinished;
      _suggestionsController.GetSuggestionsFailed += GetSuggestionsFailed;
      _parentView = parentView;
      _log = log;
    }

    /// <summary>
    /// Cancels all pending requests for this popup, clears the view model and refreshes which
    /// controls are visible.
    /// </summary>
    public void CleanUp()
    {
      _suggestionsController.CancelGetSuggestions(this, CancelMode.All);
      _suggestionsPopupViewModel.Clear();
      ToogleSpinner();
    }

    public void UpdatePopup(Inline inlineStart)
    {
      _inlineStart = inlineStart;
      if (_inlineStart.Tag is ISpellingErrorItem SpellingErrorItem)
      {
        _suggestionsPopupViewModel.Word = SpellingErrorItem.Text;
        // The label reflects the suggestions the view model already holds, until the finished or
        // failed handler sets it again.
        if (_suggestionsPopupViewModel.Suggestions == null)
        {
          SpellingSuggestionsLabel.Content = Properties.Resource.SpellingSuggestionsListNoSuggestions;
        }
        else
        {
          SpellingSuggestionsLabel.Content = Properties.Resource.SpellingSuggestionsList;
        }

        ToogleSpinner();
        _suggestionsController.StartGetSuggestions(_suggestionsPopupViewModel.Word, _parentView.GrammarVM.Language);
      }

    }

    private void GetSuggestionsFailed(object sender, string word)
    {
      _log.LogDebug(GetType(), "Could not get suggestions for word " + word);
      SpellingSuggestionsLabel.Content = Properties.Resource.SpellingSuggestionsListNoSuggestions;
      _suggestionsPopupViewModel.UpdateSuggestions(word, null);
      ToogleSpinner();
    }

    private void GetSuggestionsFinished(object sender, SpellingSuggestionsResult e)
    {
      // A result with no word is dropped without touching the label or the spinner.
      if (e == null || string.IsNullOrEmpty(e.Word))
        return;
      _suggestionsPopupViewModel.UpdateSuggestions(e.Word, e.Suggestions);
      // Only a null list gets the no-suggestions label; an empty list gets the normal one.
      if (e.Suggestions == null)
      {
        SpellingSuggestionsLabel.Content = Properties.Resource.SpellingSuggestionsListNoSuggestions;
      }
      else
      {
        SpellingSuggestionsLabel.Content = Properties.Resource.SpellingSuggestionsList;
      }
      ToogleSpinner();
    }

    private void Suggestion_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // An empty or cleared selection applies nothing.
      var value = SuggestionsListView.SelectedValue?.ToString();
      if (string.IsNullOrEmpty(value))
      {
        return;
      }
      AcceptSpellingError(value);
    }

    /// <summary>
    /// Shows the list and Ignore button when the view model has a word, and the spinner otherwise.
    /// </summary>
    private void ToogleSpinner()
    {
      if (_suggestionsPopupViewModel.HasWord == true)
      {
        SuggestionsListView.Visibility = Visibility.Visible;
        IgnoreButton.Visibility = Visibility.Visible;
        SuggestionsSpinner.Visibility = Visibility.Collapsed;
      }
      else
      {
        SuggestionsListView.Visibility = Visibility.Collapsed;
        IgnoreButton.Visibility = Visibility.Collapsed;
        SuggestionsSpinner.Visibility = Visibility.Visible;
      }
    }

    private void IgnoreButton_Click(object sender, RoutedEventArgs e)
    {
      IgnoreSpellingError();
    }

    private void IgnoreSpellingError()
    {
      if (_inlineStart.Tag is ISpellingErrorItem)
      {
        // Clearing the tag stops the inline from counting as a spelling error.
        _inlineStart.Tag = null;
      }
      _parentView.CorrectionVM.MarkErrors();
      _parentView.CheckSpellingErrorFInished(this);
    }
    private void AcceptSpellingError(string text)
    {
      if (_inlineStart.Tag is ISpellingErrorItem)
      {
        // Only a Run has its text replaced; another inline type keeps its tag.
        if (_inlineStart is Run run)
        {
          run.Text = text;
          _inlineStart.Tag = null;
        }
      }
      _parentView.CorrectionVM.MarkErrors();
      _parentView.CheckSpellingErrorFInished(this);
    }
  }
}
