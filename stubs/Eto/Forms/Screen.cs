// Stand-in for Eto.Forms.Screen (Eto). Simplification: there is no display, so the primary screen is a plain
// 1920 x 1080 working area, which a host may set to another.

using Eto.Drawing;

namespace Eto.Forms
{
    public class Screen
    {
        private Screen()
        {
        }

        public static Screen PrimaryScreen { get; } = new Screen();

        /// <summary>
        /// This is settable here with a fixed default; in Eto, WorkingArea is read-only and comes
        /// from the display.
        /// </summary>
        public RectangleF WorkingArea { get; set; } = new RectangleF(0, 0, 1920, 1080);
    }
}
