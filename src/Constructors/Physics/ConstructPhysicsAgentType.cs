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
    /// Grasshopper Constructor Component for the Agent Type Object
    /// </summary>
    public class ConstructPhysicsAgentType : HIVE_ComponentTemplate
    {
        /// <summary>
        /// Instantiate Constructors for Physics Agent Type Properties
        /// </summary>
        private int _NameIndex;
        /// <summary>
        /// These are assigned in RegisterInputParams. Registration order, not field order, sets the
        /// input positions.
        /// </summary>
        private int _SociabilityIndex;
        private int _CountIndex;
        private int _GatesIndex;
        private int _TargetsIndex;
        private int _JourneyLengthIndex;
        private int _BehaviorDefaultsIndex;
        private int _SociabilityDefaultsIndex;
        private int _AgentTypeIndex;

        /// <summary>
        /// Constructs the instance of the HIVE Physics Agent Type Constructor 
        /// </summary>
        public ConstructPhysicsAgentType()
            : base("Construct Agent Type", "Construct Agent Type",
                "Constructs a compiled H.I.V.E. agent type to be used in the physics simulation.",
                "H.I.V.E.", "Physics Simulation")
        { _Logger._LoggingEnabled = false; _Logger._WriteLogs = false; _Logger._Component = this; }

        #region << Register Parameters >>

        /// <summary>
        /// Register Input Parameters
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            _NameIndex = pManager.AddTextParameter( // Name
                "Name", "Name", "A string describing the agent type for reference",
                GH_ParamAccess.item, "Agents");
            _SociabilityIndex = pManager.AddIntervalParameter( // Sociability
                "Sociability", "Sociability", "A domain describing the range of possible social values of the agent type. The maximum possible domain is 0.0 to 1.0",
                GH_ParamAccess.item, new Interval(0.25, 0.75));
            _CountIndex = pManager.AddIntegerParameter( // Count
                "Count", "Count", "An integer determining the number of instances for this agent type in the simulation",
                GH_ParamAccess.item, 100);
            // Journey Length is registered before Gates and Targets. Reordering these calls
            // changes the input positions that existing definitions wire into.
            _JourneyLengthIndex = pManager.AddIntegerParameter( // Journey Length
                "Journey Length", "Journey Length", "An integer determining the number of destinations in the journey for the agent type",
                GH_ParamAccess.item, 1);
            // Gates and Targets have no default and are not optional, so both must be wired.
            _GatesIndex = pManager.AddGenericParameter( // Gates
                "Gates", "Gates", "A list of compiled H.I.V.E. programs representing the possible starting locations of the agent types in the simulation",
                GH_ParamAccess.list);
            _TargetsIndex = pManager.AddGenericParameter( // Targets
                "Targets", "Targets", "A list of compiled H.I.V.E. programs representing the possible destination locations of the agent types in the simulation",
                GH_ParamAccess.list);
            _BehaviorDefaultsIndex = pManager.AddGenericParameter( // Behavior Defaults
                "Behavior Defaults", "Behavior Defaults", "Default parameters for the movement behavior of the agent types. Override these values using the behavior override component",
                GH_ParamAccess.item); 
            _SociabilityDefaultsIndex = pManager.AddGenericParameter( // Sociability Defaults
                "Sociability Defaults", "Sociability Defaults", "Default parameters for the movement behavior of the agent types. Override these values using the behavior override component",
                GH_ParamAccess.item);

            // Set Default Parameters to Optional
            pManager[_BehaviorDefaultsIndex].Optional = true;
            // Only the two defaults inputs are optional. The others have defaults or must be
            // connected.
            pManager[_SociabilityDefaultsIndex].Optional = true;
            // This runs after all inputs are registered, so faint wire display covers every one of
            // them.
            for (int i = 0; i < pManager.ParamCount; i++) { pManager[i].WireDisplay = GH_ParamWireDisplay.faint; }
        }


        /// <summary>
        /// Register Output Parameters
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            _AgentTypeIndex = pManager.AddGenericParameter( // Agent Type
                "Agent Type", "Agent Type", "A compiled H.I.V.E. agent type to be used in the simulation",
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
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            _Logger.Log("Initiating Solve Instance", "DEBUG");
            _Logger.Log("Getting Input Data", "DEBUG");

            // Set Default Input Values
            string _agentTypeName = "";
            Interval _agentSociability = new Interval();
            int _agentCount = 0;
            int _journeyLength = 0;
            List<HIVE_Physics_Program> _gates = new List<HIVE_Physics_Program>();
            List<HIVE_Physics_Program> _targets = new List<HIVE_Physics_Program>();
            // Both defaults depend on _RhinoUnits from BeforeSolveInstance. They stand as-is when
            // their optional inputs are unwired.
            HIVE_Physics_BehaviorDefaults _behaviorDefaults = new HIVE_Physics_BehaviorDefaults(_RhinoUnits);
            HIVE_Physics_SociabilityDefaults _socialDefaults = new HIVE_Physics_SociabilityDefaults(_RhinoUnits);

            // Fetch Main Input Data
            if (!DA.GetData(_NameIndex, ref _agentTypeName)) { return; }
            if (!DA.GetData(_SociabilityIndex, ref _agentSociability)) { return; }
            if (!DA.GetData(_CountIndex, ref _agentCount)) { return; }
            if (!DA.GetData(_JourneyLengthIndex, ref _journeyLength)) { return; }
            // A failed list fetch ends the solve silently. The Count checks below reject lists
            // that arrive empty.
            if (!DA.GetDataList(_GatesIndex, _gates)) { return; }
            if (!DA.GetDataList(_TargetsIndex, _targets)) { return; }

            // Fetch Default Overrides
            DA.GetData(_BehaviorDefaultsIndex, ref _behaviorDefaults);
            // The return values are ignored because these inputs are optional.
            DA.GetData(_SociabilityDefaultsIndex, ref _socialDefaults);

            // Validate Inputs
            _Logger.Log("Validating Input Data", "DEBUG");
            // The else-if chain reports only the first failing rule, and the agent type is built
            // only when all rules pass. Emptiness of gates and targets is checked before [0] is
            // read. Same-location is tested only when both lists have exactly one entry. Journey
            // length may not exceed the target count, so 3 targets allow lengths 1 to 3. Mass,
            // height, base velocity and age minimums must be above 0. Fitness must lie within 0 to
            // 1, and the personal space minimum must be at least 0.
            if (_agentTypeName.Length <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a name for the agent type"); } // Check if name is set
            else if (_agentSociability.Min < 0 || _agentSociability.Max > 1) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The sociability of an agent type must range inclusively between 0.0 and 1.0"); } // Check if sociability domain is valid    
            else if (_agentCount <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set at least one agent"); } // Check if agent count is valid
            else if (_journeyLength <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Journey length must be greater than 0"); } // Check if journey length is valid
            else if (_gates.Count <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set at least one gate"); } // Check if _gates is valid
            else if (_targets.Count <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set at least one target"); } // Check if _targets is valid
            else if (_gates.Count == 1 && _targets.Count == 1 && _gates[0]._Location == _targets[0]._Location) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Gate and Target cannot be the same location!"); } // Check if wheter the gate and target are the same
            else if (_journeyLength > _targets.Count) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Journey length must be less than or equal to the number of targets"); } // Check if journey length is less than the number of targets
            else if (_behaviorDefaults._MassDomain.Min <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The mass domain default parameter minimum must be greater than 0.0"); } // Check if _Mass is valid
            else if (_behaviorDefaults._HeightDomain.Min <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The height domain default parameter minimum must be greater than 0.0"); } // Check if _Height is valid
            else if (_behaviorDefaults._BaseVelocityDomain.Min <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The base velocity domain default parameter minimum must be greater than 0.0"); } // Check if _BaseVelocity is valid
            else if (_behaviorDefaults._FitnessDomain.Min < 0 || _behaviorDefaults._FitnessDomain.Max > 1) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The fitness default parameter must range inclusively between 0.0 and 1.0"); } // Check if _Fitness is valid
            else if (_socialDefaults._AgeDomain.Min <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The age domain default parameter minimum must be greater than 0.0"); } // Check if _Age is valid
            else if (_socialDefaults._PersonalSpaceDomain.Min < 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The personal space domain default parameter minimum must be greater than or equal to 0.0"); } // Check if _PersonalSpace is valid
            else
            {
                // Instantiate Agent Type
                _Logger.Log("Constructing Agent Type Class", "DEBUG");
                // Reached only when no rule above fired. Otherwise the output stays empty and only
                // the error message is shown.
                HIVE_Physics_AgentType _agentType = new HIVE_Physics_AgentType(_agentTypeName, _agentSociability, _agentCount, _journeyLength, _gates, _targets, _behaviorDefaults, _socialDefaults);

                // Set Outputs
                _Logger.Log("Outputting Data", "DEBUG");
                DA.SetData(_AgentTypeIndex, _agentType);
                _Logger.Log("Completed Solve Instance", "DEBUG");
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
        protected override System.Drawing.Bitmap Icon => Properties.Resources.P_AgentComponent_Icon;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid => new Guid("6f7da3fa-c0e4-4089-bf59-87fa491600f2");

        /// <summary>
        /// Allows for the custom keywords associated with the component
        /// </summary>
        public override IEnumerable<string> Keywords => new string[] { 
            "hive", "HIVE", "Hive", "Agent", "agent" };
        
        #endregion
    }
}
