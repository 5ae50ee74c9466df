/*
 * Runs the per-iteration steps of the pedestrian simulation on a list of active agents, and colors
 * network curves by how many agents were counted on them. ActivateNewAgentInstance releases agents
 * from per-start-point queues at a fixed interval. CheckForTermination removes finished agents and
 * rebuilds the location list that CheckForSocialization uses to find neighbours.
 * CheckForSocialization and CheckForLocalDestination switch agents between "MOVING", "SOCIALIZING"
 * and "AT_DESTINATION" and count down their pauses. MoveActiveAgentInstances steps only moving
 * agents, and LogSimulation records every active agent. Duplicate builds a copy with reset
 * counters and logs that shares the seed.
 */
using Grasshopper;

using HIVE.DefaultParameters;
using HIVE.Utilities;

using Rhino.Geometry;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using static HIVE.Utilities.Algorithms;

using Color = System.Drawing.Color;

namespace HIVE.CustomObjectClasses
{
    public class HIVE_Network_Simulation
    {
        /// <summary>
        /// Only the full constructor sets this to true.
        /// </summary>
        public bool _Instantiated = false;

        public HIVE_PathNetwork _PathNetwork;
        /// <summary>
        /// Agents waiting to start, grouped under a start point key; each release takes one agent
        /// from every group.
        /// </summary>
        internal Dictionary<Point3d, List<HIVE_Network_AgentInstance>> _AgentInstances;

        public HIVE_Network_Environment _Environment;
        public List<HIVE_Network_Program> _Programs;

        public HIVE_Network_SimulationDefaults _SimulationDefaults;

        public int _Seed;


        // Constructors
        public HIVE_Network_Simulation()
        {
        }
        public HIVE_Network_Simulation(HIVE_PathNetwork pathNetwork,
            Dictionary<Point3d, List<HIVE_Network_AgentInstance>> agentInstances,
            HIVE_Network_Environment environment,
            List<HIVE_Network_Program> programs,
            int seed,
            HIVE_Network_SimulationDefaults defaults)
        {
            this._Instantiated = true;
            this._PathNetwork = pathNetwork;
            this._AgentInstances = agentInstances;
            this._Environment = environment;
            this._Programs = programs;
            this._Seed = seed;
            this._SimulationDefaults = defaults;

        }

        // HIVE_Network_Simulation methods

        // The Pedestrian Engine's primary methods
        internal void CheckForTermination(List<HIVE_Network_AgentInstance> activeAgentInstances, out List<HIVE_Network_AgentInstance> updatedActiveAgents, out List<HIVE_Network_AgentInstance> updatedInactiveAgents, out List<Point3d> updatedAgentLocations)
        {
            // The kept agents and their locations are built in the same order.
            // CalculateCloseAgentInstances relies on this when it maps indices from the locations
            // back to agents.
            List<HIVE_Network_AgentInstance> newActiveAgents = new List<HIVE_Network_AgentInstance>();
            List<HIVE_Network_AgentInstance> newInactiveAgents = new List<HIVE_Network_AgentInstance>();
            List<Point3d> newAgentLocations = new List<Point3d>();

            for (int i = 0; i < activeAgentInstances.Count; i++)
            {
                HIVE_Network_AgentInstance p = activeAgentInstances[i];
                if (p.TerminatePedestrian())
                {
                    p._Status = "JOURNEY COMPLETE";
                    newInactiveAgents.Add(p);
                    continue;
                }
                newActiveAgents.Add(p);
                newAgentLocations.Add(p._CurrentLocation);

            }
            updatedActiveAgents = newActiveAgents;
            updatedInactiveAgents = newInactiveAgents;
            updatedAgentLocations = newAgentLocations;

        }

