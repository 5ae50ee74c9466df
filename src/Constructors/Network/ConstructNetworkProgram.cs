/*
 * Builds a network-simulation program, a located place that agents can start from or travel to,
 * from Grasshopper inputs. The inputs are a name, a sociability interval, a point, gate and target
 * flags, and optional attribute defaults. Any missing required input ends the solve early. The
 * values are then checked in one else-if chain that reports only the first failure. On success, a
 * HIVE_Network_Program is output. The agent type component filters its Gates and Targets inputs by
 * the program's _Gate and _Target members.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Rhino.Geometry;
using GH = Grasshopper;
using HIVE.CustomObjectClasses;
using HIVE.Templates;
using HIVE.Properties;
using HIVE.DefaultParameters;

namespace HIVE.Constructors.Network
{
	public class ConstructNetworkProgram : HIVE_ComponentTemplate
    {
		#region Input/Output Vars
		/// <summary>
		/// Positions returned at registration; SolveInstance reads inputs only through these
		/// indices.
		/// </summary>
		private int _NameIndex;

		private int _SociabilityIndex;

		private int _LocationIndex;
		private int _GateIndex;
		private int _TargetIndex;

		private int _AttributesDefaultsIndex;

		private int _ProgramIndex;

		#endregion /* Input/Output Vars */

		public ConstructNetworkProgram() : base
		(
			"Construct Program",
			"Construct Program",
			"Constructs a compiled H.I.V.E. program to be used in the Network simulation.",
			"H.I.V.E.",
			"Network Simulation"
		)
		{
			// Units and version are refreshed here, in RegisterInputParams and in
			// BeforeSolveInstance.
			Message = GetVersion();
			_RhinoUnits = GetUnits();

			// DEBUG ONLY //
			_Logger._LoggingEnabled = false; _Logger._WriteLogs = false; _Logger._Component = this;
		}

		#region GH Overrides
		protected override void RegisterInputParams(GH.Kernel.GH_Component.GH_InputParamManager pManager)
		{
			_RhinoUnits = GetUnits();

			// The assignment stores the name in _ComponentName and passes it as the parameter
			// name. After registration, the field holds "Attributes Defaults".
			_NameIndex =
            pManager.AddTextParameter
            (
				_ComponentName = "Name", "Name",
				"A string describing the program for reference",
				GH.Kernel.GH_ParamAccess.item, "Program"
			);

			// The default interval 0.25 to 0.75 passes both the range check and the
			// increasing-domain check in SolveInstance.
			_SociabilityIndex =
            pManager.AddIntervalParameter
            (
				_ComponentName = "Sociability", "Sociability",
				"A number describing the social level of the program, between 0.0 - 1.0",
				GH.Kernel.GH_ParamAccess.item, new Interval(0.25, 0.75)
			);

			// Location has no default value, so an unconnected input makes GetData fail and the
			// solve ends early.
			_LocationIndex =
            pManager.AddPointParameter
            (
				_ComponentName = "Location", "Location",
				"A point representing the three-dimensional location of the program in the simulation",
				GH.Kernel.GH_ParamAccess.item
			);
			// Gate and Target both default to true, so an unconnected program is accepted as both
			// a gate and a target by the agent type component.
			_GateIndex =
            pManager.AddBooleanParameter
            (
				_ComponentName = "Gate", "Gate",
				"A boolean determining whether or not the program can be a gate, or starting location for agents, in the simulation",
				GH.Kernel.GH_ParamAccess.item, true
			);
			_TargetIndex =
            pManager.AddBooleanParameter
            (
				_ComponentName = "Target", "Target",
				"A boolean determining whether or not the program can be a target, or destination for agents, during the simulation",
				GH.Kernel.GH_ParamAccess.item, true
			);

			_AttributesDefaultsIndex =
			pManager.AddGenericParameter
			(
				_ComponentName = "Attributes Defaults", "Attributes Defaults" ,
				"Default parameters for the attributes of the program. Override these values using the H.I.V.E. defaults override component.",
				GH.Kernel.GH_ParamAccess.item
			);

			// Only the attributes defaults may be left unconnected; the pre-built object in
			// SolveInstance is then used.
			pManager[_AttributesDefaultsIndex].Optional = true; 

			for (int i = 0; i < pManager.ParamCount; i++) { pManager[i].WireDisplay = GH.Kernel.GH_ParamWireDisplay.faint; }
		}
		protected override void RegisterOutputParams(GH.Kernel.GH_Component.GH_OutputParamManager pManager)
		{
			_ProgramIndex =
            pManager.AddGenericParameter
            (
				"Program", "Program",
				"A compiled H.I.V.E. program to be used in the simulation",
				GH.Kernel.GH_ParamAccess.item
			);
		}
		/// <summary>
		/// Refreshes the message and units before the solve iterations.
		/// </summary>
		protected override void BeforeSolveInstance()
		{
			_Logger.Log("Initiating Before Solve Instance", "DEBUG");

			Message = GetVersion();
			_RhinoUnits = GetUnits();
		}

		protected override void SolveInstance(GH.Kernel.IGH_DataAccess DA)
		{
			// ------------------------- BEGIN SOLVE INSTANCE -------------------------
			_Logger.Log("Initiating Solve Instance", "DEBUG");

			#region Define Containers
			// Inputs

			string _name = "";

			// The default Interval is replaced by GetData on success; on failure the method
			// returns before it is read.
			Interval _sociability = default;

			Point3d _location = default;
			bool _gate = false;
			bool _target = false;

			// Created before the optional read so that it remains the value passed on when the
			// input is empty.
			HIVE_Network_AttributesDefaults _attributesDefaults = new HIVE_Network_AttributesDefaults();

			#endregion /* Define Containers */

			_Logger.Log("Getting Input Data", "DEBUG");

			// -------------------- REQUIRED --------------------
			if (!DA.GetData(_NameIndex, ref _name)) { return; }

			// Each required read returns with no output and no error when GetData fails.
			if (!DA.GetData(_SociabilityIndex, ref _sociability)) { return; }

			// The validation below accepts only a valid point that is not Point3d.Unset.
			if (!DA.GetData(_LocationIndex, ref _location)) { return; }

			if (!DA.GetData(_GateIndex, ref _gate)) { return; }

			if (!DA.GetData(_TargetIndex, ref _target)) { return; }

			// -------------------- OPTIONAL --------------------
			DA.GetData(_AttributesDefaultsIndex, ref _attributesDefaults);
			// --------------------------------------------------

			_Logger.Log("Validating Input Data", "DEBUG");

			// Check name
			if (!(_name.Length > 0)) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Error, "Please set a name for the program"); }
			// Check sociability
			else if (_sociability.Min < 0 || _sociability.Max > 1) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Error, "The sociability of a program must range between 0.0 and 1.0"); }
			else if (_sociability.Min > _sociability.Max) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Error, "The sociability domain of a program must be increasing"); }
			// Check point location
			else if (!_location.IsValid || _location == Point3d.Unset) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Error, "Please set a valid point location"); }
            else
			{
				// Reached only when the name is non-empty, 0 ≤ Min ≤ Max ≤ 1 (for example 0.2 to
				// 0.6 passes, but 0.6 to 0.2 fails the increasing check), and the point is valid.
				_Logger.Log("Instantiating Program Class", "DEBUG");

				// The gate and target flags and the defaults are passed straight through. This
				// component applies no rule that links them.
				HIVE_Network_Program _localProgram = new HIVE_Network_Program(_name, _sociability, _location, _gate, _target, _attributesDefaults);

				_Logger.Log("Outputting Data", "DEBUG");

				// -------------------- OUTPUT DATA --------------------
				DA.SetData(_ProgramIndex, _localProgram);

				_Logger.Log("Completing Solve Instance", "DEBUG");
			}
			// -------------------------- END SOLVE INSTANCE --------------------------
		}
		/// <summary>
		/// Logs and then defers to the base class.
		/// </summary>
		protected override void AfterSolveInstance()
		{
			_Logger.Log("Initiating After Solve Instance", "DEBUG");

			base.AfterSolveInstance();
		}
		public override IEnumerable<string> Keywords { get { return new[] { "hive", "HIVE", "Hive" }; } }
		public override GH.Kernel.GH_Exposure Exposure => GH.Kernel.GH_Exposure.primary;
		protected override System.Drawing.Bitmap Icon => Resources.N_ProgramComponent_Icon;
		/// <summary>
		/// Saved definitions find this component by this GUID, so it must not change.
		/// </summary>
		public override Guid ComponentGuid => new Guid("C34FADA8-8B11-48E9-8ED0-C37CA795DD46");
		#endregion /* GH Overrides */
	}
}
