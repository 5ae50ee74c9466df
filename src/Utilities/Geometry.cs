using Rhino.Geometry;
using System.Collections.Generic;

namespace HIVE.Utilities
{
    // Turns obstacle and program geometry into the plan curves and points the environments work with
    public static class Geometry
    {
        #region Obstacle Outlines

        // The plan outline of a closed brep; null for an open one, which is ignored
        public static Curve CurveFromBrep(this Brep brep)
        {
            // Only solid breps pass. An extrusion whose brep is not closed therefore also gives
            // null.
            if (brep == null || !brep.IsSolid) return null;
            // CreateFromBrep may return several meshes or null, and OutlineFromMeshes accepts
            // either.
            return OutlineFromMeshes(Mesh.CreateFromBrep(brep, MeshingParameters.FastRenderMesh));
        }

        // The plan outline of a mesh
        public static Curve CurveFromMesh(this Mesh mesh)
        {
            if (mesh == null) return null;
            return OutlineFromMeshes(new Mesh[] { mesh });
        }

        // A closed curve projected to plan; null for an open one, which is ignored
        public static Curve CurveFromCurve(this Curve curve)
        {
            if (curve == null || !curve.IsClosed) return null;
            // Flattens the curve onto the world XY plane, dropping z.
            return Curve.ProjectToPlane(curve, Plane.WorldXY);
        }

        // The plan outline of a SubD, through its mesh
        public static Curve CurveFromSubD(this SubD subD)
        {
            if (subD == null) return null;
            // A null mesh from CreateFromSubD becomes a null outline.
            return Mesh.CreateFromSubD(subD, 1).CurveFromMesh();
        }

        // The plan outline of an extrusion, through its brep
        public static Curve CurveFromExtrusion(this Extrusion extrusion)
        {
            if (extrusion == null) return null;
            return extrusion.ToBrep().CurveFromBrep();
        }

        // The outermost of the meshes' outlines in plan: the one with the largest extent (inner outlines are holes)
        private static Curve OutlineFromMeshes(IEnumerable<Mesh> meshes)
        {
            if (meshes == null) return null;

            Polyline outermost = null;
            // Starting at 0 means a zero-size outline is never chosen. On a tie, the first outline
            // found is kept.
            double largestExtent = 0.0;
            foreach (Mesh mesh in meshes)
            {
                if (mesh == null) continue;
                foreach (Polyline outline in mesh.GetOutlines(Plane.WorldXY) ?? new Polyline[0])
                {
                    // Extent is the bounding-box diagonal, not the area: a 10 by 10 square (14.1)
                    // beats a 12 by 1 strip (12.0). When there are disjoint parts, all but the
                    // largest are dropped.
                    double extent = new BoundingBox(outline).Diagonal.Length;
                    if (extent > largestExtent)
                    {
                        largestExtent = extent;
                        outermost = outline;
                    }
                }
            }
            return outermost == null ? null : new PolylineCurve(outermost);
        }

        #endregion

        #region Program Locations

        // The area centroid of a closed curve; the centre of its bounding box otherwise
        public static Point3d GetCurveCenter(this Curve curve)
        {
            if (curve.IsClosed)
            {
                AreaMassProperties areaMass = AreaMassProperties.Compute(curve);
                // A closed curve that is not planar gives no area result and falls back to the
                // bounding-box centre.
                if (areaMass != null) return areaMass.Centroid;
            }
            return curve.GetBoundingBox(true).Center;
        }

        // The centre of a brep's bounding box
        public static Point3d GetBrepCenter(this Brep brep)
        {
            return brep.GetBoundingBox(true).Center;
        }

        #endregion
    }
}
