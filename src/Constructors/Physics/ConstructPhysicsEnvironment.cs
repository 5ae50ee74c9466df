using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;

using HIVE.DefaultParameters;
using HIVE.CustomObjectClasses;
using HIVE.Templates;

namespace HIVE.Constructors.Physics
{
    /// <summary>
    /// Grasshopper Constructor Component for the Environment Type Object
    /// </summary>
    public class ConstructPhysicsEnvironment : HIVE_ComponentTemplate
    {
        /// <summary>
        /// Instantiate Constructors for Physics Environment Type Properties
        /// </summary>
        private int _SociabilityIndex;
        /// <summary>
        /// Each index holds the position returned when its parameter was registered, and
        /// SolveInstance reads and writes DA through these indices, so reordering registration
        /// needs no other change.
        /// </summary>
        private int _ObstaclesIndex;
        private int _BoundaryIndex;
        private int _MilieuDefaultsIndex;
        private int _EnvironmentIndex;

        /// <summary>
        /// Constructs the instance of the HIVE Physics Environment Constructor 
        /// </summary>
        public ConstructPhysicsEnvironment()
            : base("Construct Environment", "Construct Environment",
                "Constructs a compiled H.I.V.E. environment to be used in the simulation.",
                "H.I.V.E.", "Physics Simulation")
        { _Logger._LoggingEnabled = false; _Logger._WriteLogs = false; _Logger._Component = this; }

        #region << Register Parameters >>

        /// <summary>
        /// Register Input Parameters
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // When nothing is connected the 0.5 default is used; SolveInstance accepts 0.0 and 1.0
            // themselves and rejects anything outside.
            _SociabilityIndex = pManager.AddNumberParameter( // Sociability
                "Global Sociability", "Global Sociability", "A number describing the overall social level of the environment. The value must range from 0.0 to 1.0",
                GH_ParamAccess.item, 0.5);
            // This list input has no default, so with nothing connected GetDataList fails and
            // SolveInstance returns without output or message.
            _ObstaclesIndex = pManager.AddGeometryParameter( // Obstacles
                "Obstacles", "Obstacles", "A list of curve or brep geometries representing the obstacles of the simulation",
                GH_ParamAccess.list);
            _BoundaryIndex = pManager.AddGeometryParameter( // Boundary
                "Boundary", "Boundary", "A closed curve geometry representing the boundary extents of the simulation",
                GH_ParamAccess.item);
            _MilieuDefaultsIndex = pManager.AddGenericParameter( // Milieu
                "Milieu Defaults", "Milieu Defaults", "Default milieu parameters for the environment. Override these values using the milieu override component",
                GH_ParamAccess.item);

            // Set Default Parameters to Optional
            pManager[_MilieuDefaultsIndex].Optional = true;
            // This loop covers every input registered above, so it has to run after the last Add
            // call.
            for (int i = 0; i < pManager.ParamCount; i++) { pManager[i].WireDisplay = GH_ParamWireDisplay.faint; }
        }


