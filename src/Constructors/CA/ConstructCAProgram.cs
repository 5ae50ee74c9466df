/*
 * Builds a HIVE_CA_Program: a named location with a sociability range and flags that say whether
 * agents may start or end there. SolveInstance reads the inputs, stops at the first failing check
 * with an error, and otherwise outputs the program. The agent type component later requires its
 * gates to have the gate flag set and its targets to have the target flag set.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using HIVE.CustomObjectClasses;
using HIVE.DefaultParameters;
using HIVE.Templates;
using Rhino.Geometry;
using System.Drawing;

namespace HIVE.Constructors.CA
{
	public class ConstructCAProgram : HIVE_ComponentTemplate
	{
		/// <summary>
		/// Positions set by the register methods and used by SolveInstance to read the inputs and
		/// write the output.
		/// </summary>
		int _NameIndex;
		int _SociabilityIndex;
		int _LocationIndex;
		int _GateIndex;
		int _TargetIndex;
		int _AttributesDefaultsIndex;
		int _ProgramIndex;

		public override IEnumerable<string> Keywords => new[] { "hive", "HIVE", "Hive", "Program", "program" };

		public override GH_Exposure Exposure => GH_Exposure.primary;

		protected override Bitmap Icon => Properties.Resources.CA_ProgramComponent_Icon;

		public override Guid ComponentGuid => new Guid("908588c3-eff1-4ade-ae3e-e3eac4a65aa3");

		public ConstructCAProgram()
			: base("Construct Program", "Construct Program", "Constructs a compiled H.I.V.E. program to be used in the CA simulation.", "H.I.V.E.", "CA Simulation")
		{
			_Logger._LoggingEnabled = false;
			_Logger._WriteLogs = false;
			_Logger._Component = this;
		}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			// Gate and Target default to true, so a program built with the defaults can serve as
			// both a start and a destination.
			_NameIndex = pManager.AddTextParameter("Name", "Name", "A string describing the program for reference", GH_ParamAccess.item, defaultValue: "Program");
			_SociabilityIndex = pManager.AddIntervalParameter("Sociability", "Sociability", "A number describing the social level of the program, between 0.0 - 1.0", GH_ParamAccess.item, new Interval(0.25, 0.75));
			_LocationIndex = pManager.AddGenericParameter("Location", "Location", "A point or curve representing the three-dimensional location of the program in the simulation", GH_ParamAccess.item);
			_GateIndex = pManager.AddBooleanParameter("Gate", "Gate", "A boolean determining whether or not the program can be a gate, or starting location for agents, in the simulation", GH_ParamAccess.item, true);
			_TargetIndex = pManager.AddBooleanParameter("Target", "Target", "A boolean determining whether or not the program can be a target, or destination for agents, during the simulation", GH_ParamAccess.item, true);
			// Attributes Defaults is the only optional input; if any other input is empty,
			// SolveInstance returns without output.
			_AttributesDefaultsIndex = pManager.AddGenericParameter("Attributes Defaults", "Attributes Defaults", "Default parameters for the attributes of the program. Override these values using the attributes override component.", GH_ParamAccess.item);
			pManager[_AttributesDefaultsIndex].Optional = true;
			for (int i = 0; i < pManager.ParamCount; i++)
			{
				pManager[i].WireDisplay = Grasshopper.Kernel.GH_ParamWireDisplay.faint;
			}
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			_ProgramIndex = pManager.AddGenericParameter("Program", "Program", "A compiled H.I.V.E. program to be used in the simulation", GH_ParamAccess.item);
		}

		protected override void BeforeSolveInstance()
		{
			_Logger.Log("Initiating Before Solve Instance", "DEBUG");
			Message = GetVersion();
			// Shows the version as the component message and stores the current document units.
			_RhinoUnits = GetUnits();
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			_Logger.Log("Initiating Solve Instance", "DEBUG");

			_Logger.Log("Getting Input Data", "DEBUG");
			string name = "";
			Interval sociability = new();
			// Location is read as generic goo, so any wired type reaches the null and IsValid
			// checks below and is passed on unconverted.
			IGH_Goo location = null;
			bool gate = false;
			bool target = false;
			// Unlike the defaults in the other constructors, these attributes are created without
			// units; they stay in use when the optional input is empty.
			HIVE_CA_AttributesDefaults attributes = new();
			if (!DA.GetData(_NameIndex, ref name)) { return; }
			if (!DA.GetData(_SociabilityIndex, ref sociability)) { return; }
			if (!DA.GetData(_LocationIndex, ref location)) { return; }
			if (!DA.GetData(_GateIndex, ref gate)) { return; }
			if (!DA.GetData(_TargetIndex, ref target)) { return; }
			DA.GetData(_AttributesDefaultsIndex, ref attributes);

			_Logger.Log("Validating Input Data", "DEBUG");

			// conditions
			if (name.Length <= 0)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a name for the agent type");
				return;
			}
			// Only the interval ends are tested, and the bounds are inclusive: (0.25, 0.75) passes
			// and (-0.1, 0.5) fails.
			if (sociability.Min < 0 || sociability.Max > 1)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The sociability of an agent type must range between 0.0 and 1.0");
				return;
			}
			if (sociability.Min > sociability.Max)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The sociability domain of an agent type must be increasing");
				return;
			}
			// Only null and validity are checked here, not the type of geometry the input holds.
			if (location == null || !location.IsValid)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a valid point location");
				return;
			}

			_Logger.Log("Instantiating Program Class", "DEBUG");

			// This is reached only when all checks above pass.
			HIVE_CA_Program program = new HIVE_CA_Program(name, sociability, location, gate, target, attributes);

			_Logger.Log("Outputting Data", "DEBUG");

			DA.SetData(_ProgramIndex, program);

			_Logger.Log("Completing Solve Instance", "DEBUG");
		}

		protected override void AfterSolveInstance()
		{
			// Logs the step, then defers to the base template's after-solve handling.
			_Logger.Log("Initiating After Solve Instance", "DEBUG");
			base.AfterSolveInstance();
		}
	}
}
