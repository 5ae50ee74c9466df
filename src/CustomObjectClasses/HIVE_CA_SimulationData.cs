/*
 * Collects run-level results for a simulation. Each StoreData call replaces the stored agent list,
 * cell list and iteration count, and raises _MaxActiveAgents when the active list is larger, so
 * the object describes the latest call plus the peak.
 */
using System.Collections.Generic;

namespace HIVE.CustomObjectClasses
{
    public class HIVE_CA_SimulationData
    {
        //empty constructor
        public HIVE_CA_SimulationData() { }


        #region properties
        public List<HIVE_CA_AgentInstance> _SimulationAgentInstances;
        public List<GroundCellClass> _GroundCells;

        public int _TotalIterations = 0;
        public int _MaxActiveAgents = 0;
        public int _TotalSocialInteractions = 0;
        internal double _AverageSocialInteractions = 0;
        internal double _AverageVelocity = 0;
        internal double _MaxVelocity = 0;
        internal double _MinVelocity = 0;
        #endregion

        #region methods
        internal void StoreData(List<HIVE_CA_AgentInstance> simulationAgentInstances, List<HIVE_CA_AgentInstance> activeAgentInstances, List<GroundCellClass> groundCells, int iteration)
        {
            // The lists are kept by reference, so later changes the caller makes to them show up
            // here.
            _SimulationAgentInstances = simulationAgentInstances;
            _TotalIterations = iteration;
            _GroundCells = groundCells;
            if (activeAgentInstances.Count > _MaxActiveAgents)
                _MaxActiveAgents = activeAgentInstances.Count;
        }

        public override string ToString()
        {
            return "H.I.V.E. CA Simulation Data";
        }
        #endregion


    }
}
