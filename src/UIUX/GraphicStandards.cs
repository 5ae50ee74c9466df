using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using HIVE.Templates;

namespace HIVE.UIUX
{
    /// <summary>
    /// The graphic standards of the H.I.V.E. Eto user interface: the HIVE colour palette, the fonts and the text colours.
    /// </summary>
    public static class GraphicStandards
    {
        #region Colors

        // The HIVE theme colours of the component template, as Eto colours
        internal static readonly List<Color> _HIVEColors = HIVE_ComponentTemplate._HIVEColors
            .Select(color => Color.FromArgb(color.R, color.G, color.B, color.A))
            .ToList();

        internal static readonly Color _EtoTextColorGrey = Color.FromArgb(128, 128, 128);
        internal static readonly Color _TextColorDark = Color.FromArgb(33, 37, 41);
        internal static readonly Color _TextColorLight = Color.FromArgb(255, 255, 255);

        #endregion

        #region Fonts

        internal static readonly Font _StandardFont = new Font("Segoe UI", 9f);
        internal static readonly Font _TitleFont = new Font("Segoe UI", 16f, FontStyle.Bold);
        internal static readonly Font _BoldFont = new Font("Segoe UI", 9f, FontStyle.Bold);
        internal static readonly Font _EtoItalicsFont = new Font("Segoe UI", 8f, FontStyle.Italic);

        #endregion
    }
}