        /// <summary>
        /// Register Output Parameters
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            _EnvironmentIndex = pManager.AddGenericParameter( // Environment Type
                "Environment", "Environment", "A compiled H.I.V.E. environment to be used in the simulation",
                GH_ParamAccess.item);
        }

        #endregion

        #region << Set Up Solution >>

        /// <summary>
        /// Establish "solve instance" specs for upcoming interation requests
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            _Logger.Log("Initiating Before Solve Instance", "DEBUG");
            // Runs before each solution, so the version message and units are current when
            // SolveInstance builds the milieu defaults.
            Message = GetVersion();
            _RhinoUnits = GetUnits();
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            _Logger.Log("Initiating Solve Instance", "DEBUG");
            _Logger.Log("Getting Input Data", "DEBUG");

            // Set Default Input Values
            double _sociability = 0.0;
            List<GeometryBase> _obstacles = new List<GeometryBase>();
            Curve _boundary = null;
            // The fallback is built from the current units; it stays in place only when the
            // optional milieu input gives nothing.
            HIVE_Physics_MilieuDefaults _milieuParameters = new HIVE_Physics_MilieuDefaults(_RhinoUnits);

            // Fetch Main Input Data
            if (!DA.GetData(_SociabilityIndex, ref _sociability)) { return; }
            // These early returns leave the output unset and add no message of their own.
            if (!DA.GetDataList(_ObstaclesIndex, _obstacles)) { return; }
            if (!DA.GetData(_BoundaryIndex, ref _boundary)) { return; }

            // Fetch Default Overrides
            DA.GetData(_MilieuDefaultsIndex, ref _milieuParameters);

            // Validate Inputs
            _Logger.Log("Validating Input Data", "DEBUG");
            // The checks form one chain: only the first failing rule is reported, and no
            // environment is output.
            if (_sociability < 0 || _sociability > 1) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The sociability of the environment type must range between 0.0 and 1.0"); } // Check if sociability is valid
            else if (_obstacles.Count <= 0 || _obstacles.Contains(null)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please provide valid obstacle geometry"); } // Check if obstacle geometry is valid   
            else 
            {
                // An invalid item stops the whole solve. An open Brep or curve only adds a warning
                // and is still passed into the environment.
                foreach (GeometryBase _geometry in _obstacles)
                {
                    if (!_geometry.IsValid) // Check if _geometry is valid         
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please provide valid obstacle geometry");
                        return;
                    }
                    // IsSolid is how a Brep reports being closed.
                    if (_geometry is Brep _brep && !_brep.IsSolid) // Check if Brep is closed
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Open obstacle geometry inputs will be ignored. Please ensure all obstracle geometry is properly closed.");
                    }
                    if (_geometry is Curve _curve && !_curve.IsClosed) // Check if curve is closed
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Open obstacle geometry inputs will be ignored. Please ensure all obstracle geometry is properly closed.");
                    }
                }
                if (!_boundary.IsValid || _boundary == null || !_boundary.IsClosed) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please provide a valid, closed environment boundary curve"); } // Check if boundary is valid
                else if (_milieuParameters._Month < 1 || _milieuParameters._Month > 12) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The month defaul parameter must be between 1 and 12, represeting each month of the year."); } // Check if month is valid
                else if (_milieuParameters._TimeOfDay < 0 || _milieuParameters._TimeOfDay > 24) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The time defaul parameter must be between 0 and 24, representing each hour of the day."); } // Check if time is valid
                else if (_milieuParameters._NoiseDomain.Min < 0 || _milieuParameters._NoiseDomain.Max > 1) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The noise domain defaul parameter must range inclusively between 0.0 and 1.0."); } // Check if noise domain is valid
                else
                {
                    // Instantiate Environment Type Class Instance
                    _Logger.Log("Instantiating Environment Class Instance", "DEBUG");
                    // Reached only when every check above has passed.
                    HIVE_Physics_Environment _environment = new HIVE_Physics_Environment(_sociability, _obstacles, _boundary, _milieuParameters);

                    // Set Outputs
                    _Logger.Log("Outputting Data", "DEBUG");
                    DA.SetData(_EnvironmentIndex, _environment);
                    _Logger.Log("Completing Solve Instance", "DEBUG");
                }
            }
        }


        /// <summary>
        /// Tasks to be completed after the solve instance
        /// </summary>
        protected override void AfterSolveInstance()
        {
            _Logger.Log("Initiating After Solve Instance", "DEBUG");

            // The base call runs after the local log entry so the template's own after-solve work
            // still happens.
            base.AfterSolveInstance();
        }

        #endregion

        #region << Grasshopper Component Details >>

        /// <summary>
        /// Custom Exposure of the Constructor Menu
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.P_EnvironmentComponent_Icon;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid => new Guid("716b75e2-99db-4d4b-9e6a-818669dc8de7");

        /// <summary>
        /// Allows for the custom keywords associated with the component
        /// </summary>
        public override IEnumerable<string> Keywords => new string[] { 
            "hive", "HIVE", "Hive", "Environment", "environment" };

        #endregion
    }
}
