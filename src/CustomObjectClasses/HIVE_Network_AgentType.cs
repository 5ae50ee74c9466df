/*
 * Holds the settings shared by every agent of one type: the gates and targets it may use, journey
 * length, count and sociability range, plus the default sets from which agent instances sample
 * age, velocity and personal space.
 */
using System.Collections.Generic;

using HIVE.DefaultParameters;

using Rhino.Geometry;

namespace HIVE.CustomObjectClasses
{
    public class HIVE_Network_AgentType
    {
        // Agent Type properties
        public string _Name;
        public Interval _Sociability;
        public int _Count;
        public int _JourneyLength;

        public List<HIVE_Network_Program> _Gates;
        public List<HIVE_Network_Program> _Targets;

        public HIVE_Network_BehaviorDefaults _BehaviorDefaults;
        public HIVE_Network_SociabilityDefaults _SociabilityDefaults;

        // Constructors
        public HIVE_Network_AgentType()
        {
        }

        /// <summary>
        /// Lists and default objects are stored as given, not copied; agent instances copy _Targets
        /// before shuffling it.
        /// </summary>
        public HIVE_Network_AgentType(
            string name,
            Interval sociability,
            int count,
            int journeyLength,
            List<HIVE_Network_Program> gates,
            List<HIVE_Network_Program> targets,
            HIVE_Network_BehaviorDefaults behaviorDefaults,
            HIVE_Network_SociabilityDefaults sociabilityDefaults)
        {
            this._Name = name;
            this._Sociability = sociability;
            this._Count = count;
            this._JourneyLength = journeyLength;
            this._Gates = gates;
            this._Targets = targets;
            this._BehaviorDefaults = behaviorDefaults;
            this._SociabilityDefaults = sociabilityDefaults;
        }

        // Override
        public override string ToString()
        {
            return "H.I.V.E. Network Agent Type";
        }
    }
}
