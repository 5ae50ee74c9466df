using Rhino.Geometry;

namespace HIVE.DefaultParameters
{
    // Defaults of a physics agent type's sociability
    public class HIVE_Physics_SociabilityDefaults
    {
        public Interval _AgeDomain; // years
        public Interval _PersonalSpaceDomain; // model units, the radius within which an agent notices others

        public HIVE_Physics_SociabilityDefaults(string units)
        {
            double scale = HIVE_Units.MetersToModelUnits(units);
            _AgeDomain = new Interval(16, 75);
            // These are the same metres as the network defaults: in feet, 0.5 to 1.2 m becomes
            // about 1.64 to 3.94 units.
            _PersonalSpaceDomain = new Interval(0.5 * scale, 1.2 * scale);
        }
    }
}
