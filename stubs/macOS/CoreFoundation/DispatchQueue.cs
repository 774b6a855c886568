// Stand-in (macOS frameworks): CoreFoundation.DispatchQueue, of which the stand-in has the main queue: work sent to
// it runs on the main thread's queue (see Foundation/MainThread.cs). DispatchTime is a moment on the uptime clock.
using System;
using System.Threading.Tasks;

namespace CoreFoundation
{
    public struct DispatchTime
    {
        public DispatchTime(ulong nanoseconds)
        {
            Nanoseconds = nanoseconds;
        }

        public DispatchTime(DispatchTime when, long deltaNanoseconds)
        {
            Nanoseconds = (ulong)((long)when.Nanoseconds + deltaNanoseconds);
        }

        public ulong Nanoseconds { get; }

        public static DispatchTime Now => new DispatchTime((ulong)Environment.TickCount64 * 1000000UL);
    }

    public class DispatchQueue
    {
        DispatchQueue()
        {
        }

        public static DispatchQueue MainQueue { get; } = new DispatchQueue();

        public void DispatchAfter(DispatchTime when, Action action)
        {
            var wait = ((long)when.Nanoseconds - (long)DispatchTime.Now.Nanoseconds) / 1000000;
            Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, wait))).ContinueWith(_ => Foundation.MainThread.Post(action));
        }
    }
}
