/*
 * Builds a HIVE_CA_Environment from a global sociability value, ground geometry, optional
 * obstacles and optional milieu defaults. BeforeSolveInstance stores the document units before
 * each solution so SolveInstance can create unit-aware milieu defaults, which stay in use when no
 * defaults are wired in. SolveInstance checks the inputs in order and stops at the first error.
 * Open obstacles only add a remark and do not stop construction.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using HIVE.CustomObjectClasses;
using HIVE.DefaultParameters;
using HIVE.Templates;
using Rhino.Geometry;

namespace HIVE.Constructors.CA
{
	public class ConstructCAEnvironment : HIVE_ComponentTemplate
	{
		/// <summary>
		/// Positions set by the register methods and used by SolveInstance to read the inputs and
		/// write the output.
		/// </summary>
		int _SociabilityIndex;
		int _GroundIndex;
		int _ObstaclesIndex;
		int _MilieuDefaultsIndex;
		int _EnvironmentIndex;

		public override IEnumerable<string> Keywords => new[] { "hive", "HIVE", "Hive", "Environment", "environment" };

		public override GH_Exposure Exposure => GH_Exposure.primary;

		protected override System.Drawing.Bitmap Icon => Properties.Resources.CA_EnvironmentComponent_Icon;

		/// <summary>
		/// Grasshopper identifies the component in saved definitions by this Guid, so it must stay
		/// the same.
		/// </summary>
		public override Guid ComponentGuid => new Guid("e2b7c7e2-2e7a-4e3b-9e2a-9c2e4b7e2a9c");

		public ConstructCAEnvironment()
			: base("Construct Environment", "Construct Environment", "Constructs a compiled H.I.V.E. environment to be used in the CA simulation.", "H.I.V.E.", "CA Simulation")
		{
			_Logger._LoggingEnabled = false;
			_Logger._WriteLogs = false;
			_Logger._Component = this;
		}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			// Global Sociability is a single number, not an interval as in the agent type and
			// program components.
			_SociabilityIndex = pManager.AddNumberParameter("Global Sociability", "Global Sociability", "A number describing the overall social level of the environment. The value must range from 0.0 to 1.0", GH_ParamAccess.item, 0.5);
			_GroundIndex = pManager.AddGeometryParameter("Ground", "Ground", "A mesh or surface geometry representing the ground of the simulation", GH_ParamAccess.item);
			_ObstaclesIndex = pManager.AddGeometryParameter("Obstacles", "Obstacles", "A list of curve or brep geometries representing the obstacles of the simulation", GH_ParamAccess.list);
			_MilieuDefaultsIndex = pManager.AddGenericParameter("Milieu Defaults", "Milieu Defaults", "Default milieu parameters for the environment. Override these values using the milieu override component", GH_ParamAccess.item);
			// Obstacles and milieu defaults are optional. Sociability has a default and ground is
			// required, so if ground is not wired, SolveInstance ends without output.
			pManager[_MilieuDefaultsIndex].Optional = true;
			pManager[_ObstaclesIndex].Optional = true;
			for (int i = 0; i < pManager.ParamCount; i++)
			{
				pManager[i].WireDisplay = Grasshopper.Kernel.GH_ParamWireDisplay.faint;
			}
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			_EnvironmentIndex = pManager.AddGenericParameter("Environment", "Environment", "A compiled H.I.V.E. environment to be used in the simulation", GH_ParamAccess.item);
		}

		protected override void BeforeSolveInstance()
		{
			_Logger.Log("Initiating Solve Instance", "DEBUG");
			Message = GetVersion();
			_RhinoUnits = GetUnits();
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			_Logger.Log("Initiating Solve Instance", "DEBUG");

			double sociability = 0;
			GeometryBase ground = null;
			List<GeometryBase> obstacles = new();
			// These unit-aware defaults are kept when the optional input is empty, because GetData
			// then leaves the variable unchanged.
			HIVE_CA_MilieuDefaults milieuDefaults = new(_RhinoUnits);
			if (!DA.GetData(_SociabilityIndex, ref sociability)) { return; }
			if (!DA.GetData(_GroundIndex, ref ground)) { return; }
			// The result is ignored because the input is optional: an empty obstacles input leaves
			// an empty list, which passes the obstacle loop.
			DA.GetDataList(_ObstaclesIndex, obstacles);
			DA.GetData(_MilieuDefaultsIndex, ref milieuDefaults);

			// The checks run in order and the first error returns. The sociability test is
			// inclusive, so 0.0 and 1.0 both pass.
			_Logger.Log("Validating Input Data", "DEBUG");

			// conditions
			if (sociability < 0 || sociability > 1)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The sociability of an agent type must range between 0.0 and 1.0");
				return;
			}
			// The ground is accepted only when its runtime type is Surface, Mesh or Brep; a curve,
			// for example, is rejected.
			if (ground.GetType() != typeof(Surface) && ground.GetType() != typeof(Mesh) && ground.GetType() != typeof(Brep))
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please provide a valid ground mesh or surface as the ground");
				return;
			}
			if (!ground.IsValid || ground == null)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please provide a valid ground mesh or surface as the ground");
				return;
			}
			// An invalid obstacle stops construction. Open breps and open curves only add a remark
			// and stay in the list passed to the environment.
			foreach (var obstacle in obstacles)
			{
				if (!obstacle.IsValid)
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please provide valid obstacle geometry");
					return;
				}
				if (obstacle is Brep brep)
				{
					if (!brep.IsSolid)
					{
						AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Open obstacle geometry inputs will be ignored. Please ensure all obstracle geometry is properly closed.");
					}
				}
				if (obstacle is Curve curve)
				{
					if (!curve.IsClosed)
					{
						AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Open obstacle geometry inputs will be ignored. Please ensure all obstracle geometry is properly closed.");
					}
				}
			}
			// Month must be from 1 to 12 and time of day from 0 to 24, both inclusive, so 24 is
			// accepted as an hour.
			if (milieuDefaults._Month < 1 || milieuDefaults._Month > 12)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The month default parameter must be between 1 and 12, represeting each month of the year.");
				return;
			}
			if (milieuDefaults._TimeOfDay < 0 || milieuDefaults._TimeOfDay > 24)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The time default parameter must be between 0 and 24, representing each hour of the day.");
				return;
			}
			// Only the ends of the noise domain are checked against 0.0 to 1.0.
			if (milieuDefaults._NoiseDomain.Min < 0 || milieuDefaults._NoiseDomain.Max > 1)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The noise domain default parameter must range inclusively between 0.0 and 1.0.");
				return;
			}
			// Grid size only has to be above zero, while grid cell capacity has to be at least 1.
			if (milieuDefaults._GridSize <= 0)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The gridc cell size default parameter must be greater than or equal to 1");
				return;
			}
			if (milieuDefaults._GridCellCapacity < 1)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The gridc cell capacity default parameter must be greater than or equal to 1");
				return;
			}

			_Logger.Log("Instatiating Environment Class", "DEBUG");

			// This is built only after all checks pass; the geometry and defaults are passed on as
			// they were read.
			HIVE_CA_Environment environment = new HIVE_CA_Environment(sociability, ground, obstacles, milieuDefaults);

			_Logger.Log("Outputting Data", "DEBUG");

			DA.SetData(_EnvironmentIndex, environment);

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
