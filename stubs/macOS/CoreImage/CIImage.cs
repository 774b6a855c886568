// Stand-in (macOS frameworks): CoreImage's images, filters and context. An image is its extent (the stand-in keeps no
// pixels); cropping gives the part of the extent inside the rectangle, the colour filter keeps the extent.
using System;
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;

namespace CoreImage
{
    public class CIImage : NSObject
    {
        CIImage(CGRect extent)
        {
            Extent = extent;
        }

        public CGRect Extent { get; }

        public static CIImage FromCGImage(CGImage image) => new CIImage(new CGRect(0, 0, image.Width, image.Height));

        /// <summary>
        /// Any data gives an empty extent in this stub, while CoreImage decodes the data into an
        /// image with the picture's extent, or returns null.
        /// </summary>
        public static CIImage FromData(NSData data) => new CIImage(CGRect.Empty);

        internal static CIImage WithExtent(CGRect extent) => new CIImage(extent);
    }

    public class CIVector : NSObject
    {
        public CIVector(NFloat x, NFloat y, NFloat z, NFloat w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        internal NFloat X { get; }

        internal NFloat Y { get; }

        internal NFloat Z { get; }

        internal NFloat W { get; }
    }

    public class CIFilter : NSObject
    {
    }

    public class CICrop : CIFilter
    {
        public CIImage Image { get; set; }

        public CIVector Rectangle { get; set; }

        public CIImage OutputImage
        {
            get
            {
                var extent = Image.Extent;
                var x = NFloat.Max(extent.X, Rectangle.X);
                var y = NFloat.Max(extent.Y, Rectangle.Y);
                var width = NFloat.Min(extent.GetMaxX(), Rectangle.X + Rectangle.Z) - x;
                var height = NFloat.Min(extent.GetMaxY(), Rectangle.Y + Rectangle.W) - y;
                return CIImage.WithExtent(width > 0 && height > 0 ? new CGRect(x, y, width, height) : CGRect.Empty);
            }
        }
    }

    public class CIColorControls : CIFilter
    {
        public CIImage InputImage { get; set; }

        public float Saturation { get; set; } = 1;

        public float Brightness { get; set; }

        public float Contrast { get; set; } = 1;

        public CIImage OutputImage => InputImage == null ? null : CIImage.WithExtent(InputImage.Extent);
    }

    public class CIContext : NSObject
    {
        /// <summary>
        /// Gives a blank image of the rectangle's size, truncated, and ignores the image, while
        /// CoreImage renders that region of it.
        /// </summary>
        public CGImage CreateCGImage(CIImage image, CGRect fromRect) => new CGImage((nint)(double)fromRect.Width, (nint)(double)fromRect.Height);
    }
}
