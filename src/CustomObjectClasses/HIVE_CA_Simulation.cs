/*
 * Holds the state of one simulation run and the per-iteration steps that advance it: releasing
 * agents from gate cells, moving them between ground cells, counting down or attempting
 * socialization, dropping reached local targets and retiring agents at their final target. Agent
 * membership is kept both in the caller's active list and in each ground cell's _Agents list, and
 * these methods add and remove agents in both so cell occupancy follows agent positions. Duplicate
 * builds separate copies of the agents, cells and ground mesh so a run can change them without
 * touching this instance's collections.
 */
using HIVE.DefaultParameters;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace HIVE.CustomObjectClasses
{
	public class HIVE_CA_Simulation
	{

		/// <summary>
		/// Default constructor for HIVE_CA_Simulation.
		/// </summary>
		public HIVE_CA_Simulation() { }

        /// <summary>
        /// Constructor to initialize HIVE_CA_Simulation with ground dictionary, agent instances, environment, programs, seed, and simulation defaults.
        /// </summary>
        /// <param name="groundDictionary">Dictionary representing the ground cells.</param>
        /// <param name="agentInstances">Dictionary representing agent instances.</param>
        /// <param name="environment">CA environment object.</param>
        /// <param name="programs">List of CA programs.</param>
        /// <param name="seed">Random seed for the simulation.</param>
        /// <param name="defaults">Simulation defaults.</param>
        public HIVE_CA_Simulation(Dictionary<int, GroundCellClass> groundDictionary, Dictionary<int, List<HIVE_CA_AgentInstance>> agentInstances, HIVE_CA_Environment environment, List<HIVE_CA_Program> programs, int seed, HIVE_CA_SimulationDefaults defaults)
        {
            // _Instantiated marks an object built through this constructor; the parameterless
            // constructor leaves it false.
            _Instantiated = true;
            _GroundDictionary = groundDictionary;
            _AgentInstances = agentInstances;
            _Environment = environment;
            _Programs = programs;
            _Seed = seed;
            _SimulationDefaults = defaults;
        }

        #region properties
        public Dictionary<int, GroundCellClass> _GroundDictionary;
        public Dictionary<int, List<HIVE_CA_AgentInstance>> _AgentInstances;
        public HIVE_CA_Environment _Environment;
        public List<HIVE_CA_Program> _Programs;
        public HIVE_CA_SimulationDefaults _SimulationDefaults;
        public int _Seed;
        internal bool _Instantiated = false;
        #endregion

        #region methods

        internal void CheckForTermination(List<HIVE_CA_AgentInstance> activeAgentInstances, Dictionary<int, GroundCellClass> groundDictionary, out List<HIVE_CA_AgentInstance> updatedActiveAgents, out List<HIVE_CA_AgentInstance> updatedInactiveAgents)
        {
            var active = new List<HIVE_CA_AgentInstance>();
            var inactive = new List<HIVE_CA_AgentInstance>();
            for (int i = 0; i < activeAgentInstances.Count; i++)
            {
                HIVE_CA_AgentInstance instance = activeAgentInstances[i];

                // An agent finishes only when its single remaining target is the cell it stands
                // on; agents with more targets left, or not yet at the last one, stay active and
                // gain one unit of active time.
                if (instance._Targets.Count == 1 && instance._CurrentLocation == instance._Targets[0])
                {
                    //agent has reached its final destination
                    inactive.Add(instance);
                    // Taking the finished agent out of its cell's occupants stops it from being
                    // counted by later socialization checks and cell visit tallies.
                    groundDictionary[instance._CurrentLocation]._Agents.Remove(instance);
                }
                else
                {
                    active.Add(instance);
                    instance._ActiveTime += 1;
                }
            }
            updatedActiveAgents = active;
            updatedInactiveAgents = inactive;
        }

		internal void CheckForSocialization(List<HIVE_CA_AgentInstance> activeAgentInstances, Dictionary<int, GroundCellClass> groundDictionary, int iteration, HIVE_CA_SimulationData simulationData)
		{
			for (int i = 0; i < activeAgentInstances.Count; i++)
			{
				var instance = activeAgentInstances[i];
				// Only moving agents can start an interaction, and Socialize receives the full
				// occupant list of the current cell.
				if (instance._Status == "MOVING")
				{
					var agentsInGroundCell = groundDictionary[instance._CurrentLocation]._Agents;
					if (agentsInGroundCell.Count > 1) //socialize if there are at least 2 agents in the groundcell (including the agent itself)
					{
						if (instance.Socialize(agentsInGroundCell, _Environment, _SimulationDefaults)) //socialization is a stochastic process depending on the parameters of each agent
							simulationData._TotalSocialInteractions++; // socialization was successful
					}
				}
				else //agent is interacting
				{
					//check if the agent can move again
					if (instance._InteractionCounter == 0)
					{
						// An interacting agent counts down one per call and gains one socializing
						// step each time: a counter of 2 gives two interacting calls (2 to 1, 1 to
						// 0), and the third call switches it back to MOVING without attempting
						// socialization in that call.
						instance._Status = "MOVING";
					}
					else
					{
						instance._InteractionCounter--;
						instance._TimeSocializing += 1;
					}
				}
			}
		}

		/// <summary>
		/// Each parallel iteration reads and changes only its own agent's target list. Every agent
		/// needs at least one target here. A reached final target is removed as well, so
		/// CheckForTermination, which looks for a single target equal to the current cell, has to
		/// see the agent before this runs.
		/// </summary>
		internal void CheckForLocalDestination(List<HIVE_CA_AgentInstance> activeAgentInstances)
        {
            //if the instance has reached its local destination, remove the target from its list
            Parallel.For(0, activeAgentInstances.Count, i =>
            {
                HIVE_CA_AgentInstance instance = activeAgentInstances[i];
                if (instance._CurrentLocation == instance._Targets[0])
                {
                    instance._Targets.RemoveAt(0);
                }
            });
        }

        internal void MoveActiveAgentInstances(List<HIVE_CA_AgentInstance> activeAgentInstances, Dictionary<int, GroundCellClass> groundDictionary, Mesh environmentGroundMesh, List<Color> colors, int minValue, int maxValue)
        {
            for (int i = 0; i < activeAgentInstances.Count; i++)
            {
                HIVE_CA_AgentInstance instance = activeAgentInstances[i];
                // The cell is captured before moving so data storage, removal and the location
                // history all refer to where the agent stood during this iteration.
                int currentLocation = instance._CurrentLocation;

                //store general data for each instance       
                instance.StoreData(groundDictionary[currentLocation]._Location);
                // Runs once per agent on the cell, each time adding the occupant count at that
                // moment; with two agents on a cell and the first moving off, the cell gains 2 and
                // then 1 in the same pass.
                groundDictionary[currentLocation].StoreData(environmentGroundMesh, colors, minValue, maxValue);

                // Move the instance if it is not interacting
                if (instance._Status == "MOVING")
                {
                    // Move runs while the agent is still listed in its current cell, so its choice
                    // sees that occupancy; the agent is taken out only afterwards.
                    int newLocation = instance.Move(groundDictionary, _SimulationDefaults);
                    groundDictionary[currentLocation]._Agents.Remove(instance);
                    instance._PreviousLocations.Add(currentLocation);
                    // Keeps a sliding window of the five most recent cells, dropping the oldest
                    // first.
                    if (instance._PreviousLocations.Count > 5)
                        instance._PreviousLocations.RemoveAt(0);

                    //update current location
                    groundDictionary[newLocation]._Agents.Add(instance);
                    instance._CurrentLocation = newLocation;
                }

            }

        }

        internal void ActivateNewAgentInstance(Dictionary<int, List<HIVE_CA_AgentInstance>> allAgentInstances, List<HIVE_CA_AgentInstance> activeAgentInstances, List<HIVE_CA_AgentInstance> simulationAgentInstances, Dictionary<int, GroundCellClass> groundDictionary, int iteration, out bool agentsLeft)
        {
            //add a new agent instance per start location based on the new agent delay time
            agentsLeft = false;
            foreach (var gateCell in allAgentInstances.Keys)
            {
                // Each gate releases its agents in list order, one every _NewAgentsDelayTime
                // iterations, using integer division. With delay 3 and two agents, iteration 0
                // releases index 0, iteration 3 releases index 1, and from iteration 6 the gate is
                // exhausted. agentsLeft stays true during iterations 4 and 5, even though nothing
                // is released then.
                if (iteration / _SimulationDefaults._NewAgentsDelayTime < allAgentInstances[gateCell].Count)
                {
                    agentsLeft = true;
                    if (iteration % _SimulationDefaults._NewAgentsDelayTime == 0)
                    {
                        var newActiveInstance = allAgentInstances[gateCell][iteration / _SimulationDefaults._NewAgentsDelayTime];
                        newActiveInstance._StartIteration = iteration; // add current iteration to the instance
                        activeAgentInstances.Add(newActiveInstance);
                        // The agent joins both the active list, which later steps shrink, and the
                        // run's full record, which keeps every released agent.
                        simulationAgentInstances.Add(newActiveInstance);

                        // Listing it among the gate cell's occupants makes it visible to
                        // socialization and visit counts from its first iteration.
                        groundDictionary[gateCell]._Agents.Add(newActiveInstance);
                    }
                }
            }
        }

        /// <summary>
        /// Copied cells start with an empty occupant list and zero visits, because those fields are
        /// not set below. Each agent's Random is rebuilt from its seed, so the copy replays the
        /// same random sequence from the start. Agent fields not listed in the initializer are not
        /// carried over.
        /// </summary>
        internal HIVE_CA_Simulation Duplicate()
        {

            //populate list of agent instances
            var allAgentInstances = new Dictionary<int, List<HIVE_CA_AgentInstance>>();
            foreach (var gateCell in _AgentInstances.Keys)
            {
                var tempList = new List<HIVE_CA_AgentInstance>();
                for (int i = 0; i < _AgentInstances[gateCell].Count; i++)
                {
                    var instance = _AgentInstances[gateCell][i];
                    HIVE_CA_AgentInstance copy = new HIVE_CA_AgentInstance()
                    {
                        _AgentType = instance._AgentType,
                        _ID = instance._ID,
                        _Guid = instance._Guid,
                        _AgentSeed = instance._AgentSeed,
                        _AgentRandom = new Random(instance._AgentSeed),
                        _Gate = instance._Gate,
                        _Targets = new List<int>(instance._Targets),
                        _Age = instance._Age,
                        _Sociability = instance._Sociability,
                        _Mass = instance._Mass,
                        _Height = instance._Height,
                        _ProximityRange = instance._ProximityRange,
                        _CurrentLocation = instance._CurrentLocation,
                        _PreviousLocations = new List<int>(instance._PreviousLocations),
                        _Status = instance._Status
                    };

                    tempList.Add(copy);
                }
                allAgentInstances.Add(gateCell, tempList);
            }

            //populate dictionary of ground cells
            var groundDictionary = new Dictionary<int, GroundCellClass>();
            foreach (var faceIndex in _GroundDictionary.Keys)
            {

                var groundCell = _GroundDictionary[faceIndex];

                //deep copy to allow for parallelization
                var tempGroundCellAdjacency = new Dictionary<int, Dictionary<int, List<int>>>();

                // The adjacency is rebuilt level by level so the copy shares no dictionaries or
                // lists with the original cell.
                foreach (var direction in groundCell._AdjacentCells)
                {
                    var tempAdjacentDictionary = new Dictionary<int, List<int>>();

                    foreach (var level in direction.Value)
                    {
                        tempAdjacentDictionary.Add(level.Key, new List<int>(level.Value));
                    }
                    tempGroundCellAdjacency.Add(direction.Key, tempAdjacentDictionary);
                }


                //make a deep copy of the ground cells
                var newGroundCell = new GroundCellClass()
                {
                    _MeshIndex = groundCell._MeshIndex,
                    _MeshCell = groundCell._MeshCell.DuplicateMesh(),
                    _MeshVertices = new List<int>(groundCell._MeshVertices),
                    _MeshColor = groundCell._MeshColor,
                    _Location = new Point3d(groundCell._Location),
                    _AdjacentCells = tempGroundCellAdjacency,
                    _Sociability = groundCell._Sociability,
                    _Target = groundCell._Target,
                    _Gate = groundCell._Gate,
                    _Capacity = groundCell._Capacity,
                    _Visitable = groundCell._Visitable
                };

                groundDictionary.Add(faceIndex, newGroundCell);
            }

            // The ground mesh is duplicated and the obstacle list is new, but the curves in it,
            // the milieu defaults, the program list and the simulation defaults are shared with
            // the original.
            var environment = new HIVE_CA_Environment()
            {
                _Sociability = _Environment._Sociability,
                _Ground = _Environment._Ground.DuplicateMesh(),
                _MilieuDefaults = _Environment._MilieuDefaults,
				_Obstacles = new List<Curve>(_Environment._Obstacles)
			};

            return new HIVE_CA_Simulation(groundDictionary, allAgentInstances, environment, _Programs, _Seed, _SimulationDefaults);
        }

        #endregion

        public override string ToString()
        {
            return "H.I.V.E. CA Simulation";
        }
    }
}
