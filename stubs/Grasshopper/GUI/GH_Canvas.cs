// Stand-in for Grasshopper (Grasshopper.GUI, Grasshopper.GUI.Canvas): the canvas without a window. It keeps the
// cursor attributes set on it and the Graphics the host renders onto; mouse events carry a canvas point.

using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.GUI.Canvas
{
    public class GH_Canvas
    {
        public Cursor Cursor { get; set; }
        public Graphics Graphics { get; set; }
    }

    public enum GH_CanvasChannel
    {
        Wires,
        Objects
    }

    public enum GH_ObjectResponse
    {
        Ignore,
        Capture,
        Release,
        Handled
    }
}

namespace Grasshopper.GUI
{
    public class GH_CanvasMouseEvent
    {
        public GH_CanvasMouseEvent(MouseButtons button, PointF canvasLocation)
        {
            Button = button;
            CanvasLocation = canvasLocation;
        }

        public MouseButtons Button { get; }
        public PointF CanvasLocation { get; }
    }

    public class GH_CursorServer
    {
        internal GH_CursorServer() { }

        public void ResetCursor(GH_Canvas canvas) => canvas.Cursor = Cursors.Default;
    }

    public static class GH_GraphicsUtil
    {
        // No display scaling without a screen.
        public static float UiScale { get; } = 1f;
    }

    public static class GH_TextRenderingConstants
    {
        public static StringFormat CenterCenter { get; } = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
    }
}

namespace Grasshopper
{
    public static class Instances
    {
        public static GUI.GH_CursorServer CursorServer { get; } = new GUI.GH_CursorServer();
    }
}
