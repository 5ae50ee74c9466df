namespace HIVE.DefaultParameters
{
    // Defaults of a physics program's attributes (none is read yet)
    public class HIVE_Physics_AttributesDefaults
    {
        /// <summary>
        /// Takes no units because it holds no values.
        /// </summary>
        public HIVE_Physics_AttributesDefaults() { }
    }
}
