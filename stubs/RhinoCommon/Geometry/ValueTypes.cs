// Stand-in for RhinoCommon (Rhino.Geometry value types): points, vectors, intervals, bounding boxes,
// planes, lines, rays and polylines with their real math, and the enums the plug-in names.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public enum PointContainment
    {
        Unset,
        Inside,
        Outside,
        Coincident
    }

    /// <summary>
    /// Declares one member of RhinoCommon's Continuity, which has many more.
    /// </summary>
    public enum Continuity
    {
        C1_locus_continuous
    }

    /// <summary>
    /// RhinoCommon's CurveOffsetCornerStyle also has None, Round, Smooth and Chamfer. With Sharp as
    /// the only member here, its value is 0.
    /// </summary>
    public enum CurveOffsetCornerStyle
    {
        Sharp
    }

    public struct Point3d : IEquatable<Point3d>
    {
        internal const double UnsetValue = -1.23432101234321e+308;

        private readonly double _X;
        private readonly double _Y;
        private readonly double _Z;

        public Point3d(double x, double y, double z)
        {
            _X = x;
            _Y = y;
            _Z = z;
        }

        public Point3d(Point3d point) : this(point._X, point._Y, point._Z)
        {
        }

        public static Point3d Unset => new Point3d(UnsetValue, UnsetValue, UnsetValue);

        public double X => _X;
        public double Y => _Y;
        public double Z => _Z;

        public bool IsValid => IsValidNumber(_X) && IsValidNumber(_Y) && IsValidNumber(_Z);

        internal static bool IsValidNumber(double value) => value != UnsetValue && !double.IsNaN(value) && !double.IsInfinity(value);

        public double DistanceTo(Point3d other) => (this - other).Length;

        public bool Equals(Point3d other) => _X == other._X && _Y == other._Y && _Z == other._Z;

        public override bool Equals(object obj) => obj is Point3d other && Equals(other);

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = _X.GetHashCode();
                hash = hash * 397 ^ _Y.GetHashCode();
                return hash * 397 ^ _Z.GetHashCode();
            }
        }

        public override string ToString() => $"{_X},{_Y},{_Z}";

        public static bool operator ==(Point3d a, Point3d b) => a.Equals(b);
        public static bool operator !=(Point3d a, Point3d b) => !a.Equals(b);
        public static Point3d operator +(Point3d point, Vector3d vector) => new Point3d(point._X + vector.X, point._Y + vector.Y, point._Z + vector.Z);
        public static Point3d operator -(Point3d point, Vector3d vector) => new Point3d(point._X - vector.X, point._Y - vector.Y, point._Z - vector.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a._X - b._X, a._Y - b._Y, a._Z - b._Z);
    }

    public struct Point3f
    {
        private readonly float _X;
        private readonly float _Y;
        private readonly float _Z;

        public Point3f(float x, float y, float z)
        {
            _X = x;
            _Y = y;
            _Z = z;
        }

        public float X => _X;
        public float Y => _Y;
        public float Z => _Z;
    }

    public struct Vector3d
    {
        private double _X;
        private double _Y;
        private double _Z;

        public Vector3d(double x, double y, double z)
        {
            _X = x;
            _Y = y;
            _Z = z;
        }

        public Vector3d(Vector3d vector) : this(vector._X, vector._Y, vector._Z)
        {
        }

        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double X => _X;
        public double Y => _Y;
        public double Z => _Z;

        public double Length => Math.Sqrt(_X * _X + _Y * _Y + _Z * _Z);

        // Scales the vector to length 1 in place; a zero vector stays unchanged and gives false.
        public bool Unitize()
        {
            double length = Length;
            if (length <= 0 || double.IsNaN(length) || double.IsInfinity(length))
            {
                return false;
            }
            _X /= length;
            _Y /= length;
            _Z /= length;
            return true;
        }

        /// <summary>
        /// Dot and Cross are internal here, while RhinoCommon exposes the dot product as Vector3d
        /// multiplication and the cross product as CrossProduct.
        /// </summary>
        internal static double Dot(Vector3d a, Vector3d b) => a._X * b._X + a._Y * b._Y + a._Z * b._Z;

        internal static Vector3d Cross(Vector3d a, Vector3d b) => new Vector3d(a._Y * b._Z - a._Z * b._Y, a._Z * b._X - a._X * b._Z, a._X * b._Y - a._Y * b._X);

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a._X + b._X, a._Y + b._Y, a._Z + b._Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a._X - b._X, a._Y - b._Y, a._Z - b._Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a._X, -a._Y, -a._Z);
        public static Vector3d operator *(Vector3d a, double d) => new Vector3d(a._X * d, a._Y * d, a._Z * d);
    }

    public struct Interval
    {
        private double _T0;
        private double _T1;

        public Interval(double t0, double t1)
        {
            _T0 = t0;
            _T1 = t1;
        }

        // Settable, so a JSON round trip of the plug-in's defaults keeps the interval.
        public double T0 { get => _T0; set => _T0 = value; }
        public double T1 { get => _T1; set => _T1 = value; }
        public double Min => Math.Min(_T0, _T1);
        public double Max => Math.Max(_T0, _T1);

        /// <summary>
        /// Internal here, while RhinoCommon's Interval.Length is public. In both, it is T1 minus
        /// T0, so it is negative for a decreasing interval.
        /// </summary>
        internal double Length => _T1 - _T0;

        // The value at a normalized parameter: 0 gives T0, 1 gives T1.
        public double ParameterAt(double normalizedParameter) => _T0 + normalizedParameter * (_T1 - _T0);

        internal double NormalizedParameterAt(double value) => _T1 == _T0 ? 0 : (value - _T0) / (_T1 - _T0);
    }

    public struct BoundingBox
    {
        private Point3d _Min;
        private Point3d _Max;

        public BoundingBox(Point3d min, Point3d max)
        {
            _Min = min;
            _Max = max;
        }

        // The box around the points; Empty for none (GetCorners of an invalid box gives null).
        public BoundingBox(IEnumerable<Point3d> points) : this(new Point3d(1, 0, 0), new Point3d(-1, 0, 0))
        {
            foreach (Point3d point in points ?? Enumerable.Empty<Point3d>())
            {
                Union(new BoundingBox(point, point));
            }
        }

        // An empty box: its minimum lies above its maximum, so it is not valid.
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));

        public Point3d Min => _Min;
        public Point3d Max => _Max;
        public Point3d Center => new Point3d((_Min.X + _Max.X) / 2, (_Min.Y + _Max.Y) / 2, (_Min.Z + _Max.Z) / 2);
        public Vector3d Diagonal => _Max - _Min;

        public bool IsValid => _Min.IsValid && _Max.IsValid && _Min.X <= _Max.X && _Min.Y <= _Max.Y && _Min.Z <= _Max.Z;

        // Grows this box to hold the other one too; an invalid box takes no part.
        public void Union(BoundingBox other)
        {
            if (!other.IsValid)
            {
                return;
            }
            if (!IsValid)
            {
                this = other;
                return;
            }
            _Min = new Point3d(Math.Min(_Min.X, other._Min.X), Math.Min(_Min.Y, other._Min.Y), Math.Min(_Min.Z, other._Min.Z));
            _Max = new Point3d(Math.Max(_Max.X, other._Max.X), Math.Max(_Max.Y, other._Max.Y), Math.Max(_Max.Z, other._Max.Z));
        }

        // Moves every face of a valid box outwards by the amount.
        public void Inflate(double amount)
        {
            if (!IsValid)
            {
                return;
            }
            Vector3d offset = new Vector3d(amount, amount, amount);
            _Min = _Min - offset;
            _Max = _Max + offset;
        }

        // The common part of two boxes; Empty when they do not overlap.
        public static BoundingBox Intersection(BoundingBox a, BoundingBox b)
        {
            if (!a.IsValid || !b.IsValid)
            {
                return Empty;
            }
            BoundingBox box = new BoundingBox(
                new Point3d(Math.Max(a._Min.X, b._Min.X), Math.Max(a._Min.Y, b._Min.Y), Math.Max(a._Min.Z, b._Min.Z)),
                new Point3d(Math.Min(a._Max.X, b._Max.X), Math.Min(a._Max.Y, b._Max.Y), Math.Min(a._Max.Z, b._Max.Z)));
            return box.IsValid ? box : Empty;
        }

        // The 8 corners: the bottom face counter-clockwise from Min, then the top face.
        public Point3d[] GetCorners()
        {
            if (!IsValid)
            {
                return null;
            }
            return new Point3d[]
            {
                new Point3d(_Min.X, _Min.Y, _Min.Z), new Point3d(_Max.X, _Min.Y, _Min.Z),
                new Point3d(_Max.X, _Max.Y, _Min.Z), new Point3d(_Min.X, _Max.Y, _Min.Z),
                new Point3d(_Min.X, _Min.Y, _Max.Z), new Point3d(_Max.X, _Min.Y, _Max.Z),
                new Point3d(_Max.X, _Max.Y, _Max.Z), new Point3d(_Min.X, _Max.Y, _Max.Z)
            };
        }

        internal static bool Overlap(BoundingBox a, BoundingBox b) => Intersection(a, b).IsValid;
    }

    public struct Plane
    {
        private readonly Point3d _Origin;
        private readonly Vector3d _XAxis;
        private readonly Vector3d _YAxis;
        private readonly Vector3d _ZAxis;

        private Plane(Point3d origin, Vector3d xAxis, Vector3d yAxis)
        {
            _Origin = origin;
            _XAxis = xAxis;
            _YAxis = yAxis;
            _ZAxis = Vector3d.Cross(xAxis, yAxis);
        }

        public static Plane WorldXY => new Plane(new Point3d(0, 0, 0), new Vector3d(1, 0, 0), new Vector3d(0, 1, 0));

        // A plane through the world origin with the given unit normal (WorldXY for the Z axis).
        internal static Plane FromNormal(Vector3d normal)
        {
            Vector3d xAxis = Math.Abs(normal.Z) > 0.999 ? new Vector3d(1, 0, 0) : Vector3d.Cross(new Vector3d(0, 0, 1), normal);
            xAxis.Unitize();
            return new Plane(new Point3d(0, 0, 0), xAxis, Vector3d.Cross(normal, xAxis));
        }

        internal Point3d Origin => _Origin;
        internal Vector3d XAxis => _XAxis;
        internal Vector3d YAxis => _YAxis;
        internal Vector3d ZAxis => _ZAxis;

        // The world point at plane coordinates (u, v).
        internal Point3d PointAt(double u, double v) => _Origin + _XAxis * u + _YAxis * v;

        // The point in plane coordinates (u, v, height above the plane).
        internal Point3d ToPlaneSpace(Point3d point)
        {
            Vector3d d = point - _Origin;
            return new Point3d(Vector3d.Dot(d, _XAxis), Vector3d.Dot(d, _YAxis), Vector3d.Dot(d, _ZAxis));
        }
    }

    public struct Line
    {
        private readonly Point3d _From;
        private readonly Point3d _To;

        public Line(Point3d from, Point3d to)
        {
            _From = from;
            _To = to;
        }

        internal Point3d From => _From;
        internal Point3d To => _To;

        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new List<Point3d> { _From, _To }, new List<double> { 0, _From.DistanceTo(_To) });
    }

    public struct Ray3d
    {
        private readonly Point3d _Position;
        private readonly Vector3d _Direction;

        public Ray3d(Point3d position, Vector3d direction)
        {
            _Position = position;
            _Direction = direction;
        }

        internal Point3d Position => _Position;
        internal Vector3d Direction => _Direction;
    }

    // A list of points; closed when its last point equals its first.
    public class Polyline : IEnumerable<Point3d>
    {
        private readonly List<Point3d> _Points;

        /// <summary>
        /// Copies the points once and offers no way to add more, unlike RhinoCommon's Polyline, a
        /// growable point list with Add and Insert.
        /// </summary>
        public Polyline(IEnumerable<Point3d> points)
        {
            _Points = points.ToList();
        }

        public int Count => _Points.Count;

        public Point3d this[int index] => _Points[index];

        public bool IsClosed => _Points.Count > 3 && _Points[0].Equals(_Points[_Points.Count - 1]);

        public IEnumerator<Point3d> GetEnumerator() => _Points.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _Points.GetEnumerator();
    }
}
