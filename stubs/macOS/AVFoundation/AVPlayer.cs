// Stand-in (macOS frameworks): AVFoundation.AVPlayer and AVPlayerItem, an audio device without sound. Play reports
// the end of the item to the DidPlayToEndTime observers right away.
using System;
using System.Collections.Generic;
using CoreMedia;
using Foundation;

namespace AVFoundation
{
    public class AVPlayerItem : NSObject
    {
        static readonly List<Observer> _observers = new List<Observer>();

        public AVPlayerItem(NSUrl url)
        {
        }

        public static class Notifications
        {
            public static NSObject ObserveDidPlayToEndTime(EventHandler<NSNotificationEventArgs> handler)
            {
                var observer = new Observer(handler);
                lock (_observers)
                {
                    _observers.Add(observer);
                }
                return observer;
            }
        }

        internal void PostDidPlayToEndTime()
        {
            Observer[] observers;
            lock (_observers)
            {
                observers = _observers.ToArray();
            }
            var args = new NSNotificationEventArgs(new NSNotification(this));
            foreach (var observer in observers)
            {
                observer.Handler(this, args);
            }
        }

        sealed class Observer : NSObject
        {
            internal readonly EventHandler<NSNotificationEventArgs> Handler;

            internal Observer(EventHandler<NSNotificationEventArgs> handler)
            {
                Handler = handler;
            }

            protected override void Dispose(bool disposing)
            {
                lock (_observers)
                {
                    _observers.Remove(this);
                }
                base.Dispose(disposing);
            }
        }
    }

    public class AVPlayer : NSObject
    {
        AVPlayer(AVPlayerItem item)
        {
            CurrentItem = item;
        }

        AVPlayerItem CurrentItem { get; }

        public float Rate { get; set; }

        public NSError Error => null;

        public CMTime CurrentTime => new CMTime(0, 1);

        public static AVPlayer FromPlayerItem(AVPlayerItem item)
        {
            return new AVPlayer(item);
        }

        public void Play()
        {
            Rate = 1;
            BeginInvokeOnMainThread(() =>
            {
                Rate = 0;
                CurrentItem?.PostDidPlayToEndTime();
            });
        }

        public void Pause()
        {
            Rate = 0;
        }
    }
}
