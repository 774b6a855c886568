/*
 * Fetches spelling suggestions for one word through the queued spelling service. It submits the
 * word, polls the request through the inherited WaitForResult, then downloads the result and
 * raises GetSuggestionsFinished, or raises GetSuggestionsFailed with the word. A new
 * StartGetSuggestions cancels the token of the previous call, so a request still waiting is
 * dropped silently.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Online.Services;

using Shared;

namespace Grammar
{
  /// <summary>
  /// Calls spelling service and returns suggestions
  /// </summary>
  public class SuggestionsController : QueueServiceResponseController, ISuggestionsController
  {
    // allows starting a new thread even if another one is running 
    private CancellationTokenSource _tokenSource;
    private readonly ISpellingService _spellingService;

    // called with the result
    public event EventHandler<SpellingSuggestionsResult> GetSuggestionsFinished;
    public event EventHandler<string> GetSuggestionsFailed;

    public SuggestionsController(ILog log, ISpellingService spellingService)
      : base(log, spellingService)
    {
      _spellingService = spellingService;
    }

    public void CancelGetSuggestions(object sender, CancelMode cancel)
    {
      // Only the Overide mode cancels; other modes are ignored here.
      if (cancel == CancelMode.Overide)
      {
        if (_tokenSource != null)
        {
          _tokenSource.Cancel();
        }
      }
    }

    public async void StartGetSuggestions(string word, string languageCode)
    {
      if (_tokenSource != null)
      {
        _tokenSource.Cancel();
      }

      var response = await _spellingService.SpellingSuggestions(word, languageCode);

      if (response.Item1 == ErrorTypes.ClientTokenInvalid)
      {
        ServiceErrorTrigger(this, response.Item1);
        return;
      }

      if (response.Item2 == null)
      {
        GetSuggestionsFailed?.Invoke(this, word);
        return;
      }

      var tokenSource = new CancellationTokenSource();
      // The field holds only the newest token source. The local copy lets the check below clear
      // the field only if no later call has replaced it.
      _tokenSource = tokenSource;

      await Task.Run(() => WaitForResult(response.Item2, (status) => response.Item2.State = status, tokenSource.Token));

      if (_tokenSource == tokenSource)
      {
        _tokenSource = null;
      }

      // A cancelled wait, whether from a newer request or from CancelGetSuggestions with Overide,
      // ends without raising any event.
      if (response.Item2.State == AnalysisRequestState.Canceled)
      {
        return;
      }

      if (response.Item2.State != AnalysisRequestState.Finished && response.Item2.State != AnalysisRequestState.Canceled)
      {
        GetSuggestionsFailed?.Invoke(this, word);
        return;
      }

      var result = await GetSpellingSuggestionResult(response.Item2.Identifier);
      if (result != null)
      {
        GetSuggestionsFinished?.Invoke(this, result);
      }
    }

    private async Task<SpellingSuggestionsResult> GetSpellingSuggestionResult(string identifier)
    {
      var result = await _spellingService.GetSpellingSuggestionsResult(identifier);

      if (result.Item1 == ErrorTypes.ClientTokenInvalid)
      {
        ServiceErrorTrigger(this, result.Item1);
        return null;
      }

      if (result.Item1 != ErrorTypes.Ok)
      {
        // A failure while fetching the result is reported with an empty string rather than the
        // word.
        GetSuggestionsFailed?.Invoke(this, "");
        return null;
      }

      return result.Item2;
    }
  }
}
