/*
 * Tests the DynamicConstructor (Defaults Override) and DynamicDeconstructor components on the CA
 * and network example scenes. Override wires a new overrider to an input and solves, after which
 * the overrider has one input per field of the connected defaults class. Tests then set those
 * inputs, solve again, and read the values back from the recipient's output. Other tests cover
 * conversion warnings, wiring errors, and saving to a GH_Chunk, with the private saved state read
 * back through reflection. The deconstructor tests check one output per field, one branch per
 * element, and rejection of foreign or mixed inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using HIVE.Auxillary;
using HIVE.Constructors.CA;
using HIVE.Constructors.Physics;
using HIVE.CustomObjectClasses;
using HIVE.DefaultParameters;
using HIVE.Example;
using Rhino.Geometry;
using Xunit;

namespace HIVE.Tests
{
    public class UtilityTests
    {
        // A Defaults Override wired to the recipient's input, solved
        internal static DynamicConstructor Override(Scene scene, GH_Component recipient, string input)
        {
            var overrider = scene.Place(new DynamicConstructor());
            Scene.Wire(overrider, recipient, input);
            // The solve after wiring lets the overrider see its recipient; callers read its grown
            // inputs straight away.
            scene.Solve();
            return overrider;
        }

        private static HIVE_CA_MilieuDefaults Milieu(Scene scene)
            => ((HIVE_CA_Environment)Scene.Output(scene.Environment, "Environment").Single())._MilieuDefaults;

        [Fact]
        public void DefaultsOverrideGrowsOneInputPerMilieuFieldAndItsValuesReachTheEnvironment()
        {
            var scene = Scene.CA();
            var overrider = Override(scene, scene.Environment, "Milieu Defaults");
            // Inputs appear in the milieu class's field order, named after the fields.
            Assert.Equal(new[] { "_Month", "_TimeOfDay", "_NoiseDomain", "_GridSize", "_GridCellCapacity" }, overrider.Params.Input.Select(p => p.Name));
            // A Blank-level message names the recipient component and its input.
            Assert.Equal(new[] { "Connected to: ConstructCAEnvironment - Milieu Defaults" }, overrider.RuntimeMessages(GH_RuntimeMessageLevel.Blank));

            Scene.Set(overrider, "_TimeOfDay", 9.5);
            // A double is given for the capacity; it is expected to arrive as 3 without any
            // warning.
            Scene.Set(overrider, "_GridCellCapacity", 3.0);
            Scene.Set(overrider, "_NoiseDomain", new Interval(0.1, 0.3));
            scene.Solve();
            var milieu = Milieu(scene);
            Assert.Equal(9.5, milieu._TimeOfDay);
            Assert.Equal(3, milieu._GridCellCapacity);
            Assert.Equal(0.3, milieu._NoiseDomain.T1);
            // Fields that were not set keep their defaults: month 6 and grid size 1.
            Assert.Equal(6, milieu._Month);
            Assert.Equal(1.0, milieu._GridSize);
            Assert.Empty(overrider.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
        }

        [Fact]
        public void DefaultsOverrideReportsBadValuesAndBadWiring()
        {
            var scene = Scene.CA();
            var overrider = Override(scene, scene.Environment, "Milieu Defaults");
            // Text that cannot become an integer is warned about, and the month stays at its
            // default of 6.
            Scene.Set(overrider, "_Month", "March");
            scene.Solve();
            Assert.Equal(new[] { "Could not convert Grasshopper.Kernel.Types.GH_String to System.Int32. Default values will be used instead." }, overrider.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Equal(6, Milieu(scene)._Month);

            var both = scene.Place(new DynamicConstructor());
            Scene.Wire(both, scene.Environment, "Milieu Defaults");
            // A single overrider wired to both a CA and a physics environment is reported as an
            // error.
            Scene.Wire(both, scene.Place(new ConstructPhysicsEnvironment()), "Milieu Defaults");
            scene.Solve();
            Assert.Equal(new[] { "The output of this component is connected to two or more components which are not the same type. Please ensure that all connected components are from the same simulation. Otherwise, the output data of this component may be incorrect." }, both.RuntimeMessages(GH_RuntimeMessageLevel.Error));

            // Ground is no defaults input, so the overrider cannot find a defaults element to
            // mimic.
            var ground = Override(scene, scene.Environment, "Ground");
            Assert.Equal(new[] { "Could not identify a valid HIVE defualts element. Please connect the output of this component to the input of a component's defaults to override them" }, ground.RuntimeMessages(GH_RuntimeMessageLevel.Error));

            var loose = scene.Place(new DynamicConstructor());
            scene.Solve();
            Assert.Equal(new[] { "Please connect the output of this component to the input of another component's defaults to override them" }, loose.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
        }

        [Fact]
        public void ASavedDefaultsOverrideReadsBackItsFieldsAndValues()
        {
            var scene = Scene.CA();
            var overrider = Override(scene, scene.Environment, "Milieu Defaults");
            Scene.Set(overrider, "_Month", 3);
            Scene.Set(overrider, "_NoiseDomain", new Interval(0.1, 0.3));
            scene.Solve();
            // The overrider's state is written into a chunk and then read by a fresh, unwired
            // component.
            var chunk = new GH_Chunk();
            Assert.True(overrider.Write(chunk));

            var read = new DynamicConstructor();
            Assert.True(read.Read(chunk));
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // The private saved field list must hold each milieu field's name and type, in field
            // order.
            var fields = (List<Tuple<string, Type>>)typeof(DynamicConstructor).GetField("_SavedFieldList", flags).GetValue(read);
            Assert.Equal(typeof(HIVE_CA_MilieuDefaults).GetFields().Select(f => Tuple.Create(f.Name, f.FieldType)), fields);
            var milieu = (HIVE_CA_MilieuDefaults)typeof(DynamicConstructor).GetField("_SavedClassInstance", flags).GetValue(read);
            Assert.Equal(3, milieu._Month);
            Assert.Equal(new[] { 0.1, 0.3 }, new[] { milieu._NoiseDomain.T0, milieu._NoiseDomain.T1 });
            // The saved instance keeps the two values that were set and the default 17.0 for the
            // hour, which was never set.
            Assert.Equal(17.0, milieu._TimeOfDay);
        }

        [Fact]
        public void DeconstructElementGrowsOneOutputPerFieldAndOneBranchPerElement()
        {
            var scene = Scene.CA();
            var deconstruct = scene.Place(new DynamicDeconstructor());
            Scene.Wire(scene.Gate, deconstruct, "HIVE Element");
            scene.Solve();
            // One output is grown per field of HIVE_CA_Program, in field order.
            Assert.Equal(typeof(HIVE_CA_Program).GetFields().Select(f => f.Name), deconstruct.Params.Output.Select(p => p.Name));
            Assert.Equal(new object[] { "Gate" }, Scene.Output(deconstruct, "_Name"));

            Scene.Wire(scene.FarTarget, deconstruct, "HIVE Element");
            scene.Solve();
            var names = deconstruct.Params.Output.First(p => p.Name == "_Name").VolatileData;
            // Each element gets its own branch, {0;0} and {1;0}, numbered in the order the sources
            // were wired.
            Assert.Equal(new[] { "0,0", "1,0" }, names.Paths.Select(p => string.Join(",", p.Indices)));
            Assert.Equal(new object[] { "Gate", "Far Corner" }, Scene.Output(deconstruct, "_Name"));
            Assert.Equal(new object[] { new Point3d(0.5, 0.5, 0), new Point3d(9.5, 9.5, 0) }, Scene.Output(deconstruct, "_Location"));
        }

        [Fact]
        public void DeconstructElementKeepsEachElementsPathTreeUnderItsOwnBranch()
        {
            var scene = Scene.Network();
            var deconstruct = scene.Place(new DynamicDeconstructor());
            // The input is wired directly to the Compile output, so all agent instances arrive as
            // one list.
            deconstruct.Params.Input[0].AddSource(scene.Compile.Params.Output.First(p => p.Name == "Agent Instances"));
            scene.Solve();
            var agents = scene.Compile.Params.Output.First(p => p.Name == "Agent Instances").VolatileData.AllData(true).Select(g => (HIVE_Network_AgentInstance)g.ScriptVariable()).ToList();
            var path = deconstruct.Params.Output.First(p => p.Name == "_Path").VolatileData;
            // Three agents whose path tree has one branch and five with two give 13 output
            // branches.
            Assert.Equal(3 * 1 + 5 * 2, path.Paths.Count);
            for (int i = 0; i < agents.Count; i++)
            {
                foreach (var leg in agents[i]._Path.Paths)
                {
                    // Agent i's leg {a;b} is expected under {i;a;b}; for example, agent 2's leg
                    // {0;1} goes to {2;0;1}.
                    var branch = path.get_Branch(new GH_Path(new[] { i }.Concat(leg.Indices).ToArray()));
                    Assert.Equal(agents[i]._Path.Branch(leg).Cast<object>(), branch.Select(g => g.ScriptVariable()));
                }
            }
        }

        [Fact]
        public void DeconstructElementRejectsWhatIsNoHiveElementOrMixesTypes()
        {
            var scene = Scene.CA();
            var number = scene.Place(new DynamicDeconstructor());
            Scene.Set(number, "HIVE Element", 4.0);
            var mixed = scene.Place(new DynamicDeconstructor());
            Scene.Wire(scene.Gate, mixed, "HIVE Element");
            // A program and an agent type in one input make the component refuse the mixed types.
            Scene.Wire(scene.AgentTypes[0], mixed, "HIVE Element");
            scene.Solve();
            Assert.Equal(new[] { "Failed to identify input. Input is not a recognized H.I.V.E. Class" }, number.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Equal(new[] { "Type mismatch detected! Multiple types found: HIVE.CustomObjectClasses.HIVE_CA_Program, HIVE.CustomObjectClasses.HIVE_CA_AgentType" }, mixed.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            // After the mismatch, the component grows no outputs.
            Assert.Empty(mixed.Params.Output);
        }
    }
}
