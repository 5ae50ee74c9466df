/*
 * A single square cell of the environment's spatial grid. It holds its corner location and the
 * agents currently assigned to it, which UpdateSpatialGrid adds and removes. It can also map an
 * integer onto a colour from a list using equal-width bands.
 */
using Rhino.Geometry;
using Grasshopper.Kernel;
using System.Linq;
using System.Collections.Generic;
using System;
using System.Drawing;
using HIVE.Utilities;
using System.Drawing.Drawing2D;

namespace HIVE.CustomObjectClasses
{
    /// <summary>
    /// The Class of the GridCellClass
    /// </summary>
    public class GridCellClass
    {
        public Point3d _Location;
        /// <summary>
        /// Agents are added and removed by reference as they change cells.
        /// </summary>
        public List<HIVE_Physics_AgentInstance> _Agents = new List<HIVE_Physics_AgentInstance>();

        /// <summary>
        /// Default Constructor
        /// </summary>
        public GridCellClass() { }

        /// <summary>
        /// Custom Constructor 1
        /// </summary>
        public GridCellClass(Point3d gridLocation)
        {
            _Location = gridLocation;
        }

        internal void StoreData(int value, List<Color> colors, int minValue, int maxValue)
        {
            Color cellColor = GetColorDiscrete(value, minValue, maxValue, colors);
        }

        /// <summary>
        /// Example: a range of 0 to 10 with 5 colours gives bands 2 wide. Value 7 picks index 3,
        /// and value 10 would give 5 but is capped to the last colour, 4.
        /// </summary>
        private Color GetColorDiscrete(int value, int minVal, int maxVal, List<Color> colors)
        {
            int totalColors = colors.Count;
            double stepsize = (double)(maxVal - minVal) / totalColors;

            int index = (int)Math.Min((value - minVal) / stepsize, totalColors - 1);
            return colors[index];
        }

        public override string ToString() => "H.I.V.E. Physics Grid Cell";
    }
}
