/*
 * Holds the summary of a network simulation run. Each StoreData call replaces the stored agent
 * list and the iteration count, and keeps the highest active-agent count seen across all calls so
 * far.
 */
using HIVE.DefaultParameters;
using System.Collections.Concurrent;
using System.Collections.Generic;

using System.Security.Policy;
using System.Runtime.CompilerServices;

namespace HIVE.CustomObjectClasses
{
    public class HIVE_Network_SimulationData
    {
        public List<HIVE_Network_AgentInstance> _SimulationAgentInstances;
        public int _TotalIterations = 0;
        public int _TotalSocialInteractions = 0;
        public double _AverageSocialInteractions = 0;
        internal int _MaxActiveAgents = 0;

        public HIVE_Network_SimulationData() { }


        internal void StoreData(List<HIVE_Network_AgentInstance> simulationAgentInstances, List<HIVE_Network_AgentInstance> activeAgentInstances, int iteration)
        {
            _SimulationAgentInstances = simulationAgentInstances;
            _TotalIterations = iteration;
            // Running maximum: with active counts of 5, 9 and 7 over three calls, _MaxActiveAgents
            // ends at 9.
            if (activeAgentInstances.Count > _MaxActiveAgents)
            {
                _MaxActiveAgents = activeAgentInstances.Count;
            }
        }

        public override string ToString()
        {
            return "H.I.V.E. Network Simulation Data";
        }

    }
}