        internal void CheckForSocialization(List<HIVE_Network_AgentInstance> activeAgentInstances, List<Point3d> activeAgentInstancesLocations, HIVE_Network_SimulationData simulationData, int iteration)
        {
            // The loop is sequential and Socialize also changes the partner, so a partner set to
            // SOCIALIZING earlier in this pass is counted down when its own turn comes in the same
            // pass. Only moving agents start interactions, but neighbours in any status can be
            // picked as partners.
            for (int i = 0; i < activeAgentInstances.Count; i++)
            {
                HIVE_Network_AgentInstance p = activeAgentInstances[i];

                if (p._Status == "MOVING")
                {
                    var closePedestrians = p.CalculateCloseAgentInstances(activeAgentInstances, activeAgentInstancesLocations);
                    if (!(closePedestrians.Count < 1))
                    {
                        if (p.Socialize(closePedestrians, this._Environment, this._SimulationDefaults))
                        {
                            // Counted once per pair, since only the initiating agent's call
                            // returns true.
                            simulationData._TotalSocialInteractions++;
                        }
                    }


                }
                else if (p._Status == "SOCIALIZING")
                {
                    // With an interaction time of N, the agent counts down for N passes and
                    // returns to MOVING on the pass that finds 0, adding N to _TimeSocializing.
                    if (p._InteractionCounter == 0)
                    {
                        p._Status = "MOVING";
                    }
                    else
                    {
                        p._InteractionCounter -= 1;
                        p._TimeSocializing += 1;
                    }
                }
            }
        }

        internal void CheckForLocalDestination(List<HIVE_Network_AgentInstance> activeAgentInstances, int iteration)
        {
            // Each parallel body changes only the agent at its own index, including that agent's
            // own _AgentRandom inside ChangeDestination.
            System.Threading.Tasks.Parallel.For(0, activeAgentInstances.Count, i =>
            {
                HIVE_Network_AgentInstance pedestrian = activeAgentInstances[i];

                if (pedestrian._Status == "MOVING")
                {
                    if (pedestrian.CheckforReachedDestination())
                    {
                        // After the final leg the branch index passes the end, and
                        // TerminatePedestrian then ends the journey once the dwell is over.
                        pedestrian.ChangeDestination(_Seed, iteration);
                    }
                }
                else if (pedestrian._Status == "AT_DESTINATION")
                {
                    // A dwell of N keeps the agent AT_DESTINATION for N countdown passes plus the
                    // pass that finds 0.
                    if (pedestrian._DestinationCounter == 0)
                    {
                        pedestrian._Status = "MOVING";
                    }
                    else
                    {
                        pedestrian._DestinationCounter -= 1;
                    }
                }
            });
        }

        internal void MoveActiveAgentInstances(List<HIVE_Network_AgentInstance> activeAgentInstances)
        {
            for (int i = 0; i < activeAgentInstances.Count; i++)
            {
                HIVE_Network_AgentInstance p = activeAgentInstances[i];
                // Moving agents advance one path point per call, while socializing or dwelling
                // agents keep their position.
                if (p._Status == "MOVING")
                {
                    p._CurrentLocation = p.Move();
                }

            }

        }

        internal void LogSimulation(List<HIVE_Network_AgentInstance> activeAgentInstances, out List<Point3d> movingAgents, out List<Point3d> socializingAgents, out List<Point3d> destinationAgents)
        {
            List<Point3d> _movingAgents = new List<Point3d>();
            List<Point3d> _socializingAgents = new List<Point3d>();
            List<Point3d> _destinationAgents = new List<Point3d>();

            for (int i = 0; i < activeAgentInstances.Count; i++)
            {
                HIVE_Network_AgentInstance p = activeAgentInstances[i];
                // Every active agent logs position and status on each call, whatever its status.
                // Statuses other than the three below appear in none of the outputs.
                p.StoreData();

                if (p._Status == "MOVING")
                {
                    _movingAgents.Add(p._CurrentLocation);
                }
                else if (p._Status == "SOCIALIZING")
                {
                    _socializingAgents.Add(p._CurrentLocation);


                }
                else if (p._Status == "AT_DESTINATION")
                {
                    _destinationAgents.Add(p._CurrentLocation);
                }

            }

            movingAgents = _movingAgents;
            socializingAgents = _socializingAgents;
            destinationAgents = _destinationAgents;


        }

