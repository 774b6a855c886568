/*
 * Gives an ITrackable view mouse tracking and a one-shot read timer. The tracking area makes the
 * view receive the events chosen by the options. When ReadTimer is started and fires, the view's
 * ReadText runs on the main thread. Dispose stops the timer, removes the tracking area and drops
 * the view.
 */
using System;
using AppKit;
using CoreGraphics;
using Timer = System.Timers.Timer;

namespace GuiMac.Utils;

public class TrackableComponent<TView> : IDisposable where TView : NSView, ITrackable
{
    private TView _view;
    private NSTrackingArea _nSTrackingArea;
    private readonly NSTrackingAreaOptions _options;

    public Timer ReadTimer { get; }

    public TrackableComponent(
        TView view,
        NSTrackingAreaOptions options = NSTrackingAreaOptions.MouseEnteredAndExited |
                                        NSTrackingAreaOptions.ActiveAlways,
        bool addTrackingArea = true)
    {
        this._view = view;

        // The timer starts disabled and fires once, one second after Start. Callers restart it for
        // each read.
        ReadTimer = new Timer();
        ReadTimer.Enabled = false;
        ReadTimer.Interval = 1000;
        ReadTimer.AutoReset = false;
        ReadTimer.Elapsed += Timer_Elapsed;

        this._options = options;

        if (addTrackingArea)
        {
            RecreateTrackingArea();
        }
    }

    public void RecreateTrackingArea()
    {
        if (this._nSTrackingArea != null)
        {
            this._view.RemoveTrackingArea(this._nSTrackingArea);
            this._nSTrackingArea.Dispose();
            this._nSTrackingArea = null;
        }

        // InVisibleRect makes the area follow the view's visible rect, so the empty rectangle is
        // ignored. The view is the owner that receives the mouse events.
        this._nSTrackingArea = new NSTrackingArea(CGRect.Empty,
            this._options | NSTrackingAreaOptions.InVisibleRect, this._view, null);
        this._view.AddTrackingArea(this._nSTrackingArea);
    }

    private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        var view = _view;
        // Elapsed runs off the main thread, so ReadText is marshalled to the main thread. Both
        // null checks cover the case where Dispose has already cleared _view.
        view?.InvokeOnMainThread(() => { _view?.ReadText(); });
    }

    public void Dispose()
    {
        ReadTimer.Stop();
        ReadTimer.Elapsed -= Timer_Elapsed;
        ReadTimer.Dispose();

        if (this._nSTrackingArea != null)
        {
            this._view.RemoveTrackingArea(this._nSTrackingArea);
            this._nSTrackingArea.Dispose();
            this._nSTrackingArea = null;
        }

        _view = null;
    }
}
