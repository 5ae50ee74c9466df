namespace HIVE.DefaultParameters
{
    // Converts the metre values of the defaults into the model's units
    internal static class HIVE_Units
    {
        // The number of model units in one metre, for the unit name HIVE_ComponentTemplate.GetUnits() returns (null: metres)
        internal static double MetersToModelUnits(string units)
        {
            // Only these three names are converted; any other name, null included, returns 1.0.
            switch (units)
            {
                case "Millimeters":
                    return 1000.0;
                case "Inches":
                    // Inches and feet divide one metre by the exact length of one unit: 1 / 0.0254
                    // is about 39.37.
                    return 1.0 / 0.0254;
                case "Feet":
                    return 1.0 / 0.3048;
                default:
                    return 1.0;
            }
        }
    }
}
