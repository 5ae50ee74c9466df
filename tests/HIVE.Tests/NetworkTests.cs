/*
 * These tests cover the network family from start to end: the environment that splits curves, the
 * compiler's path network and agent paths, the run's results and preview colours, and the
 * validation messages of each component. Most tests build the stock Network scene, change one
 * input and solve it. The ...ReportsItsMistakes tests call Refused from Refusal for each rejected
 * value. Wired adds an agent type with a chosen gate and target, OnCurve checks that a point lies
 * on a curve, and Segment turns a segment into a key that ignores its direction, so collections of
 * segments can be compared after sorting.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using HIVE.Constructors.Network;
using HIVE.CustomObjectClasses;
using HIVE.DefaultParameters;
using HIVE.Example;
using HIVE.Templates;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;
using static HIVE.Tests.Refusal;

namespace HIVE.Tests
{
    public class NetworkTests
    {
        // Job 13: the grid's lines are split at their crossings (the polyline at its vertex too); a line touching nothing is left out
        [Fact]
        public void EnvironmentSplitsTheLinesAtTheirCrossingsAndLeavesOutIslands()
        {
            var scene = new Scene();
            var environment = scene.Place(new ConstructNetworkEnvironment());
            var curves = Scene.NetworkCurves();
            // A vertical line at x = 40, well to the right of the grid, meets no other curve, so
            // the environment must drop it as an island.
            curves.Add(new LineCurve(new Point3d(40, 0, 0), new Point3d(40, 30, 0)));
            Scene.Set(environment, "Network Curves", curves);
            scene.Solve();

            Assert.Equal(new[] { "Detected some isolated islands, or isolated curves, in the network. These curves will be removed from the simulation" },
                environment.RuntimeMessages(GH_RuntimeMessageLevel.Remark));
            // The expected pieces are built for the rows y = c and the columns x = c, for c = 5,
            // 15 and 25, cut at 0, 5, 15, 25 and 30. For c = 15 the row gives (0,15)-(5,15),
            // (5,15)-(15,15) and so on.
            var expected = new List<string>();
            foreach (double c in new[] { 5.0, 15.0, 25.0 })
            {
                double[] stops = { 0, 5, 15, 25, 30 };
                // Only the row y = 5 is also cut at x = 12, which the header comment puts down to
                // the polyline's vertex. That gives 5 pieces on that row, 4 on each other row and
                // column, and 25 in all.
                double[] across = c == 5 ? new double[] { 0, 5, 12, 15, 25, 30 } : stops;
                for (int i = 0; i < across.Length - 1; i++)
                {
                    expected.Add(Segment(new Point3d(across[i], c, 0), new Point3d(across[i + 1], c, 0)));
                }
                for (int i = 0; i < stops.Length - 1; i++)
                {
                    expected.Add(Segment(new Point3d(c, stops[i], 0), new Point3d(c, stops[i + 1], 0)));
                }
            }
            var built = (HIVE_Network_Environment)Scene.Output(environment, "Environment").Single();
            // Both sides are sorted Segment keys, so neither the order nor the direction of the
            // built curves matters, and the x = 40 line must be missing.
            Assert.Equal(expected.OrderBy(s => s), built._InputNetworkCurves.Select(c => Segment(c.PointAtStart, c.PointAtEnd)).OrderBy(s => s));
        }

        // Job 14: each agent's path runs along the network from its gate through its targets, one branch per leg, in steps
        [Fact]
        public void CompiledAgentsWalkTheNetworkFromTheirGateThroughTheirTargets()
        {
            var scene = Scene.Network();
            scene.Solve();

            Assert.IsType<HIVE_Network_Simulation>(Scene.Output(scene.Compile, "Simulation").Single());
            var network = (HIVE_PathNetwork)Scene.Output(scene.Compile, "Path Network").Single();
            // 22 junction points and 25 curve pieces.
            Assert.Equal(22, network._PathNetworkPoints.Count);
            Assert.Equal(25, network._PathNetworkCurves.Count);
            var agents = Scene.Output(scene.Compile, "Agent Instances").Cast<HIVE_Network_AgentInstance>().ToList();
            // Three agents have a one-leg path and five have a two-leg path, in output order.
            Assert.Equal(new[] { 1, 1, 1, 2, 2, 2, 2, 2 }, agents.Select(agent => agent._Path.BranchCount));
            foreach (var agent in agents)
            {
                // Agents of type "Agents 1" have one target and all others have two, which matches
                // the branch counts above.
                Assert.Equal(agent._AgentType == "Agents 1" ? 1 : 2, agent._Targets.Count);
                for (int leg = 0; leg < agent._Targets.Count; leg++)
                {
                    var steps = agent._Path.Branch(leg);
                    // The first leg starts at the gate and each later leg at the previous target;
                    // every leg ends at its own target.
                    Assert.Equal((leg == 0 ? agent._Gate : agent._Targets[leg - 1])._Location, steps.First());
                    Assert.Equal(agent._Targets[leg]._Location, steps.Last());
                    Assert.All(steps, step => Assert.Contains(network._PathNetworkCurves, curve => OnCurve(curve, step)));
                    // Zip pairs steps[i + 1] with steps[i], giving consecutive gaps that must each
                    // be between 0.5 and 2: steps (0,5), (1,5), (2.5,5) give 1 and 1.5.
                    Assert.All(steps.Skip(1).Zip(steps, (next, step) => next.DistanceTo(step)), length => Assert.InRange(length, 0.5, 2));
                }
            }
        }

        // Job 15: every agent reaches each target of its journey and dwells there; the curves walked over are coloured
        [Fact]
        public void RunDwellsAtEveryTargetAndColoursTheWalkedCurves()
        {
            var scene = Scene.Network();
            scene.Solve();

            Assert.Matches("^Simulation converged at iteration: \\d+$", (string)Scene.Output(scene.Run, "Remarks").Single());
            var data = (HIVE_Network_SimulationData)Scene.Output(scene.Run, "Simulation Results").Single();
            // One results entry for each of the 8 compiled agents.
            Assert.Equal(8, data._SimulationAgentInstances.Count);
            foreach (var agent in data._SimulationAgentInstances)
            {
                Assert.Equal("JOURNEY COMPLETE", agent._Status);
                Assert.Equal(agent._Gate._Location, agent._Footpath[0]);
                // _Footpath and _SocializationData are matched by index, so the points where the
                // agent was AT_DESTINATION are its dwell points.
                var dwelt = agent._Footpath.Where((point, i) => agent._SocializationData[i] == "AT_DESTINATION").ToList();
                Assert.All(agent._Targets, target => Assert.Contains(target._Location, dwelt));
                // Each agent finishes standing on the last target of its journey.
                Assert.Equal(agent._Targets.Last()._Location, agent._CurrentLocation);
            }

            var pipeline = new DisplayPipeline();
            scene.Run.DrawViewportWires(new GH_PreviewArgs(pipeline));
            var walked = data._SimulationAgentInstances.SelectMany(agent => agent._Footpath).ToList();
            // The first of _HIVEColors is the colour of a curve that no agent has walked.
            var unwalked = HIVE_ComponentTemplate._HIVEColors[0];
            // only walked curves leave the first colour; the 8 pieces from the gate to the crossing (15, 5), walked by all 8 agents, all do
            Assert.All(pipeline.Curves, drawn => Assert.True(drawn.Color == unwalked || walked.Any(point => OnCurve(drawn.Curve, point))));
            // The pieces lying on y = 5 that end at x 15 or less; the 0.001 allows for rounding at
            // the crossing.
            var gateToCrossing = pipeline.Curves.Where(drawn => drawn.Curve.PointAtStart.Y == 5 && drawn.Curve.PointAtEnd.Y == 5 && drawn.Curve.PointAtEnd.X < 15.001).ToList();
            Assert.Equal(8, gateToCrossing.Count);
            Assert.All(gateToCrossing, drawn => Assert.NotEqual(unwalked, drawn.Color));
            // At least one drawn curve carries no walked point, so the colour check above is not
            // trivially met.
            Assert.Contains(pipeline.Curves, drawn => !walked.Any(point => OnCurve(drawn.Curve, point)));

            // the run counts and colours its own copy: the compiled simulation's curves are left as they were
            var compiled = (HIVE_Network_Simulation)Scene.Output(scene.Compile, "Simulation").Single();
            // Every curve of the compiled environment must still have an agent count of 0 and the
            // unwalked colour.
            Assert.All(compiled._Environment._CurveList, curve => Assert.Equal((0, unwalked), (curve._AgentCount, curve._Color)));
        }

        // An agent that leaves after every earlier one has finished still completes its journey before the run converges
        [Fact]
        public void RunWaitsForAgentsLeavingAfterTheOthersFinished()
        {
            var scene = Scene.Network();
            // A different seed, a 55-iteration delay between new agents and room for 1000
            // iterations; the run must still converge with every journey complete.
            Scene.Set(scene.Compile, "Seed", 4);
            Scene.Set(scene.Compile, "Simulation Defaults", new HIVE_Network_SimulationDefaults("Meters") { _NewAgentsDelayTime = 55 });
            Scene.Set(scene.Run, "Max Iterations", 1000);
            scene.Solve();
            Assert.Matches("^Simulation converged at iteration: \\d+$", (string)Scene.Output(scene.Run, "Remarks").Single());
            var data = (HIVE_Network_SimulationData)Scene.Output(scene.Run, "Simulation Results").Single();
            Assert.All(data._SimulationAgentInstances, agent => Assert.Equal("JOURNEY COMPLETE", agent._Status));
        }

        // Two agents on the same spot are each other's neighbours, and neither is its own
        [Fact]
        public void AgentsOnTheSameSpotAreNeighboursButNotTheirOwn()
        {
            var spot = new Point3d(3, 5, 0);
            var first = new HIVE_Network_AgentInstance { _CurrentLocation = spot, _PersonalSpace = 1 };
            // Both agents stand on the same point with a personal space of 1; the point list
            // passed in holds the active agents' locations in the same order.
            var second = new HIVE_Network_AgentInstance { _CurrentLocation = spot, _PersonalSpace = 1 };
            var active = new List<HIVE_Network_AgentInstance> { first, second };
            // Each agent finds only the other, never itself, even though the distances are equal.
            Assert.Equal(new[] { first }, second.CalculateCloseAgentInstances(active, new List<Point3d> { spot, spot }));
            Assert.Equal(new[] { second }, first.CalculateCloseAgentInstances(active, new List<Point3d> { spot, spot }));
        }

        [Fact]
        public void ProgramOffTheNetworkStopsTheCompiler()
        {
            var scene = Scene.Network();
            // (10, 10) lies on none of the network's curves, so the side target is off the
            // network.
            Scene.Set(scene.SideTarget, "Location", new Point3d(10, 10, 0));
            scene.Solve();

            Assert.Equal(new[] { " 'Side': This program is not connected to the network provided. Please revise program location." },
                scene.Compile.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            // The compiler puts out no simulation, so the run downstream has no results either.
            Assert.Empty(Scene.Output(scene.Compile, "Simulation"));
            Assert.Empty(Scene.Output(scene.Run, "Simulation Results"));
        }

        [Fact]
        public void ProgramReportsItsMistakes()
        {
            var scene = new Scene();
            var program = scene.Place(new ConstructNetworkProgram());
            // A valid location is set first, and the last case puts it back.
            Scene.Set(program, "Location", new Point3d(1, 1, 0));
            // Each call passes the input, a value expected to be refused, a value to restore and
            // the expected message.
            Refused(scene, program, "Name", "", "Gate", "Please set a name for the program");
            Refused(scene, program, "Sociability", new Interval(0.5, 1.5), new Interval(0.25, 0.75), "The sociability of a program must range between 0.0 and 1.0");
            Refused(scene, program, "Location", Point3d.Unset, new Point3d(1, 1, 0), "Please set a valid point location");
        }

        [Fact]
        public void AgentTypeReportsItsMistakes()
        {
            var scene = Scene.Network();
            var type = scene.AgentTypes[1];
            Refused(scene, type, "Name", "", "Agents 2", "Please set a name for the agent type");
            Refused(scene, type, "Sociability", new Interval(0.5, 1.5), new Interval(0.25, 0.75), "The sociability of an agent type must range inclusively between 0.0 and 1.0");
            Refused(scene, type, "Count", 0, 5, "Please set at least one agent");
            Refused(scene, type, "Journey Length", 0, 2, "Journey length must be greater than 0");
            // Journey length 3 exceeds the agent type's two targets.
            Refused(scene, type, "Journey Length", 3, 2, "Journey length must be less than or equal to the number of targets");
            var defaults = new HIVE_Network_SociabilityDefaults("Meters");
            Refused(scene, type, "Sociability Defaults", new HIVE_Network_SociabilityDefaults("Meters") { _AgeDomain = new Interval(0, 75) }, defaults,
                "The age domain default parameter minimum must be greater than 0.0");
            Refused(scene, type, "Sociability Defaults", new HIVE_Network_SociabilityDefaults("Meters") { _PersonalSpaceDomain = new Interval(0, 1) }, defaults,
                "The personal space domain default parameter's minimum bound must be greater than 0");

            // The far target is wired in as the only gate, so no valid gate remains, and the
            // message names the program that was dropped.
            var notAGate = Wired(scene, scene.FarTarget, scene.SideTarget);
            Assert.Equal(new[] { "Please set at least one valid gate" }, notAGate.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Equal(new[] { "Program 'Far Corner' is not listed as a gate. It will be disregarded. If you would like it to be listed as a gate, please toggle its gate setting to true." },
                notAGate.RuntimeMessages(GH_RuntimeMessageLevel.Remark));
            // The gate is wired in as the only target, the mirror case of the one above.
            var notATarget = Wired(scene, scene.Gate, scene.Gate);
            Assert.Equal(new[] { "Please set at least one valid target" }, notATarget.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Equal(new[] { "Program 'Gate' is not listed as a target. It will be disregarded. If you would like it to be listed as a target, please toggle its target setting to true." },
                notATarget.RuntimeMessages(GH_RuntimeMessageLevel.Remark));
            // A new program at (0, 5) is wired in as both the only gate and the only target, so
            // gate and target share one location.
            var both = scene.Place(new ConstructNetworkProgram());
            Scene.Set(both, "Location", new Point3d(0, 5, 0));
            Assert.Equal(new[] { "Gate and Target cannot be the same location if there is only one of each." },
                Wired(scene, both, both).RuntimeMessages(GH_RuntimeMessageLevel.Error));
        }

        [Fact]
        public void EnvironmentReportsItsMistakes()
        {
            var scene = Scene.Network();
            // Two parallel lines one unit apart never meet, so no connected curves are left.
            var parallel = new List<Curve> { new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0)), new LineCurve(new Point3d(0, 1, 0), new Point3d(10, 1, 0)) };
            Refused(scene, scene.Environment, "Global Sociability", 1.5, 0.5, "The sociability of the simulation environment must range between 0.0 and 1.0");
            Refused(scene, scene.Environment, "Network Curves", parallel, Scene.NetworkCurves(),
                "Could not detect any valid curves for the network. The network should consist of curves which are connected or intersecting in some manner");
            Refused(scene, scene.Environment, "Milieu Defaults", new HIVE_Network_MilieuDefaults { _Month = 13 }, new HIVE_Network_MilieuDefaults(),
                "The month default parameter must be between 1 and 12, represeting each month of the year.");
            Refused(scene, scene.Environment, "Milieu Defaults", new HIVE_Network_MilieuDefaults { _TimeOfDay = 25 }, new HIVE_Network_MilieuDefaults(),
                "The time default parameter must be between 0 and 23, representing each hour of the day.");
        }

        [Fact]
        public void CompilerReportsItsMistakes()
        {
            var scene = Scene.Network();
            Scene.Set(scene.Run, "Run", false);
            Refused(scene, scene.Compile, "Run", false, true, "Please set Run to true to activate component functionality");
            Refused(scene, scene.Compile, "Seed", 0, 91, "Please set a seed value greater than zero");
            // Each key is the message expected for defaults with one field out of range; every
            // case is followed by fresh defaults.
            var bad = new Dictionary<string, HIVE_Network_SimulationDefaults>
            {
                ["Please set a delay time greater than zero"] = new HIVE_Network_SimulationDefaults("Meters") { _NewAgentsDelayTime = 0 },
                ["Please set a valid age influence value between 0.0 and 1.0"] = new HIVE_Network_SimulationDefaults("Meters") { _AgeInfluence = 1.5 },
                ["Please set a valid sociability tolerance value between 0.0 and 1.0"] = new HIVE_Network_SimulationDefaults("Meters") { _SociabilityTolerance = -0.5 },
                ["Please set a valid program sociability influence value between 0.0 and 1.0"] = new HIVE_Network_SimulationDefaults("Meters") { _ProgramSociabilityInfluence = 1.5 },
                ["Please set a valid time and month influence value between 0.0 and 1.0"] = new HIVE_Network_SimulationDefaults("Meters") { _TimeMonthInfluence = 1.5 },
                ["Please set a valid interaction time value greater than zero"] = new HIVE_Network_SimulationDefaults("Meters") { _InteractionTime = new Interval(-5, 20) },
                ["Please set a valid minimum value greater than zero"] = new HIVE_Network_SimulationDefaults("Meters") { _Display_MinMaxRange = new Interval(-1, 100) },
                ["Please set a valid program sociability radius greater than 0.0"] = new HIVE_Network_SimulationDefaults("Meters") { _ProgramSociabilityRadius = 0 },
            };
            foreach (var mistake in bad)
            {
                Refused(scene, scene.Compile, "Simulation Defaults", mistake.Value, new HIVE_Network_SimulationDefaults("Meters"), mistake.Key);
            }
        }

        [Fact]
        public void RunReportsItsMistakes()
        {
            var scene = Scene.Network();
            // For the Run component, both refusals are checked as warnings.
            Refused(scene, scene.Run, "Max Iterations", 0, 500, "Please set at least one iteration", GH_RuntimeMessageLevel.Warning);
            Refused(scene, scene.Run, "Run", false, true, "Please set Run to true to activate component functionality", GH_RuntimeMessageLevel.Warning);
        }

        // A new agent type with the gates and targets wired, solved
        private static GH_Component Wired(Scene scene, GH_Component gate, GH_Component target)
        {
            // The agent type is placed, both wires are added and the whole scene is solved, so its
            // runtime messages can be read.
            var type = scene.Place(new ConstructNetworkAgentType());
            Scene.Wire(gate, type, "Gates");
            Scene.Wire(target, type, "Targets");
            scene.Solve();
            return type;
        }

        /// <summary>
        /// A point counts as on the curve when its closest point on it lies within 1e-6; if
        /// ClosestPoint fails, the answer is false.
        /// </summary>
        private static bool OnCurve(Curve curve, Point3d point) => curve.ClosestPoint(point, out double t) && curve.PointAt(t).DistanceTo(point) < 1e-6;

        /// <summary>
        /// Both endpoints become "x,y" strings that are sorted before joining, so z is ignored and
        /// direction does not matter: (5,0)-(0,0) and (0,0)-(5,0) both give "0,0-5,0".
        /// </summary>
        private static string Segment(Point3d a, Point3d b) => string.Join("-", new[] { a, b }.Select(p => $"{p.X},{p.Y}").OrderBy(s => s));
    }
}
