using Rhino.Geometry;

namespace HIVE.DefaultParameters
{
    // Defaults of a CA agent type's sociability
    public class HIVE_CA_SociabilityDefaults
    {
        public Interval _AgeDomain = new Interval(16, 75); // years
        /// <summary>
        /// The compile component takes the largest range over all agent types as the reach of
        /// program influence over the ground.
        /// </summary>
        public int _PersonalSpaceRange = 3; // ground cells, the rings of neighbouring cells an agent perceives

        // No value here is a length in model units (the range counts cells), so the model's units change nothing
        public HIVE_CA_SociabilityDefaults(string units) { }
    }
}
