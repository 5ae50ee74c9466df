/*
 * A Grasshopper component that builds a runnable network simulation from agent types, programs and
 * an environment once Run is true. RegisterInputParams and RegisterOutputParams store each
 * parameter index in the private fields, and SolveInstance reads and writes data through those
 * indices. SolveInstance checks the inputs and defaults, draws a sociability value for every
 * program, splits the environment's network curves at program locations, then weights the curves
 * and builds a graph from them. Each agent instance gets a path of chained shortest paths, from
 * its gate through each target in turn. Agents are grouped by gate point and shuffled with the
 * seed, then passed with the graph into a HIVE_Network_Simulation, which is output with the flat
 * agent list and the graph.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HIVE.DefaultParameters;
using HIVE.CustomObjectClasses;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using HIVE.Templates;
using HIVE.Utilities;

using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace HIVE.SimulationComponents.Network
{
    /// <summary>
    /// Relies on _Logger, _RhinoUnits, _HIVEColors, GetVersion and GetUnits from
    /// HIVE_ComponentTemplate.
    /// </summary>
    public class CompileNetworkSimulation : HIVE_ComponentTemplate
    {
        // input index reference values
        private int _RunIndex;
        /// <summary>
        /// Each index comes from the value the parameter manager returns when the parameter is
        /// added, so SolveInstance never depends on hard-coded positions.
        /// </summary>
        private int _AgentTypeIndex;
        private int _ProgramsIndex;
        private int _EnvironmentIndex;
        private int _SeedIndex;

        // default override index reference value      
        private int _SimulationDefaultsIndex;

        // output index reference value
        private int _SimulationIndex;
        /// <summary>
        /// Output indices are captured the same way and are used only by the final SetData and
        /// SetDataList calls.
        /// </summary>
        private int _AgentInstancesIndex;
        private int _PathNetworkIndex;

        public CompileNetworkSimulation() : base("Compile Simulation", "Compile Simulation", "Compiles a H.I.V.E. Network simulation from agent types, programs, and an environment", "H.I.V.E.", "Network Simulation")
        {
            // Both logger flags are cleared and the logger is bound to this component before any
            // solve runs.
            _Logger._LoggingEnabled = false;
            _Logger._WriteLogs = false;
            _Logger._Component = this;
        }

        public override IEnumerable<string> Keywords => new string[] { "hive", "HIVE", "Hive" };
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => HIVE.Properties.Resources.N_CompilerComponent_Icon;

        public override Guid ComponentGuid => new Guid("11267ffa-f194-4e2a-bdfe-1952189a4a38");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {

            _RunIndex = pManager.AddBooleanParameter("Run", "Run", "A boolean to execute the compiler and build the simulation", GH_ParamAccess.item, false);
            _AgentTypeIndex = pManager.AddGenericParameter("Agent Types", "Agent Types", "A list of compiled H.I.V.E. agent types to be used in the simulation", GH_ParamAccess.list);
            _ProgramsIndex = pManager.AddGenericParameter("Programs", "Programs", "A list of compiled H.I.V.E. programs to be used in the simulation", GH_ParamAccess.list);
            _EnvironmentIndex = pManager.AddGenericParameter("Environment", "Environment", "A compiled H.I.V.E. environment to be used in the simulation", GH_ParamAccess.item);
            // The default is 91. SolveInstance rejects zero or negative seeds, and the same seed
            // drives program sociability, agent creation and shuffling.
            _SeedIndex = pManager.AddIntegerParameter("Seed", "Seed", "An integer that determines the starting point for randomization. Using the same seed will produce consistent results, while using different seeds generate unique variations", GH_ParamAccess.item, 91);
            // When this input is left unconnected, SolveInstance keeps a defaults object built
            // from the current Rhino units.
            _SimulationDefaultsIndex = pManager.AddGenericParameter("Simulation Defaults", "Simulation Defaults", "Default parameters for the simulation. Override these values using the H.I.V.E. defaults override component", GH_ParamAccess.item);


            // set optional any parameter that should be optional
            pManager[_SimulationDefaultsIndex].Optional = true;

            // all parameters added to the component are drawn with faint wires
            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].WireDisplay = Grasshopper.Kernel.GH_ParamWireDisplay.faint;
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            _SimulationIndex = pManager.AddGenericParameter("Simulation", "Simulation", "A compiled H.I.V.E. simulation", GH_ParamAccess.item);
            _AgentInstancesIndex = pManager.AddGenericParameter("Agent Instances", "Agent Instances", "A list of compiled agents to be used in the simulation. These are instances of the agent types, with unique parameters based on the defined type ranges", GH_ParamAccess.list);
            _PathNetworkIndex = pManager.AddGenericParameter("Path Network", "Path Network", "A compiled H.I.V.E. path network which are used as agent travel paths", GH_ParamAccess.item);
        }

        protected override void BeforeSolveInstance()
        {
            _Logger.Log("Initiating Before Solve Instance", "DEBUG");
            Message = GetVersion();
            // Units are read before each solve because SolveInstance builds its fallback defaults
            // from _RhinoUnits.
            _RhinoUnits = GetUnits();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            _Logger.Log("Initiating Solve Instance", "DEBUG");

            _Logger.Log("Getting Input Data", "DEBUG");
            bool run = false;
            var agentTypes = new List<HIVE_Network_AgentType>();
            var programs = new List<HIVE_Network_Program>();
            var environment = new HIVE_Network_Environment();
            var seed = 0;

            // This object is created before the inputs are read, so it stays in use when the
            // optional defaults input is empty, which is why the GetData result below is not
            // checked.
            HIVE_Network_SimulationDefaults defaults = new HIVE_Network_SimulationDefaults(_RhinoUnits);

            // If any required input cannot be read, the solve ends with no outputs set.
            if (!DA.GetData(_RunIndex, ref run)) return;
            if (!DA.GetDataList(_AgentTypeIndex, agentTypes)) return;
            if (!DA.GetDataList(_ProgramsIndex, programs)) return;
            if (!DA.GetData(_EnvironmentIndex, ref environment)) return;
            if (!DA.GetData(_SeedIndex, ref seed)) return;

            DA.GetData(_SimulationDefaultsIndex, ref defaults);

            _Logger.Log("Validating Input Data", "DEBUG");
            // Checks run in this order and stop at the first failure, so one error is reported per
            // solve. Run is checked last, so bad inputs are still reported while Run is false.
            if (agentTypes.Count <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set at least one agent type");
                return;
            }
            if (agentTypes.Contains(null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set valid agent types");
                return;
            }
            if (programs.Count <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set at least one program");
                return;
            }
            if (programs.Contains(null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set valid programs");
                return;
            }
            if (environment == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a valid environment");
                return;
            }
            if (seed <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a seed value greater than zero");
                return;
            }

            if (defaults._NewAgentsDelayTime <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a delay time greater than zero");
                return;
            }

            // Influence and tolerance factors must lie in the closed range 0.0 to 1.0, so both
            // ends pass.
            if (defaults._AgeInfluence < 0.0 || defaults._AgeInfluence > 1.0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a valid age influence value between 0.0 and 1.0");
                return;
            }

            if (defaults._SociabilityTolerance < 0.0 || defaults._SociabilityTolerance > 1.0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a valid sociability tolerance value between 0.0 and 1.0");
                return;
            }

            if (defaults._ProgramSociabilityInfluence < 0.0 || defaults._ProgramSociabilityInfluence > 1.0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a valid program sociability influence value between 0.0 and 1.0");
                return;
            }
            if (defaults._TimeMonthInfluence < 0.0 || defaults._TimeMonthInfluence > 1.0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a valid time and month influence value between 0.0 and 1.0");
                return;
            }
            // Zero is accepted at either end of the interaction time; only negative values are
            // rejected.
            if (defaults._InteractionTime.Min < 0.0 || defaults._InteractionTime.Max < 0.0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a valid interaction time value greater than zero");
                return;
            }
            if (defaults._Display_MinMaxRange.Min < 0.0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a valid minimum value greater than zero");
                return;
            }

            if (defaults._ProgramSociabilityInfluence < 0.0 || defaults._ProgramSociabilityInfluence > 1.0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a valid program sociability influence value between 0.0 and 1.0");
                return;
            }
            // The radius must be positive because it is used below both as the influence radius
            // and, scaled by 0.25, as the base sigma for curve weights.
            if (defaults._ProgramSociabilityRadius <= 0.0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set a valid program sociability radius greater than 0.0");
                return;
            }

            if (run == false)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please set Run to true to activate component functionality");
                return;
            }

            _Logger.Log("Initiating Programs", "DEBUG");
            // Each program gets its own Random seeded with seed + 11 * i, so the values do not
            // depend on thread order. With seed 91, program 0 uses 91 and program 2 uses 113.
            System.Threading.Tasks.Parallel.For(0, programs.Count, (i) =>
            {
                var rnd = new Random(seed + 11 * i);
                var prog = programs[i];
                // ParameterAt maps the 0 to 1 draw linearly into the program's sociability domain.
                // For a domain of 0.2 to 0.6 and a draw of 0.5, the sociability is 0.4.
                prog._Sociability = prog._SociabilityDomain.ParameterAt(rnd.NextDouble());
            });

            // The program list is assigned onto the environment object from the input after every
            // sociability value has been drawn.
            environment._Programs = programs;

            // split the network curves at the program locations
            List<Point3d> programsLocations = programs.Select(pc => pc._Location).ToList();
            // The curves are copied into a new list before splitting, and the cleaned split result
            // later replaces environment._InputNetworkCurves.
            List<Curve> inputSplitCurves = new List<Curve>(environment._InputNetworkCurves);
            // The out list holds positions in programs whose locations were not placed on any
            // curve, as the loop below reads it.
            List<Curve> allSplitCurves = Algorithms.SplitCurvesAtPoints(inputSplitCurves, programsLocations, out List <int> programsNotOnCurveIndex);

            // If any program is off the network, the solve stops after one warning per such
            // program, and every output is left empty.
            if (programsNotOnCurveIndex.Count > 0)
            {
                List<string> programsNotOnCurveNames = new List<string>();
                for (int i = 0; i < programs.Count; i++)
                {
                    if (programsNotOnCurveIndex.Contains(i))
                    {
                        programsNotOnCurveNames.Add(programs[i]._Name);
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, " '" + programs[i]._Name + "': This program is not connected to the network provided. Please revise program location."); ;
                    }
                }
                _Logger.Log("Detected programs that are not on the network: " + programsNotOnCurveIndex.Count, "DEBUG");
                return;
            }

            // Nulls and then duplicates are removed before the curves are stored, because this one
            // list feeds discretization, weighting and graph construction.
            var temp_CheckedCurves = Algorithms.CheckForNulls(allSplitCurves);

            environment._InputNetworkCurves = Algorithms.CheckForDuplicates(temp_CheckedCurves);

            // Only discretized curves that are non-null and valid become display curves, each
            // tagged 0 with the first template colour.
            environment._DiscretizedNetworkCurves = environment.DiscretizeCurves(defaults._Display_CurveDiscretization);
            var displayCurveList = new List<HIVE_Network_Curve>();
            foreach (var crv in environment._DiscretizedNetworkCurves)
            {
                if (crv != null && crv.IsValid)
                {
                    displayCurveList.Add(new HIVE_Network_Curve(crv, 0, _HIVEColors[0]));
                }
            }
            environment._CurveList = displayCurveList;

            //Get weighted lenghts and uses the program sociability to  anchor the weights to the programs
            //We want to have higher weights for our sociable programs
            double maxWeight = environment._Sociability;
            // The decay passed as baseSigma is a quarter of the radius, so a radius of 20 gives 5.
            // maxWeight, taken from the environment's sociability rather than from any program, is
            // passed as sociabilityWeightFactor.
            double radius = defaults._ProgramSociabilityRadius;
            double decay = defaults._ProgramSociabilityRadius * 0.25;
            var weights = Algorithms.ComputeCurveWeightsWithRTreeGaussianInverted(environment._InputNetworkCurves, programs, influenceRadius: radius, baseSigma:decay , sociabilityWeightFactor:maxWeight, smoothingOffset: 3.0);
            // The graph needs one weight per curve. If the count differs, every weight falls back
            // to plain curve length, so the graph is still built, without the sociability
            // weighting.
            if (weights.Count != environment._InputNetworkCurves.Count)
            {
                _Logger.Log("Compile Network Simulation: Curve Weights Do Not Match Input Lengths. Using Only Lengths for Weights", "DEBUG");
                weights = environment._InputNetworkCurves.Select(nc => nc.GetLength()).ToList();

            }
                
            // construct the graph to be used in the simulation
            var pathNetwork = environment.ConstructGraph(environment._InputNetworkCurves, weights);

            // agentInstances groups the agents of all types by gate point for the simulation,
            // while allAgentsInstances keeps creation order for the output list.
            _Logger.Log("Generating Agent Instances", "DEBUG");
            Dictionary<Point3d, List<HIVE_Network_AgentInstance>> agentInstances = new Dictionary<Point3d, List<HIVE_Network_AgentInstance>>();
            List<HIVE_Network_AgentInstance> allAgentsInstances = new List<HIVE_Network_AgentInstance>();
            List<HIVE_Network_AgentInstance> finalAgentInstanceList = new List<HIVE_Network_AgentInstance>();
            for (int t = 0; t < agentTypes.Count; t++)
            {
                // Per-type groups are built first and merged once the type is done. A gate point
                // seen for the first time stores this type's list object itself, and later types
                // append to that list.
                Dictionary<Point3d, List<HIVE_Network_AgentInstance>> agentInstancesPerType = new Dictionary<Point3d, List<HIVE_Network_AgentInstance>>();
                List<HIVE_Network_AgentInstance> agentInstanceListPerType = new List<HIVE_Network_AgentInstance>();
                var agentType = agentTypes[t];

                // Each instance is built from its type, the shared seed, the type index t and the
                // instance index i.
                for (int i = 0; i < agentType._Count; i++)
                {
                    // create an agent instance and store it in the dictionary sorted by gate point
                    HIVE_Network_AgentInstance agentInstance = new HIVE_Network_AgentInstance(agentType, seed, t, i);

                    // calculate the path entire path
                    var startPoint = agentInstance._Gate._Location;
                    // Targets are visited in list order. The first leg starts at the gate and each
                    // later leg starts at the previous target, for example gate to A, then A to B.
                    for (int targetIndex = 0; targetIndex < agentInstance._Targets.Count; targetIndex++)
                    {
                        var endPoint = agentInstance._Targets[targetIndex]._Location;
                        //department path is calculated here            
                        var path = pathNetwork.DijkstraShortestPath(startPoint, endPoint);
                        // Only Item2 of each step of the result is kept, and the leg's start point
                        // is put in front, so the point list runs from the start of the leg
                        // onward.
                        var pathPoints = path.Select(p => p.Item2).Prepend(startPoint).ToList();
                        var fullPath = HIVE_Network_Environment.CalculateFullPath(agentInstance, pathPoints);

                        for (int pointIndex = 0; pointIndex < fullPath.Count; pointIndex++)
                        {
                            // Each leg's points go into the agent's path under branch targetIndex,
                            // so leg 0 fills {0} and leg 1 fills {1}.
                            agentInstance._Path.Add(fullPath[pointIndex], new GH_Path(targetIndex));
                        }
                        // set the next agents program gate as the current agents target
                        startPoint = endPoint;
                    }

                    // Point3d keys match only on identical coordinates, so agents share a list
                    // only when their gate locations are exactly equal.
                    if (!agentInstancesPerType.ContainsKey(agentInstance._Gate._Location))
                        agentInstancesPerType.Add(agentInstance._Gate._Location, new List<HIVE_Network_AgentInstance>() { agentInstance });
                    else
                        agentInstancesPerType[agentInstance._Gate._Location].Add(agentInstance);

                    agentInstanceListPerType.Add(agentInstance);
                }
                foreach (var key in agentInstancesPerType.Keys)
                {
                    if (!agentInstances.ContainsKey(key))
                        agentInstances.Add(key, agentInstancesPerType[key]);
                    else agentInstances[key].AddRange(agentInstancesPerType[key]);
                }
                allAgentsInstances.AddRange(agentInstanceListPerType);
            }
            // The flat output list keeps creation order, type by type and instance by instance.
            // The shuffle below reorders only the gate-grouped lists.
            finalAgentInstanceList = allAgentsInstances;
            

            _Logger.Log("Shuffling Agent Instances", "DEBUG");
            // shuffle the agent instances in each list to ensure randomness
            var generator = new Random(seed);
            // One generator is shared across all gate lists, so each list's order depends on the
            // seed and on the order in which the keys are visited.
            foreach (var key in agentInstances.Keys)
            {
                Algorithms.Shuffle(agentInstances[key], generator);
            }

            // The simulation receives the gate-grouped, shuffled agents rather than the flat list.
            _Logger.Log("Instatiating Simulation Class", "DEBUG");
            // instantiate the simulation class
            HIVE_Network_Simulation _Simulation = new HIVE_Network_Simulation(pathNetwork, agentInstances, environment, programs, seed, defaults);

            _Logger.Log("Outputting Data", "DEBUG");
            // output the simulation and agent instances
            DA.SetData(_SimulationIndex, _Simulation);
            DA.SetDataList(_AgentInstancesIndex, finalAgentInstanceList);
            DA.SetData(_PathNetworkIndex, pathNetwork);
        }

        protected override void AfterSolveInstance()
        {
            _Logger.Log("Initiating After Solve Instance", "DEBUG");
            // The base processing runs after the debug log entry.
            base.AfterSolveInstance();
        }
    }

}
