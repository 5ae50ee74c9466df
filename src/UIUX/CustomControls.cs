using System;
using System.IO;
using System.Text;
using Eto.Drawing;

namespace HIVE.UIUX
{
    /// <summary>
    /// Helpers for the custom Eto controls: embedded resources converted for Eto, and the rounded shapes the controls paint.
    /// </summary>
    public static class CustomControls
    {
        /// <summary>
        /// Decodes an embedded text resource (UTF-8) into a string, without its byte order mark.
        /// </summary>
        public static string DecodeEmbeddedText(byte[] data)
        {
            return Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
        }

        /// <summary>
        /// Converts a System.Drawing bitmap (an embedded icon) into an Eto bitmap of the same pixel size, through its PNG bytes.
        /// </summary>
        public static Bitmap ConvertToEtoBitmap(this System.Drawing.Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return new Bitmap(stream.ToArray());
            }
        }

        /// <summary>
        /// A rounded rectangle of the given corner radii, shrunk on every side by the inset.
        /// </summary>
        internal static GraphicsPath RoundedRectangle(float width, float height, float inset, float nwRadius, float neRadius, float seRadius, float swRadius)
        {
            var bounds = new RectangleF(inset, inset, Math.Max(0, width - 2 * inset), Math.Max(0, height - 2 * inset));
            return GraphicsPath.GetRoundRect(bounds,
                Math.Max(0, nwRadius - inset), Math.Max(0, neRadius - inset), Math.Max(0, seRadius - inset), Math.Max(0, swRadius - inset));
        }
    }
}
