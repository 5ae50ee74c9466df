/*
 * Simulates one pedestrian. The constructor draws its gate, targets and body and social attributes
 * from an agent type using a per-agent seeded Random. Each step, Move sums driving, social,
 * obstacle, program and noise forces into a velocity without changing the location. Socialize
 * pairs this agent with a nearby one and marks both as socializing, and StoreData appends the
 * step's location, velocity and status to the history lists. All random draws come from
 * _AgentRandom, so results depend on the seed and on the order in which these methods are called.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;

using HIVE.DefaultParameters;
using HIVE.Utilities;


namespace HIVE.CustomObjectClasses
{
    public class HIVE_Physics_AgentInstance
    {
        internal string _AgentType;
        public Tuple<int, int> _ID;
        public Guid _Guid;
        internal int _AgentSeed;
        /// <summary>
        /// Every random choice made by this agent uses this generator, so one extra or missing draw
        /// shifts all later ones.
        /// </summary>
        internal Random _AgentRandom;
        internal Tuple<int, int> _GridLocation = new Tuple<int, int>(-1, -1);

        public Point3d _Gate;
        public List<Point3d> _Targets;
        public List<Point3d> _Path = new List<Point3d>();
        public int _Age;
        public double _Sociability;
        public double _Mass;
        public double _Height;
        public double _BaseVelocity;
        public double _Fitness;
        public double _PersonalSpace;
        public Point3d _CurrentLocation;
        public Vector3d _CurrentVelocity;
        public Point3d _LocalTarget;
        public string _Status; // MOVING, SOCIALIZING
        /// <summary>
        /// Filled on both agents at once in Socialize, which keeps any pair from interacting twice.
        /// </summary>
        public List<HIVE_Physics_AgentInstance> _PreviouslyInteractedAgents = new List<HIVE_Physics_AgentInstance>();
        public List<Point3d> _Footpath = new List<Point3d>();
        public List<Vector3d> _VelocityData = new List<Vector3d>();
        public List<string> _SocializationData = new List<string>();
        public int _SocialInteractions = 0;
        /// <summary>
        /// Set to the same value on both partners when they start socializing.
        /// </summary>
        internal int _InteractionCounter;
        public int _TimeSocializing = 0;
        public int _ActiveTime = 0;
        public int _StartIteration = 0;

        private HIVE_Formulas _Formulas = new HIVE_Formulas();

        public HIVE_Physics_AgentInstance() { }

        /// <summary>
        /// In the seed, ^ binds more loosely than +, so it is (globalSeed + i*23) XOR (j + 85).
        /// With globalSeed 0, i 1 and j 0 that is 23 XOR 85 = 66.
        /// </summary>
        public HIVE_Physics_AgentInstance(HIVE_Physics_AgentType agentType, int globalSeed, int i, int j, HIVE_PathNetwork pathNetwork)
        {
            // Agent Seed
            _AgentSeed = globalSeed + i * 23 ^ j + 85;

            // Agent random
            _AgentRandom = new Random(_AgentSeed);

            // Select Gate
            var gate = agentType._Gates[_AgentRandom.Next(0, agentType._Gates.Count)];
            Point3d startPt = gate._Location;

            // Select Targets
            List<Point3d> agentTargets = new List<Point3d>();

            // randomize targets list
            List<HIVE_Physics_Program> randomTargets = new List<HIVE_Physics_Program>(agentType._Targets);
            // The shuffle uses the agent's generator, so the same seed always gives the same
            // target order.
            Algorithms.Shuffle(randomTargets, _AgentRandom);

            // pull targets from list
            int max = 0;
            // When the gate is itself one of the targets and there are exactly _JourneyLength
            // targets, one fewer is requested, since the gate's location is skipped below.
            if (randomTargets.Contains(gate) && randomTargets.Count == agentType._JourneyLength)
            {
                max = agentType._JourneyLength - 1;

            }
            else
            {
                max = agentType._JourneyLength;
            }

            int targetCounter = 0;
            // Walks the shuffled list in order. If the list runs out before max points are
            // collected, the index exception ends the loop with fewer targets.
            while (agentTargets.Count < max)
            {
                try
                {
                    Point3d point = randomTargets[targetCounter]._Location;
                    // Any target at the gate's exact location is skipped, including other programs
                    // placed at that point.
                    if (point != startPt)
                    {
                        agentTargets.Add(point);
                    }
                    targetCounter += 1;
                }
                catch { break; }
            }

            // Age
            _Age = (int)Math.Floor(agentType._SociabilityDefaults._AgeDomain.ParameterAt(_AgentRandom.NextDouble()));

            // Sociability
            _Sociability = agentType._Sociability.ParameterAt(_AgentRandom.NextDouble());

            // Mass
            _Mass = agentType._BehaviorDefaults._MassDomain.ParameterAt(_AgentRandom.NextDouble());

            // Height
            _Height = agentType._BehaviorDefaults._HeightDomain.ParameterAt(_AgentRandom.NextDouble());

            // Velocity
            _BaseVelocity = agentType._BehaviorDefaults._BaseVelocityDomain.ParameterAt(_AgentRandom.NextDouble());

            // Fitness
            _Fitness = agentType._BehaviorDefaults._FitnessDomain.ParameterAt(_AgentRandom.NextDouble());

            // Personal Space
            _PersonalSpace = agentType._SociabilityDefaults._PersonalSpaceDomain.ParameterAt(_AgentRandom.NextDouble());

            // Interval.ParameterAt maps each 0–1 draw linearly into its domain above; for example
            // 0.5 in [20, 60] gives an age of 40.
            _AgentType = agentType._Name;
            _ID = new Tuple<int, int>(i, j);
            _Guid = Guid.NewGuid();
            _Gate = startPt;
            _Targets = agentTargets;
            _CurrentLocation = startPt;
            _Status = "MOVING";
        }

        /// <summary>
        /// True once the agent is within tolerance of the last path point; _Path must not be empty,
        /// or Last throws.
        /// </summary>
        internal bool TerminatePedestrian(double tolerance)
        {
            double distance = _CurrentLocation.DistanceTo(_Path.Last());
            if (distance <= tolerance)
            {
                return true;
            }
            else { return false; }
        }

        /// <summary>
        /// True once the agent is within tolerance of its current local target.
        /// </summary>
        internal bool ChangeLocalDestination(double tolerance)
        {
            double distance = _CurrentLocation.DistanceTo(_LocalTarget);
            if (distance <= tolerance)
            {
                return true;
            }
            else { return false; }
        }

        /// <summary>
        /// Returns the step velocity and stores it in _CurrentVelocity; the agent's location is
        /// left for the caller to advance.
        /// </summary>
        internal Vector3d Move(SpatialHash3D spatialGrid, HIVE_Physics_Environment environment, List<HIVE_Physics_Program> programs, HIVE_Physics_SimulationDefaults defaults)
        {
            // Compute Forces > "driving" force > anisotropic | "social" force > isotropic, anisotropic || "obstacle" geometry force > isotropic, anisotropic
            // found at https://pmc.ncbi.nlm.nih.gov/articles/PMC4497665/#s3

            // Driving Force - anisotropic - moving toward target
            Vector3d drivingForce = _Formulas.DrivingForce(_CurrentLocation, _LocalTarget, _BaseVelocity);

            // Social Force - anisotropic - moving around embodied agent
            Vector3d socialRepulsionVector = CalculateSocialRepulsionVector(spatialGrid);

            // Calculate Geometry Repulsion Force - anisotropic - moving around obstacles
            double perceptionRadius = _PersonalSpace;
            // An axis-aligned cube of half-width _PersonalSpace; the same candidate list feeds
            // both the repulsion force and the containment test below.
            BoundingBox searchBox = new BoundingBox(
                _CurrentLocation - new Vector3d(perceptionRadius, perceptionRadius, perceptionRadius),
                _CurrentLocation + new Vector3d(perceptionRadius, perceptionRadius, perceptionRadius)
            );
            List<int> candidateIndices = new List<int>();
            environment._ObstaclesRTree.Search(searchBox, (sender, args) => candidateIndices.Add(args.Id));
            Vector3d obstacleRepulsionVector = CalculateObstacleRepulsionVector(environment, candidateIndices);

            // Program Attraction Force - anisotropic - moving toward desirable programs
            Vector3d programAttractionVector = CalculateProgramAttractionVector(environment._ProgramRTree, programs, defaults);

            // Calculate Noise - brownian motion
            Vector3d randomNoise = CalculateRandomNoiseVector(defaults);

            // Apply Forces
            Vector3d force = drivingForce + socialRepulsionVector + obstacleRepulsionVector + programAttractionVector + randomNoise;

            // The whole summed force is scaled by one age, mass and height factor.
            var ageMassHeightWeighting = Algorithms.GetAgeMassHeightWeighting(_Age, _Mass, _Height, defaults._AgeInfluence, defaults._MassInfluence, defaults._HeightInfluence);
            force *= ageMassHeightWeighting;

            // Trial position, used only to test whether the step would end inside an obstacle.
            Point3d nextLocation = _CurrentLocation + force;

            bool forceAllowed = true;
            for (int i = 0; i < candidateIndices.Count; i++)
            {
                Curve geometry = environment._Obstacles[candidateIndices[i]];
                // Containment is tested in the world XY plane with the active document's absolute
                // tolerance, so the candidates are treated as planar closed outlines.
                PointContainment containment = geometry.Contains(nextLocation, Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                if (containment == PointContainment.Inside)
                {
                    forceAllowed = false;
                    break;
                }
            }

            // Update velocity
            Vector3d velocity;
            // A step that would end inside an obstacle is cancelled entirely instead of being
            // shortened.
            if (forceAllowed)
            {
                velocity = force;
            }
            else
            {
                velocity = new Vector3d(0, 0, 0);
            }

            _CurrentVelocity = velocity;
            return velocity;
        }

        /// <summary>
        /// Returns the agents the spatial grid finds within _PersonalSpace of this one.
        /// </summary>
        internal List<HIVE_Physics_AgentInstance> CalculateCloseAgentInstances(SpatialHash3D spatialGrid)
        {
            // Query Close Pedestrians
            return spatialGrid.Query(this, _PersonalSpace);
        }

        /// <summary>
        /// Tries the nearby agents in list order and pairs with the first one that passes every
        /// test, returning true. It returns false if none qualifies.
        /// </summary>
        internal bool Socialize(List<HIVE_Physics_AgentInstance> closePedestrians, HIVE_Physics_Environment environment, HIVE_Physics_SimulationDefaults defaults)
        {
            // Get Weighting by Time and Month
            var timeMonthWeighting = Algorithms.GetTimeMonthWeighting(environment._MilieuDefaults._TimeOfDay, environment._MilieuDefaults._Month, 1, 0.3);
            // Blends the time and month weighting by its influence: with influence 0.5 and
            // weighting 0.4 the result is 0.5 + 0.2 = 0.7.
            double weightedTimeMonthInfluence = 1 - defaults._TimeMonthInfluence + (defaults._TimeMonthInfluence * timeMonthWeighting);

            // Loop through close pedestrians and determine if they want to interact
            for (int i = 0; i < closePedestrians.Count; i++)
            {
                // A random draw for the age test happens only when the ages differ by 20 or more,
                // because of short-circuit evaluation.
                HIVE_Physics_AgentInstance agent = closePedestrians[i];

                // Evaluate Age Difference
                if (Math.Abs(_Age - agent._Age) >= 20 && _AgentRandom.NextDouble() < defaults._AgeInfluence)
                {
                    continue;
                }
                else if (_PreviouslyInteractedAgents.Contains(agent))
                {
                    continue;
                }
                else
                {
                    double sociabilitySelf = this._Sociability;
                    double sociabilityOther = agent._Sociability;
                    double difference = Math.Abs(sociabilitySelf - sociabilityOther);

                    // Evaluate Sociability Tolerance
                    if (difference < defaults._SociabilityTolerance)
                    {
                        // Evaluate Environment
                        double hangoutProbability = this._AgentRandom.NextDouble();
                        // The acceptance chance is the environment's sociability times the
                        // weighted time and month influence.
                        if (hangoutProbability < environment._Sociability * weightedTimeMonthInfluence)
                        {
                            // Agent Status Modifier
                            this._Status = "SOCIALIZING";
                            agent._Status = "SOCIALIZING";

                            this._SocialInteractions += 1;
                            agent._SocialInteractions += 1;

                            // Interaction Counter
                            int interactionTimeVal = this._AgentRandom.Next((int)defaults._InteractionTime.Min, (int)defaults._InteractionTime.Max);
                            // Random.Next excludes its upper bound, so the shared duration runs
                            // from Min up to Max−1.
                            this._InteractionCounter = interactionTimeVal;
                            agent._InteractionCounter = interactionTimeVal;

                            // Add to list
                            this._PreviouslyInteractedAgents.Add(agent);
                            agent._PreviouslyInteractedAgents.Add(this);
                            return true;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Appends one entry to each of the three history lists, keeping them the same length.
        /// </summary>
        internal void StoreData()
        {
            // Footpath
            _Footpath.Add(this._CurrentLocation);

            // Velocity
            _VelocityData.Add(_CurrentVelocity);

            // Sociability Status
            _SocializationData.Add(_Status);
        }

        /// <summary>
        /// Neighbours within twice the personal space push back, using half the personal space as
        /// the formula's range.
        /// </summary>
        private Vector3d CalculateSocialRepulsionVector(SpatialHash3D spatialGrid)
        {
            // Calculate Social Forces - in the current position not an intermediate position
            List<HIVE_Physics_AgentInstance> neighbors = spatialGrid.Query(this, 2 * _PersonalSpace);
            Vector3d socialRepulsionForce = new Vector3d();
            if (neighbors.Count != 0)
            {
                for (int i = 0; i < neighbors.Count; i++)
                {
                    Point3d otherPoint = neighbors[i]._CurrentLocation;
                    Vector3d repulsionForce = _Formulas.RepulsionForce(_CurrentLocation, otherPoint, _BaseVelocity, _PersonalSpace / 2);
                    socialRepulsionForce += repulsionForce;
                }
            }
            return socialRepulsionForce;
        }

        private Vector3d CalculateObstacleRepulsionVector(HIVE_Physics_Environment environment, List<int> candidateIndices)
        {
            Vector3d localObstacleRepulsionForce = new Vector3d();
            foreach (var idx in candidateIndices)
            {
                // This ClosestPoint overload succeeds only when the curve comes within
                // _PersonalSpace, so farther obstacles in the box add nothing.
                if (environment._Obstacles[idx].ClosestPoint(_CurrentLocation, out double t, _PersonalSpace))
                {
                    Point3d collisionPoint = environment._Obstacles[idx].PointAt(t);
                    Vector3d repulsionForce = _Formulas.RepulsionForce(_CurrentLocation, collisionPoint, _BaseVelocity, _PersonalSpace);
                    localObstacleRepulsionForce += repulsionForce;
                }
            }
            return localObstacleRepulsionForce;
        }

        /// <summary>
        /// Pulls the agent toward programs within five times its personal space, each pull having a
        /// size of base velocity times that program's sociability.
        /// </summary>
        private Vector3d CalculateProgramAttractionVector(RTree programRTree, List<HIVE_Physics_Program> programs, HIVE_Physics_SimulationDefaults defaults)
        {
            Vector3d localProgramAttractionForce = new Vector3d();
            double searchRadius = 5 * _PersonalSpace;

            BoundingBox searchBox = new BoundingBox(
                _CurrentLocation - new Vector3d(searchRadius, searchRadius, searchRadius),
                _CurrentLocation + new Vector3d(searchRadius, searchRadius, searchRadius)
            );

            List<int> candidateIndices = new List<int>();
            programRTree.Search(searchBox, (sender, args) => candidateIndices.Add(args.Id));

            foreach (var idx in candidateIndices)
            {
                Point3d programLoc = programs[idx]._Location;
                double distance = this._CurrentLocation.DistanceTo(programLoc);

                // The box corners reach farther than the radius, so the exact distance filters
                // them out.
                if (distance < searchRadius) // Adjust attraction range
                {
                    Vector3d attractionForce = new Vector3d(
                        programLoc.X - this._CurrentLocation.X,
                        programLoc.Y - this._CurrentLocation.Y,
                        programLoc.Z - this._CurrentLocation.Z
                    );
                    attractionForce.Unitize();
                    attractionForce *= this._BaseVelocity * programs[idx]._Sociability;
                    localProgramAttractionForce += attractionForce;
                }
            }
            return localProgramAttractionForce;
        }

        /// <summary>
        /// A planar unit direction scaled by base velocity and the noise influence. X and Y are
        /// uniform in [−1, 1) before unitizing.
        /// </summary>
        private Vector3d CalculateRandomNoiseVector(HIVE_Physics_SimulationDefaults defaults)
        {
            // Random Noise Force
            double noiseX = this._AgentRandom.NextDouble() * 2 - 1;
            double noiseY = this._AgentRandom.NextDouble() * 2 - 1;
            Vector3d randomNoise = new Vector3d(noiseX, noiseY, 0);
            randomNoise.Unitize();
            randomNoise *= this._BaseVelocity * defaults._RandomNoiseInfluence;
            return randomNoise;
        }

        public override string ToString()
        {
            return "H.I.V.E. Physics Agent Instance";
        }

    }
}
