using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace HIVE.Utilities
{
    /// <summary>
    /// Provides conversion methods for Grasshopper data types. Includes conversions between double, int, Grasshopper Number, Grasshopper Interval, and Rhino Geometry Interval.
    /// </summary>
    internal class ConversionsClass
    {
        /// <summary>
        /// Converts a Grasshopper Number to a double.
        /// </summary>
        /// <param name="num">The Grasshopper Number to convert.</param>
        /// <returns>A double representing the value of the Grasshopper Number.</returns>
        internal static double ConvertGHNumbertoDouble(GH_Number num)
        {
            // A null num throws here, as it does in every method of this class.
            return num.Value;
        }

        /// <summary>
        /// Converts a Grasshopper Number to an int.
        /// </summary>
        /// <param name="num">The Grasshopper Number to convert.</param>
        /// <returns>An int representing the value of the Grasshopper Number.</returns>
        internal static int ConvertGHNumbertoInt(GH_Number num)
        {
            // The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2. NaN, or a value
            // outside the int range, gives an unspecified result rather than an exception.
            return (int)num.Value;
        }

        /// <summary>
        /// Converts a Grasshopper Integer to an int.
        /// </summary>
        /// <param name="integer">The Grasshopper Integer to convert.</param>
        /// <returns>An int representing the value of the Grasshopper Integer.</returns>
        internal static int ConvertGHInttoInt(GH_Integer integer)
        {
            return integer.Value;
        }

        /// <summary>
        /// Converts a Grasshopper Interval to a Rhino Geometry Interval.
        /// </summary>
        /// <param name="ghInterval">The Grasshopper Interval to convert.</param>
        /// <returns>A Rhino Geometry Interval representing the value of the Grasshopper Interval.</returns>
        internal static Interval ConvertGHIntervaltoInterval(GH_Interval ghInterval)
        {
            // Interval is a struct, so the caller gets a copy of the value.
            return ghInterval.Value;
        }
    }
}
