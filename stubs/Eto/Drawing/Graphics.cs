// Stand-in for Eto.Drawing.Graphics and Eto.Drawing.GraphicsPath (Eto). Simplification: there is no screen,
// so the drawing calls are accepted and draw nothing; a path keeps only its bounds.

namespace Eto.Drawing
{
    public class Graphics
    {
        internal Graphics()
        {
        }

        // No screen: nothing is drawn.
        public void FillPath(Color color, GraphicsPath path)
        {
        }

        // No screen: nothing is drawn.
        public void DrawText(Font font, Color color, float x, float y, string text)
        {
        }

        // No screen: nothing is drawn.
        public void DrawImage(Image image, float x, float y)
        {
        }
    }

    public class GraphicsPath
    {
        private GraphicsPath(RectangleF bounds)
        {
            Bounds = bounds;
        }

        public RectangleF Bounds { get; }

        public static GraphicsPath GetRoundRect(RectangleF rectangle, float nwRadius, float neRadius, float seRadius, float swRadius)
        {
            return new GraphicsPath(rectangle);
        }
    }
}
