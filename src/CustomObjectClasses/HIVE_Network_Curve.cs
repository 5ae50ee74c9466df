/*
 * Pairs a network curve piece with the number of agents counted on it and the display color chosen
 * from that count; the simulation accumulates the count and recolors.
 */
using Color = System.Drawing.Color;

using Rhino.Geometry;


using HIVE.CustomObjectClasses;

using Grasshopper;

using GraphEdge = System.Tuple<Rhino.Geometry.Point3d, Rhino.Geometry.Point3d>;

using static HIVE.Utilities.Algorithms;

using static HIVE.CustomObjectClasses.HIVE_PathNetwork;

using sColor = System.Drawing.Color;

namespace HIVE.CustomObjectClasses
{
    public class HIVE_Network_Curve
    {
        internal Curve _Curve;
        internal int _AgentCount;
        internal Color _Color;

        public HIVE_Network_Curve(Curve curve, int agentCount, Color color)
        {
            _Curve = curve;
            _AgentCount = agentCount;
            _Color = color;
        }
    }
}
