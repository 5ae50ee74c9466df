// Stand-in for RhinoCommon (Rhino.Geometry.GeometryBase): the base of every geometry object.
// Every subclass lists the points that bound it (curve vertices, mesh vertices, ...), from which the
// bounding boxes and the geometry comparison are computed.

using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public abstract class GeometryBase
    {
        public abstract bool IsValid { get; }

        // The points that define the geometry; its bounding box is their bounding box.
        internal abstract IEnumerable<Point3d> BoundingPoints();

        // True when the other object holds the same geometry; subclasses with more than points compare that too.
        internal virtual bool SameGeometry(GeometryBase other) => BoundingPoints().SequenceEqual(other.BoundingPoints());

        public BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(BoundingPoints());

        // The box in the coordinates of the plane (for Plane.WorldXY the world box).
        public BoundingBox GetBoundingBox(Plane plane) => new BoundingBox(BoundingPoints().Select(p => plane.ToPlaneSpace(p)));

        public static bool GeometryEquals(GeometryBase first, GeometryBase second)
        {
            if (ReferenceEquals(first, second))
            {
                return true;
            }
            if (first == null || second == null || first.GetType() != second.GetType())
            {
                return false;
            }
            return first.SameGeometry(second);
        }
    }
}
