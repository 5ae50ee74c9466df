/*
 * Models one simulated pedestrian. The constructor draws a gate, a shuffled journey of targets and
 * personal traits from an agent type, using a random generator seeded per agent. The other methods
 * are the per-iteration steps the simulation calls on the agent. Movement follows _Path: the
 * branch index is the current leg and the item index is the current point on that leg, and Move,
 * CheckforReachedDestination, ChangeDestination and TerminatePedestrian all read or advance these
 * two indices. _Status decides which step applies, and _InteractionCounter and _DestinationCounter
 * hold how many more iterations a pause lasts.
 */
using Grasshopper;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;
using System;
using static HIVE.Utilities.Algorithms;
using System.Security.Cryptography;
using System.Windows;


namespace HIVE.CustomObjectClasses
{
    public class HIVE_Network_AgentInstance
    {
        // Instantiation params
        public string _AgentType;
        public Tuple<int, int> _ID;
        public List<HIVE_Network_Program> _Targets = new List<HIVE_Network_Program>();
        public Guid _Guid;
        public int _JourneyLength;
        public HIVE_Network_Program _Gate;

        public int _Age = 0;
        public double _BaseVelocity;
        public double _PersonalSpace;
        public double _Sociability;

        // Simulation Info
        public Point3d _CurrentLocation;
        /// <summary>
        /// Branch k holds the points of the k-th leg; ChangeDestination uses the same index to read
        /// the dwell time from _Targets[k].
        /// </summary>
        public DataTree<Point3d> _Path = new DataTree<Point3d>();
        public string _Status;
        public int _SocialInteractions = 0;
        public int _TimeSocializing = 0;
        public int _ActiveTime = 0;
        public int _StartIteration = 0;

        // Data Logs
        public List<Point3d> _Footpath = new List<Point3d>();
        public List<string> _SocializationData = new List<string>();
        /// <summary>
        /// Each pairing in Socialize adds both agents to each other's list, so the same two agents
        /// never socialize twice.
        /// </summary>
        public List<HIVE_Network_AgentInstance> _PreviouslyInteractedAgents = new List<HIVE_Network_AgentInstance>();

        // Count Params
        internal int _InteractionCounter = 0;
        /// <summary>
        /// Remaining dwell iterations at a target, set by ChangeDestination and counted down by the
        /// simulation; TerminatePedestrian only ends a journey once it is 0.
        /// </summary>
        internal int _DestinationCounter = 0;
        internal int _CurrentBranchIndex = 0;
        internal int _CurrentItemIndex = 0;

        // Random Placement Param
        internal int _AgentSeed;
        /// <summary>
        /// Seeded from _AgentSeed, so gate, journey, traits, interaction times and dwell times
        /// repeat for the same global seed, indices and sequence of calls.
        /// </summary>
        internal Random _AgentRandom;



