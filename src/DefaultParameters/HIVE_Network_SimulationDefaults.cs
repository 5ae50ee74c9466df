using Rhino.Geometry;

namespace HIVE.DefaultParameters
{
    // Defaults of a network simulation
    public class HIVE_Network_SimulationDefaults
    {
        public int _NewAgentsDelayTime = 5; // iterations between two agents leaving the same gate
        public double _AgeInfluence = 0.5; // 0.0 to 1.0
        public double _ProgramSociabilityInfluence = 0.5; // 0.0 to 1.0
        public double _ProgramSociabilityRadius; // model units, the reach of a program's sociability over the network
        public double _SociabilityTolerance = 0.25; // the largest sociability difference of two agents that socialize, 0.0 to 1.0
        public double _TimeMonthInfluence = 0.5; // 0.0 to 1.0
        public Interval _InteractionTime = new Interval(5, 20); // iterations two agents socialize
        public Interval _Display_MinMaxRange = new Interval(0, 100); // agent counts of a network segment mapped to the first and last display colour
        public double _Display_CurveDiscretization; // model units, the length of the network segments coloured by traffic
        public int _IterationWaitTime = 20; // ms between iterations in step-solver mode

        /// <summary>
        /// Only the sociability radius and the curve discretization are lengths, so only these two
        /// values are scaled.
        /// </summary>
        public HIVE_Network_SimulationDefaults(string units)
        {
            double scale = HIVE_Units.MetersToModelUnits(units);
            // In millimetres the 20 m radius becomes 20000 units and the 2 m segments become 2000
            // units.
            _ProgramSociabilityRadius = 20.0 * scale;
            _Display_CurveDiscretization = 2.0 * scale;
        }
    }
}
