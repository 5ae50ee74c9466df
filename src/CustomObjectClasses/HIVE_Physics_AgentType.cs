/*
 * Describes one kind of agent: its name, sociability range, count, journey length, candidate gates
 * and targets, and default behaviour and sociability settings. The agent instance constructor
 * picks a random gate, shuffles a copy of the targets and draws attributes from the default
 * domains.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;

using HIVE.DefaultParameters;


namespace HIVE.CustomObjectClasses
{
    public class HIVE_Physics_AgentType
    {
        public string _Name;
        public Interval _Sociability;
        public int _Count;
        public int _JourneyLength;
        public List<HIVE_Physics_Program> _Gates;
        public List<HIVE_Physics_Program> _Targets;
        public HIVE_Physics_BehaviorDefaults _BehaviorDefaults;
        public HIVE_Physics_SociabilityDefaults _SociabilityDefaults;

        public HIVE_Physics_AgentType() { }

        /// <summary>
        /// The lists and defaults are stored by reference, so later changes to them by the caller
        /// show up in this type.
        /// </summary>
        public HIVE_Physics_AgentType(string name, Interval sociability, int count, int journeyLength, List<HIVE_Physics_Program> gates, List<HIVE_Physics_Program> targets, HIVE_Physics_BehaviorDefaults behaviorDefaults, HIVE_Physics_SociabilityDefaults sociabilityDefaults)
        {
            _Name = name;
            _Sociability = sociability;
            _Count = count;
            _JourneyLength = journeyLength;
            _Gates = gates;
            _Targets = targets;
            _BehaviorDefaults = behaviorDefaults;
            _SociabilityDefaults = sociabilityDefaults;
        }
        public override string ToString()
        {
            return "H.I.V.E. Physics Agent Type";
        }

    }
}
