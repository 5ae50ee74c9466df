/*
 * Tests of the cellular-automaton simulation, run against a scene that Scene.CA builds and
 * Scene.Solve evaluates. Most tests change inputs with Scene.Set or Scene.Wire, solve, and read
 * outputs of the Compile and Run components. The Walked helper holds the shared path check: each
 * compiled agent is matched by ID to its walked copy and checked against its gate and targets. The
 * Refused calls give a rejected value, an accepted value and the expected message for one input,
 * with an optional message level.
 */
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using HIVE.Constructors.CA;
using HIVE.CustomObjectClasses;
using HIVE.DefaultParameters;
using HIVE.Example;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;
using static HIVE.Tests.Refusal;

namespace HIVE.Tests
{
    public class CATests
    {
        // Jobs 1-5 as a user wires them: 8 agents walk from the gate cell through every target of their journey
        [Fact]
        public void CompiledSimulationRunsEveryAgentFromItsGateThroughItsTargets()
        {
            var scene = Scene.CA();
            Scene.Set(scene.Compile, "Seed", 13); // an agent heading for the far corner first passes its last target, the side
            scene.Solve();

            Assert.IsType<HIVE_CA_Simulation>(Scene.Output(scene.Compile, "Simulation").Single());
            Assert.Equal(8, Scene.Output(scene.Compile, "Agent Instances").Count);
            // The default ground has 100 faces, one per cell; the obstacle test below numbers them
            // as row times ten plus column.
            Assert.Equal(100, ((Mesh)Scene.Output(scene.Compile, "Ground").Single()).Faces.Count);
            Assert.Matches("^Simulation converged at iteration: \\d+$", (string)Scene.Output(scene.Run, "Remarks").Single());

            // Walked fails the test unless every agent reached its last target and the run
            // converged.
            var data = Walked(scene);
            Assert.Contains(data._GroundCells, cell => cell._VisitsCount > 0 && cell._MeshColor != Color.White);
            var pipeline = new DisplayPipeline();
            // One preview mesh is drawn per ground cell, so 100 are expected.
            scene.Run.DrawViewportMeshes(new GH_PreviewArgs(pipeline));
            Assert.Equal(100, pipeline.Meshes.Count);
        }

        // A closed curve, a box and a mesh keep the cells inside their outlines out of the walk; an open curve is ignored
        [Fact]
        public void ObstaclesKeepTheirCellsOutOfTheWalk()
        {
            var scene = Scene.CA();
            Scene.Set(scene.Environment, "Obstacles", Scene.Rectangle(3, 3, 6, 6),
                Brep.CreateFromBox(new BoundingBox(new Point3d(1, 6, 0), new Point3d(3, 8, 2))),
                Mesh.CreateFromPlane(Plane.WorldXY, new Interval(6, 8), new Interval(1, 3), 1, 1),
                new LineCurve(new Point3d(0, 9, 0), new Point3d(9, 9, 0)));
            scene.Solve();

            // Only the open line at y = 9 triggers the remark; the three closed obstacles are
            // taken without a message.
            Assert.Equal(new[] { "Open obstacle geometry inputs will be ignored. Please ensure all obstracle geometry is properly closed." },
                scene.Environment.RuntimeMessages(GH_RuntimeMessageLevel.Remark));
            var data = Walked(scene);
            var blocked = data._GroundCells.Where(cell => !cell._Visitable).ToList();
            // The mesh spans x 6..8 and y 1..3, giving rows 1-2 and columns 6-7 (16, 17, 26, 27).
            // The box spans x 1..3 and y 6..8, giving 61, 62, 71 and 72. The rectangle from 3 to 6
            // covers rows and columns 3 to 5, nine cells such as 33 and 55. That makes 17 blocked
            // cells, and row 9 under the open line stays walkable.
            var expected = new[] { 16, 17, 26, 27, 61, 62, 71, 72 }.Concat(from row in new[] { 3, 4, 5 } from col in new[] { 3, 4, 5 } select row * 10 + col);
            Assert.Equal(expected.OrderBy(i => i), blocked.Select(cell => cell._MeshIndex));
            Assert.All(blocked, cell => Assert.Equal(0, cell._VisitsCount));
            // No footpath point may land on the centre of a blocked cell.
            Assert.DoesNotContain(data._SimulationAgentInstances.SelectMany(agent => agent._Footpath), point => blocked.Any(cell => cell._Location == point));
        }

