using System.Collections.Generic;

using HIVE.DefaultParameters;

using Rhino.Geometry;

namespace HIVE.CustomObjectClasses
{
    /// <summary>
    /// The HIVE_CA_AgentType class creates an object that defines a type of agent of a CA simulation, from which the agent instances are compiled
    /// </summary>
    public class HIVE_CA_AgentType
    {
        #region properties
        public string _Name;
        /// <summary>
        /// Each instance samples its sociability from this interval.
        /// </summary>
        public Interval _Sociability;
        public int _Count;
        /// <summary>
        /// Upper bound on targets per instance; an instance gets fewer when its gate is among the
        /// targets or too few programs remain.
        /// </summary>
        public int _JourneyLength;
        /// <summary>
        /// One gate is picked at random per instance, so the list must not be empty.
        /// </summary>
        public List<HIVE_CA_Program> _Gates;
        public List<HIVE_CA_Program> _Targets;
        public HIVE_CA_BehaviorDefaults _BehaviorDefaults;
        /// <summary>
        /// Supplies the age domain and the personal space range used as each instance's proximity
        /// range.
        /// </summary>
        public HIVE_CA_SociabilityDefaults _SociabilityDefaults;
        #endregion

        /// <summary>
        /// Default constructor for HIVE_CA_AgentType.
        /// </summary>
        public HIVE_CA_AgentType() { }

        /// <summary>
        /// Initializes a new instance of the HIVE_CA_AgentType class.
        /// </summary>
        /// <param name="name">The name of the agent type.</param>
        /// <param name="sociability">The sociability range of the agent type.</param>
        /// <param name="count">The number of agent instances of this type.</param>
        /// <param name="journeyLength">The number of targets in the journey of each agent instance.</param>
        /// <param name="gates">The programs the agent instances may start from.</param>
        /// <param name="targets">The programs the agent instances may travel to.</param>
        /// <param name="behaviorDefaults">The behavior defaults of the agent type.</param>
        /// <param name="sociabilityDefaults">The sociability defaults of the agent type.</param>
        public HIVE_CA_AgentType(string name, Interval sociability, int count, int journeyLength, List<HIVE_CA_Program> gates, List<HIVE_CA_Program> targets, HIVE_CA_BehaviorDefaults behaviorDefaults, HIVE_CA_SociabilityDefaults sociabilityDefaults)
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
            return "H.I.V.E. CA Agent Type";
        }
    }
}
