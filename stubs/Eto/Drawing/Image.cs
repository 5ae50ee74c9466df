// Stand-in for Eto.Drawing.Image and Eto.Drawing.Bitmap (Eto). Simplification: a bitmap is read from the
// bytes of a PNG file and keeps only its pixel size (from the PNG header); its pixels are not decoded.

using System;

namespace Eto.Drawing
{
    public abstract class Image
    {
        public int Width { get; protected set; }
        public int Height { get; protected set; }
    }

    public class Bitmap : Image
    {
        private static readonly byte[] _PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public Bitmap(byte[] bytes)
        {
            // A PNG file starts with its signature and the IHDR chunk: length, "IHDR", width, height (big-endian)
            if (bytes == null || bytes.Length < 24)
                throw new ArgumentException("Not a PNG image.", nameof(bytes));
            for (int i = 0; i < _PngSignature.Length; i++)
            {
                if (bytes[i] != _PngSignature[i])
                    throw new ArgumentException("Not a PNG image.", nameof(bytes));
            }

            Width = ReadBigEndian(bytes, 16);
            Height = ReadBigEndian(bytes, 20);
        }

        private static int ReadBigEndian(byte[] bytes, int offset)
        {
            return (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];
        }
    }
}
