// Stand-in for RhinoCommon (Rhino.Geometry.Collections): the lists a Mesh keeps its vertices, faces,
// normals and vertex colours in. Vertices are kept in double precision and handed out as Point3f.

using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Geometry.Collections
{
    public class MeshVertexList
    {
        internal readonly List<Point3d> _Points = new List<Point3d>();

        internal MeshVertexList()
        {
        }

        public int Count => _Points.Count;

        public Point3f this[int index] => new Point3f((float)_Points[index].X, (float)_Points[index].Y, (float)_Points[index].Z);

        // Each Add returns the index of the new vertex.
        public int Add(double x, double y, double z) => Add(new Point3d(x, y, z));

        public int Add(Point3f vertex) => Add(new Point3d(vertex.X, vertex.Y, vertex.Z));

        public int Add(Point3d vertex)
        {
            _Points.Add(vertex);
            return _Points.Count - 1;
        }
    }

    public class MeshFaceList : IEnumerable<MeshFace>
    {
        private readonly Mesh _Mesh;
        internal readonly List<MeshFace> _Faces = new List<MeshFace>();

        // Edge (two vertex indices, the smaller first) -> the faces that have it; built when first needed.
        private Dictionary<(int, int), List<int>> _EdgeFaces;

        // The box of each face (min x, y, z, max x, y, z), for the vertex count it was built with.
        private double[] _FaceBoxes;
        private int _FaceBoxesVertexCount;

        internal MeshFaceList(Mesh mesh)
        {
            _Mesh = mesh;
        }

        public int Count => _Faces.Count;

        public MeshFace this[int index] => _Faces[index];

        public IEnumerator<MeshFace> GetEnumerator() => _Faces.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _Faces.GetEnumerator();

        // Each AddFace returns the index of the new face.
        public int AddFace(int vertex1, int vertex2, int vertex3) => AddFace(vertex1, vertex2, vertex3, vertex3);

        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4)
        {
            _Faces.Add(new MeshFace(vertex1, vertex2, vertex3, vertex4));
            Changed();
            return _Faces.Count - 1;
        }

        internal void Changed()
        {
            _EdgeFaces = null;
            _FaceBoxes = null;
        }

        internal double[] FaceBoxes()
        {
            List<Point3d> points = _Mesh.Vertices._Points;
            if (_FaceBoxes == null || _FaceBoxesVertexCount != points.Count)
            {
                _FaceBoxes = new double[6 * _Faces.Count];
                _FaceBoxesVertexCount = points.Count;
                for (int f = 0; f < _Faces.Count; f++)
                {
                    BoundingBox box = new BoundingBox(_Faces[f].Corners().Select(i => points[i]));
                    _FaceBoxes[6 * f] = box.Min.X;
                    _FaceBoxes[6 * f + 1] = box.Min.Y;
                    _FaceBoxes[6 * f + 2] = box.Min.Z;
                    _FaceBoxes[6 * f + 3] = box.Max.X;
                    _FaceBoxes[6 * f + 4] = box.Max.Y;
                    _FaceBoxes[6 * f + 5] = box.Max.Z;
                }
            }
            return _FaceBoxes;
        }

        // The corners of the face; a triangle gives its third corner twice (c and d).
        public bool GetFaceVertices(int faceIndex, out Point3f a, out Point3f b, out Point3f c, out Point3f d)
        {
            MeshFace face = _Faces[faceIndex];
            MeshVertexList vertices = _Mesh.Vertices;
            a = vertices[face.A];
            b = vertices[face.B];
            c = vertices[face.C];
            d = vertices[face.D];
            return true;
        }

        // The average of the face's corners.
        public Point3d GetFaceCenter(int faceIndex)
        {
            int[] corners = _Faces[faceIndex].Corners();
            List<Point3d> points = _Mesh.Vertices._Points;
            return new Point3d(corners.Average(i => points[i].X), corners.Average(i => points[i].Y), corners.Average(i => points[i].Z));
        }

        // The faces that share an edge with the face, in the order of its edges (AB, BC, CD or CA, DA).
        public int[] AdjacentFaces(int faceIndex)
        {
            Dictionary<(int, int), List<int>> edgeFaces = EdgeFaces();
            return Edges(faceIndex).SelectMany(e => edgeFaces[e]).Where(f => f != faceIndex).Distinct().ToArray();
        }

        private Dictionary<(int, int), List<int>> EdgeFaces()
        {
            if (_EdgeFaces == null)
            {
                _EdgeFaces = new Dictionary<(int, int), List<int>>();
                for (int f = 0; f < _Faces.Count; f++)
                {
                    foreach ((int, int) edge in Edges(f))
                    {
                        if (!_EdgeFaces.TryGetValue(edge, out List<int> faces))
                        {
                            faces = new List<int>();
                            _EdgeFaces[edge] = faces;
                        }
                        faces.Add(f);
                    }
                }
            }
            return _EdgeFaces;
        }

        internal IEnumerable<(int, int)> Edges(int faceIndex)
        {
            int[] corners = _Faces[faceIndex].Corners();
            for (int i = 0; i < corners.Length; i++)
            {
                int from = corners[i];
                int to = corners[(i + 1) % corners.Length];
                yield return from < to ? (from, to) : (to, from);
            }
        }

        // Closed: every edge of the faces is shared by exactly two faces.
        internal bool IsClosed() => _Faces.Count > 0 && EdgeFaces().Values.All(faces => faces.Count == 2);
    }

    public class MeshFaceNormalList
    {
        private readonly Mesh _Mesh;
        internal readonly List<Vector3d> _Normals = new List<Vector3d>();

        internal MeshFaceNormalList(Mesh mesh)
        {
            _Mesh = mesh;
        }

        // One unit normal per face, by the right-hand rule over its corners.
        public bool ComputeFaceNormals()
        {
            _Normals.Clear();
            for (int f = 0; f < _Mesh.Faces.Count; f++)
            {
                _Normals.Add(FaceNormal(_Mesh, f));
            }
            return _Normals.Count > 0;
        }

        // The cross product of the diagonals (of the two sides from A for a triangle), unitized.
        internal static Vector3d FaceNormal(Mesh mesh, int faceIndex)
        {
            MeshFace face = mesh.Faces[faceIndex];
            List<Point3d> points = mesh.Vertices._Points;
            Vector3d normal = face.IsQuad
                ? Vector3d.Cross(points[face.C] - points[face.A], points[face.D] - points[face.B])
                : Vector3d.Cross(points[face.B] - points[face.A], points[face.C] - points[face.A]);
            normal.Unitize();
            return normal;
        }
    }

    public class MeshVertexNormalList
    {
        private readonly Mesh _Mesh;
        internal readonly List<Vector3d> _Normals = new List<Vector3d>();

        internal MeshVertexNormalList(Mesh mesh)
        {
            _Mesh = mesh;
        }

        // One unit normal per vertex: the average of the normals of the faces around it.
        public bool ComputeNormals()
        {
            Vector3d[] sums = new Vector3d[_Mesh.Vertices.Count];
            for (int f = 0; f < _Mesh.Faces.Count; f++)
            {
                Vector3d normal = MeshFaceNormalList.FaceNormal(_Mesh, f);
                foreach (int i in _Mesh.Faces[f].Corners())
                {
                    sums[i] += normal;
                }
            }
            _Normals.Clear();
            foreach (Vector3d sum in sums)
            {
                Vector3d normal = sum;
                normal.Unitize();
                _Normals.Add(normal);
            }
            return _Normals.Count > 0;
        }
    }

    public class MeshVertexColorList
    {
        private readonly Mesh _Mesh;
        internal readonly List<Color> _Colors = new List<Color>();

        internal MeshVertexColorList(Mesh mesh)
        {
            _Mesh = mesh;
        }

        public int Count => _Colors.Count;

        public Color this[int index] => _Colors[index];

        // Gives every vertex the same colour.
        public bool CreateMonotoneMesh(Color baseColor)
        {
            _Colors.Clear();
            _Colors.AddRange(Enumerable.Repeat(baseColor, _Mesh.Vertices.Count));
            return _Colors.Count > 0;
        }

        public int Add(Color color)
        {
            _Colors.Add(color);
            return _Colors.Count - 1;
        }

        public void Clear()
        {
            _Colors.Clear();
        }
    }
}
