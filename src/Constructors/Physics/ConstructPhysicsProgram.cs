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
    /// Grasshopper Constructor Component for the Program Object
    /// </summary>
    public class ConstructPhysicsProgram : HIVE_ComponentTemplate
    {
        /// <summary>
        /// Instantiate Constructors for Physics Program Properties
        /// </summary>
        private int _NameIndex;
        /// <summary>
        /// Each index holds the position returned at registration, and SolveInstance reads and
        /// writes DA through these indices.
        /// </summary>
        private int _SociabilityIndex;
        private int _LocationIndex;
        private int _GateIndex;
        private int _TargetIndex;
        private int _AttributesDefaultsIndex;
        private int _ProgramIndex;

        /// <summary>
        /// Constructs the instance of the HIVE Physics Program Constructor 
        /// </summary>
        public ConstructPhysicsProgram()
            : base("Construct Program", "Construct Program",
                "Constructs a compiled H.I.V.E. program to be used in the physics simulation.",
                "H.I.V.E.", "Physics Simulation")
        { _Logger._LoggingEnabled = false; _Logger._WriteLogs = false; _Logger._Component = this; }

        #region << Register Parameters >>

        /// <summary>
        /// Register Input Parameters
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            _NameIndex = pManager.AddTextParameter( // Name
                "Name", "Name", "A string describing the program for reference",
                GH_ParamAccess.item, "Program");
            // When nothing is connected the domain defaults to 0.25 to 0.75, which passes both
            // sociability checks below.
            _SociabilityIndex = pManager.AddIntervalParameter( // Sociability
                "Sociability", "Sociability", "A number describing the social level of the program, between 0.0 - 1.0",
                GH_ParamAccess.item, new Interval(0.25, 0.75));
            _LocationIndex = pManager.AddPointParameter( // Location
                "Location", "Location", "A point representing the three-dimensional location of the program in the simulation",
                GH_ParamAccess.item);
            // Gate and Target both default to true, so an unwired program can serve as both a
            // starting point and a destination.
            _GateIndex = pManager.AddBooleanParameter( // Gate
                "Gate", "Gate", "A boolean determining whether or not the program can be a gate, or starting location for agents, in the simulation",
                GH_ParamAccess.item, true);
            _TargetIndex = pManager.AddBooleanParameter( // Target
                "Target", "Target", "A boolean determining whether or not the program can be a target, or destination for agents, during the simulation",
                GH_ParamAccess.item, true);
            // Optional, so with nothing connected the defaults constructed in SolveInstance are
            // passed on unchanged.
            _AttributesDefaultsIndex = pManager.AddGenericParameter( // Attributes Defaults
                "Attributes Defaults", "Attributes Defaults", "Default parameters for the attributes of the program. Override these values using the attributes override component.",
                GH_ParamAccess.item);

            // Set Default Parameters to Optional
            pManager[_AttributesDefaultsIndex].Optional = true;
            for (int i = 0; i < pManager.ParamCount; i++) { pManager[i].WireDisplay = GH_ParamWireDisplay.faint; }
        }


        /// <summary>
        /// Register Output Parameters
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            _ProgramIndex = pManager.AddGenericParameter( // Program
                "Program", "Program", "A compiled H.I.V.E. program to be used in the simulation",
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
            Message = GetVersion();
            _RhinoUnits = GetUnits();
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            _Logger.Log("Initiating Solve Instance", "DEBUG");
            _Logger.Log("Getting Input Data", "DEBUG");

            // Set Default Input Values
            string _name = "";
            // These starting values are placeholders. Each is overwritten by GetData, or the
            // method returns first.
            Interval _sociability = new Interval();
            Point3d _location = new Point3d();
            bool _gate = false;
            bool _target = false;
            HIVE_Physics_AttributesDefaults _attributeDefaults = new HIVE_Physics_AttributesDefaults();

            // Fetch Main Input Data
            if (!DA.GetData(_NameIndex, ref _name)) { return; }
            if (!DA.GetData(_SociabilityIndex, ref _sociability)) { return; }
            // Location is the only main input without a default, so an unconnected location is
            // what usually ends the solve here, with no output and no message.
            if (!DA.GetData(_LocationIndex, ref _location)) { return; }
            if (!DA.GetData(_GateIndex, ref _gate)) { return; }
            if (!DA.GetData(_TargetIndex, ref _target)) { return; }

            // Fetch Default Overrides
            DA.GetData(_AttributesDefaultsIndex, ref _attributeDefaults);

            // Validate Inputs
            _Logger.Log("Validating Input Data", "DEBUG");
            // Only an empty name is rejected, so a name made only of spaces passes.
            if (_name.Length <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a name for the agent type"); } // Check if name is set
            else if (_sociability.Min < 0 || _sociability.Max > 1) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The sociability of an agent type must range between 0.0 and 1.0"); } // Check if sociability domain is valid  
            else if (_sociability.Min > _sociability.Max) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The sociability domain of an agent type must be increasing"); } // Check if sociability domain is increasing
            else if (!_location.IsValid || _location == Point3d.Unset) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a valid point location"); } // Check if point is valid
            else
            {
                // Instantiate Program Class
                _Logger.Log("Instantiating Program Class", "DEBUG");
                // Built only when all checks pass. Otherwise the output stays unset and only the
                // first error is shown.
                HIVE_Physics_Program _program = new HIVE_Physics_Program(_name, _sociability, _location, _gate, _target, _attributeDefaults);

                // Set Outputs
                _Logger.Log("Outputting Data", "DEBUG");
                DA.SetData(_ProgramIndex, _program);
                _Logger.Log("Completing Solve Instance", "DEBUG");
            }
        }


        /// <summary>
        /// Tasks to be completed after the solve instance
        /// </summary>
        protected override void AfterSolveInstance()
        {
            _Logger.Log("Initiating After Solve Instance", "DEBUG");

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
        protected override System.Drawing.Bitmap Icon => Properties.Resources.P_ProgramComponent_Icon;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid => new Guid("395b75d0-cf79-46c3-ab66-bd989740ba8a");

        /// <summary>
        /// Allows for the custom keywords associated with the component
        /// </summary>
        public override IEnumerable<string> Keywords => new string[] { 
            "hive", "HIVE", "Hive", "Program", "program" };

        #endregion
    }
}
