// Stand-in (macOS frameworks): CoreGraphics' colours, images, paths and the window capture options. Nothing is
// drawn: a colour keeps its components, an image its size, a path its points.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Foundation;

namespace CoreGraphics
{
    public class CGColor : NSObject
    {
        readonly NFloat[] _components;

        internal CGColor(NFloat red, NFloat green, NFloat blue, NFloat alpha)
        {
            _components = new[] { red, green, blue, alpha };
        }
    }

    // An image is its size; the stand-in keeps no pixels. One made from a native handle (a screen capture, say)
    // stands for the image the native stand-in gave: none, an empty image.
    public class CGImage : NSObject
    {
        public CGImage(IntPtr handle) : base(handle)
        {
        }

        internal CGImage(nint width, nint height)
        {
            Width = width;
            Height = height;
        }

        public nint Width { get; }

        public nint Height { get; }
    }

    public class CGPath : NSObject
    {
        List<CGPoint> Points { get; } = new List<CGPoint>();

        public void MoveToPoint(CGPoint point) => Points.Add(point);

        public void AddLineToPoint(CGPoint point) => Points.Add(point);

        public void AddCurveToPoint(CGPoint cp1, CGPoint cp2, CGPoint point) => Points.Add(point);

        public void CloseSubpath()
        {
            if (Points.Count > 0)
            {
                Points.Add(Points[0]);
            }
        }
    }

    [Flags]
    public enum CGWindowListOption : uint
    {
        All = 0
    }

    [Flags]
    public enum CGWindowImageOption : uint
    {
        Default = 0
    }
}
