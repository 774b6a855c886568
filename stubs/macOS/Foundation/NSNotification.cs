// Stand-in (macOS frameworks): Foundation.NSNotification and the event arguments that carry one.
using System;

namespace Foundation
{
    public class NSNotification : NSObject
    {
        internal NSNotification(NSObject obj)
        {
            Object = obj;
        }

        public NSObject Object { get; }
    }

    public class NSNotificationEventArgs : EventArgs
    {
        public NSNotificationEventArgs(NSNotification notification)
        {
            Notification = notification;
        }

        public NSNotification Notification { get; }
    }
}
