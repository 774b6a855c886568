// Stand-in (macOS frameworks): AppKit.NSView and what hangs on it (layout anchors and constraints, tracking areas,
// cursors, gesture recognizers). A view keeps its frame, subviews and settings and draws nothing; constraints are
// kept and not solved.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Flags]
    public enum NSViewResizingMask : ulong
    {
        WidthSizable = 2,
        HeightSizable = 16
    }

    public enum NSUserInterfaceLayoutOrientation : long
    {
        Vertical = 1
    }

    public enum NSLayoutConstraintOrientation : long
    {
        Horizontal = 0
    }

    public class NSView : NSResponder
    {
        readonly List<NSView> _subviews = new List<NSView>();
        readonly List<NSLayoutConstraint> _constraints = new List<NSLayoutConstraint>();
        readonly List<NSTrackingArea> _trackingAreas = new List<NSTrackingArea>();
        NSWindow _window;
        CALayer _layer;
        CGRect _frame;

        public NSView()
        {
        }

        public NSView(CGRect frameRect)
        {
            _frame = frameRect;
        }

        protected NSView(NSObjectFlag t) : base(t)
        {
        }

        protected internal NSView(IntPtr handle) : base(handle)
        {
        }

        protected internal NSView(NativeHandle handle) : base(handle)
        {
        }

        public NSView(NSCoder coder) : base(coder)
        {
        }

        public virtual CGRect Frame
        {
            get => _frame;
            set => _frame = value;
        }

        public virtual CGRect Bounds => new CGRect(CGPoint.Empty, Frame.Size);

        public NSView Superview { get; private set; }

        public NSView[] Subviews => _subviews.ToArray();

        public NSWindow Window => _window ?? Superview?.Window;

        internal void SetWindow(NSWindow window)
        {
            _window = window;
        }

        // The view controller whose view this is
        internal NSViewController ViewController { get; set; }

        public bool Hidden { get; set; }

        public NFloat AlphaValue { get; set; } = 1;

        public string Identifier { get; set; }

        public nint Tag { get; set; }

        public string ToolTip { get; set; }

        public NSAppearance Appearance { get; set; }

        public NSViewResizingMask AutoresizingMask { get; set; }

        public bool TranslatesAutoresizingMaskIntoConstraints { get; set; } = true;

        public bool NeedsDisplay { get; set; }

        public bool NeedsLayout { get; set; }

        public bool WantsLayer { get; set; }

        public CALayer Layer
        {
            get => _layer ??= WantsLayer ? new CALayer() : null;
            set => _layer = value;
        }

        public virtual bool IsFlipped => false;

        public virtual CGSize IntrinsicContentSize => new CGSize(-1, -1);

        /// <summary>
        /// Gives the frame size as it stands, unlike AppKit, which computes the smallest size that
        /// satisfies the view's constraints.
        /// </summary>
        public CGSize FittingSize => Frame.Size;

        public NSLayoutConstraint[] Constraints => _constraints.ToArray();

        public NSLayoutXAxisAnchor LeadingAnchor => new NSLayoutXAxisAnchor(this, NSLayoutAttribute.Leading);

        public NSLayoutXAxisAnchor TrailingAnchor => new NSLayoutXAxisAnchor(this, NSLayoutAttribute.Trailing);

        public NSLayoutXAxisAnchor CenterXAnchor => new NSLayoutXAxisAnchor(this, NSLayoutAttribute.CenterX);

        public NSLayoutYAxisAnchor TopAnchor => new NSLayoutYAxisAnchor(this, NSLayoutAttribute.Top);

        public NSLayoutYAxisAnchor BottomAnchor => new NSLayoutYAxisAnchor(this, NSLayoutAttribute.Bottom);

        public NSLayoutYAxisAnchor CenterYAnchor => new NSLayoutYAxisAnchor(this, NSLayoutAttribute.CenterY);

        public NSLayoutDimension WidthAnchor => new NSLayoutDimension(this, NSLayoutAttribute.Width);

        public NSLayoutDimension HeightAnchor => new NSLayoutDimension(this, NSLayoutAttribute.Height);

        public virtual void AddSubview(NSView aView)
        {
            aView.RemoveFromSuperview();
            _subviews.Add(aView);
            aView.Superview = this;
            // a view controller's view that goes into a window on screen appears
            if (aView.ViewController != null && Window != null && (Window.IsVisible || Window.Appearing))
            {
                aView.ViewController.ViewWillAppear();
                aView.ViewController.ViewDidAppear();
            }
        }

        public void RemoveFromSuperview()
        {
            Superview?._subviews.Remove(this);
            Superview = null;
        }

        public void SetFrameOrigin(CGPoint newOrigin)
        {
            Frame = new CGRect(newOrigin, Frame.Size);
        }

        public virtual void SetFrameSize(CGSize newSize)
        {
            Frame = new CGRect(Frame.Location, newSize);
        }

        /// <summary>
        /// Uses only the summed frame origins of both superview chains and ignores bounds and
        /// flipped views, which AppKit takes into account; a null view counts as origin zero here.
        /// </summary>
        public CGPoint ConvertPointFromView(CGPoint aPoint, NSView aView)
        {
            return new CGPoint(aPoint.X + Origin(aView).X - Origin(this).X, aPoint.Y + Origin(aView).Y - Origin(this).Y);
        }

        static CGPoint Origin(NSView view)
        {
            var point = CGPoint.Empty;
            for (var v = view; v != null; v = v.Superview)
            {
                point = new CGPoint(point.X + v.Frame.X, point.Y + v.Frame.Y);
            }
            return point;
        }

        public virtual NSView HitTest(CGPoint aPoint)
        {
            if (Hidden || !Frame.Contains(aPoint))
            {
                return null;
            }
            var local = new CGPoint(aPoint.X - Frame.X, aPoint.Y - Frame.Y);
            for (var i = _subviews.Count - 1; i >= 0; i--)
            {
                var hit = _subviews[i].HitTest(local);
                if (hit != null)
                {
                    return hit;
                }
            }
            return this;
        }

        public virtual void DrawRect(CGRect dirtyRect)
        {
        }

        /// <summary>
        /// Only clears the flag; AppKit would draw the view here, calling DrawRect for the areas
        /// that need it.
        /// </summary>
        public void DisplayIfNeeded()
        {
            NeedsDisplay = false;
        }

        /// <summary>
        /// Only clears the flag; AppKit would run layout over the subtree here.
        /// </summary>
        public void LayoutSubtreeIfNeeded()
        {
            NeedsLayout = false;
        }

        public void AddConstraint(NSLayoutConstraint constraint)
        {
            _constraints.Add(constraint);
        }

        public void RemoveConstraint(NSLayoutConstraint constraint)
        {
            _constraints.Remove(constraint);
        }

        public void RemoveConstraints(NSLayoutConstraint[] constraints)
        {
            foreach (var constraint in constraints)
            {
                _constraints.Remove(constraint);
            }
        }

        public void SetContentHuggingPriorityForOrientation(float priority, NSLayoutConstraintOrientation orientation)
        {
        }

        public void SetContentCompressionResistancePriority(float priority, NSLayoutConstraintOrientation orientation)
        {
        }

        public void AddTrackingArea(NSTrackingArea trackingArea)
        {
            _trackingAreas.Add(trackingArea);
        }

        public void RemoveTrackingArea(NSTrackingArea trackingArea)
        {
            _trackingAreas.Remove(trackingArea);
        }

        public NSTrackingArea[] TrackingAreas() => _trackingAreas.ToArray();

        public virtual void UpdateTrackingAreas()
        {
        }

        public virtual void ResetCursorRects()
        {
        }

        public void AddCursorRect(CGRect aRect, NSCursor cursor)
        {
        }

        /// <summary>
        /// Drops the recognizer, unlike AppKit, which attaches it to the view so that it receives
        /// the view's events.
        /// </summary>
        public void AddGestureRecognizer(NSGestureRecognizer gestureRecognizer)
        {
        }
    }

    public enum NSLayoutAttribute : long
    {
        NoAttribute = 0,
        Left = 1,
        Top = 3,
        Bottom = 4,
        Leading = 5,
        Trailing = 6,
        Width = 7,
        Height = 8,
        CenterX = 9,
        CenterY = 10
    }

    public enum NSLayoutRelation : long
    {
        LessThanOrEqual = -1,
        Equal = 0,
        GreaterThanOrEqual = 1
    }

    public class NSLayoutConstraint : NSObject
    {
        public NSObject FirstItem { get; private set; }

        public NSLayoutAttribute FirstAttribute { get; private set; }

        public NSObject SecondItem { get; private set; }

        public NSLayoutAttribute SecondAttribute { get; private set; }

        public NFloat Constant { get; set; }

        public bool Active { get; set; }

        /// <summary>
        /// Ignores the relation and multiplier, which AppKit keeps on the constraint; only the
        /// items, attributes and constant are stored.
        /// </summary>
        public static NSLayoutConstraint Create(NSObject view1, NSLayoutAttribute attribute1, NSLayoutRelation relation, NSObject view2, NSLayoutAttribute attribute2, NFloat multiplier, NFloat constant)
        {
            return new NSLayoutConstraint
            {
                FirstItem = view1,
                FirstAttribute = attribute1,
                SecondItem = view2,
                SecondAttribute = attribute2,
                Constant = constant
            };
        }

        /// <summary>
        /// Only sets Active; AppKit also installs each constraint on the closest common ancestor of
        /// its items, so here no view's Constraints list grows.
        /// </summary>
        public static void ActivateConstraints(NSLayoutConstraint[] constraints)
        {
            foreach (var constraint in constraints)
            {
                constraint.Active = true;
            }
        }
    }

    public class NSLayoutAnchor<AnchorType> : NSObject where AnchorType : NSObject
    {
        internal readonly NSView View;
        internal readonly NSLayoutAttribute Attribute;

        internal NSLayoutAnchor(NSView view, NSLayoutAttribute attribute)
        {
            View = view;
            Attribute = attribute;
        }

        public NSLayoutConstraint ConstraintEqualTo(NSLayoutAnchor<AnchorType> anchor) => ConstraintEqualTo(anchor, 0);

        public NSLayoutConstraint ConstraintEqualTo(NSLayoutAnchor<AnchorType> anchor, NFloat constant) =>
            NSLayoutConstraint.Create(View, Attribute, NSLayoutRelation.Equal, anchor.View, anchor.Attribute, 1, constant);

        public NSLayoutConstraint ConstraintGreaterThanOrEqualTo(NSLayoutAnchor<AnchorType> anchor, NFloat constant) =>
            NSLayoutConstraint.Create(View, Attribute, NSLayoutRelation.GreaterThanOrEqual, anchor.View, anchor.Attribute, 1, constant);

        public NSLayoutConstraint ConstraintLessThanOrEqualTo(NSLayoutAnchor<AnchorType> anchor, NFloat constant) =>
            NSLayoutConstraint.Create(View, Attribute, NSLayoutRelation.LessThanOrEqual, anchor.View, anchor.Attribute, 1, constant);
    }

    public class NSLayoutXAxisAnchor : NSLayoutAnchor<NSLayoutXAxisAnchor>
    {
        internal NSLayoutXAxisAnchor(NSView view, NSLayoutAttribute attribute) : base(view, attribute)
        {
        }
    }

    public class NSLayoutYAxisAnchor : NSLayoutAnchor<NSLayoutYAxisAnchor>
    {
        internal NSLayoutYAxisAnchor(NSView view, NSLayoutAttribute attribute) : base(view, attribute)
        {
        }
    }

    public class NSLayoutDimension : NSLayoutAnchor<NSLayoutDimension>
    {
        internal NSLayoutDimension(NSView view, NSLayoutAttribute attribute) : base(view, attribute)
        {
        }

        public NSLayoutConstraint ConstraintEqualTo(NFloat constant) =>
            NSLayoutConstraint.Create(View, Attribute, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, constant);
    }

    [Flags]
    public enum NSTrackingAreaOptions : ulong
    {
        MouseEnteredAndExited = 0x01,
        MouseMoved = 0x02,
        CursorUpdate = 0x04,
        ActiveAlways = 0x80,
        InVisibleRect = 0x200,
        EnabledDuringMouseDrag = 0x400
    }

    public class NSTrackingArea : NSObject
    {
        /// <summary>
        /// Stores none of its arguments, unlike AppKit, which keeps the rect, options, owner and
        /// user info.
        /// </summary>
        public NSTrackingArea(CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo)
        {
        }
    }

    public class NSCursor : NSObject
    {
        public static NSCursor CrosshairCursor { get; } = new NSCursor();

        public static NSCursor OpenHandCursor { get; } = new NSCursor();

        public static NSCursor PointingHandCursor { get; } = new NSCursor();

        public static NSCursor ResizeLeftRightCursor { get; } = new NSCursor();

        /// <summary>
        /// Does nothing, unlike AppKit, which makes this the current cursor.
        /// </summary>
        public void Set()
        {
        }
    }

    public class NSGestureRecognizer : NSObject
    {
        public NSGestureRecognizerDelegate Delegate { get; set; }
    }

    public class NSGestureRecognizerDelegate : NSObject
    {
        public virtual bool ShouldAttemptToRecognize(NSGestureRecognizer gestureRecognizer, NSEvent theEvent) => true;
    }

    public class NSClickGestureRecognizer : NSGestureRecognizer
    {
        public NSClickGestureRecognizer(Action action)
        {
        }

        public NSClickGestureRecognizer(Action<NSClickGestureRecognizer> action)
        {
        }
    }
}
