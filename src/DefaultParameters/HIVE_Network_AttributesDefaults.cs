using Rhino.Geometry;

namespace HIVE.DefaultParameters
{
    // Defaults of a network program's attributes
    public class HIVE_Network_AttributesDefaults
    {
        public Interval _DwellTime = new Interval(10, 30); // iterations an agent stays at this program when it reaches it

        /// <summary>
        /// Takes no units because no value here is a length.
        /// </summary>
        public HIVE_Network_AttributesDefaults() { }
    }
}
