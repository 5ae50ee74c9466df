// Stand-in for RhinoCommon (Rhino.Geometry.Intersect): intersections of the piecewise linear curves
// and rays shot at surfaces. Simplification: RayShoot hits surfaces only (their flat patches).

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    /// <summary>
    /// Intersects curves as the straight segments between each curve's stored points and shoots
    /// rays at flat surface patches. CurveCurve hands each segment pair that lies within tolerance
    /// to CurveIntersections.Add, which turns segment positions into curve parameters and drops any
    /// event within tolerance of one already kept. RayShoot reflects the ray after each hit, so its
    /// points come in travel order.
    /// </summary>
    public static class Intersection
    {
        // Every place where the two curves come within tolerance: a point event, or an overlap event where
        // parallel segments run together longer than overlapTolerance.
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            CurveIntersections events = new CurveIntersections();
            for (int i = 0; i < curveA.SegmentCount; i++)
            {
                for (int j = 0; j < curveB.SegmentCount; j++)
                {
                    Point3d p1 = curveA._Points[i];
                    Point3d p2 = curveB._Points[j];
                    Vector3d d1 = curveA._Points[i + 1] - p1;
                    Vector3d d2 = curveB._Points[j + 1] - p2;
                    double a = Vector3d.Dot(d1, d1);
                    double e = Vector3d.Dot(d2, d2);
                    double b = Vector3d.Dot(d1, d2);
                    double denominator = a * e - b * b;
                    if (a <= 0 || e <= 0)
                    {
                        continue;
                    }
                    if (denominator > 1e-12 * a * e)
                    {
                        // closest points of two segments that are not parallel
                        Vector3d r = p1 - p2;
                        double c = Vector3d.Dot(d1, r);
                        double f = Vector3d.Dot(d2, r);
                        double s = Clamp((b * f - c * e) / denominator);
                        double t = (b * s + f) / e;
                        if (t < 0 || t > 1)
                        {
                            t = Clamp(t);
                            s = Clamp((b * t - c) / a);
                        }
                        if ((p1 + d1 * s).DistanceTo(p2 + d2 * t) <= tolerance)
                        {
                            events.Add(curveA, i, s, curveB, j, t, true, tolerance);
                        }
                        continue;
                    }
                    // parallel segments: the part of segment A that segment B covers
                    double s0 = Vector3d.Dot(p2 - p1, d1) / a;
                    double s1 = Vector3d.Dot(p2 + d2 - p1, d1) / a;
                    if ((p1 + d1 * s0).DistanceTo(p2) > tolerance)
                    {
                        continue;
                    }
                    double low = Math.Max(0, Math.Min(s0, s1));
                    double high = Math.Min(1, Math.Max(s0, s1));
                    double overlap = (high - low) * Math.Sqrt(a);
                    if (overlap < -tolerance)
                    {
                        continue;
                    }
                    double tLow = Clamp(Vector3d.Dot(p1 + d1 * low - p2, d2) / e);
                    if (overlap <= overlapTolerance)
                    {
                        events.Add(curveA, i, Clamp(low), curveB, j, tLow, true, tolerance);
                    }
                    else
                    {
                        // An overlap event keeps only where the overlap starts on each curve (low
                        // and tLow), while RhinoCommon's IntersectionEvent also gives the
                        // overlap's range on both curves.
                        events.Add(curveA, i, low, curveB, j, tLow, false, tolerance);
                    }
                }
            }
            return events;
        }

        private static double Clamp(double value) => Math.Max(0, Math.Min(1, value));

        // The points where the ray hits the surfaces, in order: after each hit the ray is reflected off the
        // surface and goes on, up to maxReflections hits. Empty when the ray hits nothing.
        public static Point3d[] RayShoot(Ray3d ray, IEnumerable<GeometryBase> geometry, int maxReflections)
        {
            List<(Point3d Corner, Vector3d SideU, Vector3d SideV)> patches = geometry.OfType<Surface>().SelectMany(s => s.Patches()).ToList();
            List<Point3d> hits = new List<Point3d>();
            Point3d origin = ray.Position;
            Vector3d direction = ray.Direction;
            if (!direction.Unitize())
            {
                return hits.ToArray();
            }
            while (hits.Count < maxReflections)
            {
                double nearest = double.MaxValue;
                Vector3d hitNormal = new Vector3d();
                foreach (var patch in patches)
                {
                    Vector3d normal = Vector3d.Cross(patch.SideU, patch.SideV);
                    double normalLength = normal.Length;
                    double along = Vector3d.Dot(direction, normal);
                    if (normalLength <= 0 || Math.Abs(along) <= 1e-12 * normalLength)
                    {
                        continue;
                    }
                    double t = Vector3d.Dot(patch.Corner - origin, normal) / along;
                    if (t <= 1e-9 || t >= nearest)
                    {
                        continue;
                    }
                    Vector3d w = origin + direction * t - patch.Corner;
                    double u = Vector3d.Dot(Vector3d.Cross(w, patch.SideV), normal) / (normalLength * normalLength);
                    double v = Vector3d.Dot(Vector3d.Cross(patch.SideU, w), normal) / (normalLength * normalLength);
                    if (u >= -1e-9 && u <= 1 + 1e-9 && v >= -1e-9 && v <= 1 + 1e-9)
                    {
                        nearest = t;
                        hitNormal = normal * (1 / normalLength);
                    }
                }
                if (nearest == double.MaxValue)
                {
                    break;
                }
                origin = origin + direction * nearest;
                hits.Add(origin);
                direction = direction - hitNormal * (2 * Vector3d.Dot(direction, hitNormal));
            }
            return hits.ToArray();
        }
    }

    /// <summary>
    /// Can only be enumerated, while RhinoCommon's CurveIntersections also offers Count and an
    /// indexer.
    /// </summary>
    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        private readonly List<IntersectionEvent> _Events = new List<IntersectionEvent>();

        // Adds an event at segment positions of the two curves, unless an event is already there
        // (neighbouring segments of a polyline meet the other curve at their common vertex).
        internal void Add(Curve curveA, int segmentA, double s, Curve curveB, int segmentB, double t, bool isPoint, double tolerance)
        {
            double parameterA = curveA._Parameters[segmentA] + s * (curveA._Parameters[segmentA + 1] - curveA._Parameters[segmentA]);
            double parameterB = curveB._Parameters[segmentB] + t * (curveB._Parameters[segmentB + 1] - curveB._Parameters[segmentB]);
            Point3d pointA = curveA.PointAt(parameterA);
            if (_Events.Any(x => x.IsPoint == isPoint && curveA.PointAt(x.ParameterA).DistanceTo(pointA) <= tolerance))
            {
                return;
            }
            _Events.Add(new IntersectionEvent(isPoint, parameterA, parameterB));
        }

        public IEnumerator<IntersectionEvent> GetEnumerator() => _Events.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _Events.GetEnumerator();
    }

    /// <summary>
    /// Carries no PointA or PointB, unlike RhinoCommon's IntersectionEvent, so callers get the
    /// points from PointAt on each curve.
    /// </summary>
    public class IntersectionEvent
    {
        internal IntersectionEvent(bool isPoint, double parameterA, double parameterB)
        {
            IsPoint = isPoint;
            ParameterA = parameterA;
            ParameterB = parameterB;
        }

        public bool IsPoint { get; }

        public double ParameterA { get; }

        public double ParameterB { get; }
    }
}
