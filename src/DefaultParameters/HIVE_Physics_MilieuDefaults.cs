using Rhino.Geometry;

namespace HIVE.DefaultParameters
{
    // Defaults of a physics environment's milieu
    public class HIVE_Physics_MilieuDefaults
    {
        /// <summary>
        /// These are the same month and hour as the CA and network milieu defaults, so all three
        /// simulation kinds start from one season and time.
        /// </summary>
        public int _Month = 6; // 1 (January) to 12 (December)
        public double _TimeOfDay = 17.0; // hour of the day, 0 to 24
        public Interval _NoiseDomain = new Interval(0.0, 0.2); // 0.0 (quiet) to 1.0 (loud)

        // No value here is a length, so the model's units change nothing
        public HIVE_Physics_MilieuDefaults(string units) { }
    }
}
