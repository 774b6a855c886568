using System;
using System.Threading;
using System.Threading.Tasks;

using Shared;

namespace Grammar
{
  // NOTE errors thrown from calls to queueing services needs to be propagated to the application controlling this Grammar assembly
  public class QueueServiceResponseController
  {
    protected bool _isCancelInProgress;
    private readonly ILog _log;
    private readonly ISpellingService _spellingService;

    public event EventHandler<ErrorTypes> CallServiceError;

    public QueueServiceResponseController(ILog log, ISpellingService spellingService)
    {
      _log = log;
      _spellingService = spellingService;
    }

    // Waits until spelling analyzer has processed the request, returns State of the processed request
    protected async Task WaitForResult(IAnalysisRequest request, Action<AnalysisRequestState> callback, CancellationToken cancellationToken)
    {
      var state = request?.State ?? AnalysisRequestState.Failed;

      try
      {
        while ((state == AnalysisRequestState.Requesting || state == AnalysisRequestState.Processing
          || state == AnalysisRequestState.Queued || state == AnalysisRequestState.Running) && !cancellationToken.IsCancellationRequested)
        {
          await Task.Delay(1000);

          if (cancellationToken.IsCancellationRequested)
          {
            _isCancelInProgress = false;
          }
          // If cancel is in progress, we still want to finalize the async task to allow next request 
          // to run. But we do not want to call the backend services during this execution since we 
          // have to wait for the cancele to finalize before doing any more calls to the service.
          else if (!_isCancelInProgress)
          {
            var result = await _spellingService.GetRequestStatus(request?.Identifier);

            // returns an error that needs to be handled i.e. authorization issue
            if (result.Item1 == ErrorTypes.ClientTokenInvalid)
            {
              CallServiceError?.Invoke(this, result.Item1);
              callback?.Invoke(AnalysisRequestState.Failed);
              _log.LogDebug(GetType(), ErrorTypes.ClientTokenInvalid.ToString());
              return;
            }

            state = result.Item2.State;
          }
        }

        // If cancel toke is triggered, and we have no error, the user has actively pressed cancel
        // and cancel state is set.
        if (cancellationToken.IsCancellationRequested)
        {
          state = AnalysisRequestState.Canceled;
        }
      }
      catch (Exception e)
      {
        _log.LogException(GetType(), "Error in waiting for result", e);
        callback?.Invoke(AnalysisRequestState.Failed);
      }

      callback?.Invoke(state);
    }

    protected void ServiceErrorTrigger(object sender, ErrorTypes error)
    {
      CallServiceError?.Invoke(sender, error);
    }
  }
}
