// Stand-in for Grasshopper (Grasshopper.Kernel): the fonts the canvas draws with.

using System.Drawing;

namespace Grasshopper.Kernel
{
    public static class GH_FontServer
    {
        public static Font StandardBold { get; } = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold);
    }
}
