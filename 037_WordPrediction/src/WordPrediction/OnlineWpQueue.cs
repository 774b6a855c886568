/*
 * A single background loop, started in the constructor, drains a locked queue of suggestion
 * requests and keeps only the newest, so rapid typing collapses into one service call. Each
 * request is sent to the suggestion service while a fixed delay runs alongside it, so consecutive
 * calls start at least that delay apart. The result goes to that request's own change or error
 * handler. The enqueue methods add under the lock and then signal an auto-reset event that wakes
 * the loop when it is idle.
 */
using Shared;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Online.Services;

namespace WordPrediction
{
    internal class OnlineWpQueue
    {
        private readonly ILog _log;
        private ISuggestionsService suggestionsService;
        /// <summary>
        /// Set by CallPrediction on every processed request; EnqueueLastTask requeues this same
        /// object, so its changed settings also change the stored request.
        /// </summary>
        private OnlineWpTask lastTask;
        /// <summary>
        /// Milliseconds awaited in parallel with each call; for example, a call taking 50 ms still
        /// holds the loop for 200 ms before the queue is checked again.
        /// </summary>
        private int delayBetweenCall = 200;
        /// <summary>
        /// Auto-reset: one Set releases one WaitOne, so several enqueues before the loop waits wake
        /// it once, and it then sees every queued item.
        /// </summary>
        private EventWaitHandle waitHandle = new AutoResetEvent(false);
        private CancellationTokenSource taskCancellation = new CancellationTokenSource();

        private readonly object locker = new object();
        private Queue<OnlineWpTask> tasks = new Queue<OnlineWpTask>();

        public OnlineWpQueue(ILog log, ISuggestionsService suggestionsService)
        {
            this._log = log; 
            this.suggestionsService = suggestionsService;

            // The loop runs on a pool thread for the object's whole life; this token only prevents
            // it from starting if it is cancelled first.
            Task.Run(async () =>
            {
                await PerformPrediction(taskCancellation.Token);

            }, this.taskCancellation.Token);
        }

        public void EnqueueCaretTask(
            IText text,
            wpReturnCase returnCase,
            string context,
            SuggestionSettings suggestionSettings,
            EventHandler<Prediction_DTO> predictionChanged,
            EventHandler<ErrorTypes> predictionError)
        {
            lock (this.locker)
            {
                this.tasks.Enqueue(
                new OnlineWpTask(text, returnCase, context, suggestionSettings, predictionChanged, predictionError));
            }
            // Signalled outside the lock; if the loop is busy, the event stays set and its next
            // wait returns at once, which leads to a recheck of the queue.
            this.waitHandle.Set();
        }

        public void EnqueueNoCaretTask(
            IText text,
            wpReturnCase returnCase,
            
            SuggestionSettings suggestionSettings,
            EventHandler<Prediction_DTO> predictionChanged,
            EventHandler<ErrorTypes> predictionError)
        {
            lock (this.locker)
            {
                this.tasks.Enqueue(
                    new OnlineWpTask(text, returnCase, suggestionSettings, predictionChanged, predictionError));
            }
            this.waitHandle.Set();
        }

        public void EnqueueLastTask(SuggestionSettings suggestionSettings,wpReturnCase returnCase)
        {
            if (this.lastTask != null)
            {
                lock (this.locker)
                {
                    // Overwrites the stored request in place rather than copying it, so text,
                    // context and handlers stay those of the last request.
                    this.lastTask.suggestionSettings = suggestionSettings;
                    this.lastTask.returnCase = returnCase;
                    this.tasks.Enqueue(this.lastTask);
                }
                this.waitHandle.Set();
            }
        }

        public void CleanUp()
        {
            try
            {
                lock (this.locker)
                {
                    this.tasks.Enqueue(new OnlineWpTask());
                }
                this.waitHandle.Set();
                // The loop checks the token only at the top of an iteration, not during a running
                // service call.
                this.taskCancellation.Cancel();
                this.waitHandle.Close();
            }
            catch (ObjectDisposedException ex)
            {
                // A repeated CleanUp reaches the closed event and lands here, where it is only
                // logged.
                _log.LogDebug(GetType(), ex.Message);
            }
        }
        private async Task PerformPrediction(CancellationToken cancellationToken)
        {
            while (true)
            {
                // Once cancelled, the loop leaves by throwing OperationCanceledException, which
                // ends the background task.
                if (cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    break;
                }

                OnlineWpTask task = null;
                lock (this.locker)
                {
                    _log.LogDebug(GetType(), String.Format("Queuelength {0}", tasks.Count));
                    // Keeps only the last request; for example, "h", "he", "hel" queued during one
                    // call yield a single call for "hel".
                    while (this.tasks.Count > 0)
                    {
                        task = this.tasks.Dequeue();
                    }

                    // The loop ends only when the newest dequeued request has StopTask set.
                    if (task != null && task.StopTask)
                    {
                        break;
                    }
                }

                // With no request, the loop blocks on the event until an enqueue or CleanUp
                // signals it.
                if (task != null)
                {
                    try
                    {
                        //first call prediction then wait delay
                        var predictionTask = CallPrediction(task);
                        var delayTask = Task.Delay(this.delayBetweenCall);

                        // WhenAll waits for both; a failing call is logged below and the loop
                        // continues.
                        await Task.WhenAll(predictionTask, delayTask);
                    }
                    catch (Exception ex)
                    {
                        // Exceptions get swallowed
                        _log.LogDebug(GetType(), "Message: " + ex.Message);
                    }
                }
                else
                {
                    // Wait for a signal
                    this.waitHandle.WaitOne();
                }
            }
        }

        private async Task CallPrediction(OnlineWpTask task)
        {
            // Recorded before the call, so even a request that errors can be replayed.
            this.lastTask = task;
            var wordList = new WordList();

            // Without a caret, no service call is made and the change handler receives an empty
            // list.
            if (task.hasCaret)
            {
                _log.LogDebug(GetType(), "Wordprediction is called");
                wpReturnCase returnCase;
                SuggestionSettings suggestionSettings;
                lock (this.locker)
                {
                    returnCase = task.returnCase;
                    suggestionSettings = task.suggestionSettings;
                }
                // call back return errorType and wordEntries
                (ErrorTypes errorType, List<WordEntry> wordEntries) = await this.suggestionsService.GetSuggestionsAsync(
                    task.Context, returnCase, suggestionSettings);

                // if error raised return
                if (errorType != ErrorTypes.NoError)
                {
                    // Only the error handler runs for this request; the change handler gets
                    // nothing.
                    task.PredictError?.Invoke(this, errorType);
                    return;
                }
                // no error add wordentries to wordlist
                wordEntries?.ForEach(t =>
                {
                    // A null list with NoError leaves the prediction empty.
                    wordList.Predictions.Add(t);
                });
            }
            //if task has no caret return an empty wordlist
            var prediction = new Prediction_DTO(task.Text, wordList);
            // The change handler is invoked with a null sender, unlike the error handler, which
            // receives this queue.
            _log.LogDebug(GetType(), String.Format("New wordlist size {0}", wordList.Predictions.Count));

            // call prediction event with the new prediction
            task.PredictChange?.Invoke(null, prediction);
        }
    }
}
