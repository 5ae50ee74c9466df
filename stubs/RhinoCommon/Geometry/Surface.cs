// Stand-in for RhinoCommon (Rhino.Geometry surfaces). Simplification: a surface is a plane rectangle or
// the straight extrusion of a piecewise linear curve, so it is made of flat four-sided patches; an
// extrusion of a closed curve turns into a brep capped at both ends.

using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public abstract class Surface : GeometryBase
    {
        public abstract Interval Domain(int direction);

        public abstract Point3d PointAt(double u, double v);

        // The flat patches the surface is made of: a corner and the two sides leaving it.
        internal abstract IEnumerable<(Point3d Corner, Vector3d SideU, Vector3d SideV)> Patches();

        internal override IEnumerable<Point3d> BoundingPoints() => Patches().SelectMany(p => new[] { p.Corner, p.Corner + p.SideU, p.Corner + p.SideV, p.Corner + p.SideU + p.SideV });

        // The surface swept by the curve moving along the direction; null for an invalid curve or a zero direction.
        public static Surface CreateExtrusion(Curve profileCurve, Vector3d direction)
        {
            if (profileCurve == null || !profileCurve.IsValid || direction.Length <= 0)
            {
                return null;
            }
            return new Extrusion(profileCurve.DuplicateCurve(), direction);
        }
    }

    public class PlaneSurface : Surface
    {
        private readonly Plane _Plane;
        private readonly Interval _XExtents;
        private readonly Interval _YExtents;

        public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents)
        {
            _Plane = plane;
            _XExtents = xExtents;
            _YExtents = yExtents;
        }

        public override bool IsValid => _XExtents.Length != 0 && _YExtents.Length != 0;

        public override Interval Domain(int direction) => direction == 0 ? _XExtents : _YExtents;

        public override Point3d PointAt(double u, double v) => _Plane.PointAt(u, v);

        internal override IEnumerable<(Point3d Corner, Vector3d SideU, Vector3d SideV)> Patches()
        {
            yield return (_Plane.PointAt(_XExtents.T0, _YExtents.T0), _Plane.XAxis * _XExtents.Length, _Plane.YAxis * _YExtents.Length);
        }
    }

    // The extrusion of a profile curve along a direction: u runs along the profile, v from 0 to the direction's length.
    public class Extrusion : Surface
    {
        private readonly Curve _Profile;
        private readonly Vector3d _Direction;

        internal Extrusion(Curve profile, Vector3d direction)
        {
            _Profile = profile;
            _Direction = direction;
        }

        public override bool IsValid => _Profile.IsValid && _Direction.Length > 0;

        public override Interval Domain(int direction) => direction == 0 ? _Profile.Domain : new Interval(0, _Direction.Length);

        public override Point3d PointAt(double u, double v) => _Profile.PointAt(u) + _Direction * (v / _Direction.Length);

        internal override IEnumerable<(Point3d Corner, Vector3d SideU, Vector3d SideV)> Patches()
        {
            for (int i = 0; i < _Profile.SegmentCount; i++)
            {
                yield return (_Profile._Points[i], _Profile._Points[i + 1] - _Profile._Points[i], _Direction);
            }
        }

        // A brep held as the mesh of the walls, with both ends capped when the profile is closed (then it is solid).
        public Brep ToBrep()
        {
            List<Point3d> profile = _Profile.IsClosed ? _Profile._Points.Take(_Profile._Points.Count - 1).ToList() : _Profile._Points;
            int n = profile.Count;
            Mesh mesh = new Mesh();
            foreach (Point3d point in profile.Concat(profile.Select(p => p + _Direction)))
            {
                mesh.Vertices.Add(point);
            }
            for (int i = 0; i < _Profile.SegmentCount; i++)
            {
                int next = (i + 1) % n;
                mesh.Faces.AddFace(i, next, n + next, n + i);
            }
            if (_Profile.IsClosed)
            {
                foreach (int[] triangle in TriangulatePolygon(profile))
                {
                    mesh.Faces.AddFace(triangle[0], triangle[2], triangle[1]);
                    mesh.Faces.AddFace(n + triangle[0], n + triangle[1], n + triangle[2]);
                }
            }
            return Brep.CreateFromMesh(mesh, true);
        }

        // Triangles (counter-clockwise about the polygon's normal) that fill a simple planar polygon, by ear clipping.
        private static List<int[]> TriangulatePolygon(List<Point3d> polygon)
        {
            Vector3d normal = Curve.PolygonAreaVector(polygon.Concat(new[] { polygon[0] }).ToList());
            List<int> remaining = Enumerable.Range(0, polygon.Count).ToList();
            List<int[]> triangles = new List<int[]>();
            while (remaining.Count > 3)
            {
                int count = remaining.Count;
                int ear = Enumerable.Range(0, count).FirstOrDefault(i => IsEar(polygon, remaining, i, normal));
                triangles.Add(new[] { remaining[(ear + count - 1) % count], remaining[ear], remaining[(ear + 1) % count] });
                remaining.RemoveAt(ear);
            }
            triangles.Add(remaining.ToArray());
            return triangles;
        }

        private static bool IsEar(List<Point3d> polygon, List<int> remaining, int i, Vector3d normal)
        {
            int count = remaining.Count;
            Point3d a = polygon[remaining[(i + count - 1) % count]];
            Point3d b = polygon[remaining[i]];
            Point3d c = polygon[remaining[(i + 1) % count]];
            if (Vector3d.Dot(Vector3d.Cross(b - a, c - b), normal) <= 0)
            {
                return false;
            }
            return remaining.Select(k => polygon[k]).All(p => p == a || p == b || p == c
                || Vector3d.Dot(Vector3d.Cross(b - a, p - a), normal) < 0
                || Vector3d.Dot(Vector3d.Cross(c - b, p - b), normal) < 0
                || Vector3d.Dot(Vector3d.Cross(a - c, p - c), normal) < 0);
        }
    }
}
