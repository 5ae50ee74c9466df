/*
 * Collects run-wide results as the simulation advances: the list of released agents, the latest
 * iteration number, the peak number of agents active at once, and the social interaction count
 * that the simulation's socialization step increments.
 */
using System.Collections.Generic;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using HIVE.Utilities;

namespace HIVE.CustomObjectClasses
{
    /// <summary>
    /// The Class of the HIVE_Physics_SimulationData
    /// </summary>
    public class HIVE_Physics_SimulationData
    {
        public List<HIVE_Physics_AgentInstance> _SimulationAgentInstances;
        public int _TotalIterations = 0;
        public int _MaxActiveAgents = 0;
        public int _TotalSocialInteractions = 0;
        internal double _AverageSocialInteractions = 0;
        internal double _AverageVelocity = 0;
        internal double _MaxVelocity = 0;
        internal double _MinVelocity = 0;

        public HIVE_Physics_SimulationData() { }

        internal void StoreData(List<HIVE_Physics_AgentInstance> simulationAgentInstances, List<HIVE_Physics_AgentInstance> activeAgentInstances, int iteration)
        {
            // Keeps a reference to the caller's list, not a copy, so later additions to that list
            // show up here.
            _SimulationAgentInstances = simulationAgentInstances;
            _TotalIterations = iteration;
            // The peak only grows: active counts of 4, 9 and 6 leave it at 9.
            if (activeAgentInstances.Count > _MaxActiveAgents)
            {
                _MaxActiveAgents = activeAgentInstances.Count;
            }
        }

        public override string ToString() => "H.I.V.E. Physics Simulation Data";
    }
}
