using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using HIVE.Constructors.CA;
using HIVE.Constructors.Network;
using HIVE.Constructors.Physics;
using HIVE.Simulation.CA;
using HIVE.Simulation.Physics;
using HIVE.SimulationComponents.Network;
using Rhino.Geometry;

namespace HIVE.Example
{
    /// <summary>
    /// Grasshopper's part for a user: places the plug-in's components on a document, wires them as a user wires them
    /// on the canvas, sets their inputs and runs the solution with its scheduled solutions.
    /// </summary>
    public class Scene
    {
        public readonly GH_Document Document = new GH_Document();
        public readonly List<GH_Component> Components = new List<GH_Component>();

        // The components of one family's simulation, from the programs to the Run component
        public GH_Component Gate, FarTarget, SideTarget, Environment, Compile, Run;
        public readonly List<GH_Component> AgentTypes = new List<GH_Component>();

        public T Place<T>(T component) where T : GH_Component
        {
            Document.AddObject(component, false);
            Components.Add(component);
            return component;
        }

        public static void Set(GH_Component component, string input, params object[] values)
        {
            component.Params.Input.First(p => p.Name == input).SetPersistentData(values);
        }

        public static void Wire(GH_Component source, GH_Component recipient, string input)
        {
            recipient.Params.Input.First(p => p.Name == input).AddSource(source.Params.Output[0]);
        }

        // The values an output holds after the solution
        public static List<object> Output(GH_Component component, string output)
        {
            return component.Params.Output.First(p => p.Name == output).VolatileData.AllData(true).Select(goo => goo.ScriptVariable()).ToList();
        }

        public void Solve()
        {
            Document.NewSolution(false);
            Document.RunScheduledSolutions(10000);
        }

        // A 10 x 10 quad mesh ground, a gate on one corner cell, targets on the far corner and on a side
        public static Scene CA()
        {
            var scene = new Scene();
            scene.Gate = scene.Program(new ConstructCAProgram(), "Gate", new Point3d(0.5, 0.5, 0), true);
            scene.FarTarget = scene.Program(new ConstructCAProgram(), "Far Corner", new Point3d(9.5, 9.5, 0), false);
            scene.SideTarget = scene.Program(new ConstructCAProgram(), "Side", new Point3d(9.5, 4.5, 0), false);
            scene.Environment = scene.Place(new ConstructCAEnvironment());
            Set(scene.Environment, "Ground", Mesh.CreateFromPlane(Plane.WorldXY, new Interval(0, 10), new Interval(0, 10), 10, 10));
            scene.Simulate(() => new ConstructCAAgentType(), new HIVE_CompileCASimulation(), new RunCASimulation());
            return scene;
        }

        // A closed 40 x 30 boundary with two rectangular obstacle curves and a box, a gate and two targets near its corners
        public static Scene Physics()
        {
            var scene = new Scene();
            scene.Gate = scene.Program(new ConstructPhysicsProgram(), "Gate", new Point3d(2, 2, 0), true);
            scene.FarTarget = scene.Program(new ConstructPhysicsProgram(), "Far Corner", new Point3d(38, 28, 0), false);
            scene.SideTarget = scene.Program(new ConstructPhysicsProgram(), "Corner", new Point3d(38, 2, 0), false);
            scene.Environment = scene.Place(new ConstructPhysicsEnvironment());
            Set(scene.Environment, "Boundary", Rectangle(0, 0, 40, 30));
            Set(scene.Environment, "Obstacles", Rectangle(10, 5, 14, 20), Rectangle(24, 12, 30, 16),
                Brep.CreateFromBox(new BoundingBox(new Point3d(16, 22, 0), new Point3d(20, 26, 3))));
            scene.Simulate(() => new ConstructPhysicsAgentType(), new CompilePhysicsSimulation(), new RunPhysicsSimulation());
            return scene;
        }

        // Three horizontal and three vertical 30-long lines crossing in a grid (one a polyline), a gate at a line's end, two targets on the lines
        public static Scene Network()
        {
            var scene = new Scene();
            scene.Gate = scene.Program(new ConstructNetworkProgram(), "Gate", new Point3d(0, 5, 0), true);
            scene.FarTarget = scene.Program(new ConstructNetworkProgram(), "Far Corner", new Point3d(25, 25, 0), false);
            scene.SideTarget = scene.Program(new ConstructNetworkProgram(), "Side", new Point3d(15, 30, 0), false);
            scene.Environment = scene.Place(new ConstructNetworkEnvironment());
            Set(scene.Environment, "Network Curves", NetworkCurves().ToArray());
            scene.Simulate(() => new ConstructNetworkAgentType(), new CompileNetworkSimulation(), new RunNetworkSimulation());
            return scene;
        }

        public static List<Curve> NetworkCurves()
        {
            var curves = new List<Curve>();
            foreach (double c in new[] { 5.0, 15.0, 25.0 })
            {
                curves.Add(new LineCurve(new Point3d(0, c, 0), new Point3d(30, c, 0)));
                curves.Add(new LineCurve(new Point3d(c, 0, 0), new Point3d(c, 30, 0)));
            }
            curves[0] = new PolylineCurve(new[] { new Point3d(0, 5, 0), new Point3d(12, 5, 0), new Point3d(30, 5, 0) });
            return curves;
        }

        public static PolylineCurve Rectangle(double x0, double y0, double x1, double y1)
        {
            return new PolylineCurve(new[] { new Point3d(x0, y0, 0), new Point3d(x1, y0, 0), new Point3d(x1, y1, 0), new Point3d(x0, y1, 0), new Point3d(x0, y0, 0) });
        }

        private GH_Component Program(GH_Component program, string name, Point3d location, bool gate)
        {
            Place(program);
            Set(program, "Name", name);
            Set(program, "Location", location);
            Set(program, "Gate", gate);
            Set(program, "Target", !gate);
            return program;
        }

        // Two agent types (3 and 5 agents, journey length 1 and 2) from the gate to the targets, the compiler and the Run component
        private void Simulate(Func<GH_Component> agentType, GH_Component compile, GH_Component run)
        {
            Compile = Place(compile);
            Set(Compile, "Run", true);
            foreach (GH_Component program in new[] { Gate, FarTarget, SideTarget })
            {
                Wire(program, Compile, "Programs");
            }
            Wire(Environment, Compile, Compile.Params.Input[3].Name);

            int[] counts = { 3, 5 };
            for (int i = 0; i < counts.Length; i++)
            {
                var type = Place(agentType());
                Set(type, "Name", $"Agents {i + 1}");
                Set(type, "Count", counts[i]);
                Set(type, "Journey Length", i + 1);
                Wire(Gate, type, "Gates");
                Wire(FarTarget, type, "Targets");
                Wire(SideTarget, type, "Targets");
                Wire(type, Compile, "Agent Types");
                AgentTypes.Add(type);
            }

            Run = Place(run);
            Set(Run, "Run", true);
            Wire(Compile, Run, "Simulation");
        }
    }
}
