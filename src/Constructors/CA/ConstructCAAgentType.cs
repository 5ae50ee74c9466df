/*
 * Builds a HIVE_CA_AgentType from Grasshopper inputs for the CA simulation. The register methods
 * store each parameter's position, and SolveInstance uses those positions to read the inputs, run
 * a chain of checks and output the agent type only if every check passes. BeforeSolveInstance runs
 * first in each solution, so the units it stores are ready when SolveInstance creates its default
 * behavior and sociability objects. Each failing check adds one error and returns, so only the
 * first problem found is reported and the output stays empty.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using HIVE.CustomObjectClasses;
using HIVE.DefaultParameters;
using HIVE.Templates;
using Rhino.Geometry;

namespace HIVE.Constructors.CA
{
	public class ConstructCAAgentType : HIVE_ComponentTemplate
	{
		/// <summary>
		/// Positions of the parameters, filled by the Add calls in the register methods and used in
		/// SolveInstance to read the inputs and set the output; the declaration order does not have
		/// to match the registration order.
		/// </summary>
		int _NameIndex;
		int _SociabilityIndex;
		int _CountIndex;
		int _GatesIndex;
		int _TargetsIndex;
		int _JourneyLengthIndex;
		int _BehaviorDefaultsIndex;
		int _SociabilityDefaultsIndex;
		int _AgentTypeIndex;

		public override IEnumerable<string> Keywords => new[] { "hive", "HIVE", "Hive", "Agent Type", "agent type" };

		public override GH_Exposure Exposure => GH_Exposure.primary;

		protected override System.Drawing.Bitmap Icon => Properties.Resources.CA_AgentComponent_Icon;

		/// <summary>
		/// Grasshopper identifies the component in saved definitions by this Guid, so it must stay
		/// the same.
		/// </summary>
		public override Guid ComponentGuid => new Guid("3852d2ca-84b7-4da4-a4e2-330aa029025c");

		public ConstructCAAgentType ()
			: base("Construct Agent Type", "Construct Agent Type", "Constructs a compiled H.I.V.E. agent type to be used in the CA simulation.", "H.I.V.E.", "CA Simulation")
		{
			// Both logger flags are set to false here, and _Component ties the logger to this
			// component.
			_Logger._LoggingEnabled = false;
			_Logger._WriteLogs = false;
			_Logger._Component = this;
		}

		protected override void RegisterInputParams (GH_InputParamManager pManager)
		{
			// Journey Length is registered before Gates and Targets, so the inputs appear on the
			// component in a different order from the fields.
			_NameIndex = pManager.AddTextParameter("Name", "Name", "A string describing the agent type for reference", GH_ParamAccess.item, defaultValue: "Agent");
			_SociabilityIndex = pManager.AddIntervalParameter("Sociability", "Sociability", "A domain describing the range of possible social values of the agent type. The maximum possible domain is 0.0 to 1.0", GH_ParamAccess.item, new Interval(0.25, 0.75));
			_CountIndex = pManager.AddIntegerParameter("Count", "Count", "An integer determining the number of instances for this agent type in the simulation", GH_ParamAccess.item, 100);
			_JourneyLengthIndex = pManager.AddIntegerParameter("Journey Length", "Journey Length", "An integer determining the number of destinations in the journey for the agent type", GH_ParamAccess.item, 1);
			_GatesIndex = pManager.AddGenericParameter("Gates", "Gates", "A list of compiled H.I.V.E. programs representing the possible starting locations of the agent types in the simulation", GH_ParamAccess.list);
			_TargetsIndex = pManager.AddGenericParameter("Targets", "Targets", "A list of compiled H.I.V.E. programs representing the possible destination locations of the agent types in the simulation", GH_ParamAccess.list);
			_BehaviorDefaultsIndex = pManager.AddGenericParameter("Behavior Defaults", "Behavior Defaults", "Default parameters for the movement behavior of the agent types. Override these values using the behavior override component", GH_ParamAccess.item);
			_SociabilityDefaultsIndex = pManager.AddGenericParameter("Sociability Defaults", "Sociability Defaults", "Default parameters for the movement behavior of the agent types. Override these values using the behavior override component", GH_ParamAccess.item);
			// Only the two defaults inputs are optional. If a required input is empty, GetData
			// returns false and SolveInstance returns without output.
			pManager[_BehaviorDefaultsIndex].Optional = true;
			pManager[_SociabilityDefaultsIndex].Optional = true;
			// Runs after all inputs are added, so every input wire is drawn faint.
			for (int i = 0; i < pManager.ParamCount; i++)
			{
				pManager[i].WireDisplay = Grasshopper.Kernel.GH_ParamWireDisplay.faint;
			}
		}

		protected override void RegisterOutputParams (GH_OutputParamManager pManager)
		{
			_AgentTypeIndex = pManager.AddGenericParameter("Agent Type", "Agent Type", "A compiled H.I.V.E. agent type to be used in the simulation", GH_ParamAccess.item);
		}

		protected override void BeforeSolveInstance ()
		{
			_Logger.Log("Initiating Before Solve Instance", "DEBUG");
			// Message shows the version under the component. _RhinoUnits is refreshed before each
			// solution, so the defaults created in SolveInstance use the current document units.
			Message = GetVersion();
			_RhinoUnits = GetUnits();
		}

		protected override void SolveInstance (IGH_DataAccess DA)
		{
			_Logger.Log("Initiating Solve Instance", "DEBUG");

			_Logger.Log("Getting Input Data", "DEBUG");
			string name = "";
			Interval sociability = new();
			int count = 0;
			int journeyLength = 0;
			List<HIVE_CA_Program> gates = new();
			List<HIVE_CA_Program> targets = new();
			// These start as unit-aware defaults. When the optional inputs are empty, GetData
			// leaves the variables unchanged and these defaults are used.
			HIVE_CA_BehaviorDefaults behaviorDefaults = new(_RhinoUnits);
			HIVE_CA_SociabilityDefaults sociabilityDefaults = new(_RhinoUnits);
			if (!DA.GetData(_NameIndex, ref name)) { return; }
			if (!DA.GetData(_SociabilityIndex, ref sociability)) { return; }
			if (!DA.GetData(_CountIndex, ref count)) { return; }
			if (!DA.GetData(_JourneyLengthIndex, ref journeyLength)) { return; }
			if (!DA.GetDataList(_GatesIndex, gates)) { return; }
			if (!DA.GetDataList(_TargetsIndex, targets)) { return; }
			// The return values are ignored because these inputs are optional.
			DA.GetData(_BehaviorDefaultsIndex, ref behaviorDefaults);
			DA.GetData(_SociabilityDefaultsIndex, ref sociabilityDefaults);

			_Logger.Log("Validating Input Data", "DEBUG");

			// conditions
			if (name.Length <= 0)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a name for the agent type");
				return;
			}
			// Only the interval ends are checked, and the bounds are inclusive: for example, (0.0,
			// 1.0) passes and (0.2, 1.1) fails.
			if (sociability.Min < 0 || sociability.Max > 1)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The sociability of an agent type must range inclusively between 0.0 and 1.0");
				return;
			} 
			if (count <= 0)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set at least one agent");
				return;
			}
			if (journeyLength <= 0)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Journey length must be greater than 0");
				return;
			}
			if (gates.Count <= 0)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set at least one gate");
				return;
			}
			if (targets.Count <= 0)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set at least one target");
				return;
			}
			// This test applies only to a single gate with a single target; with more programs, a
			// shared location among them is not rejected here. Locations are compared with ==.
			if (gates.Count == 1 && targets.Count == 1 && gates[0]._Location == targets[0]._Location)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Gate and Target cannot be the same location!");
				return;
			}
			// A journey needs at least as many targets as destinations: with 3 targets, a length
			// of 3 passes and a length of 4 fails.
			if (journeyLength > targets.Count)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Journey length must be less than or equal to the number of targets");
				return;
			}
            // These minimums must be strictly positive, so a domain starting at 0.0 fails; the
            // maxima are not checked.
            if (behaviorDefaults._MassDomain.Min <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The mass domain default parameter minimum must be greater than 0.0");
                return;
            }
            if (behaviorDefaults._HeightDomain.Min <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The height domain default parameter minimum must be greater than 0.0");
                return;
            }
            if (sociabilityDefaults._AgeDomain.Min <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The age domain default parameter minimum must be greater than 0.0");
                return;
            }
            if (sociabilityDefaults._PersonalSpaceRange <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The personal space range default parameter must be greater than 0");
                return;
            }

            // Every gate program must have _Gate set and every target program must have _Target
            // set. A program with both flags set can appear in both lists.
            for (int i = 0; i < gates.Count; i++ )
			{
				if (!gates[i]._Gate)
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "One or more input gate programs are not set as gates.");
					return;
				}
			}

			for (int i = 0; i < targets.Count; i++)
			{
				if (!targets[i]._Target)
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "One or more input target programs are not set as targets.");
					return;
				}
			}

			_Logger.Log("Instantiating Agent Type Class", "DEBUG");

			// This is reached only when every check above has passed; the lists and defaults
			// objects are passed on as they were read.
			HIVE_CA_AgentType agentType = new(name, sociability, count, journeyLength, gates, targets, behaviorDefaults, sociabilityDefaults);

			_Logger.Log("Outputting Data", "DEBUG");

			DA.SetData(_AgentTypeIndex, agentType);

			_Logger.Log("Completing Solve Instance", "DEBUG");
		}

		protected override void AfterSolveInstance ()
		{
			// Logs the step, then defers to the base template's after-solve handling.
			_Logger.Log("Initiating After Solve Instance", "DEBUG");
			base.AfterSolveInstance();
		}
	}
}
