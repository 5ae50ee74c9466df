using Rhino.Geometry;

namespace HIVE.DefaultParameters
{
    // Defaults of a network agent type's bodily behavior
    public class HIVE_Network_BehaviorDefaults
    {
        public Interval _BaseVelocityDomain; // model units per iteration (walking speed, one iteration is about a second)

        public HIVE_Network_BehaviorDefaults(string units)
        {
            double scale = HIVE_Units.MetersToModelUnits(units);
            // In feet the domain becomes about 3.28 to 4.59 units per iteration.
            _BaseVelocityDomain = new Interval(1.0 * scale, 1.4 * scale);
        }
    }
}
