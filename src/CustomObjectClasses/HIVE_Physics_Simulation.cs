/*
 * Holds the state of one simulation run and the per-iteration steps that act on the list of
 * currently active agents. Agents wait in _AgentInstances, grouped by gate point, until
 * ActivateNewAgentInstance releases them into the active list. CheckForTermination then drops
 * finished agents and returns a fresh spatial hash of the rest, which CheckForSocialization and
 * MoveActiveAgentInstances use for neighbour lookups, while CheckForLocalDestination advances each
 * agent along its path. Agent status is a plain string, and "MOVING" is the only value tested
 * here. Duplicate makes an independent copy so a run can start again from the same state.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using HIVE.Utilities;
using System.Collections.Concurrent;
using System.ComponentModel.Design.Serialization;
using HIVE.DefaultParameters;

namespace HIVE.CustomObjectClasses
{
    /// <summary>
    /// The Class of the HIVE_Physics_Simulation
    /// </summary>
    public class HIVE_Physics_Simulation
    {
        /// <summary>
        /// The _PathNetwork of the HIVE_Physics_Simulation.
        /// </summary>
        public HIVE_PathNetwork _PathNetwork;

        /// <summary>
        /// The _AgentInstances of the HIVE_Physics_Simulation.
        /// </summary>
        public Dictionary<Point3d, List<HIVE_Physics_AgentInstance>> _AgentInstances;

        /// <summary>
        /// The _Environment of the HIVE_Physics_Simulation.
        /// </summary>
        public HIVE_Physics_Environment _Environment;

        /// <summary>
        /// The _Programs of the HIVE_Physics_Simulation.
        /// </summary>
        public List<HIVE_Physics_Program> _Programs;

        // -------- defaults --------
        public HIVE_Physics_SimulationDefaults _SimulationDefaults;

        // ------ internal ------
        internal bool _Instantiated = false;
        public int _Seed;

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public HIVE_Physics_Simulation() { }

        /// <summary>
        /// Typical constructor that automatically sets the instantiated flag to true.
        /// </summary>
        public HIVE_Physics_Simulation(HIVE_PathNetwork pathNetwork, Dictionary<Point3d, List<HIVE_Physics_AgentInstance>> agentInstances, HIVE_Physics_Environment environment, List<HIVE_Physics_Program> programs, int seed, HIVE_Physics_SimulationDefaults defaults)
        {
            // Marks the object as built with real data; the parameterless constructor leaves this
            // false.
            _Instantiated = true;
            _PathNetwork = pathNetwork;
            _AgentInstances = agentInstances;
            _Environment = environment;
            _Programs = programs;
            _Seed = seed;
            _SimulationDefaults = defaults;
        }

        /// <summary>
        /// The hash is rebuilt from scratch on every call, so it holds only this iteration's
        /// surviving agents. Only survivors have _ActiveTime advanced and are inserted.
        /// </summary>
        internal SpatialHash3D CheckForTermination(List<HIVE_Physics_AgentInstance> activeAgentInstances)
        {
            SpatialHash3D spatialGrid = new SpatialHash3D(_SimulationDefaults._GridSize);
            spatialGrid.Clear();
            // Walking backwards lets RemoveAt run without skipping the element that would shift
            // into the freed index.
            for (int i = activeAgentInstances.Count - 1; i >= 0; i--)
            {
                HIVE_Physics_AgentInstance agent = activeAgentInstances[i];
                bool killMe = agent.TerminatePedestrian(_SimulationDefaults._TargetTolerance);

                if (killMe)
                {
                    activeAgentInstances.RemoveAt(i);
                }
                else
                {
                    agent._ActiveTime++;
                    spatialGrid.Insert(agent);
                }
            }

            return spatialGrid;
        }

        /// <summary>
        /// Runs sequentially over the active agents. A moving agent tries to socialize only when
        /// the hash yields at least one nearby agent, and each success adds one to the run's
        /// interaction total.
        /// </summary>
        internal void CheckForSocialization(List<HIVE_Physics_AgentInstance> activeAgentInstances, SpatialHash3D spatialGrid, HIVE_Physics_SimulationData simulationData)
        {
            for (int i = 0; i < activeAgentInstances.Count; i++)
            {
                HIVE_Physics_AgentInstance agent = activeAgentInstances[i];
                if (agent._Status == "MOVING")
                {

                    List<HIVE_Physics_AgentInstance> closeAgentInstances = agent.CalculateCloseAgentInstances(spatialGrid);

                    if (closeAgentInstances.Count >= 1)
                    {
                        bool didSocialize = agent.Socialize(closeAgentInstances, _Environment, _SimulationDefaults);

                        if (didSocialize)
                        {
                            simulationData._TotalSocialInteractions++;
                        }
                    }
                }
                else //agent is socializing
                {
                    // Any agent not MOVING counts its interaction down. Example: a counter of 3
                    // spends three iterations socializing (3→2→1→0, adding 3 to _TimeSocializing)
                    // and is set back to MOVING on the fourth.
                    if (agent._InteractionCounter == 0)
                    {
                        agent._Status = "MOVING";
                    }
                    else
                    {
                        agent._InteractionCounter--;
                        agent._TimeSocializing++;
                    }
                }
            }
        }

        internal void CheckForLocalDestination(List<HIVE_Physics_AgentInstance> activeAgentInstances)
        {
            // Each iteration reads and writes only its own agent, which is what allows the agents
            // to be handled in parallel.
            Parallel.For(0, activeAgentInstances.Count, i =>
            {
                HIVE_Physics_AgentInstance agentInstance = activeAgentInstances[i];
                //check if agents are close to their local target, use them if so
                bool localDestination = agentInstance.ChangeLocalDestination(_SimulationDefaults._TargetTolerance);

                if (localDestination)
                {
                    // Drops the waypoint just reached and aims at the next one. The path must
                    // still hold a point after the removal; otherwise reading _Path[0] throws, and
                    // Parallel.For rethrows it as an AggregateException.
                    agentInstance._Path.RemoveAt(0);
                    agentInstance._LocalTarget = activeAgentInstances[i]._Path[0];
                }
            });
        }

        internal void MoveActiveAgentInstances(List<HIVE_Physics_AgentInstance> activeAgentInstances, SpatialHash3D spatialGrid, out List<Point3d> movingAgents, out List<Point3d> socializingAgents)
        {
            List<Point3d> tempMovingAgents = new List<Point3d>();
            List<Point3d> tempSocializingAgents = new List<Point3d>();

            for (int i = 0; i < activeAgentInstances.Count; i++)
            {
                HIVE_Physics_AgentInstance agentInstance = activeAgentInstances[i];
                // StoreData runs before the move, so whatever it records is the agent's state
                // before this iteration's step.
                agentInstance.StoreData();

                if (agentInstance._Status == "MOVING")
                {
                    //move the agent
                    Vector3d nextMove = agentInstance.Move(spatialGrid, _Environment, _Programs, _SimulationDefaults);
                    // Move returns a displacement, and it is added to the position here.
                    agentInstance._CurrentLocation += nextMove;
                    tempMovingAgents.Add(agentInstance._CurrentLocation);

                }
                else // agent is socializing
                {
                    // Socializing agents stay in place and are reported in their own list.
                    tempSocializingAgents.Add(agentInstance._CurrentLocation);
                }
            }

            movingAgents = tempMovingAgents;
            socializingAgents = tempSocializingAgents;
        }

        /// <summary>
        /// Every gate releases its own queue on the same schedule: agent number iteration / delay,
        /// on iterations that are multiples of the delay. Example: a delay of 10 and a gate with 3
        /// agents release them at iterations 0, 10 and 20; from iteration 30 on, that gate is
        /// exhausted. agentsLeft stays true while any gate still has an agent queued, including the
        /// iterations between releases. The delay must be nonzero, because both the division and
        /// the remainder use it.
        /// </summary>
        internal void ActivateNewAgentInstance(Dictionary<Point3d, List<HIVE_Physics_AgentInstance>> allAgentInstances, List<HIVE_Physics_AgentInstance> activeAgentInstances,
            List<HIVE_Physics_AgentInstance> simulationAgentInstances, int iteration, out bool agentsLeft)
        {
            agentsLeft = false;
            foreach (Point3d gate in allAgentInstances.Keys)
            {
                if (iteration / _SimulationDefaults._NewAgentsDelayTime < allAgentInstances[gate].Count)
                {
                    agentsLeft = true;
                    if (iteration % _SimulationDefaults._NewAgentsDelayTime == 0)
                    {
                        HIVE_Physics_AgentInstance tempAgentInstance = allAgentInstances[gate][iteration / _SimulationDefaults._NewAgentsDelayTime];
                        tempAgentInstance._StartIteration = iteration;
                        activeAgentInstances.Add(tempAgentInstance);
                        simulationAgentInstances.Add(tempAgentInstance);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new simulation whose agents and environment can change without touching this
        /// one. Each agent gets copies of its points and lists, plus a new Random seeded with its
        /// own seed, so the copy replays the same random sequence from the start. Agent members not
        /// listed keep whatever the parameterless constructor leaves. The path network, programs
        /// and defaults are shared by reference.
        /// </summary>
        internal HIVE_Physics_Simulation Duplicate()
        {
            Dictionary<Point3d, List<HIVE_Physics_AgentInstance>> tempAIDict = new Dictionary<Point3d, List<HIVE_Physics_AgentInstance>>();

            foreach (Point3d key in _AgentInstances.Keys)
            {
                List<HIVE_Physics_AgentInstance> tempList = new List<HIVE_Physics_AgentInstance>();
                for (int i = 0; i < _AgentInstances[key].Count; i++)
                {
                    HIVE_Physics_AgentInstance agent = _AgentInstances[key][i];
                    HIVE_Physics_AgentInstance newAgentInstance = new HIVE_Physics_AgentInstance
                    {
                        _AgentType = agent._AgentType,
                        _ID = agent._ID,
                        _Guid = agent._Guid,
                        _AgentSeed = agent._AgentSeed,
                        _AgentRandom = new Random(agent._AgentSeed),
                        _Gate = new Point3d(agent._Gate),
                        _Targets = new List<Point3d>(agent._Targets), // Clone the list
                        _Age = agent._Age,
                        _Sociability = agent._Sociability,
                        _Mass = agent._Mass,
                        _Height = agent._Height,
                        _BaseVelocity = agent._BaseVelocity,
                        _Fitness = agent._Fitness,
                        _PersonalSpace = agent._PersonalSpace,
                        _CurrentLocation = new Point3d(agent._CurrentLocation),
                        _CurrentVelocity = new Vector3d(agent._CurrentVelocity),
                        _Path = new List<Point3d>(agent._Path),
                        _LocalTarget = new Point3d(agent._LocalTarget),
                        _Status = agent._Status,
                    };

                    tempList.Add(newAgentInstance);
                }
                tempAIDict.Add(key, tempList);
            }

            // The obstacle list is new but holds the same Curve objects, while the boundary is a
            // real duplicate. The spatial grid and its origin are not carried over, so
            // GenerateSpatialGrid must run on the copy before agents are placed in it.
            HIVE_Physics_Environment newEnvironment = new HIVE_Physics_Environment
            {
                _Sociability = _Environment._Sociability,
                _Obstacles = new List<Curve>(_Environment._Obstacles), // Clone the list
                _Boundary = _Environment._Boundary.DuplicateCurve(), // Clone the curve
                _GridSize = _Environment._GridSize,
                _MilieuDefaults = _Environment._MilieuDefaults
            };
            // Both RTrees are rebuilt for the copy. Each obstacle's bounding box and each program
            // location is stored with its list index, so a search result maps back to _Obstacles
            // or _Programs.
            RTree rTreeObstacles = new RTree();
            for (int i = 0; i < _Environment._Obstacles.Count; i++)
            {
                BoundingBox bbox = _Environment._Obstacles[i].GetBoundingBox(false);
                rTreeObstacles.Insert(bbox, i);
            }
            newEnvironment._ObstaclesRTree = rTreeObstacles;
            RTree rTreeProgram = new RTree();
            for (int i = 0; i < _Programs.Count; i++)
            {
                rTreeProgram.Insert(_Programs[i]._Location, i);
            }
            newEnvironment._ProgramRTree = rTreeProgram;

            // This constructor sets _Instantiated on the copy.
            return new HIVE_Physics_Simulation(_PathNetwork, tempAIDict, newEnvironment, _Programs, _Seed, _SimulationDefaults);
        }

        public override string ToString() => "H.I.V.E. Physics Simulation";
    }
}
