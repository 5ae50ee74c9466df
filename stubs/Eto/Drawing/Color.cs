// Stand-in for Eto.Drawing.Color and Eto.Drawing.Colors (Eto, the UI toolkit Rhino ships):
// a colour held as its four 8-bit channels.

namespace Eto.Drawing
{
    public struct Color
    {
        private Color(int red, int green, int blue, int alpha)
        {
            Rb = red;
            Gb = green;
            Bb = blue;
            Ab = alpha;
        }

        public int Ab { get; }
        public int Rb { get; }
        public int Gb { get; }
        public int Bb { get; }

        public static Color FromArgb(int red, int green, int blue, int alpha = 255)
        {
            return new Color(red, green, blue, alpha);
        }
    }

    public static class Colors
    {
        public static Color Transparent => Color.FromArgb(0, 0, 0, 0);
        public static Color White => Color.FromArgb(255, 255, 255);
    }
}
