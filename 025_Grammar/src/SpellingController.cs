using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Shared;

namespace Grammar
{
  /// <summary>
  /// Calls spelling service and returns spelling errors for further processing
  /// </summary>
  public class SpellingController : QueueServiceResponseController, ISpellingController
  {
    // allows starting a new thread even if another one is running 
    private CancellationTokenSource _tokenSource;
    private readonly ISpellingService _spellingService;

    // called with the result
    public event EventHandler<(string text, List<ISpellingErrorItem> spellingErrors)> GetSpellingErrorsFinished;
    public event EventHandler GetSpellingErrorsFailed;
    public event EventHandler GetSpellingErrorsCanceled;

    public SpellingController(ILog log, ISpellingService spellingService)
      : base(log, spellingService)
    {
      _spellingService = spellingService;
    }

    // Get spelling errors from text with set Pos and Constituents
    public async void StartGetSpellingErrors(string text, string languageCode)
    {
      if (_tokenSource != null)
      {
        _tokenSource.Cancel();
      }

      var response = await _spellingService.ProcessTextForSpellingErrors(text, languageCode);

      if (response.Item1 == ErrorTypes.ClientTokenInvalid)
      {
        ServiceErrorTrigger(this, response.Item1);
        return;
      }

      if (response.Item2 == null)
      {
        GetSpellingErrorsFailed?.Invoke(this, EventArgs.Empty);
        return;
      }

      var tokenSource = new CancellationTokenSource();
      _tokenSource = tokenSource;

      await Task.Run(() => WaitForResult(response.Item2, (status) => response.Item2.State = status, tokenSource.Token));

      if (_tokenSource == tokenSource)
      {
        _tokenSource = null;
      }

      if (response.Item2.State != AnalysisRequestState.Finished && response.Item2.State != AnalysisRequestState.Canceled)
      {
        GetSpellingErrorsFailed?.Invoke(this, EventArgs.Empty);
        return;
      }

      if (response.Item2.State == AnalysisRequestState.Finished)
      {
        var result = await GetSpellingErrorResult(response.Item2.Identifier);

        if (result == null)
        {
          return;
        }

        GetSpellingErrorsFinished?.Invoke(this, ((text), ExtractSpellingErrors(text, result)));
      }
    }

    public void CancelGetSpellingErrors(object sender, CancelMode cancel)
    {
      if (cancel == CancelMode.WaitForCancel)
      {
        _isCancelInProgress = true;
      }
      else if (cancel == CancelMode.DoNotWait)
      {
        if (_tokenSource == null)
        {
          GetSpellingErrorsCanceled?.Invoke(this, EventArgs.Empty);
        }
        _isCancelInProgress = false;
      }
      else if (cancel == CancelMode.Overide)
      {
        if (_tokenSource != null)
        {
          _tokenSource.Cancel();
        }
        GetSpellingErrorsCanceled?.Invoke(this, EventArgs.Empty);
      }
    }

    // Gets the result from the spelling service, should be called after the identifier has been processed and confirmed as finished
    // Should return SpellingError if spelling error is confirmed
    private async Task<List<AnalysisResult>> GetSpellingErrorResult(string identifier)
    {
      var result = await _spellingService.GetSpellingErrorsResult(identifier);

      if (result.Item1 == ErrorTypes.ClientTokenInvalid)
      {
        ServiceErrorTrigger(this, result.Item1);
        return null;
      }

      if (result.Item1 != ErrorTypes.Ok)
      {
        GetSpellingErrorsFailed?.Invoke(this, EventArgs.Empty);
        return null;
      }

      return result.Item2 ?? new List<AnalysisResult>();
    }

    // Gets spelling errors from list of analysis results based and returns these.
    // As this is a response from the service now there is duplicate classes of Annotations and Span there
    // That could probably be avoided/removed and converted into interfaces instead
    private List<ISpellingErrorItem> ExtractSpellingErrors(string text, List<AnalysisResult> result)
    {
      var spellingErrors = new List<ISpellingErrorItem>();

      if (!(result?.Count > 0) || string.IsNullOrEmpty(text))
      {
        return spellingErrors;
      }

      foreach (var item in result)
      {
        if (item?.Spans == null)
        {
          continue;
        }

        foreach (var span in item.Spans)
        {
          if (string.Compare(span.Label, "SPELLING", true) == 0)
          {
            if (string.IsNullOrEmpty(span.Text))
            {
              span.Text = text.Substring(span.Start, span.End - span.Start);
            }

            spellingErrors.Add(
              new SpellingErrorItem() {
                Text = span.Text,
                Start = span.Start,
                End = span.End,
                Annotations = span.Annotations,
                Correction = span.Correction,
                Label = span.Label
              }
            );
          }
        }
      }

      return spellingErrors;
    }
  }

  public class SpellingErrorItem: Span, ISpellingErrorItem
  {
    int ISpellingErrorItem.Start { get => base.Start; set => base.Start = value; }
    int ISpellingErrorItem.End { get => base.End; set => base.End = value; }
    string ISpellingErrorItem.Text { get => base.Text; set => base.Text = value; }
  }
}
