/*
 * Image helpers for flags, icons and tinted glyphs. Most methods draw into a new NSImage and
 * return it, leaving the source image unchanged. Tinting, padding, rotation and resizing use
 * focus-locked drawing or a drawing handler. Grayscale and fix-up go through Core Image from TIFF
 * data. Flag sizes come from a fixed 1.3 width-to-height ratio.
 */
using AppKit;
using CoreGraphics;
using CoreImage;
using Foundation;

namespace GuiMac.Utils;

public static class ImageUtils
{
    public static int DefaultFlagHeight = 23;

    public static int DefaultIconSize
    {
        get { return QuadeRex.State.DefaultIconSize; }
    }

    public static int DefaultFlagWidth => GetFlagWidth(DefaultFlagHeight);

    public static int GetFlagWidth(int flagHeight)
    {
        // The result is rounded away from zero: a height of 23 gives 29.9, so the width is 30.
        return (int)Math.Round(flagHeight * 1.3, MidpointRounding.AwayFromZero);
    }

    public static int GetFlagHeight(int flagWidth)
    {
        // This is the inverse of GetFlagWidth: a width of 30 gives 23.08, so the height is 23.
        return (int)Math.Round(flagWidth / 1.3, MidpointRounding.AwayFromZero);
    }

    public static NSImage ImageTintedWithColor(NSImage sourceImage, NSColor tintColor, float opacity = 1.0f)
    {
        // The source is drawn first, at the given opacity. The tint is then filled with
        // SourceAtop, which paints only where pixels already exist, so the result is the source
        // silhouette in a single colour with its transparency kept.
        return NSImage.ImageWithSize(sourceImage.Size, false, rect =>
        {
            sourceImage.Draw(rect, CGRect.Empty, NSCompositingOperation.SourceOver, opacity);

            tintColor.Set();
            tintColor.SetFill();
            tintColor.SetStroke();

            NSGraphics.RectFill(rect, NSCompositingOperation.SourceAtop);

            // Returning true tells AppKit that the drawing succeeded.
            return true;
        });
    }

    public static NSImage ColorSignatureBlue(NSImage sourceImage)
    {
        return ImageTintedWithColor(sourceImage, Colors.SignatureBlue);
    }

    public static NSImage ColorGrey(this NSImage sourceImage)
    {
        return ImageTintedWithColor(sourceImage, Colors.SlateGrey);
    }

    public static NSImage ColorRed(this NSImage sourceImage)
    {
        return ImageTintedWithColor(sourceImage, Colors.CrimsonRed);
    }

    public static NSImage FixImage(NSImage image)
    {
        // The image goes through TIFF data into Core Image and is rendered to a CGImage. The
        // returned image is backed by one bitmap at the CIImage extent size.
        CIImage ciimage = CIImage.FromData(image.AsTiff());
        return new NSImage(new CIContext().CreateCGImage(ciimage, ciimage.Extent), ciimage.Extent.Size);
    }

    public static NSImage? ApplyGrayscaleToImage(NSImage image)
    {
        CIImage ciimage = CIImage.FromData(image.AsTiff());
        // Saturation 0 removes all colour, brightness 0.2 lightens the result, and contrast 1.0
        // leaves contrast unchanged.
        var imageRep = new NSCIImageRep(
            new CIColorControls
            {
                InputImage = ciimage,
                Saturation = 0.0f,
                Brightness = 0.2f,
                Contrast = 1.0f
            }.OutputImage);
        NSImage nsImage = new NSImage();
        nsImage.AddRepresentation(imageRep);

        return nsImage;
    }

    public static NSImage ResizeImage(this NSImage sourceImage, CGSize newSize)
    {
        NSImage newImage = new NSImage(newSize);

        // LockFocus makes the new image the drawing target until UnlockFocus is called. The whole
        // source is stretched into the new size, so the aspect ratio is not kept.
        newImage.LockFocus();
        var context = NSGraphicsContext.CurrentContext;
        if (context != null)
        {
            context.ImageInterpolation = NSImageInterpolation.Medium;
        }

        sourceImage.Draw(new CGRect(0, 0, newSize.Width, newSize.Height),
            new CGRect(0, 0, sourceImage.Size.Width, sourceImage.Size.Height), NSCompositingOperation.Copy, 1.0f);

        newImage.UnlockFocus();

        return newImage;
    }

    public static NSImage ResizeImage(this NSImage sourceImage, nfloat targetHeight)
    {
        var sourceSize = sourceImage.Size;

        // Handle edge case where source height might be zero to avoid division by zero
        if (sourceSize.Height <= 0)
        {
            return ResizeImage(sourceImage, new CGSize(targetHeight, targetHeight));
        }

        // The width is scaled by the same factor as the height: a 200×100 source with a target of
        // 50 gives 100×50.
        var scaleFactor = targetHeight / sourceSize.Height;
        var newWidth = sourceSize.Width * scaleFactor;

        var newSize = new CGSize(newWidth, targetHeight);

        return ResizeImage(sourceImage, newSize);
    }

    public static NSImage LoadImage(string filePath)
    {
        NSImage? image = null;

        // The method returns null when the file does not exist, when construction throws, or when
        // the loaded image has no representations.
        if (File.Exists(filePath))
        {
            try
            {
                image = new NSImage(filePath);
                if (image.Representations().Length == 0)
                {
                    image = null;
                }
            }
            catch (Exception)
            {
                image = null;
            }
        }

        return image;
    }

    public static NSImage PadImage(this NSImage image, float leadingPadding, float trailingPadding)
    {
        // The canvas is widened by both paddings and the image is drawn at x = leadingPadding, so
        // the trailing space stays transparent. For example, a width of 20 with paddings of 4 and
        // 6 gives a width of 30, with the image spanning 4 to 24.
        var newImage = new NSImage(
            new CGSize(image.Size.Width + leadingPadding + trailingPadding, image.Size.Height));

        newImage.LockFocus();
        image.Draw(new CGRect(leadingPadding, 0, image.Size.Width, image.Size.Height),
            new CGRect(0, 0, image.Size.Width, image.Size.Height), NSCompositingOperation.SourceOver, 1);
        newImage.UnlockFocus();

        return newImage;
    }

    public static NSImage RotateImage90(NSImage image)
    {
        // Width and height are swapped for the rotated result.
        var newImage = new NSImage(
            new CGSize(image.Size.Height, image.Size.Width));
        
        newImage.LockFocus();

        var transform = new NSAffineTransform();
        // Rotating by 90 degrees would put the image at negative x. Shifting by the source height
        // brings it back inside the new canvas, whose width is that height.
        transform.Translate(image.Size.Height, 0);
        transform.RotateByDegrees(90);
        transform.Concat();

        image.Draw(CGPoint.Empty, new CGRect(CGPoint.Empty, image.Size), NSCompositingOperation.SourceOver, 1);

        newImage.UnlockFocus();
        return newImage;
    }
}
