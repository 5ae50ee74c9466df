// Stand-in for Eto.Drawing.Font (Eto). Simplification: there is no font engine, so text is measured with
// an average glyph width of 0.55 em and a line height of 1.2 em (one em is the size in points at 96 dpi).

using System;
using System.Linq;

namespace Eto.Drawing
{
    [Flags]
    public enum FontStyle
    {
        None = 0,
        Bold = 1,
        Italic = 2
    }

    public class Font
    {
        public Font(string familyName, float size, FontStyle style = FontStyle.None)
        {
            FamilyName = familyName;
            Size = size;
            FontStyle = style;
        }

        public string FamilyName { get; }
        public float Size { get; }
        public FontStyle FontStyle { get; }

        internal float LineHeight => 1.2f * Size * 96f / 72f;

        public SizeF MeasureString(string text)
        {
            string[] lines = (text ?? string.Empty).Split('\n');
            int longestLine = lines.Max(line => line.TrimEnd('\r').Length);
            return new SizeF(longestLine * 0.55f * Size * 96f / 72f, lines.Length * LineHeight);
        }
    }
}
