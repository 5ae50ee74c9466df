using Rhino.Geometry;

namespace HIVE.DefaultParameters
{
    // Defaults of a physics simulation
    public class HIVE_Physics_SimulationDefaults
    {
        public double _GridSize; // model units, the cell size of the spatial hash that finds neighbouring agents
        public double _TargetTolerance; // model units, the distance at which an agent has reached a target
        public double _PathOffset; // model units, the clearance of the path network around obstacles
        public int _NewAgentsDelayTime = 5; // iterations between two agents leaving the same gate
        public double _AgeInfluence = 0.5; // 0.0 to 1.0
        public double _MassInfluence = 0.4; // 0.0 to 1.0
        public double _HeightInfluence = 0.2; // 0.0 to 1.0
        public double _TimeMonthInfluence = 0.5; // 0.0 to 1.0
        public double _SociabilityTolerance = 0.25; // the largest sociability difference of two agents that socialize, 0.0 to 1.0
        public double _RandomNoiseInfluence = 0.1; // share of the walking speed added as random noise, 0.0 to 1.0
        public Interval _InteractionTime = new Interval(5, 20); // iterations two agents socialize
        public int _IterationWaitTime = 20; // ms between iterations in step-solver mode

        /// <summary>
        /// Grid size, target tolerance and path offset are lengths given in metres and are scaled;
        /// the rest are counts, weights or milliseconds.
        /// </summary>
        public HIVE_Physics_SimulationDefaults(string units)
        {
            double scale = HIVE_Units.MetersToModelUnits(units);
            // In millimetres the hash cells become 2000 units, and both the tolerance and the
            // offset become 1000 units.
            _GridSize = 2.0 * scale;
            _TargetTolerance = 1.0 * scale;
            _PathOffset = 1.0 * scale;
        }
    }
}
