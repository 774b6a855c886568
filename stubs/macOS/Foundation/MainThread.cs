// Stand-in (macOS frameworks): the main thread's queue behind InvokeOnMainThread/BeginInvokeOnMainThread. With no run
// loop pumping it, a call made to wait runs at once on the caller's thread and a queued one runs on the thread pool.
using System;
using System.Threading;

namespace Foundation
{
    static class MainThread
    {
        internal static void Send(Action action)
        {
            action();
        }

        internal static void Post(Action action)
        {
            ThreadPool.QueueUserWorkItem(_ => action());
        }
    }
}
