using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Rhino.Geometry;

using HIVE.DefaultParameters;
using HIVE.Utilities;


namespace HIVE.CustomObjectClasses
{
    /// <summary>
    /// The HIVE_CA_AgentInstance class creates an agent of a CA simulation that walks the ground cells (mesh faces) of the simulation ground
    /// </summary>
    public class HIVE_CA_AgentInstance
    {
        #region properties
        public string _AgentType;
        public Tuple<int, int> _ID;
        public Guid _Guid;
        internal int _AgentSeed;
        /// <summary>
        /// Every random choice of the agent draws from this generator, so reordering the draws in
        /// the constructor, Socialize or Move changes the whole run for the same seed.
        /// </summary>
        internal Random _AgentRandom;

        public int _Gate; // face index of the gate cell
        public List<int> _Targets = new List<int>(); // face indices of the journey, the current target first
        public int _Age;
        public double _Sociability;
        public double _Mass;
        public double _Height;
        public int _ProximityRange; // number of cell levels observed along each direction
        public int _CurrentLocation; // face index of the current cell
        /// <summary>
        /// Kept to the last five cells by the simulation and used to penalize stepping back onto
        /// them.
        /// </summary>
        public List<int> _PreviousLocations = new List<int>();
        public string _Status; // MOVING, SOCIALIZING
        public List<HIVE_CA_AgentInstance> _PreviouslyInteractedAgents = new List<HIVE_CA_AgentInstance>();
        public List<Point3d> _Footpath = new List<Point3d>();
        public List<string> _SocializationData = new List<string>();
        public int _SocialInteractions = 0;
        /// <summary>
        /// Iterations left in the current interaction; both partners get the same value.
        /// </summary>
        internal int _InteractionCounter;
        public int _TimeSocializing = 0;
        public int _ActiveTime = 0;
        public int _StartIteration = 0;

        // steps over the visitable cells to each target, shared by the agents walking the same ground: [ground -> [target -> [face -> steps]]]
        private static readonly ConditionalWeakTable<Dictionary<int, GroundCellClass>, Dictionary<int, Dictionary<int, int>>> _StepsToTargets = new ConditionalWeakTable<Dictionary<int, GroundCellClass>, Dictionary<int, Dictionary<int, int>>>();
        #endregion

        /// <summary>
        /// Default constructor for HIVE_CA_AgentInstance.
        /// </summary>
        public HIVE_CA_AgentInstance() { }

        /// <summary>
        /// Initializes an agent instance of the given agent type, starting at the ground cell of one of its gates.
        /// </summary>
        /// <param name="agentType">The agent type of the instance.</param>
        /// <param name="groundMesh">The standardized ground mesh of the simulation.</param>
        /// <param name="globalSeed">The seed of the simulation.</param>
        /// <param name="i">The index of the agent type.</param>
        /// <param name="j">The index of the instance within its agent type.</param>
        public HIVE_CA_AgentInstance(HIVE_CA_AgentType agentType, Mesh groundMesh, int globalSeed, int i, int j)
        {
            // Agent Seed
            _AgentSeed = globalSeed + i * 29 ^ j + 105;

            // Agent random
            _AgentRandom = new Random(_AgentSeed);

            // Select Gate
            var gate = agentType._Gates[_AgentRandom.Next(0, agentType._Gates.Count)];
            int gateCell = groundMesh.ClosestMeshPoint(gate._Location, 0).FaceIndex;

            // Select Targets
            List<int> agentTargets = new List<int>();

            // randomize targets list
            List<HIVE_CA_Program> randomTargets = new List<HIVE_CA_Program>(agentType._Targets);
            // The shuffle uses the agent's own generator, so the same global seed and indices give
            // the same journey. The draw order is gate, shuffle, age, sociability, mass, height.
            Algorithms.Shuffle(randomTargets, _AgentRandom);

            // pull targets from list
            int max = 0;
            // When the gate is one of exactly JourneyLength programs, skipping it leaves only
            // JourneyLength - 1 to pick; e.g. journey 4 with the gate among 4 programs gives 3
            // targets.
            if (randomTargets.Contains(gate) && randomTargets.Count == agentType._JourneyLength)
            {
                max = agentType._JourneyLength - 1;
            }
            else
            {
                max = agentType._JourneyLength;
            }

            int targetCounter = 0;
            // Stops early when the programs run out, so the journey can hold fewer than max
            // targets.
            while (agentTargets.Count < max && targetCounter < randomTargets.Count)
            {
                Point3d point = randomTargets[targetCounter]._Location;
                // Compares locations, so any program placed exactly at the gate point is skipped,
                // not only the gate itself.
                if (point != gate._Location)
                {
                    agentTargets.Add(groundMesh.ClosestMeshPoint(point, 0).FaceIndex);
                }
                targetCounter += 1;
            }

            // Age
            _Age = (int)Math.Floor(agentType._SociabilityDefaults._AgeDomain.ParameterAt(_AgentRandom.NextDouble()));

            // Sociability
            _Sociability = agentType._Sociability.ParameterAt(_AgentRandom.NextDouble());

            // Mass
            _Mass = agentType._BehaviorDefaults._MassDomain.ParameterAt(_AgentRandom.NextDouble());

            // Height
            _Height = agentType._BehaviorDefaults._HeightDomain.ParameterAt(_AgentRandom.NextDouble());

            // Proximity Range
            _ProximityRange = agentType._SociabilityDefaults._PersonalSpaceRange;

            _AgentType = agentType._Name;
            _ID = new Tuple<int, int>(i, j);
            _Guid = Guid.NewGuid();
            _Gate = gateCell;
            _Targets = agentTargets;
            // The agent is not added to the gate cell's agent list here; that happens when the
            // simulation activates it.
            _CurrentLocation = gateCell;
            _Status = "MOVING";
        }