        // Constructors
        public HIVE_Network_AgentInstance()
        {
        }
        public HIVE_Network_AgentInstance(HIVE_Network_AgentType agentType, int globalSeed, int i, int j)
        {
            // Initialize instance seed and random generator
            _AgentSeed = globalSeed + (i * 37) ^ j + 135;
            _AgentRandom = new Random(_AgentSeed);

            // Select gate from the agent type's available gates
            HIVE_Network_Program gate = agentType._Gates[_AgentRandom.Next(0, agentType._Gates.Count)];

            // Dynamically generate the journey based on shuffled allowed targets
            List<HIVE_Network_Program> journey = new List<HIVE_Network_Program>();
            // Copied so that shuffling does not reorder the agent type's shared list.
            List<HIVE_Network_Program> allowedTargets = new List<HIVE_Network_Program>(agentType._Targets);
            Utilities.Algorithms.Shuffle(allowedTargets, _AgentRandom);

            int journeyLength;
            // Targets at the gate's location are skipped below, so when the gate is among the
            // targets and they exactly fill the journey length, one slot is dropped; for example 4
            // targets including the gate with length 4 gives a journey of 3.
            if (allowedTargets.Contains(gate) && allowedTargets.Count == agentType._JourneyLength)
            {
                journeyLength = agentType._JourneyLength - 1;
                
            }
            else
            {
                journeyLength = agentType._JourneyLength;
            }

            int k = 0;
            // When k runs past the shuffled list the index throws and the catch ends the loop, so
            // the journey can hold fewer targets than journeyLength.
            while (journey.Count < journeyLength)
            {
                try
                {
                    var target = allowedTargets[k];
                    if (target._Location != gate._Location)
                    {
                        journey.Add(target);
                    }
                    k++;
                }
                catch
                {

                    break;
                }
            }
            // Set instance attributes using randomized values within defined ranges
            _Age = (int)Math.Floor(agentType._SociabilityDefaults._AgeDomain.ParameterAt(_AgentRandom.NextDouble()));

            _Sociability = agentType._Sociability.ParameterAt(_AgentRandom.NextDouble());

            _BaseVelocity = agentType._BehaviorDefaults._BaseVelocityDomain.ParameterAt(_AgentRandom.NextDouble());

            _PersonalSpace = agentType._SociabilityDefaults._PersonalSpaceDomain.ParameterAt(_AgentRandom.NextDouble());

            _AgentType = agentType._Name;
            _ID = new Tuple<int, int>(i, j);
            _Guid = Guid.NewGuid();
            _Gate = gate; // Assign the allowed gate
            _Targets = journey; // Assign the dynamically generated journey
            _JourneyLength = journeyLength; // Set the journey length as required
            // _Path is still empty here; Move throws until branches are filled in.
            _CurrentLocation = gate._Location; // Start at the gate
            _Status = "MOVING";

        }

        // HIVE_Network_AgentInstance methods
        internal bool TerminatePedestrian()
        {
            // ChangeDestination advances the branch index past the last branch after the final
            // leg; from then on the agent terminates as soon as it is no longer dwelling at that
            // last target.
            if (_CurrentBranchIndex < 0 || _CurrentBranchIndex >= _Path.BranchCount)
            {
                return _Status != "AT_DESTINATION";
            }

            bool terminate = false;
            // Within range, termination needs the last point of the last branch with no dwell time
            // left.
            if (_CurrentItemIndex >= _Path.Branch(_CurrentBranchIndex).Count - 1 && _DestinationCounter == 0)
            {
                if (_CurrentBranchIndex == _Path.BranchCount - 1)
                {
                    terminate = true;
                }
            }

            return terminate;
        }

        internal List<HIVE_Network_AgentInstance> CalculateCloseAgentInstances(List<HIVE_Network_AgentInstance> activePedestrians, List<Point3d> activePedestrianLocations)
        {
            var pedestrianLocationsList = new List<Point3d>(activePedestrianLocations);
            // Point3dClosestPoints returns one index array per needle point, listing hay points
            // within _PersonalSpace. With one needle only the first array is used. Its indices are
            // positions in activePedestrianLocations, which must be in the same order as
            // activePedestrians.
            int[][] closestPointResults = (RTree.Point3dClosestPoints(pedestrianLocationsList, new List<Point3d> { _CurrentLocation }, _PersonalSpace)).ToArray();
            List<HIVE_Network_AgentInstance> closeAgents = new List<HIVE_Network_AgentInstance>();

            for (int i = 0; i < closestPointResults[0].Length; i++)
            {
                if (activePedestrians[closestPointResults[0][i]] != this) // the agent itself is among the results, not always first
                    closeAgents.Add(activePedestrians[closestPointResults[0][i]]);
            }

            return closeAgents;
        }

