/*
 * Hosts the editable correction text box and runs a two-step check on its text. Spelling goes
 * first through the spelling controller; when GetSpellingErrorsFinished receives an empty error
 * list, the same text goes on to grammar analysis through the grammar controller. Each result
 * handler clears the document blocks and lets CorrectionVM rebuild them with error-tagged inlines.
 * Hovering those inlines opens an explanation or suggestion popup near the pointer, and a click
 * freezes it. One progress window is shared by both steps: it is created only when none exists and
 * is hidden and nulled on finish, failure or cancel. TextTrimmer is a separate string extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Dictionary;
using Grammar;
using GuiWInFrame.Timers;
using GuiWInFrame.ViewModels;
using Shared;
using Shared.Interfaces;
using Microsoft.Win32;

namespace GuiWInFrame.GrammarCorrection.Views
{
  public class SpaceTag
  {
    public IAnalysisTextItem Paragraph;
  }

  public partial class CorrectionView : UserControl
  {
    #region Private fields
    private readonly ILog _log = Log.Instance;
    private readonly IResourceManager _resourceManager = ResourceManager.Instance;
    private readonly IGrammarController _grammarController = GrammarController.Instance;
    private readonly ISpellingController _spellingController = SpellingController.Instance;
    /// <summary>
    /// Replaced on every StartAnalysis call with the trimmed text, the language and the all-errors
    /// mode.
    /// </summary>
    protected AnalysisProcessSettings _analysisProcessSettings;
    /// <summary>
    /// Receives hovered words through ReadWord, and StopReadWord whenever the pointer leaves a
    /// readable area.
    /// </summary>
    private readonly ReadRequestTimer _readRequestTimer;
    /// <summary>
    /// The inline whose error popup was last opened; a click on this same inline while the popup
    /// shows freezes it.
    /// </summary>
    private Inline _lastHoveredInline = null;
    /// <summary>
    /// The latest inline given to CheckHoveredMouse, whatever its tag; leaving it hides the popup.
    /// </summary>
    private Inline _currentHoverInline = null;
    // multiple mouse enter/exit due to many inline runs, but we still need to listen
    // to run enter/exit to get position to show popup, so use this to disable document click
    private bool _disableDocumentClick = false;
    /// <summary>
    /// Set by ReplaceText and cleared by UpdateCorrection, so a replaced text is checked again
    /// once.
    /// </summary>
    private bool _isTextDirty = false;
    /// <summary>
    /// Shared by the spelling and grammar steps; null means no window is showing, and the next
    /// start creates a new one.
    /// </summary>
    private ProgressBarWindow _progressBarWindow = null;
    #endregion
    #region Public properties

    #region Event handlers
    /// <summary>
    /// Passed to the progress window built for the spelling step.
    /// </summary>
    private event EventHandler<CancelMode> CancelSpellingAnalysis;
    private event EventHandler<CancelMode> CancelGrammarAnalysis;
    #endregion

    private Grammar.Grammar _grammar { get; } = ServiceLocator.Current.Resolve<Grammar.Grammar>();
    public GrammarViewModel GrammarVM { get; set; }

    public CorrectionViewModel CorrectionVM { get; set; }

    public GrammarWindow GrammarWin { get; set; }

    #endregion

    #region Public functions

    #region UserControl Event handlers
    /// <summary>
    /// Rechecks only when tab index 1 is selected, and always starts again from the spelling step.
    /// </summary>
    public void UpdateCorrection()
    {
      if (GrammarWin.GrammarControl.SelectedIndex == 1 && _isTextDirty)
      {
        _isTextDirty = false;
        var textToAnalyze = GetModifiedText();
        StartGetSpellingErrors(textToAnalyze);
      }
    }

    /// <summary>
    /// A click on a non-inline sender, or any click while frozen, unfreezes and stops, so a second
    /// click releases a frozen popup.
    /// </summary>
    public void MouseLeftButtonDown_Event(object sender, MouseButtonEventArgs e)
    {
      if (!(sender is Inline inline) || CorrectionVM.FreezePopup)
      {
        CorrectionVM.FreezePopup = false;
        return;
      }

      CheckHoveredMouse(inline);

      // For a click on an error run, CheckHoveredMouse has just set _lastHoveredInline to this
      // inline, so the popup freezes on the first click.
      if (_lastHoveredInline == inline && CorrectionVM.PopupVisible)
      {
        CorrectionVM.FreezePopup = true;
      }
    }

    // whole chunk of text is getting this event
    public void Run_MouseEnter(object sender, MouseEventArgs e)
    {
      // this event is too general
      _disableDocumentClick = true;

      // Non-inline senders leave _disableDocumentClick set until a Run_MouseExit clears it.
      if (!(sender is Inline inline))
        return;

      if (CorrectionVM.FreezePopup)
        return;

      CheckHoveredMouse(inline);

      if (GrammarVM.ReadAloud)
      {
        // Only a Run has Text; other inline kinds give null, which TryRead ignores.
        TryRead((_currentHoverInline as Run)?.Text);
      }

      if (CorrectionVM.PopupVisible)
      {
        var pos = e.GetPosition(CorrectionRichTextBox);
        // A negative Y is logged and dropped, so the popup keeps its old position.
        if(pos.Y < 0.0)
        {
          _log.LogDebug(this.GetType(), $"Wrong CorrectionRichTextBox pos x: {pos.X}, pos.Y: {pos.Y}");
          return;
        }
          
        UpdateHoverBoxPosition(pos.X, pos.Y);
      }
    }

    public void Run_MouseExit(object sender, MouseEventArgs e)
    {
      _disableDocumentClick = false;
      // A frozen popup is hidden on any exit, but FreezePopup stays true.
      if (_currentHoverInline == sender || CorrectionVM.FreezePopup)
      {
        CorrectionVM.PopupVisible = false;
      }
    }

    public void ReplaceText(string inputText)
    {
      CorrectionVM.ReplaceText(inputText);
      _isTextDirty = true;
    }

    public void HidePopup()
    {
      CorrectionVM.PopupVisible = false;
    }
    public void CleanupSuggestions()
    {
      SuggestionsPopupView.CleanUp();
    }

    /// <summary>
    /// The document is cleared first because UpdateTextWithErrors rebuilds its blocks from the
    /// int-keyed correction and grammar error maps.
    /// </summary>
    public void AllErrorsAnalysisFinished(object sender, (AnalysisProcessSettings settings, (Dictionary<int, ICorrectionErrorItem> correctionErrors, Dictionary<int, IGrammarError> grammarErrors) errors) result)
    {
      _log.LogDebug(GetType(), "Called");
      CorrectionRichTextBox.Document.Blocks.Clear();
      CorrectionVM.UpdateTextWithErrors(result.errors);
      _log.LogDebug(GetType(), "Rendering finish");
      HideProgressBar();
    }

    /// <summary>
    /// If spelling errors remain, the user is still in the spelling step. Otherwise the current
    /// text goes through GetSpellingErrorsFinished with an empty list, which moves on to grammar.
    /// </summary>
    public void CheckSpellingErrorFInished(SuggestionsPopup sender)
    {
      if (CorrectionVM.HasSpellingErrors())
      {
        return;
      }

      var textToAnalyze = GetModifiedText();
      GetSpellingErrorsFinished(sender, (textToAnalyze, new List<ISpellingErrorItem>()));
    }
    #endregion

    #region Helper functions
    /// <summary>
    /// Reads the string value MenuDropAlignment under the current user key. CreateSubKey opens the
    /// key, or creates it if absent. It returns -1 for "0", 1 for any other integer, and 0 when the
    /// value is missing or not a number.
    /// </summary>
    private int GetPopupAlignment()
    {
      const string registryKey = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Windows";
      using (var key = Registry.CurrentUser.CreateSubKey(registryKey))
      {
        if (key?.GetValue("MenuDropAlignment") is string value)
        {
          if (int.TryParse(value, out int result))
            return result == 0 ? -1 : 1;

          _log.LogDebug(GetType(), "position is unknown " + value);
        }
      }

      return 0;
    }

    #endregion

    #region Event handling

    /// <summary>
    /// With spell check on, indicator 1 goes active and spelling runs first. Otherwise grammar runs
    /// at once with indicator 2 active. The text is handed to GrammarWin in either case.
    /// </summary>
    private void AnalysisButton_Clicked(object sender, RoutedEventArgs e)
    {
      var textToAnalyze = GetModifiedText();

      if (CorrectionVM.SpellCheckEnabled)
      {
        ToggleState(GrammarState.Processing, IndicatorState.Active, IndicatorState.Inactive);
        
        StartGetSpellingErrors(textToAnalyze);
      }
      else
      {
        ToggleState(GrammarState.Processing, IndicatorState.Inactive, IndicatorState.Active);

        StartAnalysis(textToAnalyze);
      }

      GrammarWin.SetInputText(textToAnalyze);
    }

    /// <summary>
    /// Returns the whole document text, including the trailing line break a TextRange gives;
    /// callers strip it where needed.
    /// </summary>
    private string GetModifiedText()
    {
      var range = new TextRange(CorrectionRichTextBox.Document.ContentStart, CorrectionRichTextBox.Document.ContentEnd);
      return range.Text;
    }

    /// <summary>
    /// Grammar failure and spelling failure both close the progress window and show the same modal
    /// alert.
    /// </summary>
    private void AnalysisFailed(object sender, AnalysisModes analysisMode)
    {
      _log.LogDebug(GetType(), "Called");

      HideProgressBar();

      AlertWindow.ShowModal(null, Properties.Resource.CdOrdLabel, Properties.Resource.GrammarAnalysisError, AlertWindowButton.OK, MessageBoxImage.None);
    }

    private void GetSpellingErrorsFailed(object sender, EventArgs e)
    {
      _log.LogDebug(GetType(), "Called");

      HideProgressBar();

      AlertWindow.ShowModal(null, Properties.Resource.CdOrdLabel, Properties.Resource.GrammarAnalysisError, AlertWindowButton.OK, MessageBoxImage.None);
    }

    private void GetSpellingErrorsCanceled(object sender, EventArgs e)
    {
      HideProgressBar();
    }

    private void AnalysisCancelled(object sender, AnalysisModes analysisMode)
    {
      HideProgressBar();
    }

    #endregion

    #region Private helper functions

    private void UpdateHoverBoxPosition(double xOffset, double yOffset)
    {
      var lHeight = CorrectionRichTextBox.Document.LineHeight;

      if (CorrectionVM.FreezePopup)
        return;

      var popupMargin = 4 + GrammarStateIndicator.ActualHeight;

      var line = (int)(yOffset / lHeight) + 1;

      // Shifts by half the popup width times the registry alignment. Example: width 200, x 50 and
      // alignment -1 give 50 - 100 = -50.
      TextErrorPopup.HorizontalOffset = xOffset + PopupStackPanel.ActualWidth / 2 * GetPopupAlignment();
      TextErrorPopup.VerticalOffset = line * lHeight + popupMargin;

      _log.LogVariable(GetType(), "xOffset", TextErrorPopup.HorizontalOffset.ToString());
      _log.LogVariable(GetType(), "yOffset", TextErrorPopup.VerticalOffset.ToString());

      var extentHeight = PopupStackPanel.ActualHeight;
      // If the popup would pass the control's bottom, it moves up by its own height plus one line
      // and the margin, so it sits above the line.
      if (TextErrorPopup.VerticalOffset + extentHeight > ActualHeight)
      {
        TextErrorPopup.VerticalOffset -= extentHeight + lHeight + popupMargin;
      }
    }

    /// <summary>
    /// Hides first, then reopens only for a correction item with errors and a non-negative
    /// ShownErrorIndex, or for a spelling item. Any other tag leaves the popup hidden.
    /// </summary>
    private void CheckHoveredMouse(Inline inline)
    {
      if (inline == null)
        return;

      CorrectionVM.PopupVisible = false;

      _currentHoverInline = inline;

      if (inline.Tag is ICorrectionErrorItem correctionErrorItem)
      {
        if (correctionErrorItem.HasErrors && correctionErrorItem.ShownErrorIndex >= 0)
        {
          ExplanationPopupView.UpdatePopup(inline, CorrectionVM.GrammarErrors);
          CorrectionVM.PopupVisible = true;
          ExplanationPopupView.ShouldShowMoreButton();
          _lastHoveredInline = inline;
        }
      }
      else if (inline.Tag is ISpellingErrorItem)
      {
        SuggestionsPopupView.UpdatePopup(inline);
        CorrectionVM.PopupVisible = true;
        _lastHoveredInline = inline;
      }
    }

    private void StartAnalysisTextBlock_MouseEnter(object sender, MouseEventArgs e)
    {
      if (!GrammarVM.ReadAloud)
        return;

      var textBlock = e.OriginalSource as TextBlock;
      TryRead(textBlock.Text);
    }

    private void StartAnalysisTextBlock_MouseLeave(object sender, MouseEventArgs e)
    {
      _readRequestTimer.StopReadWord();
    }

    /// <summary>
    /// Sends the word straight to GrammarWin, with no delay; ExplanationPopupView_TextToRead uses
    /// this path.
    /// </summary>
    private void CallReadAloud(string wordToRead)
    {
      _log.LogDebug(GetType(), "Timer has run out");
      _log.LogDebug(GetType(), "about to read: " + wordToRead);
      GrammarWin.InvokeGuiTextRequest(this, wordToRead);
    }

    /// <summary>
    /// The flag is true while the pointer is inside a run, so only clicks outside runs unfreeze the
    /// popup here.
    /// </summary>
    private void Document_MouseLeftButtonDown_Event(object sender, MouseButtonEventArgs e)
    {
      if (!_disableDocumentClick)
        CorrectionVM.FreezePopup = false;
    }

    /// <summary>
    /// Null or empty words never reach the read timer.
    /// </summary>
    private void TryRead(string wordToRead)
    {
      if (!string.IsNullOrEmpty(wordToRead))
      {
        _readRequestTimer.ReadWord(wordToRead);
      }
    }

    private void CorrectionRichTextBox_MouseLeave(object sender, MouseEventArgs e)
    {
      _readRequestTimer.StopReadWord();
    }

    /// <summary>
    /// Copy and cut put only the plain text of the selection on the clipboard. Cut then empties the
    /// selection. Marking the event handled stops the default command.
    /// </summary>
    private void CorrectionRichTextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (ReferenceEquals(e.Command, ApplicationCommands.Copy) || ReferenceEquals(e.Command, ApplicationCommands.Cut))
      {
        var range = CorrectionRichTextBox.Selection;
        Clipboard.SetText(range.Text);
        if (ReferenceEquals(e.Command, ApplicationCommands.Cut))
        {
          range.Text = string.Empty;
        }

        e.Handled = true;
      }
    }

    /// <summary>
    /// Nulling the field makes the next start build a fresh window.
    /// </summary>
    private void HideProgressBar()
    {
      _log.LogDebug(GetType(), "Called");

      _progressBarWindow?.Hide();
      _progressBarWindow = null;
    }

    #region Read SettingsHeader

    private void SettingsHeader_MouseEnter(object sender, MouseEventArgs e)
    {
      if (!GrammarVM.ReadAloud)
        return;

      var label = e.OriginalSource as Label;

      TryRead(label.Content as string);
    }

    private void DockPanel_Setting_MouseEnter(object sender, MouseEventArgs e)
    {
      if (!GrammarVM.ReadAloud)
        return;

      var panel = e.OriginalSource as DockPanel;

      TryRead(GetLabel(panel.Children));
    }

    private string GetLabel(UIElementCollection uIElementCollection)
    {
      var label = GetControl<Label>(uIElementCollection);
      return label?.Content as string;
    }

    /// <summary>
    /// Returns the first child of type T, or null when the collection is null or holds none.
    /// </summary>
    private T GetControl<T>(UIElementCollection uIElementCollection) where T : UIElement
    {
      var collection = uIElementCollection?.Cast<UIElement>();
      return collection?.FirstOrDefault(x => x is T) as T;
    }

    private void GrammarRead_MouseLeave(object sender, MouseEventArgs e)
    {
      _readRequestTimer.StopReadWord();
    }
    #endregion

    #endregion
    #endregion

    /// <summary>
    /// Bitmap pastes are cancelled; every other format is forced to Unicode text, so pasted
    /// formatting is dropped.
    /// </summary>
    private void CorrectionRichTextBox_Pasting(object sender, DataObjectPastingEventArgs e)
    {
      if (e.FormatToApply == "Bitmap")
      {
        e.CancelCommand();
      }
      else
      {
        e.FormatToApply = DataFormats.UnicodeText;
      }
    }

    /// <summary>
    /// The grammar step: the popup is hidden before the text is sent.
    /// </summary>
    private void StartAnalysis(string text)
    {
      HidePopup();

      // Drops the last two characters when the text ends in a line break, which covers a trailing
      // "\r\n".
      if (text.EndsWith("\n"))
        text = text.Substring(0, text.Length - 2);

      // Texts of 3000 characters or more only raise an alert; whitespace-only text does nothing
      // and shows no progress.
      if (text.Length >= 3000)
      {
        AlertWindow.ShowModal(null, Properties.Resource.CdOrdLabel, Properties.Resource.TextTooLong, AlertWindowButton.OK, MessageBoxImage.None);
        return;
      }

      if (!string.IsNullOrWhiteSpace(text))
      {
        _analysisProcessSettings = new AnalysisProcessSettings
        {
          Text = text,
          LanguageCode = GrammarVM.Language,
          AnalysisMode = AnalysisModes.AllErrorsAnalysis
        };

        // The window is built with the grammar cancel event only if none exists.
        // GetSpellingErrorsFinished hides the spelling window before calling here, so a new one is
        // built.
        if (_progressBarWindow == null)
          _progressBarWindow = new ProgressBarWindow(Properties.Resource.ProcessingGrammarCorrection, CancelGrammarAnalysis, Properties.Resource.CancelButton, true);

        _grammarController.StartAnalysis(this, _analysisProcessSettings);
        _progressBarWindow.Start(GrammarWin);
      }
    }

    /// <summary>
    /// Unlike StartAnalysis, the trailing line break is kept, so it counts toward the 3000 limit.
    /// </summary>
    private void StartGetSpellingErrors(string text)
    {
      HidePopup();

      if (text.Length >= 3000)
      {
        AlertWindow.ShowModal(null, Properties.Resource.CdOrdLabel, Properties.Resource.TextTooLong, AlertWindowButton.OK, MessageBoxImage.None);
        return;
      }

      if (!string.IsNullOrWhiteSpace(text))
      {
        CorrectionVM.GrammarState = GrammarState.ProcessingSpellChecking;

        if (_progressBarWindow == null)
          _progressBarWindow = new ProgressBarWindow(Properties.Resource.ProcessingGrammarCorrection, CancelSpellingAnalysis, Properties.Resource.CancelButton, true);

        _spellingController.StartGetSpellingErrors(text, GrammarVM.Language);
        _progressBarWindow.Start(GrammarWin);
      }
    }
    private void CorrectionRichTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      // The view model is asked to check only when the event reports actual changes.
      if (e.Changes.Count > 0)
      {
        CorrectionVM.CheckChange();
      }
    }

    private void Grid_MouseLeave(object sender, MouseEventArgs e)
    {
      // Leaving the grid unfreezes and hides the popup, unless the pointer has moved onto the
      // popup itself.
      if (!TextErrorPopup.IsMouseOver)
      {
        CorrectionVM.FreezePopup = false;
        CorrectionVM.PopupVisible = false;
      }
    }

    private void ExplanationPopupView_TextToRead(object sender, string e)
    {
      if (!GrammarVM.ReadAloud)
        return;

      CallReadAloud(e);
    }

    /// <summary>
    /// Sets indicator "1" and indicator "2", and enables the grammar switches only when the second
    /// is active.
    /// </summary>
    private void ToggleState(GrammarState grammarState, IndicatorState state1, IndicatorState state2)
    {
      GrammarStateIndicator.SetState("1", state1);
      GrammarStateIndicator.SetState("2", state2);

      CorrectionVM.GrammarSwitchesEnabled = state2 == IndicatorState.Active;

      if (grammarState == GrammarState.ProcessingSpellChecking)
      {
        SuggestionsPopupView.Visibility = Visibility.Visible;
        ExplanationPopupView.Visibility = Visibility.Hidden;
      }
      else
      {
        SuggestionsPopupView.Visibility = Visibility.Hidden;
        ExplanationPopupView.Visibility = Visibility.Visible;
      }

      // Overrides the explanation visibility set above. Spell checking shows suggestions only,
      // Processing shows explanations only, and any other state hides both.
      if (grammarState == GrammarState.Processing)
      {
        ExplanationPopupView.Visibility = Visibility.Visible;
      }
      else
      {
        ExplanationPopupView.Visibility = Visibility.Hidden;
      }

      CorrectionVM.GrammarState = grammarState;
    }

    private void GetSpellingErrorsFinished(object sender, (string text, List<ISpellingErrorItem> spellingErrors) result)
    {
      if (result.text.EndsWith("\n"))
        result.text = result.text.Substring(0, result.text.Length - 2);

      _log.LogDebug(GetType(), "Finished");

      // A null list fails this test and takes the else branch, like a non-empty one.
      if (result.spellingErrors?.Count == 0)
      {
        // With no spelling errors, the spelling step is marked completed, its window is closed,
        // and the same text starts grammar analysis.
        ToggleState(GrammarState.Processing, IndicatorState.Completed, IndicatorState.Active);

        HideProgressBar();

        StartAnalysis(result.text);
        GrammarWin.SetInputText(result.text);
      }
      else
      {
        // With spelling errors, the text is re-rendered with them and grammar stays inactive until
        // CheckSpellingErrorFInished finds none.
        ToggleState(GrammarState.ProcessingSpellChecking, IndicatorState.Active, IndicatorState.Inactive);


        CorrectionRichTextBox.Document.Blocks.Clear();
        CorrectionVM.UpdateTextWithSpellingErrors(result.text, result.spellingErrors);

        HideProgressBar();
      }
    }
    /// <summary>
    /// The language code "nb" hides the two error panels; any other code shows them.
    /// </summary>
    internal void SetProfileLanguage(string language)
    {
      if (language == "nb")
      {
        OtherErrorPanel.Visibility = Visibility.Hidden;
        EtEdeErrorPanel.Visibility = Visibility.Hidden;
      }
      else
      {
        OtherErrorPanel.Visibility = Visibility.Visible;
        EtEdeErrorPanel.Visibility = Visibility.Visible;
      }
    }
  }

  public static class TextTrimmer
  {
    /// <summary>
    /// Trims a text by replacing end of lines by space and limiting space to 2
    /// </summary>
    /// <param name="input">Text to be trimed</param>
    /// <returns>Trimed text</returns>
    public static string TrimText(this string input)
    {
      // Example: "a\r\nb" becomes "a \r b", so the next check finds no "\n". A lone "\n" gets the
      // same replacement.
      if (input.Contains("\r\n"))
      {
        input = input.Replace("\r\n", " \r ");
      }
      if (input.Contains("\n"))
      {
        input = input.Replace("\n", " \r ");
      }
      // Runs of three or more spaces collapse to one; a pair of spaces is kept, so "a   b" becomes
      // "a b" and "a  b" stays as it is.
      input = System.Text.RegularExpressions.Regex.Replace(input, "[ ]{3,}", " ");
      return input;
    }
  }
}
