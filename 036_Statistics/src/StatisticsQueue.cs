/*
 * Delivers StatData to IStatisticsService from one background worker thread. Producers call
 * EnqueueServiceQueueTask, which queues the item under a lock and signals an AutoResetEvent. The
 * worker started by Start loops through ProcessStatistics: it sends the in-memory queue, or saves
 * it to local storage when CanCommit is false, and then resends stored records in batches. Between
 * passes it sleeps until signalled or until 120 seconds pass. Stop ends the loop after letting the
 * worker finish one more pass, then joins it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Shared;
using Util;

namespace Statistics
{
    public class StatisticsQueue
    {
        /// <summary>
        /// Most records read from local storage per state on each pass.
        /// </summary>
        private readonly int _batchSize = 100;
        private readonly int _queueWaitTimeInSeconds = 120;
        /// <summary>
        /// A task or record is dropped after this many retries: counts 0, 1 and 2 are retried, and
        /// a failure at 3 ends it, giving four send attempts.
        /// </summary>
        private readonly int _errorThreshold = 3;

        private readonly ILog log;
        private readonly IStatisticsService _statisticsService;
        private readonly IResourceManager _resourceManager;
        private bool _shouldExit;
        private readonly ILocalStatistics _localStatistics;
        public readonly EventHandler ProcessComplete;

        /// <summary>
        /// Several Set calls before the worker waits collapse into one wake-up, which is enough
        /// because each pass drains the whole queue.
        /// </summary>
        private readonly EventWaitHandle _waitHandle = new AutoResetEvent(false);
        /// <summary>
        /// Guards _queue for producers and the worker.
        /// </summary>
        private readonly object _locker = new object();
        private readonly Queue<StatisticsTask> _queue = new Queue<StatisticsTask>();
        private Thread _worker;
        private readonly JsonUtil jsonUtil;

        public StatisticsQueue(IStatisticsService statisticsService, ILocalStatistics localStatistics, IResourceManager resourceManager, ILog log)
        {
            _statisticsService = statisticsService;
            jsonUtil = new JsonUtil();
            this.log = log;
            _resourceManager = resourceManager;
            _shouldExit = false;
            _localStatistics = localStatistics;
        }

        public void Start()
        {
            _worker = new Thread(ProcessStatistics);
            _worker.Start();
        }
        public void EnqueueServiceQueueTask(StatData statData)
        {
            lock (_locker)
            {
                _queue.Enqueue(new StatisticsTask(statData));
            }

            _waitHandle.Set();
        }

        private void CommitBatch(List<LocalStatRecord> records)
        {
            var numResent = 0;
            var numDeleted = 0;
            var numCommited = 0;
            if (!(records?.Count > 0))
            {
                log.LogDebug(GetType(), "No data to send");
                return;
            }
            foreach (var record in records)
            {
                try
                {
                    // The record is sent only if marking it Sending changed at least one row;
                    // otherwise it is skipped.
                    if (_localStatistics.Update(record.RowId, StateEnum.Sending) > 0)
                    {
                        if (Commit(record))
                        {
                            log.LogDebug(GetType(),
                                $"Localstatrecord sendt to statistics");
                            _localStatistics.DeleteRecord(record.RowId);
                            numCommited += 1;
                        }
                        else
                        {
                            log.LogDebug(GetType(),
                                $"Could not commit data from db");
                            // Failed records go back to Resending with one more retry, and
                            // CommitLocal reads that state first on the next pass.
                            if (record.NumRetries < _errorThreshold)
                            {
                                log.LogDebug(GetType(),
                                    $"Resending localstatrecord");

                                _localStatistics.Update(record.RowId, StateEnum.Resending, record.NumRetries + 1);
                                numResent += 1;
                            }
                            else
                            {
                                log.LogDebug(GetType(), $"Deleting localstatrecord...Could not commit");
                                _localStatistics.DeleteRecord(record.RowId);
                                numDeleted += 1;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached per record, so one failure is only logged and the loop moves on to
                    // the next record.
                    log.LogStandard(GetType(), "Could not process localstatistics");
                    log.LogStandard(GetType(), "Exception Message: " + ex.Message);
                    log.LogStandard(GetType(), $"Record: {record.GetType()} Retries  {record?.NumRetries} DateTime Added: {record.DateTimeAdded}");
                }
            }

            log.LogStandard(GetType(), $"Processed: Sendt: {numCommited} Resendt: {numResent} : Skipped: {numDeleted} NumRecords: {records?.Count}");
        }


        private void CommitLocal()
        {
            log.LogDebug(GetType(), "Committing local data to statistics");
            var userId = _resourceManager.GetUserId();

            // Up to 100 Resending records are tried, then up to 100 Saved ones, all for the
            // current user.
            var records = _localStatistics.ReadItems(userId, StateEnum.Resending, _batchSize);
            CommitBatch(records);
            records = _localStatistics.ReadItems(userId, StateEnum.Saved, _batchSize);
            CommitBatch(records);
        }

        private void SaveLocal(StatisticsTask task)
        {
            try
            {
                log.LogDebug(GetType(), "Committing task to local");
                // Stored as the same JSON that Commit would send, so a later CommitLocal can send
                // it unchanged.
                _localStatistics.AddItem(_resourceManager.GetUserId(), jsonUtil.Serialize(task.Data));
            }
            catch (Exception ex)
            {
                log.LogStandard(GetType(), "Could not save localstatistics. Statdata is not saved");
                log.LogDebug(GetType(), "Exception:" + ex.Message);
            }
        }

        private void CommitCurrent()
        {
            lock (_locker)
            {
                // Checked once per drain, so every task in this pass goes the same route: all are
                // sent or all are saved locally.
                var canCommit = CanCommit();
                var errors = new List<StatisticsTask>();

                while (_queue.Count > 0)
                {
                    var task = _queue.Dequeue();
                    if (canCommit)
                    {
                        if (!Commit(task))
                        {
                            log.LogDebug(GetType(), $"Could not send to statistics... Retrying");
                            // No retry is queued once Stop has been requested, so failures in the
                            // final pass are dropped.
                            if (task.NumRetries < _errorThreshold && !_shouldExit)
                            {
                                task.NumRetries++;
                                errors.Add(task);
                            }
                            else
                            {
                                log.LogStandard(GetType(), "Failed to send statistics");
                            }
                        }
                    }
                    else
                    {
                        SaveLocal(task);
                    }

                }

                // Failed tasks are put back only after the loop, since the while loop would
                // otherwise keep dequeuing them; they are retried on the next pass.
                if (canCommit && errors.Count > 0)
                {
                    errors.ForEach(t => _queue.Enqueue(t));
                }
            }
        }

        private void CleanUp()
        {
            try
            {

                // Passes a cutoff three months before now; CleanUp runs once, at the start of the
                // worker.
                _localStatistics.Delete(DateTime.Now.AddMonths(-3));
            }
            catch (Exception ex)
            {
                log.LogStandard(GetType(), "Could not cleanup statistics");
                log.LogDebug(GetType(), "Exception:" + ex.Message);
            }
        }

        private void ProcessStatistics()
        {
            CleanUp();
            while (true)
            {
                try
                {
                    log.LogDebug(GetType(), "Called");
                    CommitCurrent();
                    // Stored records are sent only when the service is reachable and a session
                    // exists.
                    if (CanCommit())
                    {
                        CommitLocal();

                    }
                    // The exit flag is read after a full pass, so the wake-up from Stop still
                    // drains the queue once before the loop ends.
                    if (_shouldExit)
                    {
                        break;
                    }

                }
                catch (Exception ex)
                {
                    log.LogStandard(GetType(), $"Unhandled exception occured in statistics");
                    log.LogStandard(GetType(), "Exception:" + ex.Message);
                }

                // Wait for a new event before processing again
                _waitHandle.WaitOne(1000 * _queueWaitTimeInSeconds);
            }
        }

        private bool Commit(StatisticsTask task)
        {
            var json = jsonUtil.Serialize(task.Data);
            return Commit(json);
        }

        private bool Commit(string json)
        {
            // Runs the async send on the thread pool and blocks the worker until it yields true or
            // false; a thrown exception reaches the caller's catch.
            return Task.Run(() => _statisticsService.AddAsync(json)).GetAwaiter().GetResult();
        }
        private bool Commit(LocalStatRecord record)
        {
            return Commit(record.StatData);
        }
        public void Stop()
        {
            _shouldExit = true;
            _waitHandle.Set();
            // Waits for the worker's final pass; _worker is null if Start was never called, and
            // the handle is closed only afterwards.
            _worker?.Join();
            _waitHandle.Close();
        }


        public bool CanCommit()
        {
            // Requires a reachable service and a non-empty session id.
            return _statisticsService.CanConnect() && _resourceManager.SessionID != Guid.Empty;
        }
    }
}
