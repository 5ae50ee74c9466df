using Rhino.Geometry;

namespace HIVE.DefaultParameters
{
    // Defaults of a CA simulation
    public class HIVE_CA_SimulationDefaults
    {
        /// <summary>
        /// The compile component rejects a delay of zero or less, and rejects any value below that
        /// falls outside its stated range.
        /// </summary>
        public int _NewAgentsDelayTime = 5; // iterations between two agents leaving the same gate
        public double _AgeInfluence = 0.5; // 0.0 to 1.0
        public double _MassInfluence = 0.4; // 0.0 to 1.0
        public double _HeightInfluence = 0.2; // 0.0 to 1.0
        public double _RandomNoiseInfluence = 0.1; // 0.0 to 1.0
        public double _SociabilityTolerance = 0.25; // the largest sociability difference of two agents that socialize, 0.0 to 1.0
        public double _DestinationInfluence = 1.0; // weight of the pull towards the target, 0.0 or more
        public double _MovementHistoryInfluence = 0.5; // weight against revisiting recent cells, 0.0 to 1.0
        /// <summary>
        /// The compile component rejects only negative ends; the interval counts iterations and is
        /// not unit-scaled.
        /// </summary>
        public Interval _InteractionTime = new Interval(5, 20); // iterations two agents socialize
        public int _IterationWaitTime = 20; // ms between iterations in step-solver mode

        // No value here is a length, so the model's units change nothing
        public HIVE_CA_SimulationDefaults(string units) { }
    }
}