        internal void ActivateNewAgentInstance(Dictionary<Point3d, List<HIVE_Network_AgentInstance>> allAgentInstances, List<HIVE_Network_AgentInstance> activeAgentInstances, List<HIVE_Network_AgentInstance> simulationAgentInstances, int iteration, out bool agentsLeft)
        {
            agentsLeft = false;
            // Integer division turns the iteration into a queue position: with a delay of 5,
            // iterations 0, 5 and 10 release index 0, 1 and 2 of every group. A delay of 0 throws
            // DivideByZeroException.
            var agentIndex = (iteration) / (_SimulationDefaults._NewAgentsDelayTime);

            foreach (var item in allAgentInstances)
            {
                var agents = item.Value;
                // agentsLeft becomes true whenever any group still has an agent at this position,
                // even on iterations that release nothing.
                if (agentIndex >= 0 && agentIndex< agents.Count)
                {
                    agentsLeft = true;
                }
                else
                {
                    continue;
                }

                // Only exact multiples of the delay release an agent; between them agentIndex
                // repeats the last released position.
                if (iteration % _SimulationDefaults._NewAgentsDelayTime == 0)
                {

                    var agent = agents[agentIndex];
                    // The agent goes into the active list and also into the list of every agent
                    // used in this run.
                    agent._StartIteration = iteration;
                    activeAgentInstances.Add(agent);

                    // Form master list for the simulation
                    simulationAgentInstances.Add(agent);

                }
            }

        }

        internal List<HIVE_Network_Curve> GetSimulationColorsDiscrete(List<HIVE_Network_Curve> curves, List<Point3d> points, List<Color> colorPalette, double tolerance = 0.001)
        {
            // Counts, for each curve, the points within tolerance of it and adds that to the
            // curve's existing _AgentCount, so repeated calls accumulate. The input curves are
            // modified in place and returned in a new list. Null or empty input returns an empty
            // list and changes nothing.
            List<HIVE_Network_Curve> coloredCurves = new List<HIVE_Network_Curve>();
            if (curves == null || points == null || curves.Count == 0 || points.Count == 0)
                return coloredCurves;

            // Build RTree of all agent points
            RTree pointTree = new RTree();
            for (int i = 0; i < points.Count; i++)
            {
                // Point indices are stored as RTree ids so that search hits map back into points.
                pointTree.Insert(points[i], i); // Store index as ID
            }

            // Parallel processing for each curve
            Parallel.For(0, curves.Count, i =>
            {
                Curve curve = curves[i]._Curve;

                // Bounding box inflation for candidate filtering
                BoundingBox searchBox = curve.GetBoundingBox(true);
                // Inflating past the tolerance keeps points just outside the tight curve box as
                // candidates; the exact distance test below decides.
                searchBox.Inflate(tolerance * 5.0);

                // Collect indices of candidate points via RTree search.
                List<int> candidateIndices = new List<int>();
                // Each parallel body fills its own candidate list and writes only its own curve's
                // count.
                pointTree.Search(searchBox, (sender, args) =>
                {
                    candidateIndices.Add(args.Id);
                });

                int counter = 0;
                // For each candidate, verify its proximity and check closestPoint quickly
                foreach (int index in candidateIndices)
                {
                    double param;
                    if (curve.ClosestPoint(points[index], out param))
                    {
                        // A point counts only when its closest point on the curve is strictly
                        // closer than tolerance.
                        if (curve.PointAt(param).DistanceTo(points[index]) < tolerance)
                            counter++;
                    }
                }
                curves[i]._AgentCount += counter;
            });

            // Colors are assigned after all counts are final, using the display range from the
            // defaults truncated to integers.
            for (int i = 0; i < curves.Count; i++)
            {
                curves[i]._Color = GetColorDiscrete((curves[i]._AgentCount), (int)_SimulationDefaults._Display_MinMaxRange.T0, (int)_SimulationDefaults._Display_MinMaxRange.T1, colorPalette);
                coloredCurves.Add(curves[i]);
            }
            return coloredCurves;
        }
        /// <summary>
        /// Assigns a discrete color from the given colors list based on the given value
        /// </summary>
        private Color GetColorDiscrete(int value, int minVal, int maxVal, List<Color> colors)
        {
            // The range is split into one equal step per color and the step index is clamped. With
            // range 0 to 100 and 5 colors the step is 20: 45 gives 2.25 and index 2, 150 gives 7.5
            // and index 4, and values below the minimum give 0.
            int steps = colors.Count;
            double stepSize = (double)(maxVal - minVal) / steps;
            int index = (int)Math.Max(0, Math.Min((value - minVal) / stepSize, steps - 1));
            return colors[index];
        }

