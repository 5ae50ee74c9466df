// Stand-in for RhinoCommon (Rhino.Geometry curves). Simplification: every curve is piecewise linear
// (a line, a polyline, or a NURBS curve of degree 1), held as its vertices and the curve parameter at
// each vertex; Offset gives sharp corners and does not trim the loops a large offset of a concave
// curve can make.

using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public abstract class Curve : GeometryBase
    {
        private const double _ZeroTolerance = 1e-12;

        internal readonly List<Point3d> _Points;
        internal readonly List<double> _Parameters;

        // parameters null: the natural parameters of the kind of curve (see NaturalParameters).
        internal Curve(IEnumerable<Point3d> points, IEnumerable<double> parameters)
        {
            _Points = points.ToList();
            _Parameters = parameters?.ToList() ?? NaturalParameters(_Points);
        }

        // A curve of the same kind through the points.
        internal abstract Curve Create(List<Point3d> points, List<double> parameters);

        internal virtual List<double> NaturalParameters(List<Point3d> points)
        {
            List<double> parameters = new List<double> { 0 };
            for (int i = 1; i < points.Count; i++)
            {
                parameters.Add(parameters[i - 1] + points[i - 1].DistanceTo(points[i]));
            }
            return parameters;
        }

        internal int SegmentCount => _Points.Count - 1;

        internal override IEnumerable<Point3d> BoundingPoints() => _Points;

        internal override bool SameGeometry(GeometryBase other) => base.SameGeometry(other) && _Parameters.SequenceEqual(((Curve)other)._Parameters);

        public override bool IsValid
        {
            get
            {
                if (_Points.Count < 2 || _Points.Count != _Parameters.Count || !_Points.All(p => p.IsValid))
                {
                    return false;
                }
                for (int i = 1; i < _Parameters.Count; i++)
                {
                    if (!(_Parameters[i] > _Parameters[i - 1]))
                    {
                        return false;
                    }
                }
                return GetLength() > _ZeroTolerance;
            }
        }

        public bool IsClosed => _Points.Count > 3 && _Points[0].DistanceTo(_Points[_Points.Count - 1]) <= _ZeroTolerance;

        public Interval Domain => new Interval(_Parameters[0], _Parameters[_Parameters.Count - 1]);

        public Point3d PointAtStart => _Points[0];

        public Point3d PointAtEnd => _Points[_Points.Count - 1];

        // The index of the segment that holds parameter t (the end segments extend beyond the domain).
        private int SegmentAt(double t)
        {
            int segment = 0;
            while (segment < SegmentCount - 1 && t >= _Parameters[segment + 1])
            {
                segment++;
            }
            return segment;
        }

        public Point3d PointAt(double t)
        {
            int i = SegmentAt(t);
            return Lerp(_Points[i], _Points[i + 1], (t - _Parameters[i]) / (_Parameters[i + 1] - _Parameters[i]));
        }

        // The point at s (0..1) from a to b, exactly a or b at the ends.
        internal static Point3d Lerp(Point3d a, Point3d b, double s) => s == 0 ? a : s == 1 ? b : a + (b - a) * s;

        public double GetLength()
        {
            double length = 0;
            for (int i = 0; i < SegmentCount; i++)
            {
                length += _Points[i].DistanceTo(_Points[i + 1]);
            }
            return length;
        }

        // The curve parameter at an arc length from the start.
        private double ParameterAtLength(double length)
        {
            for (int i = 0; i < SegmentCount; i++)
            {
                double segmentLength = _Points[i].DistanceTo(_Points[i + 1]);
                if (length <= segmentLength || i == SegmentCount - 1)
                {
                    double s = segmentLength > 0 ? Math.Min(1, length / segmentLength) : 0;
                    return _Parameters[i] + s * (_Parameters[i + 1] - _Parameters[i]);
                }
                length -= segmentLength;
            }
            return _Parameters[0];
        }

        public bool ClosestPoint(Point3d testPoint, out double t) => ClosestPoint(testPoint, out t, 0);

        // maximumDistance <= 0 means no limit; false when the curve is farther than the limit.
        public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
        {
            t = _Parameters[0];
            double best = double.MaxValue;
            for (int i = 0; i < SegmentCount; i++)
            {
                double s = ClosestOnSegment(_Points[i], _Points[i + 1], testPoint);
                Point3d point = Lerp(_Points[i], _Points[i + 1], s);
                double distance = point.DistanceTo(testPoint);
                if (distance < best)
                {
                    best = distance;
                    t = _Parameters[i] + s * (_Parameters[i + 1] - _Parameters[i]);
                }
            }
            return maximumDistance <= 0 || best <= maximumDistance;
        }

        // The normalized position (0..1) on segment a-b closest to the point.
        internal static double ClosestOnSegment(Point3d a, Point3d b, Point3d point)
        {
            Vector3d ab = b - a;
            double lengthSquared = Vector3d.Dot(ab, ab);
            if (lengthSquared <= 0)
            {
                return 0;
            }
            return Math.Max(0, Math.Min(1, Vector3d.Dot(point - a, ab) / lengthSquared));
        }

        // Containment of a point in a closed curve, both seen along the plane's normal.
        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!IsClosed)
            {
                return PointContainment.Unset;
            }
            Point3d p = plane.ToPlaneSpace(testPoint);
            List<Point3d> polygon = _Points.Select(v => plane.ToPlaneSpace(v)).Select(v => new Point3d(v.X, v.Y, 0)).ToList();
            Point3d flat = new Point3d(p.X, p.Y, 0);
            bool inside = false;
            for (int i = 0; i < polygon.Count - 1; i++)
            {
                Point3d a = polygon[i];
                Point3d b = polygon[i + 1];
                Point3d closest = Lerp(a, b, ClosestOnSegment(a, b, flat));
                if (closest.DistanceTo(flat) <= tolerance)
                {
                    return PointContainment.Coincident;
                }
                if ((a.Y > flat.Y) != (b.Y > flat.Y) && flat.X < a.X + (flat.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y))
                {
                    inside = !inside;
                }
            }
            return inside ? PointContainment.Inside : PointContainment.Outside;
        }

        // The parameters that divide the curve into count pieces of equal length; a closed curve does not repeat its start.
        public double[] DivideByCount(int segmentCount, bool includeEnds)
        {
            if (segmentCount < 1 || !IsValid)
            {
                return null;
            }
            double length = GetLength();
            List<double> parameters = new List<double>();
            int last = IsClosed ? segmentCount - 1 : segmentCount;
            for (int i = includeEnds ? 0 : 1; i <= (includeEnds ? last : segmentCount - 1); i++)
            {
                parameters.Add(i == segmentCount ? Domain.T1 : ParameterAtLength(length * i / segmentCount));
            }
            return parameters.ToArray();
        }

        // The piece of the curve between parameters t0 < t1, keeping the parameters of the curve.
        private Curve Trim(double t0, double t1)
        {
            List<Point3d> points = new List<Point3d> { PointAt(t0) };
            List<double> parameters = new List<double> { t0 };
            for (int i = 0; i < _Parameters.Count; i++)
            {
                if (_Parameters[i] > t0 && _Parameters[i] < t1)
                {
                    points.Add(_Points[i]);
                    parameters.Add(_Parameters[i]);
                }
            }
            points.Add(PointAt(t1));
            parameters.Add(t1);
            return Create(points, parameters);
        }

        // Splits at the parameters inside the domain; the pieces keep the curve's parameters.
        public Curve[] Split(IEnumerable<double> t)
        {
            Interval domain = Domain;
            List<double> cuts = t.Where(x => x > domain.T0 && x < domain.T1).Distinct().OrderBy(x => x).ToList();
            cuts.Insert(0, domain.T0);
            cuts.Add(domain.T1);
            List<Curve> pieces = new List<Curve>();
            for (int i = 0; i < cuts.Count - 1; i++)
            {
                pieces.Add(Trim(cuts[i], cuts[i + 1]));
            }
            return pieces.ToArray();
        }

        // Each straight segment as a line curve over its part of the domain.
        public Curve[] DuplicateSegments()
        {
            Curve[] segments = new Curve[SegmentCount];
            for (int i = 0; i < SegmentCount; i++)
            {
                segments[i] = new LineCurve(new List<Point3d> { _Points[i], _Points[i + 1] }, new List<double> { _Parameters[i], _Parameters[i + 1] });
            }
            return segments;
        }

        public Curve DuplicateCurve() => Create(new List<Point3d>(_Points), new List<double>(_Parameters));

        // A kink is a vertex where the direction changes; for C1_locus_continuous the end of an open curve,
        // and the seam of a closed curve with a kink there, count as well. Searches t0 < t <= t1.
        public bool GetNextDiscontinuity(Continuity continuityType, double t0, double t1, out double t)
        {
            t = Point3d.UnsetValue;
            for (int i = 1; i < _Parameters.Count; i++)
            {
                if (_Parameters[i] <= t0 || _Parameters[i] > t1)
                {
                    continue;
                }
                bool end = i == _Parameters.Count - 1;
                if (end ? !IsClosed || IsKink(SegmentCount - 1, 0) : IsKink(i - 1, i))
                {
                    t = _Parameters[i];
                    return true;
                }
            }
            return false;
        }

        private bool IsKink(int segmentIn, int segmentOut)
        {
            Vector3d a = _Points[segmentIn + 1] - _Points[segmentIn];
            Vector3d b = _Points[segmentOut + 1] - _Points[segmentOut];
            a.Unitize();
            b.Unitize();
            return Vector3d.Dot(a, b) < 1 - 1e-8;
        }

        // Offsets the curve, seen along the normal, by distance towards the side where directionPoint lies
        // (a negative distance goes to the other side), with sharp corners.
        public Curve[] Offset(Point3d directionPoint, Vector3d normal, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            Vector3d z = new Vector3d(normal);
            if (!IsValid || !z.Unitize())
            {
                return new Curve[0];
            }
            bool closed = IsClosed;
            List<Point3d> points = closed ? _Points.Take(_Points.Count - 1).ToList() : new List<Point3d>(_Points);
            int count = points.Count;
            int segments = closed ? count : count - 1;

            // the left normal of every segment, seen from above
            Vector3d[] left = new Vector3d[segments];
            for (int i = 0; i < segments; i++)
            {
                Vector3d direction = points[(i + 1) % count] - points[i];
                left[i] = Vector3d.Cross(z, direction);
                left[i].Unitize();
            }

            // which side is directionPoint on: +1 left, -1 right
            double side;
            if (closed)
            {
                double area = Vector3d.Dot(PolygonAreaVector(_Points), z);
                bool inside = Contains(directionPoint, Plane.FromNormal(z), 0) == PointContainment.Inside;
                side = (area > 0) == inside ? 1 : -1;
            }
            else
            {
                ClosestPoint(directionPoint, out double t);
                int i = SegmentAt(t);
                side = Vector3d.Dot(directionPoint - PointAt(t), left[i]) >= 0 ? 1 : -1;
            }
            double d = side * distance;

            List<Point3d> result = new List<Point3d>();
            for (int i = 0; i < count; i++)
            {
                bool hasIn = closed || i > 0;
                bool hasOut = closed || i < count - 1;
                int segmentIn = (i - 1 + segments) % segments;
                if (hasIn && hasOut)
                {
                    result.Add(Corner(points[i], left[segmentIn], left[i], d));
                }
                else
                {
                    result.Add(points[i] + left[hasOut ? i : segmentIn] * d);
                }
            }
            if (closed)
            {
                result.Add(result[0]);
                // an offset that turned the curve inside out has collapsed
                if (Vector3d.Dot(PolygonAreaVector(result), PolygonAreaVector(_Points)) <= 0)
                {
                    return new Curve[0];
                }
            }
            return new Curve[] { Create(result, null) };
        }

        // The sharp corner where the two offset segments meet.
        private static Point3d Corner(Point3d vertex, Vector3d leftIn, Vector3d leftOut, double d)
        {
            Vector3d bisector = leftIn + leftOut;
            double cos = Vector3d.Dot(bisector, leftIn);
            if (Math.Abs(cos) < 1e-9)
            {
                return vertex + leftIn * d;
            }
            return vertex + bisector * (d / cos);
        }

        // Twice the area of a closed polygon times its unit normal (Newell's method), halved.
        internal static Vector3d PolygonAreaVector(List<Point3d> closedPoints)
        {
            Vector3d sum = new Vector3d();
            for (int i = 0; i < closedPoints.Count - 1; i++)
            {
                sum = sum + Vector3d.Cross(closedPoints[i] - closedPoints[0], closedPoints[i + 1] - closedPoints[0]);
            }
            return sum * 0.5;
        }

        // The curve with every vertex moved onto the plane along the plane's normal.
        public static Curve ProjectToPlane(Curve curve, Plane plane)
        {
            List<Point3d> points = curve._Points.Select(p => plane.ToPlaneSpace(p)).Select(p => plane.PointAt(p.X, p.Y)).ToList();
            return curve.Create(points, new List<double>(curve._Parameters));
        }
    }

    public class LineCurve : Curve
    {
        // Domain [0, length].
        public LineCurve(Point3d from, Point3d to) : base(new[] { from, to }, null)
        {
        }

        internal LineCurve(List<Point3d> points, List<double> parameters) : base(points, parameters)
        {
        }

        internal override Curve Create(List<Point3d> points, List<double> parameters)
        {
            return points.Count == 2 ? new LineCurve(points, parameters) : (Curve)new PolylineCurve(points, parameters);
        }
    }

    public class PolylineCurve : Curve
    {
        // Domain [0, number of segments]: vertex i is at parameter i.
        public PolylineCurve(IEnumerable<Point3d> points) : base(points, null)
        {
        }

        internal PolylineCurve(List<Point3d> points, List<double> parameters) : base(points, parameters)
        {
        }

        internal override List<double> NaturalParameters(List<Point3d> points) => Enumerable.Range(0, points.Count).Select(i => (double)i).ToList();

        internal override Curve Create(List<Point3d> points, List<double> parameters) => new PolylineCurve(points, parameters);
    }

    // A NURBS curve of degree 1: its control points are its vertices.
    public class NurbsCurve : Curve
    {
        internal NurbsCurve(List<Point3d> points, List<double> parameters) : base(points, parameters)
        {
        }

        internal override Curve Create(List<Point3d> points, List<double> parameters) => new NurbsCurve(points, parameters);
    }
}
