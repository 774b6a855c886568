// Stand-in (macOS frameworks): ImageIO.CGImageDestination, which writes images to a file. The stand-in keeps no
// pixels: it writes a blank (white) PNG of the image's size.
using System;
using System.IO;
using System.IO.Compression;
using CoreGraphics;
using Foundation;

namespace ImageIO
{
    public class CGImageDestination : NSObject
    {
        readonly string _path;
        CGImage _image;

        CGImageDestination(string path)
        {
            _path = path;
        }

        /// <summary>
        /// The type identifier and count are ignored, so a PNG is written for any type, whereas
        /// ImageIO writes the type asked for.
        /// </summary>
        public static CGImageDestination Create(NSUrl url, string typeIdentifier, int imageCount) => new CGImageDestination(url.Path);

        public void AddImage(CGImage image, NSDictionary properties = null)
        {
            // A later call replaces the image, so only the last one is written, whereas ImageIO
            // keeps each image added.
            _image = image;
        }

        public bool Close()
        {
            if (_image == null)
            {
                return false;
            }
            int width = (int)Math.Max(1, _image.Width), height = (int)Math.Max(1, _image.Height);
            var rows = new MemoryStream();
            using (var z = new ZLibStream(rows, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + width * 3];
                Array.Fill(row, (byte)255, 1, width * 3);
                for (var i = 0; i < height; i++)
                {
                    z.Write(row);
                }
            }
            using (var file = File.Create(_path))
            {
                file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
                var header = new byte[13];
                System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, width);
                System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
                header[8] = 8;
                header[9] = 2;
                WriteChunk(file, "IHDR", header);
                WriteChunk(file, "IDAT", rows.ToArray());
                WriteChunk(file, "IEND", new byte[0]);
            }
            return true;
        }

        static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var chunk = new byte[4 + data.Length];
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, chunk, 0);
            data.CopyTo(chunk, 4);
            var length = new byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(length, data.Length);
            stream.Write(length);
            stream.Write(chunk);
            var crc = 0xFFFFFFFFu;
            foreach (var b in chunk)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
                }
            }
            var sum = new byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(sum, ~crc);
            stream.Write(sum);
        }
    }
}
