namespace HIVE.DefaultParameters
{
    // Defaults of a network environment's milieu
    public class HIVE_Network_MilieuDefaults
    {
        public int _Month = 6; // 1 (January) to 12 (December)
        public double _TimeOfDay = 17.0; // hour of the day, 0 to 24

        /// <summary>
        /// Takes no units because neither value is a length.
        /// </summary>
        public HIVE_Network_MilieuDefaults() { }
    }
}
