// Stand-in (macOS frameworks): AVFoundation.AVPlayer and AVPlayerItem, an audio device without sound. The item reads its
// duration from its file (fetched when the URL is on the web): a WAV header, or the frame headers of an MP3 file. The
// player's time runs in real time from Play once the item is read, held by Pause; when the duration has passed the end
// of the item is reported to the DidPlayToEndTime observers (at once for a file it cannot read).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CoreMedia;
using Foundation;

namespace AVFoundation
{
    public class AVPlayerItem : NSObject
    {
        static readonly List<Observer> _observers = new List<Observer>();
        static readonly HttpClient _http = new HttpClient();
        // MPEG audio layer III: kbit/s by bitrate index, for MPEG-1 and for MPEG-2/2.5; MPEG-1 sample rates.
        static readonly int[] Mpeg1Bitrates = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        static readonly int[] Mpeg2Bitrates = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
        static readonly int[] SampleRates = { 44100, 48000, 32000 };

        public AVPlayerItem(NSUrl url)
        {
            Duration = Task.Run(() => ReadDuration(url));
        }

        // Seconds.
        internal Task<double> Duration { get; }

        static async Task<double> ReadDuration(NSUrl url)
        {
            try
            {
                var data = url.Scheme == "http" || url.Scheme == "https"
                    ? await _http.GetByteArrayAsync(url.ToString())
                    : File.ReadAllBytes(url.Path);
                return WavDuration(data) ?? Mp3Duration(data);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        static double? WavDuration(byte[] data)
        {
            if (data.Length < 12 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || Encoding.ASCII.GetString(data, 8, 4) != "WAVE")
            {
                return null;
            }
            var byteRate = 0;
            for (var i = 12; i + 8 <= data.Length;)
            {
                var chunk = Encoding.ASCII.GetString(data, i, 4);
                var size = BitConverter.ToInt32(data, i + 4);
                if (chunk == "fmt " && i + 20 <= data.Length)
                {
                    byteRate = BitConverter.ToInt32(data, i + 16);
                }
                else if (chunk == "data")
                {
                    return byteRate > 0 ? Math.Min((uint)size, data.Length - i - 8) / (double)byteRate : 0;
                }
                if (size < 0)
                {
                    break;
                }
                i += 8 + size + (size & 1);
            }
            return 0;
        }

        static double Mp3Duration(byte[] data)
        {
            var i = 0;
            if (data.Length >= 10 && data[0] == 'I' && data[1] == 'D' && data[2] == '3')
            {
                i = 10 + (data[6] << 21 | data[7] << 14 | data[8] << 7 | data[9]);
            }
            double seconds = 0;
            var first = true;
            while (i + 4 <= data.Length)
            {
                // Frame header: 11 sync bits, version (3 = MPEG-1, 2 = MPEG-2, 0 = MPEG-2.5), layer (1 = III), bitrate
                // and sample rate indexes, padding bit.
                var version = (data[i + 1] >> 3) & 3;
                var bitrateIndex = data[i + 2] >> 4;
                var rateIndex = (data[i + 2] >> 2) & 3;
                if (data[i] != 0xFF || (data[i + 1] & 0xE0) != 0xE0 || version == 1 || ((data[i + 1] >> 1) & 3) != 1
                    || bitrateIndex == 0 || bitrateIndex == 15 || rateIndex == 3)
                {
                    i++;
                    continue;
                }
                var mpeg1 = version == 3;
                var sampleRate = SampleRates[rateIndex] >> (mpeg1 ? 0 : version == 2 ? 1 : 2);
                var samples = mpeg1 ? 1152 : 576;
                var length = samples / 8 * (mpeg1 ? Mpeg1Bitrates : Mpeg2Bitrates)[bitrateIndex] * 1000 / sampleRate + ((data[i + 2] >> 1) & 1);
                // The first frame may be an encoder's Xing/Info tag, which holds no sound.
                var tag = first ? Encoding.ASCII.GetString(data, i, Math.Min(64, data.Length - i)) : "";
                if (!tag.Contains("Xing") && !tag.Contains("Info"))
                {
                    seconds += (double)samples / sampleRate;
                }
                first = false;
                i += length;
            }
            return seconds;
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
        readonly object _lock = new object();
        readonly Stopwatch _clock = new Stopwatch();
        double _played;
        double _duration = double.MaxValue;
        CancellationTokenSource _run;

        AVPlayer(AVPlayerItem item)
        {
            CurrentItem = item;
        }

        AVPlayerItem CurrentItem { get; }

        /// <summary>
        /// Setting Rate here only stores the number, and the clock runs only through Play and
        /// Pause. In AVFoundation, setting a nonzero rate starts playback and setting zero pauses
        /// it.
        /// </summary>
        public float Rate { get; set; }

        /// <summary>
        /// Error is always null in this stub, even for an item whose file could not be read, unlike
        /// AVFoundation, where it describes the failure when playback fails.
        /// </summary>
        public NSError Error => null;

        public CMTime CurrentTime
        {
            get
            {
                lock (_lock)
                {
                    return new CMTime((long)(Math.Min(_played + _clock.Elapsed.TotalSeconds, _duration) * 1000), 1000);
                }
            }
        }

        public static AVPlayer FromPlayerItem(AVPlayerItem item)
        {
            return new AVPlayer(item);
        }

        public void Play()
        {
            CancellationTokenSource run;
            lock (_lock)
            {
                if (_run != null)
                {
                    return;
                }
                Rate = 1;
                _run = run = new CancellationTokenSource();
            }
            var item = CurrentItem;
            Task.Run(async () =>
            {
                var duration = item == null ? 0 : await item.Duration;
                double left;
                lock (_lock)
                {
                    if (_run != run)
                    {
                        return;
                    }
                    _duration = duration;
                    left = duration - _played;
                    _clock.Restart();
                }
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(Math.Max(left, 0)), run.Token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                lock (_lock)
                {
                    if (_run != run)
                    {
                        return;
                    }
                    _run = null;
                    _clock.Reset();
                    _played = duration;
                    Rate = 0;
                }
                BeginInvokeOnMainThread(() => item?.PostDidPlayToEndTime());
            });
        }

        public void Pause()
        {
            lock (_lock)
            {
                Rate = 0;
                _run?.Cancel();
                _run = null;
                _played = Math.Min(_played + _clock.Elapsed.TotalSeconds, _duration);
                _clock.Reset();
            }
        }
    }
}
