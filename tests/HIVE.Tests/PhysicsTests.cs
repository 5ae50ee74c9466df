/*
 * Tests the physics simulation components inside a test Grasshopper scene. Each construct
 * component (program, agent type, environment) is first built from set inputs, then driven through
 * bad values with Refused, which checks the message, the empty outputs and the recovery. The
 * end-to-end tests start from Scene.Physics(), solve it, and read the Compile and Run outputs by
 * name. AssertNetworkAvoids and AssertRunConverged share the obstacle rectangles to check the path
 * network and the finished run. A few tests build simulation, agent and environment objects
 * directly to check termination, neighbour search and random noise without a scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using HIVE.Constructors.Physics;
using HIVE.CustomObjectClasses;
using HIVE.DefaultParameters;
using HIVE.Example;
using HIVE.Templates;
using HIVE.Utilities;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;
using static HIVE.Tests.Refusal;

namespace HIVE.Tests
{
    public class PhysicsTests
    {
        // The plan rectangles (x0, y0, x1, y1) of the obstacles of Scene.Physics(): two curves and the box
        private static readonly List<double[]> SceneObstacles = new List<double[]> { new[] { 10.0, 5, 14, 20 }, new[] { 24.0, 12, 30, 16 }, new[] { 16.0, 22, 20, 26 } };

        /// <summary>
        /// Strict inequalities make a point on an obstacle edge count as outside, and only X and Y
        /// are tested, so height is ignored; for example, (10, 10) lies on the left edge of the
        /// first rectangle and is not inside.
        /// </summary>
        private static bool Inside(Point3d p, List<double[]> obstacles) => obstacles.Any(o => p.X > o[0] && p.X < o[2] && p.Y > o[1] && p.Y < o[3]);

        // Every node of the path network and every point along its lines lies outside the obstacles
        private static void AssertNetworkAvoids(Scene scene, List<double[]> obstacles)
        {
            // Single() fails the test unless Compile gives exactly one network.
            var network = (HIVE_PathNetwork)Scene.Output(scene.Compile, "Path Network").Single();
            Assert.DoesNotContain(network._PathNetworkPoints, p => Inside(p, obstacles));
            foreach (Curve line in network._PathNetworkCurves)
            {
                // Each curve is treated as the straight segment between its end points, sampled at
                // 101 evenly spaced points (t = 0, 0.01 … 1); with start (0, 0) and end (20, 10),
                // i = 50 gives (10, 5), a corner of the first rectangle, which counts as outside.
                Assert.DoesNotContain(Enumerable.Range(0, 101), i => Inside(line.PointAtStart + (line.PointAtEnd - line.PointAtStart) * (i / 100.0), obstacles));
            }
        }

        // Converged, every agent at its last target, no footpath in an obstacle, some social interactions
        private static void AssertRunConverged(Scene scene, List<double[]> obstacles)
        {
            var results = (HIVE_Physics_SimulationData)Scene.Output(scene.Run, "Simulation Results").Single();
            // The run must take at least 100 iterations and fewer than 500 (both bounds
            // inclusive).
            Assert.InRange(results._TotalIterations, 100, 499);
            // The remark must quote the same iteration count that the results object holds.
            Assert.Equal($"Simulation converged at iteration: {results._TotalIterations}", Scene.Output(scene.Run, "Remarks").Single());
            Assert.Equal(8, results._SimulationAgentInstances.Count);
            // An agent counts as arrived within 1.5 units of its last target, not exactly on it.
            Assert.All(results._SimulationAgentInstances, a => Assert.True(a._CurrentLocation.DistanceTo(a._Targets.Last()) <= 1.5));
            Assert.DoesNotContain(results._SimulationAgentInstances.SelectMany(a => a._Footpath), p => Inside(p, obstacles));
            Assert.True(results._TotalSocialInteractions > 0);
        }

        [Fact]
        public void ProgramIsBuiltAndReportsBadInputs()
        {
            var scene = new Scene();
            var program = scene.Place(new ConstructPhysicsProgram());
            Scene.Set(program, "Name", "Cafe");
            Scene.Set(program, "Location", new Point3d(3, 4, 0));
            Scene.Set(program, "Target", false);
            scene.Solve();
            var built = (HIVE_Physics_Program)Scene.Output(program, "Program").Single();
            // Only Target was set to false, yet Gate comes out true, and the unset sociability
            // domain ends at 0.75.
            Assert.Equal(("Cafe", new Point3d(3, 4, 0), true, false, 0.75), (built._Name, built._Location, built._Gate, built._Target, built._SociabilityDomain.T1));

            // Each Refused call restores the good value, so the next check starts from a valid
            // component.
            Refused(scene, program, "Name", "", "Cafe", "Please set a name for the agent type");
            Refused(scene, program, "Sociability", new Interval(-0.5, 0.5), new Interval(0, 1), "The sociability of an agent type must range between 0.0 and 1.0");
            Refused(scene, program, "Location", Point3d.Unset, new Point3d(3, 4, 0), "Please set a valid point location");
        }

        [Fact]
        public void AgentTypeIsBuiltAndReportsBadInputs()
        {
            var scene = new Scene();
            var gate = scene.Place(new ConstructPhysicsProgram());
            Scene.Set(gate, "Location", new Point3d(2, 2, 0));
            var target = scene.Place(new ConstructPhysicsProgram());
            Scene.Set(target, "Location", new Point3d(38, 28, 0));
            var type = scene.Place(new ConstructPhysicsAgentType());
            // The same program feeds both Gates and Targets, so gate and target coincide and the
            // component reports an error.
            Scene.Wire(gate, type, "Gates");
            Scene.Wire(gate, type, "Targets");
            scene.Solve();
            Assert.Equal(new[] { "Gate and Target cannot be the same location!" }, type.RuntimeMessages(GH_RuntimeMessageLevel.Error));

            // A second program is added as another Targets source, so the input now holds two
            // targets, and the same-location error is expected to clear.
            Scene.Wire(target, type, "Targets");
            // With two targets, a journey length of 3 is refused and 2 is accepted.
            Refused(scene, type, "Journey Length", 3, 2, "Journey length must be less than or equal to the number of targets");
            var built = (HIVE_Physics_AgentType)Scene.Output(type, "Agent Type").Single();
            // These are the built values left unset by the test: name, count 100, and a base
            // velocity domain ending at 1.4.
            Assert.Equal(("Agents", 100, 2, 1, 2, 1.4), (built._Name, built._Count, built._JourneyLength, built._Gates.Count, built._Targets.Count, built._BehaviorDefaults._BaseVelocityDomain.T1));

            Refused(scene, type, "Name", "", "Agents", "Please set a name for the agent type");
            Refused(scene, type, "Sociability", new Interval(0, 1.5), new Interval(0, 1), "The sociability of an agent type must range inclusively between 0.0 and 1.0");
            Refused(scene, type, "Count", 0, 3, "Please set at least one agent");
            Refused(scene, type, "Journey Length", 0, 1, "Journey length must be greater than 0");

            // Each entry pushes one domain of otherwise default "Meters" behaviour defaults to an
            // invalid bound and pairs it with the expected error.
            var behavior = new (string Message, HIVE_Physics_BehaviorDefaults Defaults)[]
            {
                ("The mass domain default parameter minimum must be greater than 0.0", new HIVE_Physics_BehaviorDefaults("Meters") { _MassDomain = new Interval(0, 100) }),
                ("The height domain default parameter minimum must be greater than 0.0", new HIVE_Physics_BehaviorDefaults("Meters") { _HeightDomain = new Interval(0, 195) }),
                ("The base velocity domain default parameter minimum must be greater than 0.0", new HIVE_Physics_BehaviorDefaults("Meters") { _BaseVelocityDomain = new Interval(0, 1) }),
                ("The fitness default parameter must range inclusively between 0.0 and 1.0", new HIVE_Physics_BehaviorDefaults("Meters") { _FitnessDomain = new Interval(-0.5, 1) }),
            };
            foreach (var (message, defaults) in behavior)
            {
                // The good value is a fresh set of "Meters" defaults, which must be accepted
                // again.
                Refused(scene, type, "Behavior Defaults", defaults, new HIVE_Physics_BehaviorDefaults("Meters"), message);
            }
            Refused(scene, type, "Sociability Defaults", new HIVE_Physics_SociabilityDefaults("Meters") { _AgeDomain = new Interval(0, 75) }, new HIVE_Physics_SociabilityDefaults("Meters"),
                "The age domain default parameter minimum must be greater than 0.0");
            // The personal space minimum may be 0, unlike age, so a negative minimum is needed to
            // trigger the error.
            Refused(scene, type, "Sociability Defaults", new HIVE_Physics_SociabilityDefaults("Meters") { _PersonalSpaceDomain = new Interval(-1, 1) }, new HIVE_Physics_SociabilityDefaults("Meters"),
                "The personal space domain default parameter minimum must be greater than or equal to 0.0");
        }

        [Fact]
        public void EnvironmentIsBuiltAndReportsBadInputs()
        {
            var scene = new Scene();
            var environment = scene.Place(new ConstructPhysicsEnvironment());
            Scene.Set(environment, "Boundary", Scene.Rectangle(0, 0, 40, 30));
            Scene.Set(environment, "Obstacles", Scene.Rectangle(10, 5, 14, 20));
            scene.Solve();
            var built = (HIVE_Physics_Environment)Scene.Output(environment, "Environment").Single();
            // Unset values: sociability 0.5 and month 6; the single rectangle gives one obstacle.
            Assert.Equal((0.5, 1, 6), (built._Sociability, built._Obstacles.Count, built._MilieuDefaults._Month));

            Refused(scene, environment, "Global Sociability", 1.5, 0.5, "The sociability of the environment type must range between 0.0 and 1.0");
            // A zero-length line, with both ends at (1, 1), is refused as an error, whereas the
            // obstacle test below only warns about an open line.
            Refused(scene, environment, "Obstacles", new LineCurve(new Point3d(1, 1, 0), new Point3d(1, 1, 0)), Scene.Rectangle(10, 5, 14, 20), "Please provide valid obstacle geometry");
            // Three points without a closing segment give an open boundary, which is refused.
            Refused(scene, environment, "Boundary", new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(40, 0, 0), new Point3d(40, 30, 0) }), Scene.Rectangle(0, 0, 40, 30),
                "Please provide a valid, closed environment boundary curve");
            // Each milieu entry sets a single value just outside its range: month 13, hour 25,
            // noise upper bound 1.5.
            var milieu = new (string Message, HIVE_Physics_MilieuDefaults Defaults)[]
            {
                ("The month defaul parameter must be between 1 and 12, represeting each month of the year.", new HIVE_Physics_MilieuDefaults("Meters") { _Month = 13 }),
                ("The time defaul parameter must be between 0 and 24, representing each hour of the day.", new HIVE_Physics_MilieuDefaults("Meters") { _TimeOfDay = 25 }),
                ("The noise domain defaul parameter must range inclusively between 0.0 and 1.0.", new HIVE_Physics_MilieuDefaults("Meters") { _NoiseDomain = new Interval(0, 1.5) }),
            };
            foreach (var (message, defaults) in milieu)
            {
                Refused(scene, environment, "Milieu Defaults", defaults, new HIVE_Physics_MilieuDefaults("Meters"), message);
            }
        }

        [Fact]
        public void CompileRoutesEveryAgentFromItsGateAlongThePathNetworkToItsLastTarget()
        {
            var scene = Scene.Physics();
            scene.Solve();
            var simulation = (HIVE_Physics_Simulation)Scene.Output(scene.Compile, "Simulation").Single();
            // Each program's sociability must fall within 0.25 to 0.75.
            Assert.All(simulation._Programs, p => Assert.InRange(p._Sociability, 0.25, 0.75));
            var agents = Scene.Output(scene.Compile, "Agent Instances").Cast<HIVE_Physics_AgentInstance>().ToList();
            var network = (HIVE_PathNetwork)Scene.Output(scene.Compile, "Path Network").Single();
            // The scene's eight agents have one, one, one, then two targets each for the remaining
            // five.
            Assert.Equal(new[] { 1, 1, 1, 2, 2, 2, 2, 2 }, agents.Select(a => a._Targets.Count));
            foreach (var agent in agents)
            {
                Assert.Equal(new Point3d(2, 2, 0), agent._Gate);
                // Compile only places the agents, so each still stands at its gate.
                Assert.Equal(agent._Gate, agent._CurrentLocation);
                Assert.Equal(agent._Targets.Last(), agent._Path.Last());
                // The first path point is the local target the agent heads for first.
                Assert.Equal(agent._Path[0], agent._LocalTarget);
                // The dot product of the velocity with the vector from the gate (2, 2) to the
                // first path point must be positive, so the start velocity points less than 90°
                // away from that point; for path[0] = (10, 2) and velocity (1, 0.5), 1·8 + 0.5·0 =
                // 8 > 0.
                Assert.True(agent._CurrentVelocity.X * (agent._Path[0].X - 2) + agent._CurrentVelocity.Y * (agent._Path[0].Y - 2) > 0);
                var legs = new[] { agent._Gate }.Concat(agent._Path).ToList();
                // The gate followed by the path gives consecutive legs, and each leg must match a
                // network curve running in the same direction, so the route follows network edges.
                Assert.All(Enumerable.Range(1, legs.Count - 1), i => Assert.Contains(network._PathNetworkCurves, c => c.PointAtStart == legs[i - 1] && c.PointAtEnd == legs[i]));
            }
            AssertNetworkAvoids(scene, SceneObstacles);
        }

        [Fact]
        public void RunConvergesWithEveryAgentAtItsTargetAroundTheObstaclesAndSomeSocializing()
        {
            var scene = Scene.Physics();

            // In step mode, after each iteration, the Run component draws the moving and socializing agents
            ((HIVE_ComponentTemplate)scene.Run)._Mode = true;
            // Step mode is set before the solution is scheduled, so the drawn state comes from
            // stepping rather than from a full run.
            scene.Document.NewSolution(false);
            scene.Document.RunScheduledSolutions(20);
            // A fresh pipeline records only what this one DrawViewportWires call draws.
            var display = new DisplayPipeline();
            scene.Run.DrawViewportWires(new GH_PreviewArgs(display));
            // Four points are drawn, each in one of the two colours, blue or orange-red.
            Assert.Equal(4, display.Points.Count);
            Assert.All(display.Points, p => Assert.True(p.Color == System.Drawing.Color.Blue || p.Color == System.Drawing.Color.OrangeRed));

            ((HIVE_ComponentTemplate)scene.Run)._Mode = false;
            // With step mode off, a full solve runs the simulation through to the end.
            scene.Solve();
            AssertRunConverged(scene, SceneObstacles);
        }

        // An agent that leaves after every earlier one has finished still reaches its last target before the run converges
        [Fact]
        public void RunWaitsForAgentsLeavingAfterTheOthersFinished()
        {
            var scene = Scene.Physics();
            // A new-agent delay of 60 makes later agents leave after earlier ones have finished.
            Scene.Set(scene.Compile, "Simulation Defaults", new HIVE_Physics_SimulationDefaults("Meters") { _NewAgentsDelayTime = 60 });
            // The iteration limit is raised to 1000 so that the delayed agents have room to arrive
            // before it.
            Scene.Set(scene.Run, "Max Iterations", 1000);
            scene.Solve();
            var results = (HIVE_Physics_SimulationData)Scene.Output(scene.Run, "Simulation Results").Single();
            // The remark must report convergence, not a stop at the iteration limit.
            Assert.Equal($"Simulation converged at iteration: {results._TotalIterations}", Scene.Output(scene.Run, "Remarks").Single());
            Assert.All(results._SimulationAgentInstances, a => Assert.True(a._CurrentLocation.DistanceTo(a._Targets.Last()) <= 1.5));
        }

        // Targets in a courtyard walled in on every side cannot be reached along the path network: the agents are routed straight to them
        [Fact]
        public void TargetsOutOfReachOfThePathNetworkAreRoutedStraightTo()
        {
            var scene = Scene.Physics();
            // Four one-unit-thick walls enclose the square from (28, 18) to (38, 28) on all sides.
            Scene.Set(scene.Environment, "Obstacles", Scene.Rectangle(28, 18, 38, 19), Scene.Rectangle(28, 27, 38, 28), Scene.Rectangle(28, 18, 29, 28), Scene.Rectangle(37, 18, 38, 28));
            // Both targets, (35, 25) and (31, 21), lie inside the enclosed courtyard.
            Scene.Set(scene.FarTarget, "Location", new Point3d(35, 25, 0));
            Scene.Set(scene.SideTarget, "Location", new Point3d(31, 21, 0));
            // Run is switched off, so only Compile is checked.
            Scene.Set(scene.Run, "Run", false);
            scene.Solve();
            // Unreachable targets must not make Compile report an error.
            Assert.Empty(scene.Compile.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            var agents = Scene.Output(scene.Compile, "Agent Instances").Cast<HIVE_Physics_AgentInstance>().ToList();
            Assert.Equal(8, agents.Count);
            // The first path point is the first target itself, a straight route that skips the
            // network.
            Assert.All(agents, agent => Assert.Equal(agent._Targets[0], agent._Path[0]));
        }

        // An agent that reached its target leaves the neighbourhood of the agents still walking
        [Fact]
        public void AgentAtItsTargetIsNoLongerANeighbour()
        {
            // Only the defaults and the value 1 are given; the other arguments are null because
            // the test calls CheckForTermination directly.
            var simulation = new HIVE_Physics_Simulation(null, null, null, null, 1, new HIVE_Physics_SimulationDefaults("Meters"));
            // Its location equals its only path point, so it has arrived.
            var arrived = new HIVE_Physics_AgentInstance { _CurrentLocation = new Point3d(5, 5, 0), _Path = { new Point3d(5, 5, 0) } };
            // It stands 2 units from the arrived agent, within its personal space of 3, so it
            // would count that agent as a neighbour if it were still in the grid.
            var walking = new HIVE_Physics_AgentInstance { _CurrentLocation = new Point3d(7, 5, 0), _Path = { new Point3d(20, 5, 0) }, _PersonalSpace = 3 };
            var active = new List<HIVE_Physics_AgentInstance> { arrived, walking };
            // CheckForTermination removes finished agents from the list it is given and returns
            // the grid built for the rest.
            SpatialHash3D grid = simulation.CheckForTermination(active);
            Assert.Equal(new[] { walking }, active);
            Assert.Empty(walking.CalculateCloseAgentInstances(grid));
        }

        // The random noise of a step points every way, not only towards positive x and y
        [Fact]
        public void RandomNoisePointsEveryWay()
        {
            // Empty trees mean no obstacle or program can influence the step.
            var environment = new HIVE_Physics_Environment { _ObstaclesRTree = new RTree(), _ProgramRTree = new RTree() };
            // A seeded Random(1) makes the 40 steps repeat identically on every run.
            var agent = new HIVE_Physics_AgentInstance { _AgentRandom = new Random(1), _BaseVelocity = 1, _PersonalSpace = 1, _Age = 30, _Mass = 70, _Height = 170 };
            var defaults = new HIVE_Physics_SimulationDefaults("Meters") { _RandomNoiseInfluence = 1 };
            // Each call gets a new, empty hash grid and an empty program list, so noise is the
            // only influence left.
            var steps = Enumerable.Range(0, 40).Select(i => agent.Move(new SpatialHash3D(2), environment, new List<HIVE_Physics_Program>(), defaults)).ToList();
            Assert.Contains(steps, step => step.X < 0);
            Assert.Contains(steps, step => step.Y < 0);
        }

        [Fact]
        public void ObstacleCurvesBrepsAndMeshesAreKeptOutAndOpenCurvesSkipped()
        {
            var scene = Scene.Physics();
            // The Brep box takes the place of the scene's box, and the mesh covers the plan
            // rectangle from (19, 0.5) to (21, 9).
            Scene.Set(scene.Environment, "Obstacles", Scene.Rectangle(10, 5, 14, 20), Scene.Rectangle(24, 12, 30, 16),
                Brep.CreateFromBox(new BoundingBox(new Point3d(16, 22, 0), new Point3d(20, 26, 3))),
                Mesh.CreateFromPlane(Plane.WorldXY, new Interval(19, 21), new Interval(0.5, 9), 1, 1),
                new LineCurve(new Point3d(32, 20, 0), new Point3d(36, 24, 0)));
            scene.Solve();
            // Only the open line triggers a warning, and it is ignored as an obstacle.
            Assert.Equal(new[] { "Open obstacle geometry inputs will be ignored. Please ensure all obstracle geometry is properly closed." },
                scene.Environment.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            // The mesh's plan rectangle is added to the areas that the network and footpaths must
            // avoid.
            var obstacles = SceneObstacles.Concat(new[] { new[] { 19.0, 0.5, 21, 9 } }).ToList();
            AssertNetworkAvoids(scene, obstacles);
            AssertRunConverged(scene, obstacles);
        }

        [Fact]
        public void CompileAndRunReportBadInputs()
        {
            var scene = Scene.Physics();
            var warning = GH_RuntimeMessageLevel.Warning;
            // A seed of 0 is refused with a warning rather than an error, and 11 restores the
            // component.
            Refused(scene, scene.Compile, "Seed", 0, 11, "Please set a seed value greater than zero", warning);
            Scene.Set(scene.Compile, "Run", false);
            scene.Solve();
            Assert.Equal(new[] { "Please set Run to true to activate component functionality" }, scene.Compile.RuntimeMessages(warning));
            // With Compile switched off, Run gets no simulation and only warns.
            Assert.Equal(new[] { "Input parameter Simulation failed to collect data" }, scene.Run.RuntimeMessages(warning));
            // Compile is switched back on before Run's own inputs are tested.
            Scene.Set(scene.Compile, "Run", true);
            Refused(scene, scene.Run, "Max Iterations", 0, 500, "Please set at least one iteration", warning);
            Refused(scene, scene.Run, "Run", false, true, "Please set Run to true to activate component functionality", warning);
        }
    }
}
