/*
 * Turns an image view into a window resize grip: a mouse press snapshots the cursor's screen
 * position and the window frame, each drag event rebuilds the whole frame from those snapshots,
 * and release ends the drag. Width changes at the right edge, or at the left edge when
 * ResizeFromLeft is set, while height always moves the bottom edge and keeps the top edge fixed.
 * The started, live and ended events bracket the drag so listeners can react around each frame
 * change.
 */
using AppKit;
using CoreGraphics;

namespace GuiMac.GUI_Classes;

public class ResizeHandleView : NSImageView
{
    public event EventHandler? ResizeStarted;
    public event EventHandler? ResizeLive;
    public event EventHandler? ResizeEnded;

    /// <summary>
    /// Chooses which vertical edge of the window the drag moves; it can only be set at
    /// initialization.
    /// </summary>
    public bool ResizeFromLeft { get; init; } = false;

    public override bool IsFlipped => false;

    public ResizeHandleView()
    {
        // This makes it if the user moves their mouse over this image, the cursor will change 
        WantsLayer = true;
    }

    /// <summary>
    /// The single tracking area uses InVisibleRect, so AppKit sizes it to the visible rect and
    /// ignores the empty rectangle passed in; removing the old areas first keeps repeated calls
    /// from stacking them.
    /// </summary>
    public override void UpdateTrackingAreas()
    {
        base.UpdateTrackingAreas();

        //Clear old trackings
        foreach (var area in TrackingAreas())
            RemoveTrackingArea(area);
        //And create a new trackings    
        var trackingArea = new NSTrackingArea(
            CGRect.Empty,
            NSTrackingAreaOptions.MouseEnteredAndExited | 
            NSTrackingAreaOptions.ActiveAlways | 
            NSTrackingAreaOptions.InVisibleRect,
            this,
            null
        );
        AddTrackingArea(trackingArea);
    }

    /// <summary>
    /// Snapshots taken in MouseDown; every drag delta is measured against these rather than against
    /// the previous event, and screen coordinates keep the reference point still while the window
    /// itself moves.
    /// </summary>
    private CGPoint _dragStartScreen;
    private CGRect _initialWindowFrame;
    private bool _dragging;

    public override void MouseDown(NSEvent theEvent)
    {
        if (Window == null)
            return;

        _dragging = true;
        _dragStartScreen = NSEvent.CurrentMouseLocation;
        _initialWindowFrame = Window.Frame;

        ResizeStarted?.Invoke(this, EventArgs.Empty);
    }

    public override void MouseDragged(NSEvent theEvent)
    {
        if (!_dragging || Window == null)
            return;

        var currentMouse = NSEvent.CurrentMouseLocation;

        var deltaX = currentMouse.X - _dragStartScreen.X;
        var deltaY = currentMouse.Y - _dragStartScreen.Y;

        nfloat newWidth;
        nfloat newX;

        if (ResizeFromLeft)
        {
            // Dragging LEFT grows width
            newWidth = _initialWindowFrame.Width - deltaX;

            // And moves origin left
            newX = _initialWindowFrame.X + deltaX;
        }
        else
        {
            // Right edge drag
            newWidth = _initialWindowFrame.Width + deltaX;
            newX = _initialWindowFrame.X;
        }

        // Height grows as the cursor moves down: dragging 20 points down gives deltaY = -20, so
        // height rises by 20 and Y drops by 20, leaving the top edge (Y + Height) where it was.
        var newHeight = _initialWindowFrame.Height - deltaY;
        var newY = _initialWindowFrame.Y + deltaY;

        // Respect min/max sizes
        var min = Window.MinSize;
        var max = Window.MaxSize;

        // When the left edge is dragged, the origin is recomputed from the initial right edge so
        // that clamping to MinSize does not slide the window sideways.
        if (newWidth < min.Width)
        {
            newWidth = min.Width;
            if (ResizeFromLeft)
                newX = _initialWindowFrame.GetMaxX() - min.Width;
        }

        if (newHeight < min.Height)
        {
            newY = _initialWindowFrame.GetMaxY() - min.Height;
            newHeight = min.Height;
        }

        // A MaxSize component of zero or less is treated as no limit.
        if (max.Width > 0 && newWidth > max.Width)
        {
            newWidth = max.Width;
            if (ResizeFromLeft)
                newX = _initialWindowFrame.GetMaxX() - max.Width;
        }

        if (max.Height > 0 && newHeight > max.Height)
        {
            newY = _initialWindowFrame.GetMaxY() - max.Height;
            newHeight = max.Height;
        }

        // Apply new frame
        var newFrame = new CGRect(newX, newY, newWidth, newHeight);
        Window.SetFrame(newFrame, true);

        // If resizing from left, keep right edge fixed:
        if (ResizeFromLeft)
        {
            // The window may settle on a different width than requested; moving X back to the
            // requested right edge keeps that edge from shifting.
            var actualWidth = Window.Frame.Width;
            if (actualWidth != newWidth)
            {
                // Adjust origin X so that the right side stays stable
                var f = Window.Frame;
                f.X = newFrame.GetMaxX() - actualWidth;
                Window.SetFrame(f, true);
            }
        }

        ResizeLive?.Invoke(this, EventArgs.Empty);
    }

    public override void MouseUp(NSEvent theEvent)
    {
        _dragging = false;

        if (Window == null)
            return;
        ResizeEnded?.Invoke(this, EventArgs.Empty);
    }

    public override void ResetCursorRects()
    {
        AddCursorRect(Bounds, NSCursor.ResizeLeftRightCursor);
    }
}