        #region methods
        /// <summary>
        /// Tries to start an interaction with one of the other agents in the ground cell.
        /// </summary>
        /// <returns>True if an interaction started.</returns>
        internal bool Socialize(List<HIVE_CA_AgentInstance> agentsInCell, HIVE_CA_Environment environment, HIVE_CA_SimulationDefaults defaults)
        {
            // Loop through the agents in the cell and determine if they want to interact
            for (int i = 0; i < agentsInCell.Count; i++)
            {
                HIVE_CA_AgentInstance agent = agentsInCell[i];

                // the cell holds the agent itself too
                if (agent == this)
                {
                    continue;
                }

                // Evaluate Age Difference
                if (Math.Abs(_Age - agent._Age) >= 20 && _AgentRandom.NextDouble() < defaults._AgeInfluence)
                {
                    // The age test draws a random number only for pairs 20 or more years apart.
                    continue;
                }
                else if (_PreviouslyInteractedAgents.Contains(agent))
                {
                    // Both agents record each other, so a pair interacts at most once.
                    continue;
                }

                // Evaluate Sociability Tolerance
                double difference = Math.Abs(_Sociability - agent._Sociability);
                if (difference < defaults._SociabilityTolerance)
                {
                    // Evaluate Environment
                    double hangoutProbability = _AgentRandom.NextDouble();
                    // Environment sociability acts as a probability: at 1 or more the check always
                    // passes, at 0 or less it never does.
                    if (hangoutProbability < environment._Sociability)
                    {
                        // Agent Status Modifier
                        _Status = "SOCIALIZING";
                        // The partner's state is changed from here, even if it was already visited
                        // in this iteration.
                        agent._Status = "SOCIALIZING";

                        _SocialInteractions += 1;
                        agent._SocialInteractions += 1;

                        // Interaction Counter
                        int interactionTimeVal = _AgentRandom.Next((int)defaults._InteractionTime.Min, (int)defaults._InteractionTime.Max);
                        // Random.Next excludes the upper bound, so the counter lies in [Min, Max -
                        // 1] after truncation, or is Min when both are equal. Both partners share
                        // it, so they end together.
                        _InteractionCounter = interactionTimeVal;
                        agent._InteractionCounter = interactionTimeVal;

                        // Add to list
                        _PreviouslyInteractedAgents.Add(agent);
                        agent._PreviouslyInteractedAgents.Add(this);
                        // At most one interaction starts per call.
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Chooses the adjacent ground cell the agent moves to.
        /// </summary>
        /// <returns>The face index of the chosen cell, or of the current cell if the agent keeps still or every adjacent cell is an obstacle or full.</returns>
        internal int Move(Dictionary<int, GroundCellClass> groundDictionary, HIVE_CA_SimulationDefaults defaults)
        {
            // Age, mass and height weighting - the pace of the agent, as the chance to take a step in this iteration
            var ageMassHeightWeighting = Algorithms.GetAgeMassHeightWeighting(_Age, _Mass, _Height, defaults._AgeInfluence, defaults._MassInfluence, defaults._HeightInfluence);
            // The weighting is the chance of stepping this iteration; a draw at or above it keeps
            // the agent in place.
            if (_AgentRandom.NextDouble() >= ageMassHeightWeighting)
            {
                return _CurrentLocation;
            }

            // Requires a non-empty target list; only the current target guides the step.
            Dictionary<int, int> stepsToTarget = GetStepsToTarget(groundDictionary, _Targets[0]);
            // No step count reaches the number of cells, so this marks cells outside the search,
            // such as obstacles or cut-off areas.
            int unreachable = groundDictionary.Count;
            int currentSteps = stepsToTarget.TryGetValue(_CurrentLocation, out int steps) ? steps : unreachable;

            int nextLocation = _CurrentLocation;
            // Starting below any score lets the first eligible neighbor win; with none eligible
            // the agent stays.
            double bestScore = double.MinValue;
            foreach (var direction in groundDictionary[_CurrentLocation]._AdjacentCells)
            {
                int directionCell = direction.Key;
                GroundCellClass cell = groundDictionary[directionCell];

                // never onto an obstacle or a full cell
                if (!cell._Visitable || cell._Agents.Count >= cell._Capacity)
                {
                    continue;
                }

                // Destination - one step closer to (1), as far from (0) or one step further from (-1) the target
                int directionSteps = stepsToTarget.TryGetValue(directionCell, out steps) ? steps : unreachable;
                // Clamped to one step either way: current 5 and neighbor 4 give 1, neighbor 6
                // gives -1, and leaving an unreachable cell of a 100-cell ground for a cell 7
                // steps away gives 93, clamped to 1.
                double destination = Math.Max(-1, Math.Min(1, currentSteps - directionSteps));

                // Sociability - how close the sociability observed along the direction is to the agent's own
                double sociability = 1.0 - Math.Min(1.0, Math.Abs(ObserveSociability(groundDictionary, directionCell, direction.Value) - _Sociability));

                // Movement History - avoid the last locations
                double history = _PreviousLocations.Contains(directionCell) ? defaults._MovementHistoryInfluence : 0.0;

                // Random Noise
                double noise = _AgentRandom.NextDouble() * defaults._RandomNoiseInfluence;

                // E.g. destination influence 2, destination 1, sociability 0.8, history 0.5 and
                // noise 0.1 give 2.4.
                double score = defaults._DestinationInfluence * destination + sociability - history + noise;
                // Strictly greater, so on a tie the direction enumerated first keeps the step.
                if (score > bestScore)
                {
                    bestScore = score;
                    nextLocation = directionCell;
                }
            }
            return nextLocation;
        }

        internal void StoreData(Point3d location)
        {
            // Footpath
            _Footpath.Add(location);

            // Sociability Status
            _SocializationData.Add(_Status);
        }

        // mean sociability of the visitable cells along a direction, up to the proximity range
        private double ObserveSociability(Dictionary<int, GroundCellClass> groundDictionary, int directionCell, Dictionary<int, List<int>> furtherCells)
        {
            // Counting the direction cell first keeps count at least 1, so the mean never divides
            // by zero.
            double sum = groundDictionary[directionCell]._Sociability;
            int count = 1;
            // Levels 1 to range - 1 are read, and a range of 1 or less reads only the direction
            // cell. E.g. 0.6 with visitable level-1 cells of 0.4 and 0.8 gives 1.8 / 3 = 0.6.
            for (int level = 1; level < _ProximityRange; level++)
            {
                if (!furtherCells.TryGetValue(level, out List<int> levelCells))
                {
                    continue;
                }
                foreach (int face in levelCells)
                {
                    if (groundDictionary[face]._Visitable)
                    {
                        sum += groundDictionary[face]._Sociability;
                        count++;
                    }
                }
            }
            return sum / count;
        }

        // steps from every cell to the target over the visitable cells (breadth-first from the target)
        private static Dictionary<int, int> GetStepsToTarget(Dictionary<int, GroundCellClass> groundDictionary, int target)
        {
            // One cache per ground dictionary instance; it goes with the dictionary, and a
            // duplicated ground builds its own.
            var groundTargets = _StepsToTargets.GetOrCreateValue(groundDictionary);
            // Agents sharing a ground may ask at the same time; the lock lets only one build a
            // target's table.
            lock (groundTargets)
            {
                if (groundTargets.TryGetValue(target, out Dictionary<int, int> stepsToTarget))
                {
                    return stepsToTarget;
                }

                // The target gets 0 even if it is not visitable.
                stepsToTarget = new Dictionary<int, int>() { { target, 0 } };
                var queue = new Queue<int>();
                queue.Enqueue(target);
                while (queue.Count > 0)
                {
                    int face = queue.Dequeue();
                    foreach (int adjacentFace in groundDictionary[face]._AdjacentCells.Keys)
                    {
                        // Only visitable cells are entered, and the first visit gives the shortest
                        // count. Counts run outward from the target, so they equal steps to it as
                        // long as adjacency is symmetric.
                        if (!stepsToTarget.ContainsKey(adjacentFace) && groundDictionary[adjacentFace]._Visitable)
                        {
                            stepsToTarget.Add(adjacentFace, stepsToTarget[face] + 1);
                            queue.Enqueue(adjacentFace);
                        }
                    }
                }

                // The cached table is shared by every agent on this ground and must not be
                // changed; later changes to visitability are not picked up.
                groundTargets.Add(target, stepsToTarget);
                return stepsToTarget;
            }
        }

        public override string ToString()
        {
            return "H.I.V.E. CA Agent Instance";
        }
        #endregion
    }
}
