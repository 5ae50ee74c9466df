// Stand-in for Grasshopper (Grasshopper.Kernel.Parameters): the parameter types the components register.
// Each converts what reaches it to its own goo with Grasshopper's casts; the generic one keeps anything.

using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Parameters
{
    public class Param_GenericObject : GH_Param
    {
        public Param_GenericObject() : base("Generic Data") { }
        internal override IGH_Goo Convert(IGH_Goo goo) => goo;
    }

    public class Param_Number : GH_Param
    {
        public Param_Number() : base("Number") { }
        internal override IGH_Goo Convert(IGH_Goo goo) => GH_Convert.TryCast(goo, out double value) ? new GH_Number(value) : null;
    }

    public class Param_Integer : GH_Param
    {
        public Param_Integer() : base("Integer") { }
        internal override IGH_Goo Convert(IGH_Goo goo) => GH_Convert.TryCast(goo, out int value) ? new GH_Integer(value) : null;
    }

    public class Param_Boolean : GH_Param
    {
        public Param_Boolean() : base("Boolean") { }
        internal override IGH_Goo Convert(IGH_Goo goo) => GH_Convert.TryCast(goo, out bool value) ? new GH_Boolean(value) : null;
    }

    public class Param_String : GH_Param
    {
        public Param_String() : base("Text") { }
        internal override IGH_Goo Convert(IGH_Goo goo) => GH_Convert.TryCast(goo, out string value) ? new GH_String(value) : null;
    }

    public class Param_Interval : GH_Param
    {
        public Param_Interval() : base("Domain") { }
        internal override IGH_Goo Convert(IGH_Goo goo) => GH_Convert.TryCast(goo, out Interval value) ? new GH_Interval(value) : null;
    }

    public class Param_Point : GH_Param
    {
        public Param_Point() : base("Point") { }
        internal override IGH_Goo Convert(IGH_Goo goo) => GH_Convert.TryCast(goo, out Point3d value) ? new GH_Point(value) : null;
    }

    public class Param_Curve : GH_Param
    {
        public Param_Curve() : base("Curve") { }
        internal override IGH_Goo Convert(IGH_Goo goo) => GH_Convert.TryCast(goo, out Curve value) ? new GH_Curve(value) : null;
    }

    public class Param_Mesh : GH_Param
    {
        public Param_Mesh() : base("Mesh") { }
        internal override IGH_Goo Convert(IGH_Goo goo) => GH_Convert.TryCast(goo, out Mesh value) ? new GH_Mesh(value) : null;
    }

    // Any geometry: points, curves, breps, meshes and the other geometry kinds (held in an object wrapper).
    public class Param_Geometry : GH_Param
    {
        public Param_Geometry() : base("Geometry") { }
        /// <summary>
        /// The incoming goo is kept as it is when its value is geometry or a point, so a brep can
        /// stay inside an object wrapper; Grasshopper's geometry parameter instead converts what
        /// reaches it into its own geometric goo.
        /// </summary>
        internal override IGH_Goo Convert(IGH_Goo goo) => goo.ScriptVariable() is GeometryBase || goo.ScriptVariable() is Point3d ? goo : null;
    }
}
