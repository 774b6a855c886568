// Stand-in (macOS frameworks): AppKit's images and drawing (NSImage, NSBezierPath, NSGraphics). An image keeps its
// size; one read from a file has a representation (its size read when it is a PNG); a named image that the bundle
// does not hold is a blank placeholder. Drawing draws nothing; a path keeps its elements.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using CoreGraphics;
using CoreImage;
using Foundation;

namespace AppKit
{
    public enum NSCompositingOperation : ulong
    {
        Copy = 1,
        SourceOver = 2,
        SourceAtop = 5
    }

    public enum NSImageInterpolation : ulong
    {
        Medium = 4
    }

    public static class NSImageName
    {
        public static string Caution => "NSCaution";

        public static string Info => "NSInfo";
    }

    public class NSImageRep : NSObject
    {
        internal CGSize Size { get; set; }
    }

    public class NSCIImageRep : NSImageRep
    {
        public NSCIImageRep(CIImage image)
        {
            Size = image?.Extent.Size ?? CGSize.Empty;
        }
    }

    public class NSImage : NSObject
    {
        readonly List<NSImageRep> _representations = new List<NSImageRep>();

        public NSImage()
        {
        }

        public NSImage(CGSize size)
        {
            Size = size;
        }

        public NSImage(string fileName)
        {
            if (File.Exists(fileName))
            {
                AddRepresentation(new NSImageRep { Size = SizeOfFile(fileName) });
            }
        }

        public NSImage(NSUrl url) : this(url.Path)
        {
        }

        public NSImage(CGImage cgImage, CGSize size)
        {
            Size = size;
            AddRepresentation(new NSImageRep { Size = size });
        }

        public CGSize Size { get; set; }

        public bool Template { get; set; }

        /// <summary>
        /// A name that is found neither as given nor with ".png" in the resource folder yields an
        /// empty image here, where AppKit returns null.
        /// </summary>
        public static NSImage ImageNamed(string name)
        {
            var folder = NSBundle.MainBundle.ResourcePath;
            foreach (var file in new[] { name, name + ".png" })
            {
                var path = Path.Combine(folder, file);
                if (File.Exists(path))
                {
                    return new NSImage(path);
                }
            }
            return new NSImage();
        }

        /// <summary>
        /// The drawing handler is never called here, so the image stays blank, while AppKit runs it
        /// whenever the image is drawn.
        /// </summary>
        public static NSImage ImageWithSize(CGSize size, bool flipped, Func<CGRect, bool> drawingHandler) => new NSImage(size);

        public NSImageRep[] Representations() => _representations.ToArray();

        public void AddRepresentation(NSImageRep imageRep)
        {
            _representations.Add(imageRep);
            if (Size.IsEmpty)
            {
                Size = imageRep.Size;
            }
        }

        /// <summary>
        /// This always returns empty data, not the TIFF encoding of the image that AppKit produces.
        /// </summary>
        public NSData AsTiff() => new NSData(new byte[0]);

        public void LockFocus()
        {
            NSGraphicsContext.CurrentContext = new NSGraphicsContext();
        }

        public void UnlockFocus()
        {
            NSGraphicsContext.CurrentContext = null;
        }

        public void Draw(CGRect rect)
        {
        }

        public void Draw(CGRect dstRect, CGRect srcRect, NSCompositingOperation operation, NFloat delta)
        {
        }

        public void Draw(CGPoint point, CGRect fromRect, NSCompositingOperation op, NFloat fraction)
        {
        }

        public void DrawInRect(CGRect dstRect, CGRect srcRect, NSCompositingOperation operation, NFloat delta)
        {
        }

        // A PNG file tells its size in its header.
        static CGSize SizeOfFile(string path)
        {
            var header = new byte[24];
            using (var stream = File.OpenRead(path))
            {
                if (stream.Read(header, 0, header.Length) == header.Length && header[1] == 'P' && header[2] == 'N' && header[3] == 'G')
                {
                    return new CGSize(BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(20)));
                }
            }
            return CGSize.Empty;
        }
    }

    public class NSGraphicsContext : NSObject
    {
        [ThreadStatic]
        static NSGraphicsContext _current;

        public static NSGraphicsContext CurrentContext
        {
            get => _current;
            set => _current = value;
        }

        public NSImageInterpolation ImageInterpolation { get; set; }
    }

    public static class NSGraphics
    {
        public static void RectFill(CGRect aRect, NSCompositingOperation op)
        {
        }
    }

    public enum NSBezierPathElement : ulong
    {
        MoveTo = 0,
        LineTo = 1,
        CurveTo = 2,
        ClosePath = 3
    }

    public class NSBezierPath : NSObject
    {
        readonly List<(NSBezierPathElement Element, CGPoint[] Points)> _elements = new List<(NSBezierPathElement, CGPoint[])>();

        public nint ElementCount => _elements.Count;

        public NSBezierPathElement ElementAt(nint index, out CGPoint[] points)
        {
            points = (CGPoint[])_elements[(int)index].Points.Clone();
            return _elements[(int)index].Element;
        }

        /// <summary>
        /// The corner radii are ignored, so the result is the same four-corner outline as an oval
        /// in the same rectangle.
        /// </summary>
        public static NSBezierPath FromRoundedRect(CGRect rect, NFloat xRadius, NFloat yRadius) => FromOvalInRect(rect);

        public static NSBezierPath FromOvalInRect(CGRect rect)
        {
            var path = new NSBezierPath();
            path.AppendPathWithOvalInRect(rect);
            return path;
        }

        // The outline through the rectangle's corners, as a closed path.
        public void AppendPathWithOvalInRect(CGRect rect)
        {
            Add(NSBezierPathElement.MoveTo, new CGPoint(rect.X, rect.Y));
            Add(NSBezierPathElement.LineTo, new CGPoint(rect.GetMaxX(), rect.Y));
            Add(NSBezierPathElement.LineTo, new CGPoint(rect.GetMaxX(), rect.GetMaxY()));
            Add(NSBezierPathElement.LineTo, new CGPoint(rect.X, rect.GetMaxY()));
            Add(NSBezierPathElement.ClosePath);
        }

        /// <summary>
        /// Only the two end points are joined by a straight line here, and the direction flag is
        /// ignored; AppKit adds curve segments along the arc.
        /// </summary>
        public void AppendPathWithArc(CGPoint center, NFloat radius, NFloat startAngle, NFloat endAngle, bool clockwise)
        {
            Add(NSBezierPathElement.MoveTo, PointAt(center, radius, startAngle));
            Add(NSBezierPathElement.LineTo, PointAt(center, radius, endAngle));
        }

        static CGPoint PointAt(CGPoint center, NFloat radius, NFloat degrees)
        {
            var radians = (double)degrees * Math.PI / 180;
            return new CGPoint(center.X + radius * Math.Cos(radians), center.Y + radius * Math.Sin(radians));
        }

        void Add(NSBezierPathElement element, params CGPoint[] points)
        {
            _elements.Add((element, points));
        }

        public void Fill()
        {
        }
    }
}
