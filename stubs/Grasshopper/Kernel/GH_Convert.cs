// Stand-in for Grasshopper (Grasshopper.Kernel): how values become goo and how goo casts to what a component asks for.
// Only Grasshopper's casts the plug-in relies on: numbers, integers, booleans and text into one another.

using System;
using System.Globalization;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Internal here and limited to ToGoo and TryCast, unlike Grasshopper's GH_Convert, which is a
    /// public static class that plug-ins call directly, ToGoo among its methods.
    /// </summary>
    internal static class GH_Convert
    {
        internal static IGH_Goo ToGoo(object data)
        {
            switch (data)
            {
                case null:
                    return null;
                case IGH_Goo goo:
                    return goo;
                case Point3d point:
                    return new GH_Point(point);
                case Curve curve:
                    return new GH_Curve(curve);
                case Brep brep:
                    return new GH_Brep(brep);
                case Mesh mesh:
                    return new GH_Mesh(mesh);
                case Surface surface when !(surface is Extrusion):
                    return new GH_Surface(Brep.CreateFromSurface(surface));
                case double number:
                    return new GH_Number(number);
                case int integer:
                    return new GH_Integer(integer);
                case Interval interval:
                    return new GH_Interval(interval);
                case bool boolean:
                    return new GH_Boolean(boolean);
                case string text:
                    return new GH_String(text);
                default:
                    return new GH_ObjectWrapper(data);
            }
        }

        // The goo's value as a T: itself when it is one, otherwise through Grasshopper's primitive casts.
        internal static bool TryCast<T>(IGH_Goo goo, out T value)
        {
            object source = goo.ScriptVariable();
            object result = source is T ? source : Cast(source, typeof(T));
            value = result is T typed ? typed : default(T);
            return result is T;
        }

        private static object Cast(object source, Type target)
        {
            CultureInfo invariant = CultureInfo.InvariantCulture;
            double number;
            if (target == typeof(double) || target == typeof(int))
            {
                switch (source)
                {
                    case double d:
                        number = d;
                        break;
                    case int i:
                        number = i;
                        break;
                    case bool b:
                        number = b ? 1 : 0;
                        break;
                    case string s when double.TryParse(s, NumberStyles.Float, invariant, out double parsed):
                        number = parsed;
                        break;
                    default:
                        return null;
                }
                if (target == typeof(double))
                {
                    return number;
                }
                // Grasshopper rounds a number to the nearest integer.
                return Math.Abs(number) <= int.MaxValue ? (object)(int)Math.Round(number, MidpointRounding.AwayFromZero) : null;
            }
            if (target == typeof(bool))
            {
                switch (source)
                {
                    case double d:
                        return d != 0;
                    case int i:
                        return i != 0;
                    case string s when bool.TryParse(s, out bool parsed):
                        return parsed;
                    default:
                        return null;
                }
            }
            if (target == typeof(string) && source != null)
            {
                return Convert.ToString(source, invariant);
            }
            return null;
        }
    }
}
