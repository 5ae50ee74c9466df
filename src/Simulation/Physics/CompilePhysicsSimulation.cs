/*
 * Grasshopper component that builds a seeded physics simulation from agent types, programs, an
 * environment and optional defaults. It outputs the simulation, the flat list of agent instances
 * and the path network. BeforeSolveInstance records the Rhino units first, because SolveInstance
 * uses them to build the fallback defaults. Once every input passes validation and Run is true,
 * SolveInstance works in order. It samples each program's sociability, generates and weights a
 * path network, and creates each type's agents with Dijkstra paths through their targets. It then
 * indexes obstacles and program locations in R-trees, shuffles the agents at each gate and hands
 * everything to the simulation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using HIVE.Utilities;
using HIVE.Templates;
using HIVE.CustomObjectClasses;
using HIVE.DefaultParameters;


namespace HIVE.Simulation.Physics
{
    /// <summary>
    /// Compiler component; all of its work happens inside the solve overrides, and it keeps no
    /// state between solves apart from the parameter indexes.
    /// </summary>
    public class CompilePhysicsSimulation : HIVE_ComponentTemplate
    {

        #region Input/Output indexs
        /// <summary>
        /// Parameter indexes returned by the managers during registration; SolveInstance reads and
        /// writes data through these rather than through fixed positions.
        /// </summary>
        int _RunIndex;
        int _AgentTypeIndex;
        int _ProgramIndex;
        int _EnvironmentIndex;
        int _SeedIndex;
        int _SimulationDefaultsIndex;
        int _SimulationIndex;
        int _AgentInstanceIndex;
        int _PathNetworkIndex;
        #endregion


        #region Constructor
        public CompilePhysicsSimulation() : base(
            name: "Compile Simulation",
            nickname: "Compile Simulation",
            description: "Constructs a compiled H.I.V.E. physics simulation",
            category: "H.I.V.E.",
            subCategory: "Physics Simulation"
        )
        {
            // Binds the logger to this component and turns logging and log writing off, so the Log
            // calls below are gated by these flags.
            _Logger._LoggingEnabled = false;
            _Logger._WriteLogs = false;
            _Logger._Component = this;
        }
        #endregion


        #region Param Registration
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Boolean to execute
            _RunIndex = pManager.AddBooleanParameter(
                name: "Run",
                nickname: "Run",
                description: "A boolean to execute the compiler and build the simulation",
                access: GH_ParamAccess.item,
                defaultValue: false
            );

            // Compiled Agent Types
            _AgentTypeIndex = pManager.AddGenericParameter(
                name: "Agent Types",
                nickname: "Agent Types",
                description: "A list of compiled H.I.V.E. agent types to be used in the simulation",
                access: GH_ParamAccess.list
            );

            // Compiled Program
            _ProgramIndex = pManager.AddGenericParameter(
                name: "Programs",
                nickname: "Programs",
                description: "A list of compiled H.I.V.E. programs to be used in the simulation",
                access: GH_ParamAccess.list
            );

            // Compiled Environment
            _EnvironmentIndex = pManager.AddGenericParameter(
                name: "Environmnet",
                nickname: "Environmnent",
                description: "A compiled H.I.V.E. environment to be used in the simulation",
                access: GH_ParamAccess.item
            );

            // Seed
            _SeedIndex = pManager.AddIntegerParameter(
                name: "Seed",
                nickname: "Seed",
                description: "An integer that determines the starting point for randomization. Using the same seed will produce consistent results, while using different seeds generate unique variations",
                access: GH_ParamAccess.item,
                defaultValue: 11
            );

            // Simulation Defaults (Optional)
            _SimulationDefaultsIndex = pManager.AddGenericParameter(
                name: "Simulation Defaults",
                nickname: "Simulation Defaults",
                description: "Default parameters for the simulation. Override these values using the simulation override component",
                access: GH_ParamAccess.item
            );
            // Only this input is optional; when it is empty, SolveInstance keeps the defaults it
            // built from the current Rhino units.
            pManager[_SimulationDefaultsIndex].Optional = true;

            // Set Default Wire Display
            for (int i = 0; i < pManager.ParamCount; i++)
            {
                // Runs after every input is added, so all six inputs get faint wires.
                pManager[i].WireDisplay = GH_ParamWireDisplay.faint;
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Compiled Simulation
            _SimulationIndex = pManager.AddGenericParameter(
                name: "Simulation",
                nickname: "Simulation",
                description: "A compiled H.I.V.E. simulation",
                access: GH_ParamAccess.item
            );

            // Compiled Agents
            _AgentInstanceIndex = pManager.AddGenericParameter(
                name: "Agent Instances",
                nickname: "Agent Instance",
                description: "A list of compiled agents to be used in the simulation. These are instances of the agent types, with unique parameters based on the defined type ranges",
                access: GH_ParamAccess.list
            );

            // Compiled Path Network
            _PathNetworkIndex = pManager.AddGenericParameter(
                name: "Path Network",
                nickname: "Path Network",
                description: "A compiled H.I.V.E. path network which are used as agent travel paths",
                access: GH_ParamAccess.item
            );
        }
        #endregion


        #region solveinstance overrides
        protected override void BeforeSolveInstance()
        {
            _Logger.Log("Initiating Before Solve Instance", "DEBUG");

            // Shows the version string on the component's message bar.
            Message = GetVersion();

            // Get Current Rhino Units
            _RhinoUnits = GetUnits();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            _Logger.Log("Initiating Solve Instance", "DEBUG");

            _Logger.Log("Get Input Data", "DEBUG");

            // Declare Variables
            bool _run_bool = false;
            List<HIVE_Physics_AgentType> _agent_type_list = new List<HIVE_Physics_AgentType>();
            List<HIVE_Physics_Program> _program_list = new List<HIVE_Physics_Program>();
            HIVE_Physics_Environment _environment = new HIVE_Physics_Environment();
            int _seed_int = 0;
            // Built before reading the inputs so a usable default remains in place when the
            // optional input supplies nothing.
            HIVE_Physics_SimulationDefaults _physics_sim_defaults = new HIVE_Physics_SimulationDefaults(_RhinoUnits);

            // Get Data
            if (!DA.GetData(_RunIndex, ref _run_bool)) return;
            // A missing required input ends the solve with no outputs set.
            if (!DA.GetDataList(_AgentTypeIndex, _agent_type_list)) return;
            if (!DA.GetDataList(_ProgramIndex, _program_list)) return;
            if (!DA.GetData(_EnvironmentIndex, ref _environment)) return;
            if (!DA.GetData(_SeedIndex, ref _seed_int)) return;

            // Try Get Optional Data
            DA.GetData(_SimulationDefaultsIndex, ref _physics_sim_defaults);

            _Logger.Log("Validating Input Data", "DEBUG");

            // Only the first failing check is reported. Run is checked last, so data problems
            // surface even while the component is switched off.
            if (_agent_type_list.Count <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please set at least one agent type");
            }
            else if (_agent_type_list.Contains(null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please set valid agent types");
            }
            else if (_program_list.Count <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please set at least one program");
            }
            else if (_program_list.Contains(null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please set valid programs");
            }
            else if (_seed_int <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please set a seed value greater than zero");
            }
            else if (_run_bool == false)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please set Run to true to activate component functionality");
            }
            else
            {
                // sample each program's sociability from its domain, as the CA and network compilers do
                for (int i = 0; i < _program_list.Count; i++)
                {
                    // Each program gets its own Random seeded with seed + 11 * i, so results
                    // repeat for a given seed. For example, with seed 11, program 2 uses
                    // Random(33), and its NextDouble value in [0, 1) is mapped into the
                    // sociability domain.
                    _program_list[i]._Sociability = _program_list[i]._SociabilityDomain.ParameterAt(new System.Random(_seed_int + 11 * i).NextDouble());
                }

                _Logger.Log("Generating Path Network", "DEBUG");

                // Builds a point-keyed dictionary, each point holding a list of points, from the
                // environment and programs using the path offset from the defaults.
                Dictionary<Point3d, List<Point3d>> _path_network = _environment.GeneratePedestrianPaths(_program_list, _physics_sim_defaults._PathOffset);

                HIVE_PathNetwork _hive_path_network = new HIVE_PathNetwork(_path_network);

                _Logger.Log("Adding Sociability Weightings to Path Network", "DEBUG");

                double _environment_sociability = _environment._Sociability;
                double _target_tolerance = _physics_sim_defaults._TargetTolerance;
                // Crowding tolerance is a quarter of the target tolerance; a target tolerance of
                // 2.0 gives 0.5.
                double _crowding_tolerance = _physics_sim_defaults._TargetTolerance * 0.25;

                // Adds weightings using both tolerances and the environment's sociability; the
                // sociability values sampled above must be set before this call.
                _hive_path_network.AddProgramSociabilityWeightings(_program_list, _target_tolerance, _crowding_tolerance, _environment_sociability, 3.0);

                _Logger.Log("Generating Agent Instances", "DEBUG");

                // Instatiate Agent Instances
                Dictionary<Point3d, List<HIVE_Physics_AgentInstance>> _agent_instance_dict = new Dictionary<Point3d, List<HIVE_Physics_AgentInstance>>();
                List<HIVE_Physics_AgentInstance> _all_agent_instance_list = new List<HIVE_Physics_AgentInstance>();

                for (int i = 0; i < _agent_type_list.Count; i++)
                {
                    // Segment cache keyed by the ordered pair (from, to). It is rebuilt for every
                    // agent type, so paths are reused only among agents of the same type, and A→B
                    // and B→A are computed separately.
                    Dictionary<Tuple<Point3d, Point3d>, List<Point3d>> _path_segment_dict = new Dictionary<Tuple<Point3d, Point3d>, List<Point3d>>();
                    Dictionary<Point3d, List<HIVE_Physics_AgentInstance>> _type_agent_instance_dict = new Dictionary<Point3d, List<HIVE_Physics_AgentInstance>>();
                    List<HIVE_Physics_AgentInstance> _type_agent_instance_list = new List<HIVE_Physics_AgentInstance>();

                    // Creates _Count instances of this type; a count of zero adds nothing for the
                    // type.
                    for (int j = 0; j < _agent_type_list[i]._Count; j++)
                    {
                        HIVE_Physics_AgentType _type = _agent_type_list[i];
                        // Each instance receives the seed, its type index i and its instance index
                        // j, plus the network used to place it.
                        HIVE_Physics_AgentInstance _agent = new HIVE_Physics_AgentInstance(_type, _seed_int, i, j, _hive_path_network);

                        // The first segment runs from the gate to the first target; each later one
                        // runs from the previous target to the next.
                        Point3d _previous_target = _agent._Gate;

                        for (int k = 0; k < _agent._Targets.Count; k++)
                        {
                            Point3d _current_target = _agent._Targets[k];

                            Tuple<Point3d, Point3d> _path_target = new Tuple<Point3d, Point3d>(_previous_target, _current_target);

                            if (_path_segment_dict.ContainsKey(_path_target))
                            {
                                List<Point3d> _repeat_path = _path_segment_dict[_path_target];
                                // Copies the cached points onto this agent's path, so repeated
                                // trips skip another Dijkstra search.
                                _agent._Path.AddRange(_repeat_path);
                            }
                            else
                            {
                                // Each returned tuple holds a double and a point; only the points
                                // are kept for the path and the cache.
                                List<Tuple<double, Point3d>> _temp_path = _hive_path_network.DijkstraShortestPath(_previous_target, _current_target);
                                List<Point3d> _segment_path = new List<Point3d>();

                                for (int l = 0; l < _temp_path.Count; l++)
                                {
                                    _segment_path.Add(_temp_path[l].Item2);
                                }

                                _agent._Path.AddRange(_segment_path);
                                // Stored after the agent's copy is added, so later agents with the
                                // same segment reuse this list.
                                _path_segment_dict.Add(_path_target, _segment_path);
                            }

                            // Cycle Previous Target
                            _previous_target = _current_target;
                        }

                        //Set Agent Target
                        _agent._LocalTarget = _agent._Path[0];

                        //Set Agent Velocity
                        _agent._CurrentVelocity = new Vector3d(_agent._Path[0].X - _agent._Gate.X, _agent._Path[0].Y - _agent._Gate.Y, _agent._Path[0].Z - _agent._Gate.Z);

                        // Scales to length one, so (3,4,0) becomes (0.6,0.8,0).
                        _agent._CurrentVelocity.Unitize();

                        // Groups this type's agents by gate, creating the list the first time a
                        // gate appears.
                        if (!_type_agent_instance_dict.ContainsKey(_agent._Gate))
                        {
                            _type_agent_instance_dict.Add(_agent._Gate, new List<HIVE_Physics_AgentInstance> { _agent });
                        }

                        else
                        {
                            _type_agent_instance_dict[_agent._Gate].Add(_agent);
                        }
                        _type_agent_instance_list.Add(_agent);
                    }

                    // Merges this type's gate groups into the shared dictionary. A gate seen first
                    // here takes this type's list object itself, and later types append to it, so
                    // agents at a gate stay in type order until the shuffle.
                    foreach (Point3d _gate in _type_agent_instance_dict.Keys)
                    {
                        if (!_agent_instance_dict.ContainsKey(_gate))
                        {
                            _agent_instance_dict.Add(_gate, _type_agent_instance_dict[_gate]);
                        }
                        else
                        {
                            _agent_instance_dict[_gate].AddRange(_type_agent_instance_dict[_gate]);
                        }
                    }
                    // The flat list is separate from the gate lists, so it keeps creation order
                    // for the output.
                    _all_agent_instance_list.AddRange(_type_agent_instance_list);
                }

                // Instatiate Collision RTree
                RTree _collision_rtree = new RTree();
                // Stores each obstacle's index in _Obstacles, so R-tree hits map back to the
                // obstacle list; false asks for the quicker, non-exact box.
                for (int i = 0; i < _environment._Obstacles.Count; i++)
                {
                    BoundingBox _bbox = _environment._Obstacles[i].GetBoundingBox(false);
                    _collision_rtree.Insert(_bbox, i);
                }
                // Assigned on the environment object that is passed into the simulation below.
                _environment._ObstaclesRTree = _collision_rtree;

                // Instatiate Program RTree
                RTree _target_rtree = new RTree();
                for (int i = 0; i < _program_list.Count; i++)
                {
                    // Program locations are stored as points with their list index, so searches
                    // return program indexes.
                    _target_rtree.Insert(_program_list[i]._Location, i);
                }
                _environment._ProgramRTree = _target_rtree;

                _Logger.Log("Shuffling Agent Instances", "DEBUG");

                // One Random seeded with the seed is shared across every gate, so each gate's
                // shuffle depends on the order the dictionary yields its keys.
                System.Random _random = new System.Random(_seed_int);

                foreach (Point3d _gate in _agent_instance_dict.Keys)
                {
                    Algorithms.Shuffle(_agent_instance_dict[_gate], _random);
                }

                _Logger.Log("Instatiating Simulation Class", "DEBUG");

                // Receives the shuffled per-gate dictionary, not the flat list, together with the
                // network, environment, programs, seed and defaults.
                HIVE_Physics_Simulation _simulation = new HIVE_Physics_Simulation(
                    _hive_path_network,
                    _agent_instance_dict,
                    _environment,
                    _program_list,
                    _seed_int,
                    _physics_sim_defaults
                );

                _Logger.Log("Outputting Data", "DEBUG");
                // Outputs are set only on this branch; any failed check leaves all three outputs
                // empty.
                DA.SetData(_SimulationIndex, _simulation);
                DA.SetDataList(_AgentInstanceIndex, _all_agent_instance_list);
                DA.SetData(_PathNetworkIndex, _hive_path_network);
            }
        }

        protected override void AfterSolveInstance()
        {
            _Logger.Log("Initiating After Solve Instance", "DEBUG");

            // Hands control back to the base template after the debug log entry.
            base.AfterSolveInstance();
        }
        #endregion


        #region Additional

        public override IEnumerable<string> Keywords
        {
            // Search terms for finding the component on the canvas.
            get { return new[] { "hive", "HIVE", "Hive", "Simulation", "simulation" }; }
        }

        /// <summary>
        /// Places the component in the secondary group of its panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon => Properties.Resources.P_CompilerComponent_Icon;

        /// <summary>
        /// Identifies the component in saved definitions; changing it breaks existing files that
        /// use the component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("33379c45-a4e7-4f61-a057-b1569a05f059");

        #endregion
    }
}