        // A surface ground reaches the environment as a brep and is meshed into the cells of the walk
        [Fact]
        public void SurfaceGroundIsMeshedIntoTheCellsOfTheWalk()
        {
            var scene = Scene.CA();
            Scene.Set(scene.Environment, "Ground", new PlaneSurface(Plane.WorldXY, new Interval(0, 10), new Interval(0, 10)));
            scene.Solve();

            // Meshing the surface gives more faces than the 100 of the default ground.
            Assert.True(((Mesh)Scene.Output(scene.Compile, "Ground").Single()).Faces.Count > 100);
            Assert.Matches("^Simulation converged at iteration: \\d+$", (string)Scene.Output(scene.Run, "Remarks").Single());
        }

        // Programs located by a point, a closed curve and a brep raise the sociability of their cells
        [Fact]
        public void ProgramsRaiseTheSociabilityOfTheirCells()
        {
            var scene = Scene.CA();
            Program(scene, "Square", Scene.Rectangle(2, 2, 5, 5));
            Program(scene, "Box", Brep.CreateFromBox(new BoundingBox(new Point3d(-1, 6, -1), new Point3d(10, 9, 1))));
            scene.Solve();

            var simulation = (HIVE_CA_Simulation)Scene.Output(scene.Compile, "Simulation").Single();
            double Sociability(string name) => simulation._Programs.Single(program => program._Name == name)._Sociability;
            var cells = simulation._GroundDictionary;
            // Cell 0 is the gate, so it adds the Gate program's sociability to the 0.5 base.
            Assert.Equal(0.5 + Sociability("Gate"), cells[0]._Sociability, 9);
            Assert.True(cells[0]._Gate && cells[49]._Target && cells[99]._Target);
            // Cells 0, 49 and 99 hold the gate and targets, and 33 and 74 are left out of the
            // check as well; every other cell must follow the rule computed below.
            foreach (var cell in cells.Values.Where(cell => !new[] { 0, 49, 99, 33, 74 }.Contains(cell._MeshIndex)))
            {
                double x = cell._Location.X, y = cell._Location.Y;
                // The box spans x -1..10 and y 6..9, so it reaches every column of rows 6-8. The
                // square reaches rows and columns 2-4. For example, cell 23 at (3.5, 2.5) gets 0.5
                // plus the Square sociability, and cell 83 at (3.5, 8.5) gets 0.5 plus the Box
                // sociability.
                double expected = 0.5 + (x > 2 && x < 5 && y > 2 && y < 5 ? Sociability("Square") : 0) + (y > 6 && y < 9 ? Sociability("Box") : 0);
                Assert.Equal(expected, cell._Sociability, 9);
            }
            Assert.Matches("^Simulation converged", (string)Scene.Output(scene.Run, "Remarks").Single());
        }

