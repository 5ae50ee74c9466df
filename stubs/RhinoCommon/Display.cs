// Stand-in for RhinoCommon (Rhino.Display): nothing is drawn on a screen; the display pipeline records every
// point, curve and mesh it is asked to draw, with its colour and size, in lists the host can read.

using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    public enum PointStyle
    {
        ActivePoint,
        RoundActivePoint,
        RoundSimple
    }

    public class DrawnPoint
    {
        internal DrawnPoint(Point3d location, PointStyle style, float radius, Color color)
        {
            Location = location;
            Style = style;
            Radius = radius;
            Color = color;
        }

        public Point3d Location { get; }
        public PointStyle Style { get; }
        public float Radius { get; }
        public Color Color { get; }
    }

    public class DrawnCurve
    {
        internal DrawnCurve(Curve curve, Color color, int thickness)
        {
            Curve = curve;
            Color = color;
            Thickness = thickness;
        }

        public Curve Curve { get; }
        public Color Color { get; }
        public int Thickness { get; }
    }

    public class DisplayPipeline
    {
        public List<DrawnPoint> Points { get; } = new List<DrawnPoint>();
        public List<DrawnCurve> Curves { get; } = new List<DrawnCurve>();

        // Meshes drawn in their vertex colours.
        public List<Mesh> Meshes { get; } = new List<Mesh>();

        public void DrawPoint(Point3d point, PointStyle style, float radius, Color color)
        {
            Points.Add(new DrawnPoint(point, style, radius, color));
        }

        public void DrawPoints(IEnumerable<Point3d> points, PointStyle style, float radius, Color color)
        {
            foreach (Point3d point in points)
            {
                DrawPoint(point, style, radius, color);
            }
        }

        public void DrawCurve(Curve curve, Color color, int thickness)
        {
            Curves.Add(new DrawnCurve(curve, color, thickness));
        }

        public void DrawMeshFalseColors(Mesh mesh)
        {
            Meshes.Add(mesh);
        }
    }
}
