// Stand-in for RhinoCommon (Rhino.Geometry RTree, PointCloud, AreaMassProperties). Simplification: the
// tree and the point cloud search by a plain scan over what was inserted, with the same results.

using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public class RTree : IDisposable
    {
        private readonly List<(BoundingBox Box, int Id)> _Items = new List<(BoundingBox Box, int Id)>();

        public void Insert(Point3d point, int elementId) => _Items.Add((new BoundingBox(point, point), elementId));

        public void Insert(BoundingBox box, int elementId) => _Items.Add((box, elementId));

        // Calls back with the id of every inserted box that touches the search box.
        public void Search(BoundingBox box, EventHandler<RTreeEventArgs> callback)
        {
            // Unlike RhinoCommon, whose Search returns a bool and stops when the callback sets
            // Cancel on the event args, this stub returns nothing and always calls back for every
            // overlapping item.
            foreach (var item in _Items)
            {
                if (BoundingBox.Overlap(item.Box, box))
                {
                    callback(this, new RTreeEventArgs(item.Id));
                }
            }
        }

        // Lets go of what was inserted.
        public void Dispose() => _Items.Clear();

        // For each needle, the indices of the hay points within limitDistance of it, nearest first.
        public static IEnumerable<int[]> Point3dClosestPoints(IEnumerable<Point3d> hayPoints, IEnumerable<Point3d> needlePts, double limitDistance)
        {
            List<Point3d> hay = hayPoints.ToList();
            foreach (Point3d needle in needlePts)
            {
                yield return Enumerable.Range(0, hay.Count)
                    .Select(i => (Index: i, Distance: hay[i].DistanceTo(needle)))
                    .Where(x => x.Distance <= limitDistance)
                    .OrderBy(x => x.Distance)
                    .Select(x => x.Index)
                    .ToArray();
            }
        }
    }

    public class RTreeEventArgs : EventArgs
    {
        internal RTreeEventArgs(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }

    public class PointCloud
    {
        private readonly List<Point3d> _Points;

        public PointCloud(IEnumerable<Point3d> points)
        {
            _Points = points.ToList();
        }

        // The index of the nearest point; -1 for an empty cloud.
        public int ClosestPoint(Point3d testPoint)
        {
            int closest = -1;
            double best = double.MaxValue;
            for (int i = 0; i < _Points.Count; i++)
            {
                double distance = _Points[i].DistanceTo(testPoint);
                if (distance < best)
                {
                    best = distance;
                    closest = i;
                }
            }
            return closest;
        }
    }

    public class AreaMassProperties
    {
        private AreaMassProperties(Point3d centroid)
        {
            Centroid = centroid;
        }

        public Point3d Centroid { get; }

        // The area centroid of a closed planar curve; null for an open curve or one without area.
        public static AreaMassProperties Compute(Curve closedPlanarCurve)
        {
            if (closedPlanarCurve == null || !closedPlanarCurve.IsClosed)
            {
                return null;
            }
            List<Point3d> points = closedPlanarCurve._Points;
            Vector3d normal = Curve.PolygonAreaVector(points);
            if (!normal.Unitize())
            {
                return null;
            }
            double area = 0;
            double x = 0, y = 0, z = 0;
            for (int i = 1; i < points.Count - 2; i++)
            {
                double triangle = Vector3d.Dot(Vector3d.Cross(points[i] - points[0], points[i + 1] - points[0]), normal) / 2;
                area += triangle;
                x += triangle * (points[0].X + points[i].X + points[i + 1].X) / 3;
                y += triangle * (points[0].Y + points[i].Y + points[i + 1].Y) / 3;
                z += triangle * (points[0].Z + points[i].Z + points[i + 1].Z) / 3;
            }
            return new AreaMassProperties(new Point3d(x / area, y / area, z / area));
        }
    }
}
