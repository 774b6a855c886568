/*
 * Slider that reports pointer entry and exit through events and can show a pointing-hand cursor. A
 * TrackableComponent built in either constructor owns the tracking area and a ReadTimer: entering
 * restarts that timer, leaving stops it, and each tracking-area update asks the component to
 * rebuild its area. Dispose releases the component and clears the field, so every later use goes
 * through a null check.
 */
using AppKit;
using GuiMac.Utils;

namespace GuiMac.GUI_Classes;

public class TrackableSlider : NSSlider, ITrackable
{
    private TrackableComponent<TrackableSlider>? _trackableComponent;

    public bool EnableCursor { get; init; }

    public event EventHandler? MouseEnterEvent;
    public event EventHandler? MouseExitEvent;

    public TrackableSlider()
    {
        _trackableComponent = new TrackableComponent<TrackableSlider>(this,
            NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways, false);
        _trackableComponent.RecreateTrackingArea();
    }

    public TrackableSlider(ObjCRuntime.NativeHandle handle) : base(handle)
    {
        _trackableComponent = new TrackableComponent<TrackableSlider>(this,
            NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways, false);
        _trackableComponent.RecreateTrackingArea();
    }

    public override void UpdateTrackingAreas()
    {
        base.UpdateTrackingAreas();
        _trackableComponent?.RecreateTrackingArea();
    }

    public void ReadText() { }

    public override void MouseEntered(NSEvent theEvent)
    {
        // Stopping before starting makes each re-entry restart the timer from zero.
        _trackableComponent?.ReadTimer.Stop();
        _trackableComponent?.ReadTimer.Start();
        MouseEnterEvent?.Invoke(this, EventArgs.Empty);
    }

    public override void MouseExited(NSEvent theEvent)
    {
        _trackableComponent?.ReadTimer.Stop();
        MouseExitEvent?.Invoke(this, EventArgs.Empty);
    }

    public override void ResetCursorRects()
    {
        // The hand cursor is added only when opted in and the slider is enabled; otherwise the
        // default cursor stays.
        if (EnableCursor && Enabled)
        {
            AddCursorRect(Bounds, NSCursor.PointingHandCursor);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _trackableComponent?.Dispose();
            _trackableComponent = null;
        }

        base.Dispose(disposing);
    }
}
