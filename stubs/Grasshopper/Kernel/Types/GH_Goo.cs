// Stand-in for Grasshopper (Grasshopper.Kernel.Types): the goo that wraps every value travelling between
// parameters. Each goo holds its value and reports its validity from it.

using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        bool IsValid { get; }
        string TypeName { get; }
        object ScriptVariable();
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected GH_Goo(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        /// <summary>
        /// Goo types that do not override this count as valid when not null, unlike Grasshopper,
        /// where IsValid is abstract on GH_Goo&lt;T&gt; and every goo type defines it.
        /// </summary>
        public virtual bool IsValid => Value != null;

        public abstract string TypeName { get; }

        // The plain value a script (or a cast) gets out of the goo.
        public virtual object ScriptVariable() => Value;
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number(double value) : base(value) { }
        public override bool IsValid => !double.IsNaN(Value) && !double.IsInfinity(Value);
        public override string TypeName => "Number";
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer(int value) : base(value) { }
        public override string TypeName => "Integer";
    }

    public class GH_Interval : GH_Goo<Interval>
    {
        public GH_Interval(Interval value) : base(value) { }
        public override bool IsValid => !double.IsNaN(Value.T0) && !double.IsNaN(Value.T1);
        public override string TypeName => "Domain";
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean(bool value) : base(value) { }
        public override string TypeName => "Boolean";
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String(string value) : base(value) { }
        public override string TypeName => "Text";
    }

    public class GH_Point : GH_Goo<Point3d>
    {
        public GH_Point(Point3d value) : base(value) { }
        public override bool IsValid => Value.IsValid;
        public override string TypeName => "Point";
    }

    public class GH_Curve : GH_Goo<Curve>
    {
        public GH_Curve(Curve value) : base(value) { }
        public override bool IsValid => Value != null && Value.IsValid;
        public override string TypeName => "Curve";
    }

    public class GH_Brep : GH_Goo<Brep>
    {
        public GH_Brep(Brep value) : base(value) { }
        public override bool IsValid => Value != null && Value.IsValid;
        public override string TypeName => "Brep";
    }

    // Grasshopper holds a surface as a brep of one face.
    public class GH_Surface : GH_Goo<Brep>
    {
        public GH_Surface(Brep value) : base(value) { }
        public override bool IsValid => Value != null && Value.IsValid;
        public override string TypeName => "Surface";
    }

    public class GH_Mesh : GH_Goo<Mesh>
    {
        public GH_Mesh(Mesh value) : base(value) { }
        public override bool IsValid => Value != null && Value.IsValid;
        public override string TypeName => "Mesh";
    }

    /// <summary>
    /// Goo around any other object (H.I.V.E. elements, surfaces, ...); it is named after the wrapped type.
    /// </summary>
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper(object value) : base(value) { }
        public override bool IsValid => Value is GeometryBase geometry ? geometry.IsValid : Value != null;
        public override string TypeName => Value == null ? "Null" : Value.GetType().Name;
    }
}
