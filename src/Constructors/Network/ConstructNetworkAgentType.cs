/*
 * Builds a network-simulation agent type from Grasshopper inputs and outputs it as one object. It
 * reads a name, a sociability interval, a count and a journey length. It also reads lists of
 * program objects for gates and targets, plus optional behavior and sociability defaults. Gates
 * whose _Gate flag is false are dropped, and so are targets whose _Target flag is false. The
 * remaining values go through one chain of checks that reports only the first failure. If every
 * check passes, a HIVE_Network_AgentType is constructed and written to the single output.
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
	public class ConstructNetworkAgentType : HIVE_ComponentTemplate
	{
		#region Input/Output Vars
		/// <summary>
		/// Each index is the position Grasshopper returned when the parameter was registered, and
		/// SolveInstance reads inputs only through these fields. That is why Journey Length can be
		/// registered before Gates without any change to the reads.
		/// </summary>
		private int _NameIndex;
		private int _SociabilityIndex;
		private int _CountIndex;
		private int _GatesIndex;
		private int _TargetsIndex;
		private int _JourneyLengthIndex;

		private int _BehaviorDefaultsIndex;
		private int _SociabilityDefaultsIndex;

		/// <summary>
		/// Index of the only output, filled in RegisterOutputParams.
		/// </summary>
		private int _AgentTypeIndex;
		#endregion /* Input/Output Vars */

		public ConstructNetworkAgentType() : base
		(
			"Construct Agent Type",
			"Construct Agent Type",
			"Constructs a compiled H.I.V.E. agent type to be used in the Network simulation.",
			"H.I.V.E.",
			"Network Simulation"
		)
		{
			// The version text and units are set here and refreshed again in BeforeSolveInstance,
			// so the defaults built during a solve use the current units value.
			Message = GetVersion();
			_RhinoUnits = GetUnits();

			// DEBUG ONLY //
			_Logger._LoggingEnabled = false; _Logger._WriteLogs = false; _Logger._Component = this;
		}

		#region GH Overrides
		protected override void RegisterInputParams(GH.Kernel.GH_Component.GH_InputParamManager pManager)
		{
			_RhinoUnits = GetUnits();

			// The assignment expression stores each parameter name in _ComponentName and passes
			// the same string as the name argument. After registration, the field holds the last
			// name assigned ("Sociability Defaults").
			_NameIndex =
			pManager.AddTextParameter
			(
				_ComponentName = "Name", "Name",
				"A string describing the agent type for reference",
				GH.Kernel.GH_ParamAccess.item, "Agent"
			);
			// The default interval 0.25 to 0.75 lies inside the 0 to 1 range that SolveInstance
			// checks, so an unconnected input passes validation.
			_SociabilityIndex =
			pManager.AddIntervalParameter
			(
				_ComponentName = "Sociability", "Sociability",
				"A domain describing the range of possible social values of the agent type. The maximum possible domain is 0.0 to 1.0",
				GH.Kernel.GH_ParamAccess.item, new Interval(0.25, 0.75)
			);
			_CountIndex =
			pManager.AddIntegerParameter
			(
				_ComponentName = "Count", "Count",
				"An integer determining the number of instances for this agent type in the simulation",
				GH.Kernel.GH_ParamAccess.item, 100
			);
			_JourneyLengthIndex =
			pManager.AddIntegerParameter
			(
				_ComponentName = "Journey Length", "Journey Length",
				"An integer determining the number of destinations in the journey for the agent type",
				GH.Kernel.GH_ParamAccess.item, 1
			);
			_GatesIndex =
			pManager.AddGenericParameter
			(
				_ComponentName = "Gates", "Gates",
				"A list of compiled H.I.V.E. programs representing the possible starting locations of the agent types in the simulation",
				GH.Kernel.GH_ParamAccess.list
			);
			_TargetsIndex =
			pManager.AddGenericParameter
			(
				_ComponentName = "Targets", "Targets",
                "A list of compiled H.I.V.E. programs representing the possible destination locations of the agent types in the simulation",
				GH.Kernel.GH_ParamAccess.list
			);

			// Only the two defaults inputs are marked optional below. Every other input falls back
			// on its registered default value or must be connected.
			_BehaviorDefaultsIndex =
			pManager.AddGenericParameter
			(
				_ComponentName = "Behavior Defaults", "Behavior Defaults",
				"Default parameters for the movement behavior of the agent types. Override these values using the H.I.V.E. override defaults component",
				GH.Kernel.GH_ParamAccess.item
			);
			_SociabilityDefaultsIndex =
			pManager.AddGenericParameter
			(
				_ComponentName = "Sociability Defaults", "Sociability Defaults",
				"Default parameters for the movement behavior of the agent types. Override these values using the H.I.V.E. override defaults component",
				GH.Kernel.GH_ParamAccess.item
			);

			// Because these inputs are optional, a missing value does not stop the solve. The
			// pre-built default objects in SolveInstance are then used as they stand.
			pManager[_BehaviorDefaultsIndex].Optional = true;
			pManager[_SociabilityDefaultsIndex].Optional = true;

			// Sets faint wire display on every input registered above, including any added later
			// in this method.
			for (int i = 0; i < pManager.ParamCount; i++) { pManager[i].WireDisplay = GH.Kernel.GH_ParamWireDisplay.faint; }
		}
		protected override void RegisterOutputParams(GH.Kernel.GH_Component.GH_OutputParamManager pManager)
		{
			_AgentTypeIndex =
			pManager.AddGenericParameter
			(
				"Agent Type", "Agent Type",
				"A compiled H.I.V.E. agent type to be used in the simulation",
				GH.Kernel.GH_ParamAccess.item
			);
		}
		/// <summary>
		/// Runs before the solve iterations, so the units and message shown are current for every
		/// SolveInstance call.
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
			// domain _sociability
			Interval _sociability = default (Interval);
			int _count = 0;
			int _journeyLength = 0;
			List<HIVE_Network_Program> _gates = new List<HIVE_Network_Program>();
			List<HIVE_Network_Program> _targets = new List<HIVE_Network_Program>();

			// These objects are created with _RhinoUnits before the optional reads. If nothing is
			// connected, GetData leaves them unchanged and they are passed on as the defaults.
			HIVE_Network_BehaviorDefaults _behaviorDefaults = new HIVE_Network_BehaviorDefaults(_RhinoUnits);
			HIVE_Network_SociabilityDefaults _sociabilityDefaults = new HIVE_Network_SociabilityDefaults(_RhinoUnits);

			#endregion /* Define Containers */
			_Logger.Log("Getting Input Data", "DEBUG");

			// -------------------- REQUIRED --------------------
			if (!DA.GetData(_NameIndex, ref _name)) { return; }

			// Each required read returns early when GetData fails, leaving the output empty with
			// no error from this component.
			if (!DA.GetData(_SociabilityIndex, ref _sociability)) { return; }

			if (!DA.GetData(_CountIndex, ref _count)) { return; }

			if (!DA.GetData(_JourneyLengthIndex, ref _journeyLength)) { return; }

			if (!DA.GetDataList(_GatesIndex, _gates)) { return; }

			if (!DA.GetDataList(_TargetsIndex, _targets)) { return; }

			// -------------------- OPTIONAL --------------------
			DA.GetData(_BehaviorDefaultsIndex, ref _behaviorDefaults);
			DA.GetData(_SociabilityDefaultsIndex, ref _sociabilityDefaults);
			// --------------------------------------------------

			#region Define Local Variables
			List<HIVE_Network_Program> _localGates = new List<HIVE_Network_Program>();
			List<HIVE_Network_Program> _localTargets = new List<HIVE_Network_Program>();
			#endregion /* Define Local Variables */

			// A non-null program with _Gate false only produces a remark and is skipped. A null
			// entry is skipped silently. The same rule applies to targets below.
			for (int i = 0; i < _gates.Count; i++)
			{
				if (_gates[i] != null && _gates[i]._Gate) { _localGates.Add(_gates[i]); }
				else if (_gates[i] != null) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Remark, $"Program '{_gates[i]._Name}' is not listed as a gate. It will be disregarded. If you would like it to be listed as a gate, please toggle its gate setting to true."); }
			}
			for (int i = 0; i < _targets.Count; i++)
			{
				if (_targets[i] != null && _targets[i]._Target) { _localTargets.Add(_targets[i]); }
				else if (_targets[i] != null) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Remark, $"Program '{_targets[i]._Name}' is not listed as a target. It will be disregarded. If you would like it to be listed as a target, please toggle its target setting to true."); }
			}
			// The empty-gate error is reported before the empty-target error, so with neither
			// present only the gate message appears.
			if (_localGates.Count == 0) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Error, "Please set at least one valid gate"); }
			else if (_localTargets.Count == 0) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Error, "Please set at least one valid target"); }
			else
			{
				// The else-if chain reports one error per solve. It checks, in order: a non-empty
				// name; sociability Min not below 0 and Max not above 1; count above 0; journey
				// length above 0. It then rejects one gate and one target whose _Location values
				// compare equal with ==. Next, it rejects a journey longer than the filtered
				// target count (3 targets with journey 4 fails). Last, it requires positive
				// minimums for age and personal space in the sociability defaults.
				_Logger.Log("Validating Input Data", "DEBUG");

				// Check agent type name
				if (!(_name.Length > 0)) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Error, "Please set a name for the agent type"); }
				// Check agent type sociability
				else if (_sociability.Min < 0 || _sociability.Max > 1) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Error, "The sociability of an agent type must range inclusively between 0.0 and 1.0"); }
				// Check agent type count
				else if (!(_count > 0)) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Error, "Please set at least one agent"); }
				// Check agent type journey length
				else if (!(_journeyLength > 0)) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Error, "Journey length must be greater than 0"); }
				// Check agent type gates and targets
				else if (_localGates.Count == 1 && _localTargets.Count == 1 && _localGates[0]._Location == _localTargets[0]._Location) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Error, "Gate and Target cannot be the same location if there is only one of each."); }
				else if (_journeyLength > _localTargets.Count) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Error, "Journey length must be less than or equal to the number of targets"); }

				// Check agent type default overrides
				else if (_sociabilityDefaults._AgeDomain.Min <= 0) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Error, "The age domain default parameter minimum must be greater than 0.0"); }
				else if (_sociabilityDefaults._PersonalSpaceDomain.Min <= 0) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Error, "The personal space domain default parameter's minimum bound must be greater than 0"); }

				else
				{
					// Reached only when every check passes. It receives the filtered gate and
					// target lists, not the raw inputs.
					_Logger.Log("Instantiating Agent Type Class", "DEBUG");

					// Instiancing the agent type class
					HIVE_Network_AgentType _localAgentType = new HIVE_Network_AgentType(_name, _sociability, _count, _journeyLength, _localGates, _localTargets, _behaviorDefaults, _sociabilityDefaults);

					_Logger.Log("Outputting Data", "DEBUG");

					// -------------------- OUTPUT DATA --------------------
					DA.SetData(_AgentTypeIndex, _localAgentType);

					_Logger.Log("Completing Solve Instance", "DEBUG");
				}
			}
			// -------------------------- END SOLVE INSTANCE --------------------------
		}
		protected override void AfterSolveInstance()
		{
			_Logger.Log("Initiating After Solve Instance", "DEBUG");

			base.AfterSolveInstance();
		}
		/// <summary>
		/// Search keywords for the component.
		/// </summary>
		public override IEnumerable<string> Keywords { get { return new[] { "hive", "HIVE", "Hive" }; } }
		public override GH.Kernel.GH_Exposure Exposure => GH.Kernel.GH_Exposure.primary;
		protected override System.Drawing.Bitmap Icon => Resources.N_AgentComponent_Icon;
		/// <summary>
		/// Grasshopper identifies the component by this GUID in saved definitions, so changing it
		/// breaks existing files that use it.
		/// </summary>
		public override Guid ComponentGuid => new Guid("FE7F4F2C-FBF8-434B-A9EC-A51AECB94F6E");
		#endregion /* GH Overrides */
	}
}
