/*
 * A small, horizontally centered handle that the user drags up and down inside its superview and
 * that settles on one of SnapPointCount evenly spaced positions. MouseDown stores where in the
 * handle the press landed, MouseDragged moves the frame freely within bounds, and MouseUp picks
 * the nearest snap index, moves there and raises PositionUpdated with it. Resizes of the handle
 * re-snap to the stored index. Every positioning step needs a superview and does nothing without
 * one.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace GuiMac.GUI_Classes;

public class VerticalSnapView : NSImageView
{
    public event EventHandler<int>? PositionUpdated;

    private nfloat _dragOffsetY;
    private bool _dragging;
    private int _currentSnapIndex;
    public bool Flipped { get; private set; }

    /// <summary>
    /// The default of 11 positions gives indices 0 through 10.
    /// </summary>
    private int _snapPointCount = 11;

    public VerticalSnapView(bool flipped) : base(GetDefaultFrame())
    {
        Flipped = flipped;
        ImageScaling = NSImageScale.ProportionallyUpOrDown;
        Image = NSImage.ImageNamed("drag_handlebar");
        // This makes it if the user moves their mouse over this image, the cursor will change 
        WantsLayer = true;
    }

    /// <summary>
    /// Values below 2 are raised to 2, which keeps the SnapPointCount - 1 divisor in GetSnapY
    /// non-zero; the stored index is pulled into the new range and the handle repositions without
    /// raising PositionUpdated.
    /// </summary>
    public int SnapPointCount
    {
        get => _snapPointCount;
        set
        {
            _snapPointCount = Math.Max(2, value);
            _currentSnapIndex = Math.Min(_currentSnapIndex, _snapPointCount - 1);
            if (Superview != null)
                SnapToPoint(_currentSnapIndex); // Reposition to nearest valid index
        }
    }
    
    private bool _isEnabled = true;

    /// <summary>
    /// Disabling hides the handle and drops any drag in progress; HitTest then returns null so the
    /// handle takes no clicks.
    /// </summary>
    public bool IsInteractionEnabled
    {
        get => _isEnabled;
        set
        {
            _isEnabled = value;

            Hidden = !value;
            if (!value)
            {
                _dragging = false;
            }
        }
    }
    public override void ResizeSubviewsWithOldSize(CGSize oldSize)
    {
        base.ResizeSubviewsWithOldSize(oldSize);
        if (Superview != null)
        {
            SnapToPoint(_currentSnapIndex);
        }
    }
    public override void SetFrameSize(CGSize newSize)
    {
        base.SetFrameSize(newSize);
        if (Superview != null)
        {
            SnapToPoint(_currentSnapIndex);
        }
    }
    public override void MouseDown(NSEvent theEvent)
    {
        if (!_isEnabled || Superview == null) return;
        // Keeping the press offset lets the handle follow the cursor without its origin jumping to
        // the pointer.
        var locInSelf = ConvertPointFromView(theEvent.LocationInWindow, null);
        _dragOffsetY = locInSelf.Y;
        _dragging = true;
    }

    public override void MouseDragged(NSEvent theEvent)
    {
        if (!_isEnabled || !_dragging || Superview == null) return;
        var loc = Superview.ConvertPointFromView(theEvent.LocationInWindow, null);
        var newY = loc.Y - _dragOffsetY;
        // The clamp lets at most half the handle extend past the bottom or top of the superview,
        // so its center stays inside the bounds.
        newY = (nfloat)NMath.Max(-Frame.Height / 2, NMath.Min(newY, Superview.Bounds.Height - Frame.Height / 2));
        var centeredX = GetCenteredX();
        SetFrameOrigin(new CGPoint(centeredX, newY));
    }

    public override void MouseUp(NSEvent theEvent)
    {
        if (!_isEnabled || !_dragging || Superview == null) return;
        _dragging = false;
        _currentSnapIndex = GetNearestSnapPointIndex();
        SnapToPoint(_currentSnapIndex);
            
        PositionUpdated?.Invoke(this, _currentSnapIndex);
    }
    public override NSView HitTest(CGPoint point)
    {
        return !_isEnabled ? null : base.HitTest(point);
    }

    private void KeepCenteredX()
    {
        if (Superview == null) return;
        SetFrameOrigin(new CGPoint(GetCenteredX(), Frame.Y));
    }

    private nfloat GetCenteredX()
    {
        return Superview == null ? Frame.X : (Superview.Bounds.Width - Frame.Width) / 2;
    }

    private nfloat GetSnapY(int index)
    {
        if (Superview == null) return 0;
        index = Math.Max(0, Math.Min(SnapPointCount - 1, index));
        // Example: superview height 100, 11 points, handle height 12 and index 3 give percent 0.3
        // and origin Y 30 - 6 = 24, which puts the handle's center on the snap line; with Flipped
        // the percent becomes 0.7 and Y becomes 64.
        var percent = (double)index / (SnapPointCount - 1);
        if (Flipped)
        {
            percent = 1.0 - percent;
        }
            
        var snapY = Superview.Bounds.Height * (nfloat)percent - Frame.Height / 2;
        return (nfloat)NMath.Max(-Frame.Height / 2, NMath.Min(snapY, Superview.Bounds.Height - Frame.Height / 2));
    }

    private int GetNearestSnapPointIndex()
    {
        if (Superview == null) return 0;
        var closestIndex = 0;
        var closestDistance = nfloat.MaxValue;
        // Linear scan over all snap positions; the strict comparison gives ties to the lower
        // index.
        for (var i = 0; i < SnapPointCount; i++)
        {
            var snapY = GetSnapY(i);
            var dist = NMath.Abs(Frame.Y - snapY);
            if (dist < closestDistance)
            {
                closestDistance = dist;
                closestIndex = i;
            }
        }

        return closestIndex;
    }

    /// <summary>
    /// Out-of-range indices are clamped to the ends and the result is stored, so later resizes
    /// restore the same position; PositionUpdated is not raised here.
    /// </summary>
    public void SnapToPoint(int index)
    {
        if (Superview == null) return;
        index = Math.Max(0, Math.Min(SnapPointCount - 1, index));
        _currentSnapIndex = index;
        var snapX = GetCenteredX();
        var snapY = GetSnapY(index);
        SetFrameOrigin(new CGPoint(snapX, snapY));
    }

    /// <summary>
    /// Default ctor defaults, and also matches volume slider
    /// </summary>
    private static CGRect GetDefaultFrame()
    {
        return new CGRect(0, 0, 24, 12);
    }
}