        /// <summary>
        /// Tries the close agents in order and pairs with the first eligible one, so at most one
        /// interaction starts per call. The chance is environment sociability times a blend of 1
        /// and the time/month weighting. With _TimeMonthInfluence 0.5 and weighting 0.6 the blend
        /// is 0.5 + 0.3 = 0.8, and with environment sociability 0.5 the threshold is 0.4.
        /// </summary>
        internal bool Socialize(List<HIVE_Network_AgentInstance> closePedestrians, HIVE_Network_Environment environment, HIVE.DefaultParameters.HIVE_Network_SimulationDefaults defaults)
        {
            double environmentInfluence = environment._Sociability;
            double timeMonthWeighting = GetTimeMonthWeighting(environment._MilieuDefaults._TimeOfDay, environment._MilieuDefaults._Month, 1, 0.3);
            double weightedTimeMonthInfluence = (1.0 - defaults._TimeMonthInfluence) + defaults._TimeMonthInfluence * (timeMonthWeighting);




            for (int i = 0; i < closePedestrians.Count; i++)
            {
                HIVE_Network_AgentInstance p = closePedestrians[i];
                if (_PreviouslyInteractedAgents.Contains(p))
                {
                    // Skip socialization with this agent
                    continue;
                }
                double sociabilityDifference = Math.Abs(this._Sociability - p._Sociability);
                // Only agents whose sociability differs by less than the tolerance can pair, and a
                // random draw is used only for them.
                if (sociabilityDifference < defaults._SociabilityTolerance)
                {
                    double rnd = _AgentRandom.NextDouble();
                    if (rnd < environmentInfluence * (weightedTimeMonthInfluence)) // If they will socialize
                    {
                        _Status = "SOCIALIZING";
                        p._Status = "SOCIALIZING";
                        _SocialInteractions++;
                        p._SocialInteractions++;
                        // Both agents get the same duration, drawn from the interaction-time
                        // interval truncated to integers, with the upper bound exclusive.
                        int interactionTime = _AgentRandom.Next((int)defaults._InteractionTime.Min, (int)defaults._InteractionTime.Max);

                        _InteractionCounter = interactionTime;
                        p._InteractionCounter = interactionTime;

                        _PreviouslyInteractedAgents.Add(p);
                        p._PreviouslyInteractedAgents.Add(this);

                        return true;
                    }
                }

            }

            return false;
        }

        /// <summary>
        /// True once the item index reaches the last point of the current branch.
        /// </summary>
        internal bool CheckforReachedDestination()
        {
            if (this._CurrentItemIndex >= this._Path.Branch(this._CurrentBranchIndex).Count - 1)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Starts the dwell at the target just reached, with a duration drawn from that target's
        /// dwell interval (upper bound exclusive). Then it moves to the first point of the next
        /// branch.
        /// </summary>
        internal void ChangeDestination(int seed, int iteration)
        {
            var currentTarget = _Targets[this._CurrentBranchIndex];
            this._DestinationCounter = _AgentRandom.Next((int)currentTarget._AttributesDefaults._DwellTime.Min,
                                                         (int)currentTarget._AttributesDefaults._DwellTime.Max);
            this._CurrentBranchIndex++;
            this._CurrentItemIndex = 0;
            this._Status = "AT_DESTINATION";
        }

        /// <summary>
        /// Advances one point along the current branch and returns it. It throws rather than step
        /// past the branch end, so the destination check has to catch the last point first.
        /// </summary>
        internal Point3d Move()
        {
            if (_CurrentBranchIndex < 0 || _CurrentBranchIndex >= _Path.BranchCount)
            {
                throw new ArgumentOutOfRangeException($"Agent {_ID} has invalid branch index {_CurrentBranchIndex}. Path has {_Path.BranchCount} branches.");
            }

            var currentBranch = _Path.Branch(_CurrentBranchIndex);

            if (currentBranch == null)
            {
                throw new NullReferenceException($"Agent {_ID}'s branch {_CurrentBranchIndex} is null.");
            }

            if (_CurrentItemIndex + 1 >= currentBranch.Count)
            {
                throw new ArgumentOutOfRangeException($"Agent {_ID} is trying to move past the end of its path. Current index: {_CurrentItemIndex}, Branch count: {currentBranch.Count}");
            }

            _CurrentItemIndex++;
            return currentBranch[_CurrentItemIndex];
        }

        /// <summary>
        /// Appends one entry per call, so _Footpath and _SocializationData stay index-aligned and
        /// _ActiveTime equals their length.
        /// </summary>
        internal void StoreData()
        {
            /*WALKING HISTORY*/
            _Footpath.Add(_CurrentLocation);

            /*SOCIALIZATION HISTORY*/
            _SocializationData.Add(_Status);

            _ActiveTime++;

        }

        // Overrides
        public override string ToString()
        {
            return "H.I.V.E. Network Agent Instance";
        }
    }
}
