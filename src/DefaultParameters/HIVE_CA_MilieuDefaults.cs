using Rhino.Geometry;

namespace HIVE.DefaultParameters
{
    // Defaults of a CA environment's milieu
    public class HIVE_CA_MilieuDefaults
    {
        public int _Month = 6; // 1 (January) to 12 (December)
        public double _TimeOfDay = 17.0; // hour of the day, 0 to 24
        public Interval _NoiseDomain = new Interval(0.0, 0.2); // 0.0 (quiet) to 1.0 (loud)
        public double _GridSize; // model units, the edge length of a ground cell (the ground is remeshed to it)
        public int _GridCellCapacity = 2; // agents a ground cell holds at once

        public HIVE_CA_MilieuDefaults(string units)
        {
            // The one-metre cell edge is scaled into model units, so in millimetres a ground cell
            // is 1000 units wide.
            _GridSize = 1.0 * HIVE_Units.MetersToModelUnits(units);
        }
    }
}
