using System;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace HIVE.CustomObjectClasses
{
    /// <summary>
    /// The Class of the HIVE_Physics_Program
    /// </summary>
    public class HIVE_Physics_Program
    {
        /// <summary>
        /// String Identifier of the type of program present at the location a program agent will be generated.
        /// This is stored and output of the HIVE.
        /// </summary>
        public string _Name;

        /// <summary>
        /// Domain of Sociablity values which allows pedestrians to activate routines that are determined by this program. 
        /// </summary>
        public Interval _SociabilityDomain;

        /// <summary>
        /// Sociablity value that determines if a pedestrian will engage in routines determined by this program.
        /// </summary>
        public double _Sociability;

        /// <summary>
        /// The constant location value of the program.
        /// </summary>
        public Point3d _Location;

        /// <summary>
        /// Acts as a static gate propterty of a program.
        /// </summary>
        internal bool _Gate;

        /// <summary>
        /// Acts as a static target property.
        /// </summary>
        internal bool _Target;

        /// <summary>
        /// The attributes defaults. 
        /// </summary>
        public HIVE.DefaultParameters.HIVE_Physics_AttributesDefaults _AttributesDefaults;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public HIVE_Physics_Program() { }

        /// <summary>
        /// Custom Constructor 1
        /// </summary>
        public HIVE_Physics_Program(string name, Interval sociability, Point3d location, bool gate, bool target, DefaultParameters.HIVE_Physics_AttributesDefaults attributesDefaults)
        {
            // This constructor leaves _Sociability at its default of 0; only the domain is taken
            // from the arguments. The parameterless constructor leaves every field at its default,
            // so _Name and _AttributesDefaults stay null.
            _Name = name;
            _SociabilityDomain = sociability;
            _Location = location;
            _Gate = gate;
            _Target = target;
            _AttributesDefaults = attributesDefaults;
        }

        /// <summary>
        /// Returns a fixed label that does not depend on any field, so every program instance
        /// prints the same text.
        /// </summary>
        public override string ToString() => "H.I.V.E. Physics Program";
    }
}
