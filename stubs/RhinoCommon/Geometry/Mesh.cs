// Stand-in for RhinoCommon (Rhino.Geometry.Mesh and its helpers): a mesh held as its vertices and its
// triangle and quad faces, with real adjacency, face centres, normals, colours and closest points.
// Simplifications where only a CAD kernel could do better:
// - QuadRemesh lays a grid of square-ish quads of about TargetEdgeLength over the mesh's extent in plan (XY)
//   and keeps the cells whose centres lie on the mesh in plan, their corners lifted onto the mesh; it
//   detects no hard edges (DetectHardEdges and PreserveMeshArrayEdgesMode have no effect).
// - GetOutlines gives the convex hull of the vertices projected onto the plane, as one closed polyline.
// - CreateFromSurface samples the surface on a regular grid over its domain (MeshingParameters.FastRenderMesh:
//   16 by 16 quads), whatever its shape.

using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public class Mesh : GeometryBase
    {
        private readonly MeshVertexList _Vertices;
        private readonly MeshFaceList _Faces;
        private readonly MeshFaceNormalList _FaceNormals;
        private readonly MeshVertexNormalList _Normals;
        private readonly MeshVertexColorList _VertexColors;

        public Mesh()
        {
            _Vertices = new MeshVertexList();
            _Faces = new MeshFaceList(this);
            _FaceNormals = new MeshFaceNormalList(this);
            _Normals = new MeshVertexNormalList(this);
            _VertexColors = new MeshVertexColorList(this);
        }

        public MeshVertexList Vertices => _Vertices;
        public MeshFaceList Faces => _Faces;
        public MeshFaceNormalList FaceNormals => _FaceNormals;
        public MeshVertexNormalList Normals => _Normals;
        public MeshVertexColorList VertexColors => _VertexColors;

        // Valid: some faces, every face on existing and distinct vertices, valid coordinates, and normals and
        // colours either absent or one per vertex.
        public override bool IsValid
        {
            get
            {
                int vertexCount = _Vertices.Count;
                if (vertexCount == 0 || _Faces.Count == 0 || !_Vertices._Points.All(p => p.IsValid))
                {
                    return false;
                }
                if (_Normals._Normals.Count != 0 && _Normals._Normals.Count != vertexCount)
                {
                    return false;
                }
                if (_VertexColors.Count != 0 && _VertexColors.Count != vertexCount)
                {
                    return false;
                }
                foreach (MeshFace face in _Faces)
                {
                    int[] corners = face.Corners();
                    if (corners.Any(i => i < 0 || i >= vertexCount) || corners.Distinct().Count() != corners.Length)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal override IEnumerable<Point3d> BoundingPoints() => _Vertices._Points;

        internal override bool SameGeometry(GeometryBase other) => base.SameGeometry(other) && _Faces._Faces.SequenceEqual(((Mesh)other)._Faces._Faces);

        // A deep copy: vertices, faces, normals and colours.
        public Mesh DuplicateMesh()
        {
            Mesh copy = new Mesh();
            copy._Vertices._Points.AddRange(_Vertices._Points);
            copy._Faces._Faces.AddRange(_Faces._Faces);
            copy._FaceNormals._Normals.AddRange(_FaceNormals._Normals);
            copy._Normals._Normals.AddRange(_Normals._Normals);
            copy._VertexColors._Colors.AddRange(_VertexColors._Colors);
            return copy;
        }

        // Adds the meshes' vertices and faces, with their normals and colours, to this mesh.
        public void Append(IEnumerable<Mesh> meshes)
        {
            foreach (Mesh mesh in meshes)
            {
                int offset = _Vertices.Count;
                _Vertices._Points.AddRange(mesh._Vertices._Points);
                foreach (MeshFace face in mesh._Faces)
                {
                    _Faces.AddFace(face.A + offset, face.B + offset, face.C + offset, face.D + offset);
                }
                _FaceNormals._Normals.AddRange(mesh._FaceNormals._Normals);
                _Normals._Normals.AddRange(mesh._Normals._Normals);
                _VertexColors._Colors.AddRange(mesh._VertexColors._Colors);
            }
        }

        // Removes the faces on missing vertices and the vertices no face uses, renumbering the rest.
        public bool Compact()
        {
            int vertexCount = _Vertices.Count;
            List<int> keptFaces = Enumerable.Range(0, _Faces.Count).Where(f => _Faces[f].Corners().All(i => i >= 0 && i < vertexCount)).ToList();
            int[] newIndex = Enumerable.Repeat(-1, vertexCount).ToArray();
            foreach (int f in keptFaces)
            {
                foreach (int i in _Faces[f].Corners())
                {
                    newIndex[i] = 0;
                }
            }
            List<int> keptVertices = Enumerable.Range(0, vertexCount).Where(i => newIndex[i] == 0).ToList();
            for (int k = 0; k < keptVertices.Count; k++)
            {
                newIndex[keptVertices[k]] = k;
            }

            List<MeshFace> faces = keptFaces.Select(f => _Faces[f]).Select(m => new MeshFace(newIndex[m.A], newIndex[m.B], newIndex[m.C], newIndex[m.D])).ToList();
            Keep(_FaceNormals._Normals, keptFaces, _Faces.Count);
            Keep(_Normals._Normals, keptVertices, vertexCount);
            Keep(_VertexColors._Colors, keptVertices, vertexCount);
            Keep(_Vertices._Points, keptVertices, vertexCount);
            _Faces._Faces.Clear();
            _Faces._Faces.AddRange(faces);
            _Faces.Changed();
            return true;
        }

        // Keeps the listed items of a per-vertex or per-face list (a list of another length is dropped).
        private static void Keep<T>(List<T> items, List<int> kept, int fullCount)
        {
            List<T> result = items.Count == fullCount ? kept.Select(i => items[i]).ToList() : new List<T>();
            items.Clear();
            items.AddRange(result);
        }

        // Each face as triangles: a quad ABCD as ABC and ACD.
        internal IEnumerable<(Point3d A, Point3d B, Point3d C)> Triangles() => Enumerable.Range(0, _Faces.Count).SelectMany(TrianglesOf);

        private IEnumerable<(Point3d A, Point3d B, Point3d C)> TrianglesOf(int faceIndex)
        {
            List<Point3d> points = _Vertices._Points;
            MeshFace face = _Faces[faceIndex];
            yield return (points[face.A], points[face.B], points[face.C]);
            if (face.IsQuad)
            {
                yield return (points[face.A], points[face.C], points[face.D]);
            }
        }

        // The point of the mesh nearest the test point and its face; null for an empty mesh or when nothing
        // lies within maximumDistance (0: no limit). The faces are tried nearest box first, so that the
        // rest can mostly be skipped by their boxes.
        public MeshPoint ClosestMeshPoint(Point3d testPoint, double maximumDistance)
        {
            List<Point3d> points = _Vertices._Points;
            double[] boxes = _Faces.FaceBoxes();
            double[] boxDistances = new double[_Faces.Count];
            int nearestBox = -1;
            for (int f = 0; f < _Faces.Count; f++)
            {
                double dx = Math.Max(0, Math.Max(boxes[6 * f] - testPoint.X, testPoint.X - boxes[6 * f + 3]));
                double dy = Math.Max(0, Math.Max(boxes[6 * f + 1] - testPoint.Y, testPoint.Y - boxes[6 * f + 4]));
                double dz = Math.Max(0, Math.Max(boxes[6 * f + 2] - testPoint.Z, testPoint.Z - boxes[6 * f + 5]));
                boxDistances[f] = dx * dx + dy * dy + dz * dz;
                if (nearestBox < 0 || boxDistances[f] < boxDistances[nearestBox])
                {
                    nearestBox = f;
                }
            }
            double limit = maximumDistance > 0 ? maximumDistance : double.MaxValue;
            double best = nearestBox < 0 ? limit : Math.Min(limit, ClosestPointOnFace(testPoint, points, _Faces[nearestBox]).DistanceTo(testPoint));
            MeshPoint result = null;
            for (int f = 0; f < _Faces.Count; f++)
            {
                if (f != nearestBox && boxDistances[f] > best * best)
                {
                    continue;
                }
                Point3d point = ClosestPointOnFace(testPoint, points, _Faces[f]);
                double distance = point.DistanceTo(testPoint);
                if (distance < best || (result == null && distance <= best))
                {
                    best = distance;
                    result = new MeshPoint(f, point);
                }
            }
            return result;
        }

        private static Point3d ClosestPointOnFace(Point3d testPoint, List<Point3d> points, MeshFace face)
        {
            Point3d point = ClosestPointOnTriangle(testPoint, points[face.A], points[face.B], points[face.C]);
            if (face.IsQuad)
            {
                Point3d other = ClosestPointOnTriangle(testPoint, points[face.A], points[face.C], points[face.D]);
                point = other.DistanceTo(testPoint) < point.DistanceTo(testPoint) ? other : point;
            }
            return point;
        }

        internal static Point3d ClosestPointOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c)
        {
            Vector3d ab = b - a;
            Vector3d ac = c - a;
            if (Vector3d.Cross(ab, ac).Length == 0)
            {
                // A triangle without area: the nearest of its sides.
                Point3d[] candidates = { ClosestOnSide(p, a, b), ClosestOnSide(p, b, c), ClosestOnSide(p, c, a) };
                return candidates.OrderBy(q => q.DistanceTo(p)).First();
            }
            Vector3d ap = p - a;
            double d1 = Vector3d.Dot(ab, ap);
            double d2 = Vector3d.Dot(ac, ap);
            if (d1 <= 0 && d2 <= 0)
            {
                return a;
            }
            Vector3d bp = p - b;
            double d3 = Vector3d.Dot(ab, bp);
            double d4 = Vector3d.Dot(ac, bp);
            if (d3 >= 0 && d4 <= d3)
            {
                return b;
            }
            double vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0)
            {
                return a + ab * (d1 / (d1 - d3));
            }
            Vector3d cp = p - c;
            double d5 = Vector3d.Dot(ab, cp);
            double d6 = Vector3d.Dot(ac, cp);
            if (d6 >= 0 && d5 <= d6)
            {
                return c;
            }
            double vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0)
            {
                return a + ac * (d2 / (d2 - d6));
            }
            double va = d3 * d6 - d5 * d4;
            if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0)
            {
                return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            }
            double denominator = va + vb + vc;
            return a + ab * (vb / denominator) + ac * (vc / denominator);
        }

        private static Point3d ClosestOnSide(Point3d p, Point3d a, Point3d b) => Curve.Lerp(a, b, Curve.ClosestOnSegment(a, b, p));

        // The height of the mesh above (x, y): the first face that covers the point in plan.
        private bool HeightInPlan(double x, double y, out double z)
        {
            double[] boxes = _Faces.FaceBoxes();
            for (int f = 0; f < _Faces.Count; f++)
            {
                if (x < boxes[6 * f] - 1e-9 || y < boxes[6 * f + 1] - 1e-9 || x > boxes[6 * f + 3] + 1e-9 || y > boxes[6 * f + 4] + 1e-9)
                {
                    continue;
                }
                foreach ((Point3d a, Point3d b, Point3d c) in TrianglesOf(f))
                {
                    double det = (b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y);
                    if (Math.Abs(det) < 1e-12)
                    {
                        continue;
                    }
                    double s = ((x - a.X) * (c.Y - a.Y) - (c.X - a.X) * (y - a.Y)) / det;
                    double t = ((b.X - a.X) * (y - a.Y) - (x - a.X) * (b.Y - a.Y)) / det;
                    if (s >= -1e-9 && t >= -1e-9 && s + t <= 1 + 1e-9)
                    {
                        z = a.Z + s * (b.Z - a.Z) + t * (c.Z - a.Z);
                        return true;
                    }
                }
            }
            z = 0;
            return false;
        }

        // See the top of the file: a plan grid of about TargetEdgeLength (with no length given, Rhino's default
        // of about 2000 quads), keeping the cells whose centres lie on the mesh in plan; null when none does.
        public Mesh QuadRemesh(QuadRemeshParameters parameters)
        {
            if (!IsValid)
            {
                return null;
            }
            BoundingBox box = GetBoundingBox(true);
            double width = box.Max.X - box.Min.X;
            double depth = box.Max.Y - box.Min.Y;
            double edge = parameters.TargetEdgeLength > 0 ? parameters.TargetEdgeLength : Math.Sqrt(width * depth / 2000);
            if (!(edge > 0))
            {
                return null;
            }
            int xCount = Math.Max(1, (int)Math.Round(width / edge));
            int yCount = Math.Max(1, (int)Math.Round(depth / edge));
            double dx = width / xCount;
            double dy = depth / yCount;

            Mesh result = new Mesh();
            Dictionary<int, int> gridToVertex = new Dictionary<int, int>();
            int Corner(int i, int j)
            {
                int key = j * (xCount + 1) + i;
                if (!gridToVertex.TryGetValue(key, out int index))
                {
                    double x = box.Min.X + i * dx;
                    double y = box.Min.Y + j * dy;
                    if (!HeightInPlan(x, y, out double z))
                    {
                        z = ClosestMeshPoint(new Point3d(x, y, box.Center.Z), 0).Point.Z;
                    }
                    index = result.Vertices.Add(x, y, z);
                    gridToVertex[key] = index;
                }
                return index;
            }
            for (int j = 0; j < yCount; j++)
            {
                for (int i = 0; i < xCount; i++)
                {
                    if (HeightInPlan(box.Min.X + (i + 0.5) * dx, box.Min.Y + (j + 0.5) * dy, out _))
                    {
                        result.Faces.AddFace(Corner(i, j), Corner(i + 1, j), Corner(i + 1, j + 1), Corner(i, j + 1));
                    }
                }
            }
            return result.Faces.Count > 0 ? result : null;
        }

        // See the top of the file: the convex hull of the vertices seen along the plane's normal, on the plane.
        public Polyline[] GetOutlines(Plane plane)
        {
            List<Point3d> points = _Vertices._Points.Select(p => plane.ToPlaneSpace(p)).Select(p => new Point3d(p.X, p.Y, 0)).Distinct().OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            if (points.Count < 3)
            {
                return new Polyline[0];
            }
            // Andrew's monotone chain: the lower hull left to right, then the upper hull right to left.
            List<Point3d> hull = new List<Point3d>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                foreach (Point3d p in pass == 0 ? points : Enumerable.Reverse(points))
                {
                    while (hull.Count >= start + 2 && Vector3d.Cross(hull[hull.Count - 1] - hull[hull.Count - 2], p - hull[hull.Count - 2]).Z <= 0)
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            if (hull.Count < 3)
            {
                return new Polyline[0];
            }
            hull.Add(hull[0]);
            return new[] { new Polyline(hull.Select(p => plane.PointAt(p.X, p.Y))) };
        }

        // A grid of xCount by yCount quads; vertex (i, j) at index j * (xCount + 1) + i.
        private static Mesh CreateGrid(Func<double, double, Point3d> pointAt, Interval u, Interval v, int uCount, int vCount)
        {
            if (uCount < 1 || vCount < 1)
            {
                return null;
            }
            Mesh mesh = new Mesh();
            for (int j = 0; j <= vCount; j++)
            {
                for (int i = 0; i <= uCount; i++)
                {
                    mesh.Vertices.Add(pointAt(u.ParameterAt((double)i / uCount), v.ParameterAt((double)j / vCount)));
                }
            }
            for (int j = 0; j < vCount; j++)
            {
                for (int i = 0; i < uCount; i++)
                {
                    int corner = j * (uCount + 1) + i;
                    mesh.Faces.AddFace(corner, corner + 1, corner + uCount + 2, corner + uCount + 1);
                }
            }
            return mesh;
        }

        public static Mesh CreateFromPlane(Plane plane, Interval xInterval, Interval yInterval, int xCount, int yCount) => CreateGrid(plane.PointAt, xInterval, yInterval, xCount, yCount);

        public static Mesh CreateFromSurface(Surface surface, MeshingParameters meshingParameters)
        {
            if (surface == null || !surface.IsValid)
            {
                return null;
            }
            int count = meshingParameters._GridCount;
            return CreateGrid(surface.PointAt, surface.Domain(0), surface.Domain(1), count, count);
        }

        // One mesh for the whole brep (the brep is held as a mesh, see Brep.cs).
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            if (brep == null || !brep.IsValid)
            {
                return null;
            }
            // RhinoCommon returns one mesh per brep face, so for a brep of several faces the real
            // array is longer than this one-item array.
            return new[] { brep._Mesh.DuplicateMesh() };
        }

        // The SubD's control mesh (see Brep.cs: no subdivision is evaluated), whatever the density.
        public static Mesh CreateFromSubD(SubD subd, int displayDensity)
        {
            if (subd == null || !subd.IsValid)
            {
                return null;
            }
            return subd._ControlMesh.DuplicateMesh();
        }
    }

    public struct MeshFace
    {
        private readonly int _A;
        private readonly int _B;
        private readonly int _C;
        private readonly int _D;

        // A triangle repeats C as D.
        internal MeshFace(int a, int b, int c, int d)
        {
            _A = a;
            _B = b;
            _C = c;
            _D = d;
        }

        public int A => _A;
        public int B => _B;
        public int C => _C;
        public int D => _D;

        public bool IsQuad => _C != _D;

        internal int[] Corners() => IsQuad ? new[] { _A, _B, _C, _D } : new[] { _A, _B, _C };
    }

    public class MeshPoint
    {
        private readonly int _FaceIndex;
        private readonly Point3d _Point;

        internal MeshPoint(int faceIndex, Point3d point)
        {
            _FaceIndex = faceIndex;
            _Point = point;
        }

        public int FaceIndex => _FaceIndex;
        public Point3d Point => _Point;
    }

    public class MeshingParameters
    {
        // Quads per direction of the grid a surface is sampled on.
        internal int _GridCount;

        public static MeshingParameters FastRenderMesh => new MeshingParameters { _GridCount = 16 };
    }

    // Only TargetEdgeLength shapes the stand-in's remesh (see the top of the file).
    public class QuadRemeshParameters
    {
        public bool DetectHardEdges { get; set; }
        public int PreserveMeshArrayEdgesMode { get; set; }
        public double TargetEdgeLength { get; set; }
    }
}
