using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using HIVE.CustomObjectClasses;
using HIVE.DefaultParameters;
using HIVE.Templates;
using HIVE.Utilities;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace HIVE.Simulation.CA
{
    /// <summary>
    /// Builds a CA simulation: draws each program's sociability, standardizes the ground mesh,
    /// weights its cells by program influence, and creates agent instances grouped by gate.
    /// </summary>
    public class HIVE_CompileCASimulation : HIVE_ComponentTemplate
    {
        // ---------------------------------------- class constructor
        public HIVE_CompileCASimulation() : base("Compile Simulation", "Compile Simulation", "Compiles a H.I.V.E. CA simulation from agent types, programs, and an environment", "H.I.V.E.", "CA Simulation")
        {
            // configure the logging options
            _Logger._LoggingEnabled = false;
            _Logger._WriteLogs = false;
            _Logger._Component = this;
        }

        // ---------------------------------------- internal variables
        int _RunIndex;
        int _AgentTypeIndex;
        int _ProgramsIndex;
        int _EnvironmentIndex;
        int _SeedIndex;
        int _SimulationDefaultsIndex;

        int _SimulationIndex;
        int _AgentInstancesIndex;
        int _GroundIndex;



        // ---------------------------------------- component functions
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // assign the input parameters to the component in this order (assignment order must match the _IndexValue for proper mapping)
            _RunIndex = pManager.AddBooleanParameter("Run", "Run", "A boolean to execute the compiler and build the simulation", GH_ParamAccess.item, false);
            _AgentTypeIndex = pManager.AddGenericParameter("Agent Types", "Agent Types", "A list of compiled H.I.V.E. agent types to be used in the simulation", GH_ParamAccess.list);
            _ProgramsIndex = pManager.AddGenericParameter("Programs", "Programs", "A list of compiled H.I.V.E. programs to be used in the simulation", GH_ParamAccess.list);
            _EnvironmentIndex = pManager.AddGenericParameter("Environment", "Environment", "A compiled H.I.V.E. environment to be used in the simulation", GH_ParamAccess.item);
            // The default seed must stay above zero, because the validation in SolveInstance
            // rejects a seed of zero or less.
            _SeedIndex = pManager.AddIntegerParameter("Seed", "Seed", "An integer that determines the starting point for randomization. Using the same seed will produce consistent results, while using different seeds generate unique variations", GH_ParamAccess.item, 57);
            // Optional input: when it is not connected, the defaults built from the model units in
            // SolveInstance stay in use.
            _SimulationDefaultsIndex = pManager.AddGenericParameter("Simulation Defaults", "Simulation Defaults", "Default parameters for the simulation. Override these values using the simulation override component", GH_ParamAccess.item);

            // having default simulation settings is optional for the component to function
            pManager[_SimulationDefaultsIndex].Optional = true;


            // mark all inputs as ready for input visual display
            foreach (var item in pManager) item.WireDisplay = GH_ParamWireDisplay.faint;


        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // assign the output parameters in the simulation classs to the component in this order (assignment order must match the _IndexValue for proper mapping)
            _SimulationIndex = pManager.AddGenericParameter("Simulation", "Simulation", "A compiled H.I.V.E. simulation", GH_ParamAccess.item);
            _AgentInstancesIndex = pManager.AddGenericParameter("Agent Instances", "Agent Instance", "A list of compiled agents to be used in the simulation. These are instances of the agent types, with unique parameters based on the defined type ranges", GH_ParamAccess.list);
            _GroundIndex = pManager.AddMeshParameter("Ground", "Ground", "The standardized mesh representing the ground of the simulation", GH_ParamAccess.item);


            // hide ground output, will be plugged internally to the visualizer templates in the grasshopper canvass and we wish to avoid recalculation of the standardized mesh each time
            pManager.HideParameter(_GroundIndex);
        }





        /// <summary>
        /// The units are read before solving so that the defaults built in SolveInstance scale
        /// their lengths to the current model.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            _Logger.Log("Initiating Before Solve Instance", "DEBUG");


            // provide component version
            Message = GetVersion();

            // store current model units
            _RhinoUnits = GetUnits();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            _Logger.Log("Initiating Solve Instance", "DEBUG");


            // set default values

            // input parameters
            _Logger.Log("Getting Input Data", "DEBUG");
            bool run = false;

            var agentTypes = new List<HIVE_CA_AgentType>();
            var programs = new List<HIVE_CA_Program>();
            // These are non-null starting values that GetData overwrites only when the input
            // supplies data.
            var environment = new HIVE_CA_Environment();

            var seed = 0;

            // Built from the model units so that its lengths are scaled. The optional input
            // replaces it whole when connected, and its return value is ignored because this
            // fallback is already in place.
            HIVE_CA_SimulationDefaults simulationDefaults = new HIVE_CA_SimulationDefaults(_RhinoUnits);



            // collect input data

            // get the run input
            if (!DA.GetData(_RunIndex, ref run)) return;

            // get the agent types list input
            if (!DA.GetDataList(_AgentTypeIndex, agentTypes)) return;

            // get the programs list input
            if (!DA.GetDataList(_ProgramsIndex, programs)) return;

            // get the environment input
            if (!DA.GetData(_EnvironmentIndex, ref environment)) return;

            // get the seed input
            if (!DA.GetData(_SeedIndex, ref seed)) return;

            // get the simulation defaults input
            DA.GetData(_SimulationDefaultsIndex, ref simulationDefaults);


            //-----------------------------------------------------------------

            // validate input data
            _Logger.Log("Validating Input Data", "DEBUG");


            // The checks run in order and only the first failure is reported. Run is checked last,
            // so input errors show even while Run is false, and nothing is built until every check
            // passes and Run is true.
            if (agentTypes.Count <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set at least one agent type"); }
            else if (agentTypes.Contains(default)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set valid agent types"); }

            else if (programs.Count <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set at least one program"); }
            else if (programs.Contains(default)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set valid programs"); }

            else if (environment == null) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set valid environment"); }

            else if (seed <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a seed value greater than zero"); }

            else if (simulationDefaults._NewAgentsDelayTime <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a delay time greater than zero"); }

            else if (simulationDefaults._AgeInfluence < 0.0 || simulationDefaults._AgeInfluence > 1.0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a valid age influence value between 0.0 and 1.0"); }

            else if (simulationDefaults._MassInfluence < 0.0 || simulationDefaults._MassInfluence > 1.0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a valid mass influence value between 0.0 and 1.0"); }

            else if (simulationDefaults._HeightInfluence < 0.0 || simulationDefaults._HeightInfluence > 1.0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a valid height influence value between 0.0 and 1.0"); }

            else if (simulationDefaults._RandomNoiseInfluence < 0.0 || simulationDefaults._RandomNoiseInfluence > 1.0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a valid random noise influence value between 0.0 and 1.0"); }

            else if (simulationDefaults._SociabilityTolerance < 0.0 || simulationDefaults._SociabilityTolerance > 1.0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a valid sociability tolerance value between 0.0 and 1.0"); }

            else if (simulationDefaults._DestinationInfluence < 0.0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a valid destination influence value greater than zero"); }

            else if (simulationDefaults._MovementHistoryInfluence < 0.0 || simulationDefaults._MovementHistoryInfluence > 1.0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a valid movement history influence value between 0.0 and 1.0"); }

            else if (simulationDefaults._InteractionTime.Min < 0.0 || simulationDefaults._InteractionTime.Max < 0.0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a valid interaction time value greater than zero"); }

            else if (!run) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set Run to true to activate component functionality"); }

            else
            {
                // Each program draws from its own Random seeded with seed + 11 * i, so the value
                // does not depend on thread scheduling (seed 57 gives program 2 the seed 79). Each
                // index writes only its own program, so the parallel loop shares no state.
                _Logger.Log("Initiating Programs", "DEBUG");


                // multithreaded assignment of program sociability values
                Parallel.For(0, programs.Count, i =>
                {
                    // randomizer for this thread
                    Random random = new Random(seed + 11 * i);

                    // get the program from the list of programs
                    HIVE_CA_Program program = programs[i];

                    // ParameterAt maps the 0 to 1 draw linearly onto the domain: for a domain of
                    // 0.2 to 0.6 and a draw of 0.5, the sociability is 0.4.
                    double localSociabilityValue = program._SociabilityDomain.ParameterAt(random.NextDouble());


                    // set classes values
                    program._Sociability = localSociabilityValue;
                }
                );


                // agent calculations to calculate program influence

                // extract the furthest distance to reach for program influence weight
                int influenceDistance = int.MinValue;
                // Ends as the largest personal space range in cells, so types with ranges 2 and 3
                // give 3. The validation guarantees at least one agent type, so int.MinValue is
                // always replaced.
                foreach (var agentType in agentTypes)
                {

                    if (agentType._SociabilityDefaults._PersonalSpaceRange is int personalSpaceRange)
                    {
                        if (personalSpaceRange > influenceDistance)
                        {
                            influenceDistance = personalSpaceRange;
                        }
                    }
                }

                // The ground is standardized once here; the same mesh feeds the weighting, every
                // agent instance and the hidden Ground output.
                _Logger.Log("Standardizing Ground Mesh", "DEBUG");


                // create new standardized mesh for simulation
                Mesh groundMesh = environment.StandardizeGround(environment._Ground);



                // MESH ANALYSIS

                _Logger.Log("Constructing Ground Weighting Dictionary", "DEBUG");


                // initialize ground weighting dictionary
                var weightingDictionary = environment.ConstructMeshWeighting(groundMesh, programs, influenceDistance);



                // AGENT INSTANCE CONSTRUCTION

                _Logger.Log("Generating Agent Instances", "DEBUG");


                // create dictionaries to store agent instance results on a per-gate basis
                var gateDictionary = new Dictionary<int, List<HIVE_CA_AgentInstance>>();
                // gateDictionary groups every agent by its gate and is what the simulation
                // receives; agentList keeps creation order, type by type, and goes only to the
                // output.
                var agentList = new List<HIVE_CA_AgentInstance>();


                // create agent classes following agent type count
                for (int i = 0; i < agentTypes.Count; i++)
                {
                    // dictionary at the agent type level
                    var localGateDictionary = new Dictionary<int, List<HIVE_CA_AgentInstance>>();
                    var localAgentList = new List<HIVE_CA_AgentInstance>();


                    // Each agent receives the seed together with its type index i and agent index
                    // j.
                    for (int j = 0; j < agentTypes[i]._Count; j++)
                    {
                        var localAgentType = agentTypes[i];

                        // create agent class for each agent to generate
                        var localAgent = new HIVE_CA_AgentInstance(localAgentType, groundMesh, seed, i, j);

                        // store in the local dictionary
                        if (!localGateDictionary.ContainsKey(localAgent._Gate))
                        {
                            localGateDictionary.Add(localAgent._Gate, new List<HIVE_CA_AgentInstance> { localAgent });
                        }
                        else
                        {
                            localGateDictionary[localAgent._Gate].Add(localAgent);
                        }

                        // store in the local agent list
                        localAgentList.Add(localAgent);
                    }

                    // remap the local gate dictionary to the agent type level dictionary
                    foreach (var gateKey in localGateDictionary.Keys)
                    {
                        // Per-type gate lists are merged into the shared ones: the first type at a
                        // gate hands over its list and later types append to it.
                        if (!gateDictionary.ContainsKey(gateKey))
                        {
                            gateDictionary.Add(gateKey, localGateDictionary[gateKey]);
                        }
                        else
                        {
                            gateDictionary[gateKey].AddRange(localGateDictionary[gateKey]);
                        }
                    }

                    // remap the local agent list to the agent type level list
                    agentList.AddRange(localAgentList);
                }


                // randomize the order of agents per gate
                _Logger.Log("Shuffling Agent Instances", "DEBUG");


                // A single Random, used in a sequential loop, makes the shuffle repeat for the
                // same seed and inputs.
                var localRandom = new Random(seed);

                foreach (var key in gateDictionary.Keys)
                {
                    // Before shuffling, a gate's list holds all agents of one type before those of
                    // the next; shuffling mixes the types within each gate.
                    Algorithms.Shuffle(gateDictionary[key], localRandom);
                }

                // MODEL CONSTRUCTION

                _Logger.Log("Instantiating Simulation Class", "DEBUG");


                // create simulation class
                var simulation = new HIVE_CA_Simulation(weightingDictionary, gateDictionary, environment, programs, seed, simulationDefaults);






                // SET OUTPUT DATA

                _Logger.Log("Outputting Data", "DEBUG");


                // set output data 
                DA.SetData(_SimulationIndex, simulation);
                DA.SetDataList(_AgentInstancesIndex, agentList);

                DA.SetData(_GroundIndex, groundMesh);

                _Logger.Log("Completing Solve Instance", "DEBUG");
            }
        }

        protected override void AfterSolveInstance()
        {
            _Logger.Log("Initiating After Solve Instance", "DEBUG");


            base.AfterSolveInstance();
        }

        public override IEnumerable<string> Keywords
        {
            get
            {
                string[] keywords = { "hive", "HIVE", "Hive", "Simulation", "simulation" };
                return keywords;
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override Bitmap Icon => Properties.Resources.CA_CompilerComponent_Icon;
        /// <summary>
        /// Grasshopper identifies the component in saved documents by this GUID; changing it breaks
        /// files that already use the component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("afc0a571-faf3-4ffa-9965-ff73455a64ea");
    }
}
