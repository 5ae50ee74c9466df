namespace HIVE.DefaultParameters
{
    // Defaults of a CA program's attributes (none is read yet)
    public class HIVE_CA_AttributesDefaults
    {
        /// <summary>
        /// Nothing to set. The constructor only creates an instance.
        /// </summary>
        public HIVE_CA_AttributesDefaults() { }
    }
}
