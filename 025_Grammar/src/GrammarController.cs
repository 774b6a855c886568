/*
 * Runs one grammar analysis at a time. StartAnalysis submits the text, and a one-shot 2-second
 * timer then polls the request status, re-arming itself while the request is still in progress.
 * When the request completes, the results for the current mode are fetched on the captured
 * synchronization context and the matching finished event is raised. Failure and cancellation
 * raise their own events, and Stop resets the timer, the request and the running flag.
 */
using Shared;
using Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace Grammar
{
    public class GrammarController : IGrammarController
    {
        private readonly IGrammar _grammar;
        private readonly ILog _log;
        private AnalysisProcessSettings _settings;
        /// <summary>
        /// Static, so every controller instance shares this lock around _isRunning.
        /// </summary>
        private static Mutex _mutex = new Mutex();
        private System.Timers.Timer _timer;
        private SynchronizationContext syncContext;
        public event EventHandler<(AnalysisProcessSettings, (Dictionary<int, ICorrectionErrorItem>, Dictionary<int, IGrammarError>))> AllErrorsFinished;
        public event EventHandler<(AnalysisProcessSettings, Dictionary<int, IGeneralTense>)> GenerelTenseAnalysisFinished;
        public event EventHandler<AnalysisModes> AnalysisCancelled;
        public event EventHandler<AnalysisModes> AnalysisFailed;

        public GrammarController(IGrammar grammar, ILog log)
        {
            _grammar = grammar;
            _log = log;
        }

        private bool _isRunning;
        private IAnalysisRequest _currentRequest;

        public async void StartAnalysis(object sender, AnalysisProcessSettings settings)
        {
            // _isRunning becomes true only in Start, after the submission has succeeded.
            if (_isRunning)
            {
                return;
            }
            _settings = settings;
            _currentRequest = await _grammar.ProcessText(settings);

            if (_currentRequest == null)
            {
                AnalysisFailed?.Invoke(this, _settings.AnalysisMode);
                return;
            }

            Start();
        }

        public void CancelAnalysis(object sender, CancelMode cancelMode)
        {
            switch (cancelMode)
            {
                // Pause and Resume only stop or restart the polling timer. The request and
                // settings stay as they are.
                case CancelMode.Pause:
                    _timer?.Stop();
                    break;
                case CancelMode.Resume:
                    _timer?.Start();
                    break;
                case CancelMode.Cancel:
                    // Falls back to the default mode when no analysis was ever started.
                    var analysisMode = _settings?.AnalysisMode ?? default;
                    Stop();
                    
                    AnalysisCancelled?.Invoke(this, analysisMode);
                    break;
            }
        }

        private async Task AnalysisFinished()
        {
            try
            {
                _mutex.WaitOne();

                // Returns without raising anything if Stop ran in the meantime, for example after
                // a cancel. Only the finally block still runs.
                if (!_isRunning || _settings == null)
                {
                    return;
                }


                // Only FullAnalysis and GeneralAnalysis fetch results. Any other mode raises no
                // finished event.
                switch (_settings.AnalysisMode)
                {

                    case AnalysisModes.FullAnalysis:
                        var errorResults = await _grammar.GetAllErrorsTokenizedAnalysis(_currentRequest, _settings);
                        AllErrorsFinished?.Invoke(this, (_settings, errorResults));
                        break;
                    case AnalysisModes.GeneralAnalysis:
                        var generateTenseResults = await _grammar.GetGeneralTenseTokenizedAnalysis(_currentRequest, _settings);
                        GenerelTenseAnalysisFinished?.Invoke(this, (_settings, generateTenseResults));
                        break;
                }




            }
            catch (Exception ex)
            {
                _log.LogException(GetType(), "Error processing response", ex);
                AnalysisFailed?.Invoke(this, _settings.AnalysisMode);
            }
            finally
            {
                Stop();
                _mutex.ReleaseMutex();
            }

            Stop();
        }

        private void Stop()
        {
            // Disabling the timer and clearing the request makes a pending poll return early.
            _timer?.Enabled = false;
            _currentRequest = null;

            _mutex.WaitOne();
            _isRunning = false;
            _mutex.ReleaseMutex();
        }

        private void Start()
        {
            // The timer is created only once. AutoReset is false, so each tick fires a single time
            // and Timer_Elapsed re-arms it explicitly.
            if (_timer == null)
            {
                _timer = new System.Timers.Timer
                {
                    Enabled = false,
                    Interval = 2000,
                    AutoReset = false
                };
                _timer.Elapsed += Timer_Elapsed;
            }

            _timer.Enabled = true;
            _isRunning = true;
            // Captured here so that the events can later be raised on the caller's context from
            // the timer's thread.
            syncContext = SynchronizationContext.Current;
        }

        private async void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timer.Stop();
            var request = _currentRequest;
            if (request == null)
            {
                return;
            }
            _currentRequest = await _grammar.GetRequestStatus(request.Identifier);

            // These four states mean the request is still in progress, so the timer is re-armed
            // for another 2-second poll.
            if (_currentRequest?.State == AnalysisRequestState.Queued || _currentRequest?.State == AnalysisRequestState.Running
                || _currentRequest?.State == AnalysisRequestState.Requesting || _currentRequest?.State == AnalysisRequestState.Processing)
            {
                _timer.Start();
                return;
            }

            // A missing request, the None state or the Failed state counts as failure. Any other
            // state is treated as finished.
            if (_currentRequest == null || _currentRequest.State == AnalysisRequestState.None
                || _currentRequest?.State == AnalysisRequestState.Failed)
            {
                _log.LogDebug(GetType(), "Analysis Failed");

                _log.LogDebug(GetType(), $"Converter Status: {_currentRequest?.State}");


                // Send runs the delegate synchronously on the captured context before the handler
                // returns.
                syncContext.Send(state =>
                {
                    AnalysisFailed?.Invoke(this, _settings.AnalysisMode);
                    Stop();
                }, null);

                return;
            }

            syncContext.Send(state =>
            {
                // AnalysisFinished is not awaited, so Send returns once that method reaches its
                // first await.
                AnalysisFinished();
            }, null);



        }
    }
}
