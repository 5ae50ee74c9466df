// Stand-in for RhinoCommon (Rhino.Geometry.Brep and SubD). Simplifications: a brep is held as a mesh of
// flat faces (a box as its six sides, or any mesh), solid when that mesh is closed, and it meshes into that
// one mesh; a SubD is held as its control mesh, and no subdivision surface is evaluated from it.

using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public class Brep : GeometryBase
    {
        internal readonly Mesh _Mesh;

        private Brep(Mesh mesh)
        {
            _Mesh = mesh;
        }

        public override bool IsValid => _Mesh.IsValid;

        public bool IsSolid => _Mesh.Faces.IsClosed();

        internal override IEnumerable<Point3d> BoundingPoints() => _Mesh.BoundingPoints();

        internal override bool SameGeometry(GeometryBase other) => _Mesh.SameGeometry(((Brep)other)._Mesh);

        // A point within tolerance of the boundary counts as inside unless strictlyIn; only a solid has an inside.
        public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn)
        {
            if (!IsValid || !IsSolid)
            {
                return false;
            }
            if (_Mesh.ClosestMeshPoint(point, 0).Point.DistanceTo(point) <= tolerance)
            {
                return !strictlyIn;
            }
            // A ray in a direction no grid-aligned model lines up with crosses the boundary an odd number of
            // times from inside.
            Vector3d direction = new Vector3d(0.8147, 0.4318, 0.3871);
            int crossings = _Mesh.Triangles().Count(t => RayHitsTriangle(point, direction, t.A, t.B, t.C));
            return crossings % 2 == 1;
        }

        // Moller-Trumbore: true when the ray from the origin hits the triangle ahead of it.
        private static bool RayHitsTriangle(Point3d origin, Vector3d direction, Point3d a, Point3d b, Point3d c)
        {
            Vector3d ab = b - a;
            Vector3d ac = c - a;
            Vector3d p = Vector3d.Cross(direction, ac);
            double det = Vector3d.Dot(ab, p);
            if (Math.Abs(det) < 1e-15)
            {
                return false;
            }
            Vector3d s = origin - a;
            double u = Vector3d.Dot(s, p) / det;
            if (u < 0 || u > 1)
            {
                return false;
            }
            Vector3d q = Vector3d.Cross(s, ab);
            double v = Vector3d.Dot(direction, q) / det;
            if (v < 0 || u + v > 1)
            {
                return false;
            }
            return Vector3d.Dot(ac, q) / det > 0;
        }

        // The box's six sides, facing out; null for a box without volume.
        public static Brep CreateFromBox(BoundingBox box)
        {
            Vector3d size = box.Diagonal;
            if (!box.IsValid || size.X <= 0 || size.Y <= 0 || size.Z <= 0)
            {
                return null;
            }
            Mesh mesh = new Mesh();
            foreach (Point3d corner in box.GetCorners())
            {
                mesh.Vertices.Add(corner);
            }
            mesh.Faces.AddFace(0, 3, 2, 1);
            mesh.Faces.AddFace(4, 5, 6, 7);
            mesh.Faces.AddFace(0, 1, 5, 4);
            mesh.Faces.AddFace(1, 2, 6, 5);
            mesh.Faces.AddFace(2, 3, 7, 6);
            mesh.Faces.AddFace(3, 0, 4, 7);
            return new Brep(mesh);
        }

        // The surface as an open brep, held as the surface's mesh.
        public static Brep CreateFromSurface(Surface surface)
        {
            return CreateFromMesh(Mesh.CreateFromSurface(surface, MeshingParameters.FastRenderMesh), false);
        }

        // A face of the brep per face of the mesh (trimmedTriangles makes no difference to flat faces).
        public static Brep CreateFromMesh(Mesh mesh, bool trimmedTriangles)
        {
            if (mesh == null || !mesh.IsValid)
            {
                return null;
            }
            return new Brep(mesh.DuplicateMesh());
        }
    }

    public class SubD : GeometryBase
    {
        internal readonly Mesh _ControlMesh;

        private SubD(Mesh controlMesh)
        {
            _ControlMesh = controlMesh;
        }

        public override bool IsValid => _ControlMesh.IsValid;

        internal override IEnumerable<Point3d> BoundingPoints() => _ControlMesh.BoundingPoints();

        internal override bool SameGeometry(GeometryBase other) => _ControlMesh.SameGeometry(((SubD)other)._ControlMesh);

        // The SubD whose control mesh is the mesh; null for an invalid mesh.
        public static SubD CreateFromMesh(Mesh mesh)
        {
            if (mesh == null || !mesh.IsValid)
            {
                return null;
            }
            return new SubD(mesh.DuplicateMesh());
        }
    }
}
