/*
 * Gathers usage events raised through StatisticsEvents in an in-memory list, wraps them with
 * platform and program details, and hands each batch to a StatisticsQueue. A batch goes out once
 * five events are pending, when the two-minute timer fires, or on Stop and Dispose, which force
 * out whatever is left. Start must run first so the queue and timer are active. Events are kept
 * only while a user id or session id exists, and every commit runs under one lock.
 */
using Shared;
using Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Timers;


namespace Statistics
{
    public class StatisticsController : IStatisticsController, IDisposable
    {
        #region properties

        private readonly StatisticsQueue _workerQueue;
        private readonly List<StatDataEvent> _evnts;
        private readonly ILog log;
        private readonly IResourceManager resourceManager;
        /// <summary>
        /// Pending count that triggers a non-forced commit, so the fifth event added sends all five
        /// in one StatData.
        /// </summary>
        private readonly int _eventsThreshold = 5;
        private readonly int _timerSleepInMinutes = 2;
        private readonly string _product;
        private readonly Timer timer = new Timer();
        private readonly object locker = new object();
        private bool isDisposed;
        private bool isStopping = false;

        /// <summary>
        /// Builds a fresh envelope for each commit with an empty event list, which GetCommitable
        /// then fills; the browser fields are always empty strings.
        /// </summary>
        private StatData GetStatData()
        {
            var plaformInfo = resourceManager.GetPlatFormInfo();
            var appInfo = resourceManager.GetAboutInfo();

            return new StatData
            {
                OS = plaformInfo.Platform,
                OSVersion = plaformInfo.OSVersion,
                OSBuildId = plaformInfo.OSBuild,
                Platform = plaformInfo.Platform,
                ProgramVersion = appInfo.Version,
                Browser = "",
                BrowserVersion = "",
                Product = _product,
                StatDataEvents = new List<StatDataEvent>()
            };
        }


        #endregion

        #region Constructors

        public StatisticsController(IStatisticsService statisticsService,
                                    ILocalStatistics localStatistics,
                                    ILog log,
                                    IResourceManager resourceManager,
                                    bool isWindowsVersion = true)
        {

            this.resourceManager = resourceManager;
            this.log = log;
            _workerQueue = new StatisticsQueue(statisticsService, localStatistics, resourceManager, log);
            _evnts = new List<StatDataEvent>();
            StatisticsEvents = new StatisticsEvents(log);
            // Routes every raised event through AddEvent, so the save check and threshold apply to
            // all of them.
            StatisticsEvents.EventAdded += AddEvent;
            _product = resourceManager.GetInternalProductName();
        }

        #endregion

        #region callbacks

        void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            log.LogDebug(GetType(), "Timer elapsed...checking events");
            // A forced commit, so even a single pending event is sent each interval; with none
            // pending nothing is queued.
            CommitToQueue(true);
        }

        #endregion

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }
            if (disposing)
            {
                if(timer != null)
                {
                    timer.Stop();
                }
                if (_workerQueue != null && !isStopping)
                {
                    // Pending events are flushed before the queue stops, so they reach it instead
                    // of being left in the list.
                    CommitToQueue(true);
                    _workerQueue.Stop();
                }
            }
            isDisposed = true;
        }

        #endregion

        #region Public Methods


        public void Start()
        {
            // The queue starts before the timer, which begins committing into it.
            _workerQueue.Start();
            
            // Pending events are checked
            // every _timerSleepInMinutes minutes
            // and committed to the queue
            timer.Interval = 1000 * 60 * _timerSleepInMinutes;
            // The interval works out to 1000 × 60 × 2 = 120,000 ms, and AutoReset keeps the timer
            // firing every two minutes rather than once.
            timer.AutoReset = true;
            timer.Enabled = true;
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
        }

        public void Stop()
        {
            if (!isStopping)
            {
                // The flush runs before the queue stops, so the last events are enqueued while the
                // worker can still take them.
                CommitToQueue(forceCommit: true);
                _workerQueue.Stop();
            }
            timer.Stop();
            isStopping = true;
        }

        public void AddEvent(object sender, StatDataEvent evnt)
        {
            log.LogDebug(GetType(), "AddEvent Called");
            // Without a user id or session id, events are dropped without being stored.
            if (!ShouldSaveStatistics())
                return;

            lock (locker)
            {
                _evnts.Add(evnt);
            }

            // Non-forced, so it enqueues only once the threshold is reached.
            CommitToQueue(false);
        }

        #endregion

        #region Properties

        public IStatisticsEvents StatisticsEvents { get; }
        #endregion


        #region Private methods

        void CommitToQueue(bool forceCommit)
        {
            // Calls may arrive at the same moment from
            // different threads, so queue operations
            // are serialized here.

            lock (locker)
            {
                try
                {
                    // GetCommitable both reads and clears _evnts, so the check and the drain
                    // happen under the same lock.
                    if (ShouldAddToQueue(forceCommit))
                        _workerQueue.EnqueueServiceQueueTask(GetCommitable());
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed, so the event source or timer thread that
                    // called in carries on.
                    log.LogStandard(GetType(), "Could not save statistics for event");
                    log.LogDebug(GetType(), "Exception:" + ex.Message);
                }
            }

        }

        bool ShouldSaveStatistics()
        {
            // Either a non-empty user id or a non-empty session GUID is enough.
            return !string.IsNullOrEmpty(resourceManager.GetUserId()) ||
            resourceManager.SessionID!= Guid.Empty;
        }

        bool ShouldAddToQueue(bool forceAdd)
        {
            // With three pending events, a non-forced call returns false and a forced call returns
            // true.
            if (forceAdd == false)
                return _evnts.Count >= _eventsThreshold;

            return _evnts?.Count > 0;
        }


        StatData GetCommitable()
        {
            var data = GetStatData();

            // Moves the pending events into the new StatData and clears the list, so the next
            // batch starts empty.
            _evnts.ForEach(t => data.StatDataEvents.Add(t));

            _evnts.Clear();

            return data;
        }

        #endregion
    }
}