        [Fact]
        public void ProgramReportsItsMistakes()
        {
            // A bare scene with a valid location, so each refusal below comes only from the input
            // under test.
            var scene = new Scene();
            var program = scene.Place(new ConstructCAProgram());
            Scene.Set(program, "Location", new Point3d(1, 1, 0));
            Refused(scene, program, "Name", "", "Gate", "Please set a name for the agent type");
            Refused(scene, program, "Sociability", new Interval(0.5, 1.5), new Interval(0.25, 0.75), "The sociability of an agent type must range between 0.0 and 1.0");
            Refused(scene, program, "Location", Point3d.Unset, new Point3d(1, 1, 0), "Please set a valid point location");
            // A line is not an accepted location type, and the error surfaces as a solution
            // exception rather than a checked message.
            Refused(scene, program, "Location", new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0)), new Point3d(1, 1, 0), "Solution exception:Unsupported geometry type for location.");
        }

        [Fact]
        public void AgentTypeReportsItsMistakes()
        {
            var scene = Scene.CA();
            // The second agent type, whose accepted name is "Agents 2".
            var type = scene.AgentTypes[1];
            Refused(scene, type, "Name", "", "Agents 2", "Please set a name for the agent type");
            Refused(scene, type, "Sociability", new Interval(-0.5, 0.5), new Interval(0.25, 0.75), "The sociability of an agent type must range inclusively between 0.0 and 1.0");
            Refused(scene, type, "Count", 0, 5, "Please set at least one agent");
            Refused(scene, type, "Journey Length", 0, 2, "Journey length must be greater than 0");
            // A journey length of 3 is refused because it exceeds the number of targets, while 2
            // is accepted.
            Refused(scene, type, "Journey Length", 3, 2, "Journey length must be less than or equal to the number of targets");

            var notAGate = scene.Place(new ConstructCAAgentType());
            // The far target is wired in as a gate, but it is not set as one.
            Scene.Wire(scene.FarTarget, notAGate, "Gates");
            Scene.Wire(scene.SideTarget, notAGate, "Targets");
            scene.Solve();
            Assert.Equal(new[] { "One or more input gate programs are not set as gates." }, notAGate.RuntimeMessages(GH_RuntimeMessageLevel.Error));

            var notATarget = scene.Place(new ConstructCAAgentType());
            Scene.Wire(scene.Gate, notATarget, "Gates");
            Scene.Wire(scene.SideTarget, notATarget, "Targets");
            // The gate is also wired as a target, which gives the not-a-target error before any
            // same-location check.
            Scene.Wire(scene.Gate, notATarget, "Targets");
            scene.Solve();
            Assert.Equal(new[] { "One or more input target programs are not set as targets." }, notATarget.RuntimeMessages(GH_RuntimeMessageLevel.Error));

            var sameLocation = scene.Place(new ConstructCAAgentType());
            Scene.Wire(scene.Gate, sameLocation, "Gates");
            // Only the gate, used as both gate and target, gives the same-location error.
            Scene.Wire(scene.Gate, sameLocation, "Targets");
            scene.Solve();
            Assert.Equal(new[] { "Gate and Target cannot be the same location!" }, sameLocation.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        }

        [Fact]
        public void EnvironmentReportsItsMistakes()
        {
            var scene = Scene.CA();
            var ground = Mesh.CreateFromPlane(Plane.WorldXY, new Interval(0, 10), new Interval(0, 10), 10, 10);
            Refused(scene, scene.Environment, "Global Sociability", 1.5, 0.5, "The sociability of an agent type must range between 0.0 and 1.0");
            Refused(scene, scene.Environment, "Ground", Scene.Rectangle(0, 0, 10, 10), ground, "Please provide a valid ground mesh or surface as the ground");
        }

        [Fact]
        public void CompilerReportsItsMistakes()
        {
            var scene = Scene.CA();
            Refused(scene, scene.Compile, "Run", false, true, "Please set Run to true to activate component functionality");
            // A seed of zero is refused and 57 is accepted.
            Refused(scene, scene.Compile, "Seed", 0, 57, "Please set a seed value greater than zero");
        }

        // Stopped short of convergence it draws the walking agents; it refuses no iteration and Run false
        [Fact]
        public void RunComponentStopsAtItsIterationsAndReportsItsMistakes()
        {
            var scene = Scene.CA();
            // Twenty iterations are too few to converge, so the Remarks output holds "DATA"
            // instead of the converged message.
            Scene.Set(scene.Run, "Max Iterations", 20);
            scene.Solve();
            Assert.Equal("DATA", Scene.Output(scene.Run, "Remarks").Single());
            var data = (HIVE_CA_SimulationData)Scene.Output(scene.Run, "Simulation Results").Single();
            var pipeline = new DisplayPipeline();
            scene.Run.DrawViewportWires(new GH_PreviewArgs(pipeline));
            // Wire previews draw one point per cell that holds agents, in the order of the ground
            // cells.
            Assert.Equal(data._GroundCells.Where(cell => cell._Agents.Count > 0).Select(cell => cell._Location), pipeline.Points.Select(point => point.Location));
            Assert.NotEmpty(pipeline.Points);

            // Unlike the compiler, the Run component reports these mistakes as warnings.
            Refused(scene, scene.Run, "Max Iterations", 0, 500, "Please set at least one iteration", GH_RuntimeMessageLevel.Warning);
            Refused(scene, scene.Run, "Run", false, true, "Please set Run to true to activate component functionality", GH_RuntimeMessageLevel.Warning);
        }

        // An agent that leaves after every earlier one has finished still walks to its last target before the run converges
        [Fact]
        public void RunWaitsForAgentsLeavingAfterTheOthersFinished()
        {
            var scene = Scene.CA();
            Scene.Set(scene.Compile, "Seed", 2);
            // A new-agent delay of 24 makes some agents leave after the earlier ones have already
            // finished.
            Scene.Set(scene.Compile, "Simulation Defaults", new HIVE_CA_SimulationDefaults("Meters") { _NewAgentsDelayTime = 24 });
            scene.Solve();
            Walked(scene);
        }

        // Where age weighs fully, agents of about the same age still socialize
        [Fact]
        public void AgentsOfAboutTheSameAgeSocializeWhereAgeWeighsFully()
        {
            var scene = Scene.CA();
            Scene.Set(scene.Environment, "Global Sociability", 1.0);
            Scene.Set(scene.Compile, "Simulation Defaults", new HIVE_CA_SimulationDefaults("Meters") { _AgeInfluence = 1 });
            foreach (var type in scene.AgentTypes)
            {
                // An age domain of 30 to 31 gives every type nearly the same ages, so full age
                // influence should not stop interactions.
                Scene.Set(type, "Sociability Defaults", new HIVE_CA_SociabilityDefaults("Meters") { _AgeDomain = new Interval(30, 31) });
            }
            scene.Solve();
            Assert.True(Walked(scene)._TotalSocialInteractions > 0);
        }

        // A program that is neither gate nor target, wired to the compiler
        private static void Program(Scene scene, string name, object location)
        {
            var program = scene.Place(new ConstructCAProgram());
            Scene.Set(program, "Name", name);
            Scene.Set(program, "Location", location);
            // With both flags false, the program only changes sociability and adds no gate or
            // target.
            Scene.Set(program, "Gate", false);
            Scene.Set(program, "Target", false);
            // Programs reach the simulation through the compiler's Programs input.
            Scene.Wire(program, scene.Compile, "Programs");
        }

        // The results, after checking that every agent started on its gate cell, passed each target and stopped on the last one
        private static HIVE_CA_SimulationData Walked(Scene scene)
        {
            var data = (HIVE_CA_SimulationData)Scene.Output(scene.Run, "Simulation Results").Single();
            var cells = data._GroundCells;
            foreach (HIVE_CA_AgentInstance compiled in Scene.Output(scene.Compile, "Agent Instances"))
            {
                // Compiled and walked agents are separate objects, so they are paired by ID;
                // Single fails if the ID matches none or several.
                var agent = data._SimulationAgentInstances.Single(walked => walked._ID.Equals(compiled._ID));
                // A footpath starts on the gate cell's location.
                Assert.Equal(cells[compiled._Gate]._Location, agent._Footpath[0]);
                // The last target is left out here because the agent stops there, which is checked
                // next.
                Assert.All(compiled._Targets.Take(compiled._Targets.Count - 1), target => Assert.Contains(cells[target]._Location, agent._Footpath));
                // The current location is compared with the last target's cell key, not with a
                // point.
                Assert.Equal(compiled._Targets.Last(), agent._CurrentLocation);
            }
            // Every caller also needs the run to have converged.
            Assert.Matches("^Simulation converged at iteration: \\d+$", (string)Scene.Output(scene.Run, "Remarks").Single());
            return data;
        }
    }
}
