// Stand-in for RhinoCommon (Rhino.UI): Rhino's main window, the owner of the plug-in's dialogs. It is an
// Eto window of the Eto stand-in, never shown.

using Eto.Forms;

namespace Rhino.UI
{
    public static class RhinoEtoApp
    {
        public static Window MainWindow { get; } = new Window { Title = "Rhinoceros" };
    }
}