        internal HIVE_Network_Simulation Duplicate(List<Color> _HIVEColors)
        {
            // Agent copies keep identity, traits, path, status and a copy of the gate, and their
            // target list is new but holds the same programs. Counters, indices, logs and
            // interaction history start from their defaults. Random is rebuilt from the stored
            // seed, so a copy replays the draw sequence from the start.
            Dictionary<Point3d, List<HIVE_Network_AgentInstance>> duplicatedAgentInstances = new Dictionary<Point3d, List<HIVE_Network_AgentInstance>>();

            foreach (var startPt in this._AgentInstances.Keys)
            {
                List<HIVE_Network_AgentInstance> tempList = new List<HIVE_Network_AgentInstance>();

                for (int i = 0; i < this._AgentInstances[startPt].Count; i++)
                {
                    HIVE_Network_AgentInstance original = this._AgentInstances[startPt][i];
                    HIVE_Network_AgentInstance copy = new HIVE_Network_AgentInstance
                    {
                        _AgentType = original._AgentType,
                        _ID = original._ID,
                        _Guid = original._Guid,
                        _Gate = new HIVE_Network_Program(original._Gate),
                        _Targets = new List<HIVE_Network_Program>(original._Targets),
                        _JourneyLength = original._JourneyLength,

                        _Age = original._Age,
                        _Sociability = original._Sociability,
                        _BaseVelocity = original._BaseVelocity,
                        _PersonalSpace = original._PersonalSpace,

                        _CurrentLocation = new Point3d(original._CurrentLocation),
                        _Path = new DataTree<Point3d>(original._Path),
                        _Status = original._Status,

                        _AgentSeed = original._AgentSeed,                       // Copy existing computed seed
                        _AgentRandom = new Random(original._AgentSeed)          // Recreate random object using same seed
                    };
                    tempList.Add(copy);
                }
                duplicatedAgentInstances.Add(startPt, tempList);
            }

            // The environment gets new lists and new curve wrappers, but the Curve and program
            // objects inside them are the same instances.
            HIVE_Network_Environment environment = new HIVE_Network_Environment
            {
                _Sociability = this._Environment._Sociability,
                _Programs = new List<HIVE_Network_Program>(this._Environment._Programs),
                _InputNetworkCurves = new List<Curve>(this._Environment._InputNetworkCurves),
                _DiscretizedNetworkCurves = new List<Curve>(this._Environment._DiscretizedNetworkCurves),
                _MilieuDefaults = this._Environment._MilieuDefaults,
                _CurveList = this._Environment._CurveList.Select(c => new HIVE_Network_Curve(c._Curve, c._AgentCount, c._Color)).ToList(),
                _BoundingBox = new BoundingBox(this._Environment._BoundingBox.GetCorners())
            };
            foreach(var item in environment._CurveList)
            {
                // Counts are reset and colors set to the first palette entry, so _HIVEColors must
                // not be empty.
                item._AgentCount = 0;
                item._Color = _HIVEColors[0];
            }


            // The path network, program list and defaults are passed by reference, and this
            // constructor marks the copy instantiated.
            return new HIVE_Network_Simulation(this._PathNetwork, duplicatedAgentInstances, environment, this._Programs, this._Seed, this._SimulationDefaults);
        }

        // Overrides
        public override string ToString()
        {
            return "H.I.V.E. Network Simulation";
        }
    }
}
