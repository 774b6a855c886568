/*
 * Runs the local engine on one background worker. Callers add PredictionTask items under a lock
 * and signal an AutoResetEvent. The worker takes only the newest queued task, runs it, and raises
 * that task's handler with the resulting word list. The last task run is remembered so settings
 * changes can repeat it. CleanUp wakes the worker and cancels its token.
 */
using Shared;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WordPrediction.Helpers;

namespace WordPrediction
{
    class WordPredictionQueue
    {
        private Shared.ILog _log;
        // Task filo queue
        private EventWaitHandle waitHandle = new AutoResetEvent(false);
        private readonly object locker = new object();
        /// <summary>
        /// Pending requests; the worker keeps only the newest and drops the rest.
        /// </summary>
        private Queue<PredictionTask> tasks = new Queue<PredictionTask>();
        /// <summary>
        /// Set by the worker in CallPrediction and read by EnqueueLastTask. It is null until the
        /// first task has run, so earlier settings changes queue nothing.
        /// </summary>
        private PredictionTask lastTask = null;
        private PredictionCS prediction;
        /// <summary>
        /// Cancelled by CleanUp; the worker checks it once per loop pass.
        /// </summary>
        private CancellationTokenSource _taskCancellation = new CancellationTokenSource();

        public WordPredictionQueue(Shared.ILog log, PredictionCS prediction)
        {
            _log = log;
            this.prediction = prediction;
            // Starts the single consumer loop at construction, so each queue instance has its own
            // worker.
            Task.Run(() => PerformPrediction(_taskCancellation.Token), _taskCancellation.Token);
        }

        public void EnququeCaretTask(IText text, string context, UserPredictionSettings userPredictionSettings, EventHandler<Prediction_DTO> predictionChanged)
        {
            lock (locker)
            {
                tasks.Enqueue(new PredictionTask(text, context, userPredictionSettings, predictionChanged));
            }
            // The signal comes after the lock is released. An AutoResetEvent set twice before a
            // wait wakes the worker only once, which is enough because one drain empties the
            // queue.
            waitHandle.Set();
        }

        public void EnququeNoCaretTask(IText text, UserPredictionSettings userPredictionSettings, System.EventHandler<Prediction_DTO> predictionChanged)
        {
            lock (locker)
            {
                tasks.Enqueue(new PredictionTask(text, userPredictionSettings, predictionChanged));
            }
            waitHandle.Set();
        }

        public void EnqueueLastTask(UserPredictionSettings userWordPredictionSettings)
        {

            // Re-queues the same task object with its settings swapped, so the text and context
            // stay those of the last prediction.
            if (lastTask != null)
            {
                lock (locker)
                {
                    lastTask.userPredictionSettings = userWordPredictionSettings;
                    tasks.Enqueue(lastTask);
                }
                waitHandle.Set();
            }
        }

        public void CleanUp()
        {
            _taskCancellation.Cancel();
            lock (locker)
            {
                tasks.Enqueue(new PredictionTask());
            }
            waitHandle.Set();
            waitHandle.Close();
        }

        private void PerformPrediction(CancellationToken ct)
        {
            do
            {
                if (ct.IsCancellationRequested)
                {
                    return;
                }
                PredictionTask task = null;
                lock (locker)
                {
                    _log.LogDebug(GetType(), string.Format("Queuelength {0}", tasks.Count));
                    // Dequeues everything and keeps the last item: with tasks A, B and C waiting,
                    // only C is predicted, and A and B are dropped.
                    while (tasks.Count > 0)
                    {
                        task = tasks.Dequeue();
                    }
                }
                // After a task, the loop checks the queue again without waiting, so requests that
                // arrived during a prediction are served next.
                if (task != null)
                {
                    try
                    {
                        CallPrediction(task);
                    }
                    catch (Exception ex)
                    {
                        _log.LogDebug(GetType(), "Prediction failed: " + ex.Message);
                    }
                }
                else
                {
                    try
                    {
                        waitHandle.WaitOne();
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                }
            } while (true);
        }

        private void CallPrediction(PredictionTask task)
        {
            // Recorded before predicting, so a task is remembered even if the engine throws.
            lastTask = task;
            WordList wordlist = new WordList();
            if (task.hasCaret)
            {
                _log.LogDebug(GetType(), "Context: " + task.Context);
                StrVector ret = new StrVector();
                IntVector srcs = new IntVector();
                IntVector vec2 = new IntVector();
                DoubleVector vec3 = new DoubleVector();
                // The engine fills parallel vectors indexed alike, with words in ret. vec2 goes
                // before srcs in the call; the loop reads the origin code from vec2 and the word
                // class code from srcs.
                prediction.predict(task.Context, ret, vec2, srcs, vec3, task.userPredictionSettings);
                for (int i = 0; i < ret.Count; ++i)
                {
                    Shared.WordClass wc = Shared.WordClass.Normal;
                    if (srcs[i] == (int)wpWordClass.WORDCLASS_ATERNATIVE)
                        wc = Shared.WordClass.Alternative;
                    Shared.WordOrigin wo = Shared.WordOrigin.Normal;

                    // Origin codes other than the three listed fall back to Normal.
                    switch (vec2[i])
                    {
                        case (int)wpWordOrigin.WORDORIGIN_TOPIC:
                            wo = Shared.WordOrigin.Topic;
                            break;
                        case (int)wpWordOrigin.WORDORIGIN_NEW:
                            wo = Shared.WordOrigin.New;
                            break;
                        case (int)wpWordOrigin.WORDORIGIN_CUSTOM:
                            wo = Shared.WordOrigin.Custom;
                            break;
                        default:
                            wo = Shared.WordOrigin.Normal;
                            break;
                    }
                    wordlist.AddPrediction(new Shared.WordEntry(ret[i], wc, wo));
                }
            }
            // A caret-free task reaches here with an empty list, so its handler still receives an
            // empty prediction for that text.
            var predict = new Prediction_DTO(task.Text, wordlist);
            _log.LogDebug(GetType(), string.Format("New wordlist size {0}", wordlist.Predictions.Count));

            // Raised on the worker thread with a null sender; a task without a handler raises
            // nothing.
            task.PredictChange?.Invoke(null, predict);
        }
    }
}
