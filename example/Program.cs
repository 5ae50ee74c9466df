using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using HIVE.Constructors.CA;
using HIVE.Constructors.Network;
using HIVE.Constructors.Physics;
using HIVE.CustomObjectClasses;
using HIVE.Simulation.CA;
using HIVE.Simulation.Physics;
using HIVE.SimulationComponents.Network;
using Rhino.Geometry;

namespace HIVE.Example
{
    /// <summary>
    /// The start: does Grasshopper's part for a user. It places the plug-in's components on a document, wires them
    /// as a user wires them on the canvas, sets their inputs, runs the solution and prints what the components say.
    /// Like the tests, it starts behind the licence gate: the components are used as a loaded plug-in uses them.
    /// </summary>
    internal static class Program
    {
        private static readonly GH_Document _Document = new GH_Document();
        private static readonly List<GH_Component> _Components = new List<GH_Component>();

        private static int Main(string[] args)
        {
            string family = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            GH_Component run;
            switch (family)
            {
                case "ca":
                    run = BuildCA();
                    break;
                case "physics":
                    run = BuildPhysics();
                    break;
                case "network":
                    run = BuildNetwork();
                    break;
                default:
                    Console.WriteLine("Usage: HIVE.Example.exe ca|physics|network");
                    return 1;
            }

            _Document.NewSolution(false);
            _Document.RunScheduledSolutions(10000);

            foreach (GH_Component component in _Components)
            {
                foreach (GH_RuntimeMessageLevel level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
                {
                    foreach (string message in component.RuntimeMessages(level))
                    {
                        Console.WriteLine($"{component.Name} ({component.SubCategory}) {level}: {message}");
                    }
                }
            }

            string remarks = Output(run, "Remarks").OfType<GH_String>().Select(s => s.Value).FirstOrDefault();
            Console.WriteLine($"Remarks: {remarks}");

            object results = Output(run, "Simulation Results").Select(goo => goo.ScriptVariable()).FirstOrDefault();
            switch (results)
            {
                case HIVE_CA_SimulationData ca:
                    Report(ca._TotalIterations, ca._SimulationAgentInstances.Count, ca._TotalSocialInteractions);
                    Console.WriteLine($"Ground cells visited: {ca._GroundCells.Count(cell => cell._VisitsCount > 0)} of {ca._GroundCells.Count}");
                    break;
                case HIVE_Physics_SimulationData physics:
                    Report(physics._TotalIterations, physics._SimulationAgentInstances.Count, physics._TotalSocialInteractions);
                    break;
                case HIVE_Network_SimulationData network:
                    Report(network._TotalIterations, network._SimulationAgentInstances.Count, network._TotalSocialInteractions);
                    break;
            }

            return remarks != null && remarks.StartsWith("Simulation converged") ? 0 : 2;
        }

        private static void Report(int iterations, int agents, int interactions)
        {
            Console.WriteLine($"Iterations: {iterations}");
            Console.WriteLine($"Agents: {agents}");
            Console.WriteLine($"Social interactions: {interactions}");
        }

        // A 10 x 10 quad mesh ground, a gate on one corner cell, targets on the far corner and on a side
        private static GH_Component BuildCA()
        {
            Mesh ground = Mesh.CreateFromPlane(Plane.WorldXY, new Interval(0, 10), new Interval(0, 10), 10, 10);

            var gate = ProgramComponent<ConstructCAProgram>("Gate", new Point3d(0.5, 0.5, 0), true, false);
            var farCorner = ProgramComponent<ConstructCAProgram>("Far Corner", new Point3d(9.5, 9.5, 0), false, true);
            var side = ProgramComponent<ConstructCAProgram>("Side", new Point3d(9.5, 4.5, 0), false, true);

            var environment = Place(new ConstructCAEnvironment());
            Set(environment, "Ground", ground);

            return Simulation(new[] { gate, farCorner, side }, environment,
                () => new ConstructCAAgentType(), new HIVE_CompileCASimulation(), new RunCASimulation());
        }

        // A closed 40 x 30 boundary with two rectangular obstacles and a box, a gate and two targets near its corners
        private static GH_Component BuildPhysics()
        {
            var gate = ProgramComponent<ConstructPhysicsProgram>("Gate", new Point3d(2, 2, 0), true, false);
            var farCorner = ProgramComponent<ConstructPhysicsProgram>("Far Corner", new Point3d(38, 28, 0), false, true);
            var corner = ProgramComponent<ConstructPhysicsProgram>("Corner", new Point3d(38, 2, 0), false, true);

            var environment = Place(new ConstructPhysicsEnvironment());
            Set(environment, "Boundary", Rectangle(0, 0, 40, 30));
            Set(environment, "Obstacles", Rectangle(10, 5, 14, 20), Rectangle(24, 12, 30, 16),
                Brep.CreateFromBox(new BoundingBox(new Point3d(16, 22, 0), new Point3d(20, 26, 3))));

            return Simulation(new[] { gate, farCorner, corner }, environment,
                () => new ConstructPhysicsAgentType(), new CompilePhysicsSimulation(), new RunPhysicsSimulation());
        }

        // Three horizontal and three vertical lines crossing in a grid, a gate at a line's end and two targets on the lines
        private static GH_Component BuildNetwork()
        {
            var gate = ProgramComponent<ConstructNetworkProgram>("Gate", new Point3d(0, 5, 0), true, false);
            var farCorner = ProgramComponent<ConstructNetworkProgram>("Far Corner", new Point3d(25, 25, 0), false, true);
            var side = ProgramComponent<ConstructNetworkProgram>("Side", new Point3d(15, 30, 0), false, true);

            var curves = new List<Curve>();
            foreach (double c in new[] { 5.0, 15.0, 25.0 })
            {
                curves.Add(new LineCurve(new Point3d(0, c, 0), new Point3d(30, c, 0)));
                curves.Add(new LineCurve(new Point3d(c, 0, 0), new Point3d(c, 30, 0)));
            }
            curves[0] = new PolylineCurve(new[] { new Point3d(0, 5, 0), new Point3d(12, 5, 0), new Point3d(30, 5, 0) });

            var environment = Place(new ConstructNetworkEnvironment());
            Set(environment, "Network Curves", curves.ToArray());

            return Simulation(new[] { gate, farCorner, side }, environment,
                () => new ConstructNetworkAgentType(), new CompileNetworkSimulation(), new RunNetworkSimulation());
        }

        // Two agent types (3 and 5 agents) from the gate to the targets, the compiler and the Run component in zombie mode
        private static GH_Component Simulation(GH_Component[] programs, GH_Component environment,
            Func<GH_Component> agentType, GH_Component compile, GH_Component run)
        {
            var compiler = Place(compile);
            Set(compiler, "Run", true);
            foreach (GH_Component program in programs)
            {
                Wire(program, compiler, "Programs");
            }
            Wire(environment, compiler, compiler.Params.Input[3].Name);

            int[] counts = { 3, 5 };
            for (int i = 0; i < counts.Length; i++)
            {
                var type = Place(agentType());
                Set(type, "Name", $"Agents {i + 1}");
                Set(type, "Count", counts[i]);
                Set(type, "Journey Length", i + 1);
                Wire(programs[0], type, "Gates");
                Wire(programs[1], type, "Targets");
                Wire(programs[2], type, "Targets");
                Wire(type, compiler, "Agent Types");
            }

            var runner = Place(run);
            Set(runner, "Run", true);
            Wire(compiler, runner, "Simulation");
            return runner;
        }

        private static GH_Component ProgramComponent<T>(string name, Point3d location, bool gate, bool target) where T : GH_Component, new()
        {
            var program = Place(new T());
            Set(program, "Name", name);
            Set(program, "Location", location);
            Set(program, "Gate", gate);
            Set(program, "Target", target);
            return program;
        }

        private static PolylineCurve Rectangle(double x0, double y0, double x1, double y1)
        {
            return new PolylineCurve(new[] { new Point3d(x0, y0, 0), new Point3d(x1, y0, 0), new Point3d(x1, y1, 0), new Point3d(x0, y1, 0), new Point3d(x0, y0, 0) });
        }

        private static T Place<T>(T component) where T : GH_Component
        {
            _Document.AddObject(component, false);
            _Components.Add(component);
            return component;
        }

        private static void Set(GH_Component component, string input, params object[] values)
        {
            component.Params.Input.First(p => p.Name == input).SetPersistentData(values);
        }

        private static void Wire(GH_Component source, GH_Component recipient, string input)
        {
            recipient.Params.Input.First(p => p.Name == input).AddSource(source.Params.Output[0]);
        }

        private static IEnumerable<IGH_Goo> Output(GH_Component component, string output)
        {
            return component.Params.Output.First(p => p.Name == output).VolatileData.AllData(true);
        }
    }
}
