// Stand-in (macOS frameworks): the main thread's queue behind InvokeOnMainThread/BeginInvokeOnMainThread,
// DispatchQueue.MainQueue and the SynchronizationContext of the main thread. While NSApplication.Main runs, its loop
// pumps the queue on the main thread until the application terminates. With no loop running (a library or a test),
// a call made to wait runs at once on the caller's thread and a queued one runs on the thread pool.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Foundation
{
    static class MainThread
    {
        static BlockingCollection<Action> _queue;
        static Thread _thread;

        internal static bool IsMainThread => _thread == Thread.CurrentThread;

        internal static void Send(Action action)
        {
            var queue = _queue;
            if (queue == null || IsMainThread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                if (!TryAdd(queue, () =>
                    {
                        try
                        {
                            action();
                        }
                        catch (Exception e)
                        {
                            error = e;
                        }
                        finally
                        {
                            done.Set();
                        }
                    }))
                {
                    action();
                    return;
                }
                done.Wait();
            }
            if (error != null)
            {
                throw error;
            }
        }

        internal static void Post(Action action)
        {
            var queue = _queue;
            if (queue == null || !TryAdd(queue, action))
            {
                ThreadPool.QueueUserWorkItem(_ => action());
            }
        }

        // Runs the loop on the calling thread, which becomes the main thread, until Quit; onIdle runs each time the
        // queue has had nothing to do for the idle time.
        internal static void Run(Action start, TimeSpan idle, Action onIdle)
        {
            var queue = new BlockingCollection<Action>();
            _thread = Thread.CurrentThread;
            _queue = queue;
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new MainThreadSynchronizationContext());
            try
            {
                queue.Add(start);
                while (!queue.IsCompleted)
                {
                    if (queue.TryTake(out var action, idle))
                    {
                        action();
                    }
                    else if (!queue.IsCompleted)
                    {
                        onIdle();
                    }
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
                _queue = null;
                _thread = null;
            }
        }

        // Ends the loop once the actions queued so far have run.
        internal static void Quit()
        {
            var queue = _queue;
            if (queue != null)
            {
                TryAdd(queue, () => queue.CompleteAdding());
            }
        }

        static bool TryAdd(BlockingCollection<Action> queue, Action action)
        {
            try
            {
                return queue.TryAdd(action);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        sealed class MainThreadSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                MainThread.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                MainThread.Send(() => d(state));
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
