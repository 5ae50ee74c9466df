/*
 * Builds a network-simulation environment from a global sociability number, a list of curves and
 * optional milieu defaults. Null curves are removed first. When there is not exactly one curve,
 * the curves are split at their mutual intersections and isolated pieces are reported. Nulls and
 * duplicates are then removed again. The sociability, the curve count and the month and
 * time-of-day defaults are validated in one else-if chain. Only if all of these pass is a
 * HIVE_Network_Environment written to the output.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Rhino.Geometry;
using GH = Grasshopper;
using HIVE.CustomObjectClasses;
using HIVE.Utilities;
using HIVE.Templates;
using HIVE.Properties;
using HIVE.DefaultParameters;

namespace HIVE.Constructors.Network
{
	public class ConstructNetworkEnvironment : HIVE_ComponentTemplate
	{
		#region Input/Output Vars
		/// <summary>
		/// Positions returned at registration; SolveInstance reads inputs through these.
		/// </summary>
		private int _SociabilityIndex;
		private int _NetworkIndex;

		private int _MilieuDefaultsIndex;

		private int _EnvironmentIndex;
		#endregion /* Input/Output Vars */

		public ConstructNetworkEnvironment() : base
		(
			"Construct Environment",
			"Construct Environment",
			"Constructs a compiled H.I.V.E. environment to be used in the Network simulation.",
			"H.I.V.E.",
			"Network Simulation"
		)
		{
			Message = GetVersion();
			_RhinoUnits = GetUnits();

			// DEBUG ONLY //
			_Logger._LoggingEnabled = false; _Logger._WriteLogs = false; _Logger._Component = this;
		}

		#region GH Overrides
		protected override void RegisterInputParams(GH.Kernel.GH_Component.GH_InputParamManager pManager)
		{
			// The default 0.5 lies inside the 0 to 1 range enforced in SolveInstance.
			_SociabilityIndex =
			pManager.AddNumberParameter
			(
				_ComponentName = "Global Sociability", "Global Sociability",
				"A number describing the overall social level of the environment. The value must range from 0.0 to 1.0",
				GH.Kernel.GH_ParamAccess.item, 0.5
			);
			_NetworkIndex =
			pManager.AddCurveParameter
			(
				_ComponentName = "Network Curves", "Network Curves",
				"A list of curves representing the network paths of the simulation",
				GH.Kernel.GH_ParamAccess.list
			);

			_MilieuDefaultsIndex =
			pManager.AddGenericParameter
			(
				_ComponentName = "Milieu Defaults", "Milieu Defaults",
				"Default milieu parameters for the environment. Override these values using the H.I.V.E. override defaults component",
				GH.Kernel.GH_ParamAccess.item
			);

			// When this input is unconnected, the HIVE_Network_MilieuDefaults created at the start
			// of SolveInstance is passed on unchanged.
			pManager[_MilieuDefaultsIndex].Optional = true;

			for (int i = 0; i < pManager.ParamCount; i++) { pManager[i].WireDisplay = GH.Kernel.GH_ParamWireDisplay.faint; }
		}
		protected override void RegisterOutputParams(GH.Kernel.GH_Component.GH_OutputParamManager pManager)
		{
			_EnvironmentIndex =
			pManager.AddGenericParameter
			(
				"Environment", "Environment",
				"A compiled H.I.V.E. environment to be used in the simulation",
				GH.Kernel.GH_ParamAccess.item
			);
		}
		/// <summary>
		/// Refreshes the version message and units before each solve.
		/// </summary>
		protected override void BeforeSolveInstance()
		{
			Message = GetVersion();
			_RhinoUnits = GetUnits();
		}
		protected override void SolveInstance(GH.Kernel.IGH_DataAccess DA)
		{
			#region Define Containers
			// Inputs

			double _sociability = 0.0;
			List<Curve> _network = new List<Curve>();

			// Pre-built so that the optional read below can leave it in place when nothing is
			// connected.
			HIVE_Network_MilieuDefaults _milieuDefaults = new HIVE_Network_MilieuDefaults();

			#endregion /* Define Containers */

			// -------------------- REQUIRED --------------------
			if (!DA.GetData(_SociabilityIndex, ref _sociability)) { return; }

			// Missing required input returns early with no output and no error from this
			// component.
			if (!DA.GetDataList(_NetworkIndex, _network)) { return; }

			// -------------------- OPTIONAL --------------------
			DA.GetData(_MilieuDefaultsIndex, ref _milieuDefaults);
			// --------------------------------------------------

			#region Define Local Variables
			// Remove nulls from input data
			List<Curve> _localNetworkPatch = Algorithms.CheckForNulls(_network);

			// Holds the split network, or a copy of the input when there is only one curve.
			List<Curve> _localNetworkPatchIntersectionsRemoved = new List<Curve>();
			// A single curve has nothing to intersect with, so it skips splitting and is copied as
			// is.
			if (_localNetworkPatch.Count != 1)
			{
				// Split curves up at curve-to-curve intersections to form a non-interweaving network
				List<Curve> _localIntersectionsRemnantCurves;
				// The out list receives curves that the algorithm left out of the split network,
				// and their count drives the remark below.
				_localNetworkPatchIntersectionsRemoved = Algorithms.MassSplitCurvesAtIntersections(_localNetworkPatch, out _localIntersectionsRemnantCurves);

				// Set Message
				if (_localIntersectionsRemnantCurves.Count > 0) {
					// Logged only when logging is enabled, which the constructor turns off.
					_Logger.Log($"Detected islands: {_localIntersectionsRemnantCurves.Count}", "DEBUG");
					AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Remark, "Detected some isolated islands, or isolated curves, in the network. These curves will be removed from the simulation");
				}
			}
			else { _localNetworkPatchIntersectionsRemoved = new List<Curve>(_localNetworkPatch); }

			// Remove nulls again to allow for curves split to zero length
			List<Curve> _localValidBranches = Algorithms.CheckForNulls(_localNetworkPatchIntersectionsRemoved);
			// Duplicates are removed after the second null pass. The final branch list therefore
			// has neither nulls nor duplicates, and its count decides the "no valid curves" error
			// below.
			List<Curve> _localBranches = Algorithms.CheckForDuplicates(_localValidBranches);
			#endregion /* Define Local Variables */

			// Check environment sociability
			if (_sociability < 0 || _sociability > 1) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Error, "The sociability of the simulation environment must range between 0.0 and 1.0"); }
			else if (_localBranches.Count == 0) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Error, "Could not detect any valid curves for the network. The network should consist of curves which are connected or intersecting in some manner"); }

			// Check default environment overrides
			else if (_milieuDefaults._Month < 1 || _milieuDefaults._Month > 12) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Error, "The month default parameter must be between 1 and 12, represeting each month of the year."); }
			else if (_milieuDefaults._TimeOfDay < 0 || _milieuDefaults._TimeOfDay > 24) { AddRuntimeMessage(GH.Kernel.GH_RuntimeMessageLevel.Error, "The time default parameter must be between 0 and 23, representing each hour of the day."); }
			else
			{
				// Instantiating the environment class
				HIVE_Network_Environment _localEnvironment = new HIVE_Network_Environment(_sociability, _localBranches, _milieuDefaults);

				// -------------------- OUTPUT DATA --------------------
				DA.SetData(_EnvironmentIndex, _localEnvironment);
			}
		}
		/// <summary>
		/// Adds nothing beyond the base behavior.
		/// </summary>
		protected override void AfterSolveInstance()
		{ base.AfterSolveInstance(); }
		public override IEnumerable<string> Keywords { get { return new[] { "hive", "HIVE", "Hive" }; } }
		public override GH.Kernel.GH_Exposure Exposure => GH.Kernel.GH_Exposure.primary;
		protected override System.Drawing.Bitmap Icon => Resources.N_EnvironmentComponent_Icon;
		/// <summary>
		/// Grasshopper matches saved components by this GUID, so it must stay fixed.
		/// </summary>
		public override Guid ComponentGuid => new Guid("BE73BF75-B1CC-4845-ADEE-A78033FDEC23");
		#endregion /* GH Overrides */
	}
}
