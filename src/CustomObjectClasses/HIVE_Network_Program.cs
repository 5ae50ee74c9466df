/*
 * Represents a place in the network, either a gate where agents enter or a target they visit. It
 * holds a location, sociability values and attribute defaults whose dwell time sets how long
 * agents stay there.
 */
using HIVE.DefaultParameters;

using Rhino.Geometry;

namespace HIVE.CustomObjectClasses
{
    public class HIVE_Network_Program
    {
        public string _Name;
        public Interval _SociabilityDomain;
        public double _Sociability;
        public Point3d _Location;
        public bool _Gate;
        public bool _Target;

        public HIVE_Network_AttributesDefaults _AttributesDefaults;

        // Constructors ~*~*~*~*~*~*~*~*~*~*~*~*~*~
        public HIVE_Network_Program()
        {
        }

        /// <summary>
        /// Copies field by field with plain assignment, so a reference-type _AttributesDefaults is
        /// shared with the source.
        /// </summary>
        public HIVE_Network_Program(HIVE_Network_Program program)
        {
            this._Name = program._Name;
            this._SociabilityDomain = program._SociabilityDomain;
            this._Sociability = program._Sociability;
            this._Location = program._Location;
            this._Gate = program._Gate;
            this._Target = program._Target;
            this._AttributesDefaults = program._AttributesDefaults;
        }

        /// <summary>
        /// The interval goes to _SociabilityDomain; _Sociability is not set here and stays 0 until
        /// assigned.
        /// </summary>
        public HIVE_Network_Program(string name, Interval sociability, Point3d location, bool gate, bool target, HIVE_Network_AttributesDefaults attributesDefaults)
        {
            this._Name = name;
            this._SociabilityDomain = sociability;
            this._Location = location;
            this._Gate = gate;
            this._Target = target;
            this._AttributesDefaults = attributesDefaults;
        }
        // ~*~*~*~*~*~*~*~*~*~*~*~*~*~*~*~*~*~*~*~*~*~*~*~*~*~*

        // Override
        public override string ToString()
        {
            return "H.I.V.E. Network Program";
        }
    }
}
