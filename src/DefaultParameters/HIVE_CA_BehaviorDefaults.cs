using Rhino.Geometry;

namespace HIVE.DefaultParameters
{
    // Defaults of a CA agent type's bodily behavior (an agent moves one ground cell per iteration)
    public class HIVE_CA_BehaviorDefaults
    {
        /// <summary>
        /// Public and reassignable after construction. The constructor leaves both ranges at these
        /// values whatever units it is given.
        /// </summary>
        public Interval _MassDomain = new Interval(50, 100); // kg
        public Interval _HeightDomain = new Interval(150, 195); // cm

        // No value here is a length, so the model's units change nothing
        public HIVE_CA_BehaviorDefaults(string units) { }
    }
}
