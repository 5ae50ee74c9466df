using Rhino.Geometry;

namespace HIVE.DefaultParameters
{
    // Defaults of a physics agent type's bodily behavior
    public class HIVE_Physics_BehaviorDefaults
    {
        public Interval _MassDomain; // kg
        public Interval _HeightDomain; // cm
        public Interval _BaseVelocityDomain; // model units per iteration (walking speed, one iteration is about a second)
        public Interval _FitnessDomain; // 0.0 (unfit) to 1.0 (fit)

        public HIVE_Physics_BehaviorDefaults(string units)
        {
            // Mass, height and fitness keep fixed physical units; only the velocity domain is a
            // length, so only it is scaled.
            double scale = HIVE_Units.MetersToModelUnits(units);
            _MassDomain = new Interval(50, 100);
            _HeightDomain = new Interval(150, 195);
            _BaseVelocityDomain = new Interval(1.0 * scale, 1.4 * scale);
            _FitnessDomain = new Interval(0.5, 1.0);
        }
    }
}
