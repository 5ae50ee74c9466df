/*
 * Runs a compiled agent physics simulation inside a Grasshopper component, either one iteration
 * per solution in a self-rescheduling loop or all iterations at once in a single solve.
 * SolveInstance reads the simulation, iteration limit and run flag, and resets progress when the
 * inputs change. It then works on a duplicate of the input, running termination, socialization,
 * local destination, movement and activation in that order. The spatial hash returned by the
 * termination check feeds socialization and movement. Movement fills the point lists that
 * DrawViewportWires previews. ResetSimulation returns the iteration count, flags and agent
 * collections to their start, and ToggleMode switches modes through a scheduled solution.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using System.Runtime.CompilerServices;

using Eto;

using GH_IO;
using GH_IO.Serialization;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using HIVE.CustomObjectClasses;
using HIVE.Properties;
using HIVE.Templates;
using HIVE.Utilities;

using Newtonsoft.Json.Linq;

using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;

namespace HIVE.Simulation.Physics
{
    public class RunPhysicsSimulation : HIVE_ComponentTemplate
    {
        #region Simulation Loop Variables

        // Setup Variables
        private int _SimulationIndex;
        /// <summary>
        /// Parameter indices are assigned when inputs and outputs are registered, and SolveInstance
        /// uses them to read and write data by position.
        /// </summary>
        private int _IterationsIndex;
        private int _RunIndex;
        private int _SimulationDataIndex;
        private int _RemarksIndex;
        /// <summary>
        /// This is the working simulation that the iterations act on. It is replaced by a duplicate
        /// of the input at iteration 0 and by a fresh instance on every reset.
        /// </summary>
        private HIVE_Physics_Simulation _Simulation = new HIVE_Physics_Simulation();
        private HIVE_Physics_Simulation _SourceSimulation; // the input the run was started from
        /// <summary>
        /// After initialization this refers to the working simulation's own _AgentInstances
        /// dictionary, which ActivateNewAgentInstance receives alongside the active list each
        /// iteration.
        /// </summary>
        private Dictionary<Point3d, List<HIVE_Physics_AgentInstance>> _AllAgentInstances = new Dictionary<Point3d, List<HIVE_Physics_AgentInstance>>();
        /// <summary>
        /// These are the agents currently in play. Every per-iteration step receives this list, and
        /// after activation its count decides whether _ActiveAgents stays true.
        /// </summary>
        public List<HIVE_Physics_AgentInstance> _ActiveAgentInstances = new List<HIVE_Physics_AgentInstance>();
        private List<HIVE_Physics_AgentInstance> _InactiveAgentInstances = new List<HIVE_Physics_AgentInstance>();
        private List<Point3d> _ActiveAgentInstancesLocations = new List<Point3d>();

        // Simulation Data
        private HIVE_Physics_SimulationData _SimulationData = new HIVE_Physics_SimulationData();
        /// <summary>
        /// This list is passed to ActivateNewAgentInstance each iteration and then, with the active
        /// list, to StoreData when results are output.
        /// </summary>
        private List<HIVE_Physics_AgentInstance> _SimulationAgentInstances = new List<HIVE_Physics_AgentInstance>();

        #endregion

        #region Preview Variables

        // These variables are used to determine if there are agents left in the simulation
        private bool _ActiveAgents = true;
        /// <summary>
        /// Set through the out parameter of ActivateNewAgentInstance. Running continues while
        /// either this or _ActiveAgents is true, and both being false is what the remarks report as
        /// convergence.
        /// </summary>
        private bool _AgentsLeft = true;

        // These variables are used to draw the preview of the agents on the canvas
        private List<Point3d> _MovingAgents = new List<Point3d>();
        /// <summary>
        /// Both preview lists are replaced through out parameters on each move, so the preview
        /// always shows the most recent iteration's positions.
        /// </summary>
        private List<Point3d> _SocializingAgents = new List<Point3d>();

        #endregion

        /// <summary>
        /// Initializes a new instance of the RunPhysicsSimulation class.
        /// </summary>
        public RunPhysicsSimulation() : base("Run Simulation", "Run Simulation", "Run a compiled H.I.V.E. physics simulation", "H.I.V.E.", "Physics Simulation")
        {
            // Logging, benchmarking and frame recording are configured only here in this class, so
            // turning any of them on means changing these flags.
            _Logger._LoggingEnabled = false;

            // only writes log file when true, doesnt stop the log from being created and saved in the IDE log
            _Logger._WriteLogs = false;
            _Logger._Component = this;

            _Benchmark._Enabled = false;

            _Recorder._IsRecording = false;
            _Recorder._CreateGIF = false;
            _Recorder._ExportFrames = false;
        }

        public override void CreateAttributes()
        {
            // The two labelled buttons map in order to ToggleMode and OpenVisibilitySettings. The
            // three remaining callbacks are handed over for play, pause and step.
            m_attributes = new Button_GUIAttributes(
                this,
                new List<string> { _ModeText, "Settings" },
                new List<Action> { ToggleMode, OpenVisibilitySettings },
                PlaySimulation,
                PauseSimulation,
                StepSimulation
                );
        }

        /// <summary>
        /// Only the mode flag is written with the document; iteration progress and results are not
        /// saved.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Simulation Properties
            writer.SetBoolean("Mode", _Mode);

            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Reads the key stored by Write before the base class reads its own data.
            _Mode = reader.GetBoolean("Mode");

            return base.Read(reader);
        }

        public override BoundingBox ClippingBox
        {
            get
            {
                // Without an instantiated simulation there is no boundary to measure, so an empty
                // box is returned.
                if (_Simulation._Instantiated)
                {
                    BoundingBox bbox = _Simulation._Environment._Boundary.GetBoundingBox(false);
                    // Grows the bounds on every side by 10% of the diagonal. For example, a 30 by
                    // 40 by 0 box has a diagonal of 50 and is inflated by 5 in each direction,
                    // keeping agents near the boundary inside the preview bounds.
                    bbox.Inflate(bbox.Diagonal.Length * 0.1);
                    return bbox;
                }
                else
                {
                    return BoundingBox.Empty;
                }
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Run defaults to false, so a freshly placed component stays reset and only warns
            // until Run is set true. Max Iterations defaults to 500.
            _RunIndex = pManager.AddBooleanParameter("Run", "Run", "A boolean to run the simulation in the defined mode", GH_ParamAccess.item, false);
            _SimulationIndex = pManager.AddGenericParameter("Simulation", "Simulation", "The compiled H.I.V.E. simulation to run", GH_ParamAccess.item);
            _IterationsIndex = pManager.AddIntegerParameter("Max Iterations", "Max Iterations", "The maximum number of iterations in the simulation. The simulation may terminate prior to this number if all agents complete their journeys", GH_ParamAccess.item, 500);

            // Draws every registered input wire faint.
            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].WireDisplay = GH_ParamWireDisplay.faint;
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            _SimulationDataIndex = pManager.AddGenericParameter("Simulation Results", "Simulation Results", "A compiled H.I.V.E. class which contains the results of the simulation", GH_ParamAccess.item);
            _RemarksIndex = pManager.AddTextParameter("Remarks", "Remarks", "Remarks or comments related to the simulation", GH_ParamAccess.item);
        }

        /// <summary>
        /// Runs before each solve, refreshing the version text shown as the component message and
        /// the Rhino units.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            _Logger.Log("Initiating Before Solve Instance", "DEBUG");

            // Get the version of the Rhino Environment
            Message = GetVersion();

            // Get the units of the Rhino environment
            _RhinoUnits = GetUnits();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Get the input data
            _Logger.Log("Getting Input Data", "DEBUG");
            // These defaults exist only to feed the ref reads. Any missing input ends the solve
            // early, and a missing simulation also adds a warning.
            bool runPressed = false;
            int maxIterations = 0;
            HIVE_Physics_Simulation simulation = new HIVE_Physics_Simulation();

            if (!DA.GetData(_SimulationIndex, ref simulation))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please initialize a H.I.V.E. simulation using the Compile Simulation component.");
                return;
            }

            if (!DA.GetData(_IterationsIndex, ref maxIterations))
                return;

            if (!DA.GetData(_RunIndex, ref runPressed))
                return;

            // Validate the input data and potentially reset
            _Logger.Log("Validating Input Data", "DEBUG");

            // Check user inputs
            if (maxIterations <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please set at least one iteration");
                return;
            }
            // A null simulation or one that is not instantiated gets the same warning as a missing
            // input.
            if (simulation == null || !simulation._Instantiated)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please initialize a H.I.V.E. simulation using the Compile Simulation component.");
                return;
            }

            // Check if max iterations or the simulation has changed
            if (maxIterations != _MaxIterations || simulation != _SourceSimulation)
            {
                // A new iteration limit, or a simulation that differs from the stored source,
                // wipes all progress so the next run starts at iteration 0 against the new input.
                // Otherwise only the limit is stored again.
                _MaxIterations = maxIterations;
                _SourceSimulation = simulation;
                ResetSimulation();
            }
            else
            {
                _MaxIterations = maxIterations;
            }

            // Check if the simulation should run
            if (!runPressed)
            {
                _Logger.Log("Resetting Simulation", "DEBUG");
                // With Run false, every solve resets, so switching Run off and on restarts from
                // iteration 0. Because the reset also sets _Play to true, iteration begins as soon
                // as Run is set true again.
                ResetSimulation();
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please set Run to true to activate component functionality");
                return;
            }

            // Run the simulation
            if (_Play || _Step)
            {
                // Set up aggregated data
                if (_Iteration == 0)
                {
                    // Only at iteration 0 is the input duplicated and its agent dictionary taken,
                    // so later live solves continue on the same working simulation.
                    _Logger.Log("Initializing Simulation", "DEBUG");
                    _Simulation = simulation.Duplicate();
                    _AllAgentInstances = _Simulation._AgentInstances;
                }

                // Begin running the simulation
                if (_Mode)
                {
                    // Live mode runs at most one iteration per solve. It continues while below the
                    // limit and while agents are active or still waiting to start. Once past that,
                    // a solve only stores and outputs data.
                    if (_Iteration < _MaxIterations && (_ActiveAgents || _AgentsLeft))
                    {
                        _Logger.Log($"Iteration: {_Iteration} - Checking for Termination", "DEBUG");
                        _Benchmark.Start("CheckForTermination");
                        // The termination check must run first because it returns the spatial hash
                        // that the socialization and movement steps reuse in the same iteration.
                        SpatialHash3D spatialHash = _Simulation.CheckForTermination(_ActiveAgentInstances);
                        _Benchmark.Stop("CheckForTermination", true);

                        _Logger.Log($"Iteration: {_Iteration} - Checking for Socialization", "DEBUG");
                        _Benchmark.Start("CheckForSocialization");
                        _Simulation.CheckForSocialization(_ActiveAgentInstances, spatialHash, _SimulationData);
                        _Benchmark.Stop("CheckForSocialization", true);

                        _Logger.Log($"Iteration: {_Iteration} - Checking for Local Destination", "DEBUG");
                        _Benchmark.Start("CheckForLocalDestination");
                        _Simulation.CheckForLocalDestination(_ActiveAgentInstances);
                        _Benchmark.Stop("CheckForLocalDestination", true);

                        _Logger.Log($"Iteration: {_Iteration} - Moving Agents", "DEBUG");
                        _Benchmark.Start("MoveActiveAgentInstances");
                        // Movement replaces the preview lists of moving and socializing agent
                        // points.
                        _Simulation.MoveActiveAgentInstances(_ActiveAgentInstances, spatialHash, out _MovingAgents, out _SocializingAgents);
                        _Benchmark.Stop("MoveActiveAgentInstances", true);

                        _Logger.Log($"Iteration: {_Iteration} - Adding New Agents to Simulation", "DEBUG");
                        _Benchmark.Start("ActivateNewAgentInstance");
                        // New agents are activated after movement, using the current iteration
                        // number. The step reports through _AgentsLeft whether more agents remain
                        // to start.
                        _Simulation.ActivateNewAgentInstance(_AllAgentInstances, _ActiveAgentInstances, _SimulationAgentInstances, _Iteration, out _AgentsLeft);
                        _Benchmark.Stop("ActivateNewAgentInstance", true);

                        _Recorder.CaptureFrame(_Iteration);

                        _Logger.Log($"Iteration: {_Iteration} - Complete", "DEBUG");
                        _Iteration++;
                        // The step request is consumed after one iteration, so Step advances the
                        // simulation exactly once. _Play is left unchanged.
                        _Step = false;

                        _ActiveAgents = _ActiveAgentInstances.Count != 0; // agents that start later make it active again

                        GH_Document document = OnPingDocument();
                        if (document != null)
                        {
                            // The next iteration is driven by a solution scheduled after the
                            // simulation's wait time. Its callback expires this component, so
                            // SolveInstance runs again without any input change. Without a
                            // document the loop cannot continue and the solve ends with an error.
                            GH_Document.GH_ScheduleDelegate function = delegate (GH_Document IterateSimulation)
                            {
                                ExpireSolution(false);
                            };
                            document.ScheduleSolution(_Simulation._SimulationDefaults._IterationWaitTime, function);
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "GH Document Not Identified");
                            return;
                        }
                    }
                }
                else
                {
                    // Batch mode resets and re-duplicates the input on every solve and runs all
                    // iterations inside this single call, so the preview shows only the final
                    // iteration. The reset also sets _Play to true and clears earlier results.
                    _Logger.Log("Running Zombie Solver", "DEBUG");
                    ResetSimulation();
                    _Simulation = simulation.Duplicate();
                    _AllAgentInstances = _Simulation._AgentInstances;

                    // Convergence is tested after each iteration, so at least one iteration always
                    // runs, since the limit was already checked to be positive.
                    while (_Iteration < _MaxIterations)
                    {
                        _Logger.Log($"Iteration: {_Iteration} - Checking for Termination", "DEBUG");
                        SpatialHash3D spatialHash = _Simulation.CheckForTermination(_ActiveAgentInstances);

                        _Logger.Log($"Iteration: {_Iteration} - Checking for Socialization", "DEBUG");
                        _Simulation.CheckForSocialization(_ActiveAgentInstances, spatialHash, _SimulationData);

                        _Logger.Log($"Iteration: {_Iteration} - Checking for Local Destination", "DEBUG");
                        _Simulation.CheckForLocalDestination(_ActiveAgentInstances);

                        _Logger.Log($"Iteration: {_Iteration} - Moving Agents", "DEBUG");
                        _Simulation.MoveActiveAgentInstances(_ActiveAgentInstances, spatialHash, out _MovingAgents, out _SocializingAgents);

                        _Logger.Log($"Iteration: {_Iteration} - Adding New Agents to Simulation", "DEBUG");
                        _Simulation.ActivateNewAgentInstance(_AllAgentInstances, _ActiveAgentInstances, _SimulationAgentInstances, _Iteration, out _AgentsLeft);

                        _Recorder.CaptureFrame(_Iteration);

                        _Logger.Log($"Iteration: {_Iteration} - Complete", "DEBUG");
                        _Iteration++;

                        _ActiveAgents = _ActiveAgentInstances.Count != 0; // agents that start later make it active again

                        // Exits early once no agents are active and none remain to start. For
                        // example, with a limit of 500, if both flags turn false after the
                        // iteration with index 120, the loop stops with _Iteration at 121.
                        if (!_ActiveAgents && !_AgentsLeft)
                        {
                            break;
                        }
                    }
                }
            }
            _Logger.Log($"Iteration: {_Iteration} - Storing Simulation Data", "DEBUG");
            // Data is stored on every solve that reaches this point, including paused solves and
            // live solves past convergence, using the current iteration count.
            _SimulationData.StoreData(_SimulationAgentInstances, _ActiveAgentInstances, _Iteration);

            _Logger.Log("Outputting Data", "DEBUG");
            DA.SetData(_SimulationDataIndex, _SimulationData);
            // The remark reports convergence only when both flags are false. Reaching the limit
            // with agents still present, or a live run still in progress, yields the plain DATA
            // text.
            if (!_ActiveAgents && !_AgentsLeft)
                DA.SetData(_RemarksIndex, $"Simulation converged at iteration: {_Iteration}");
            else
                DA.SetData(_RemarksIndex, $"DATA");
        }

        protected override void AfterSolveInstance()
        {
            _Logger.Log("Initiating After Solve Instance", "DEBUG");

            // Continue with the normal solve instance process
            base.AfterSolveInstance();
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);

            // Draws the points recorded by the most recent move after the base preview, using the
            // configured size and colours.
            args.Display.DrawPoints(_MovingAgents, PointStyle.ActivePoint, _AgentSize, _MovingAgentColor);
            args.Display.DrawPoints(_SocializingAgents, PointStyle.ActivePoint, _AgentSize, _SocializingAgentColor);
        }

        /// <summary>
        /// The keywords of the component in the Grasshopper interface.
        /// </summary>
        public override IEnumerable<string> Keywords
        {
            get { return new string[] { "hive", $"{"HIVE"}", $"{"Hive"}", "Simulation", "simulation" }; }
        }

        /// <summary>
        /// The exposure of the component in the Grasshopper interface.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get => GH_Exposure.tertiary;
        }

        /// <summary>
        /// The icon of the component in the Grasshopper interface.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.P_RunComponent_Icon;
            }
        }

        /// <summary>
        /// Gets the globally unique identifier for this object instance.
        /// </summary>
        public override Guid ComponentGuid
        {
            // The identifier must stay fixed so that saved documents can find this component type.
            get { return new Guid("741e223e-a76c-4386-9578-c77a7cebb536"); }
        }

        #region Custom Methods

        #region Control Panel Methods

        private void ToggleMode()
        {
            // The change is deferred to a solution scheduled 100 ms later instead of being applied
            // in the button handler. The callback flips the mode, resets and then expires the
            // component, in that order, so the next solve starts cleanly in the new mode.
            if (OnPingDocument() is GH_Document document)
            {
                document.ScheduleSolution(100, SwitchMode =>
                {
                    // REMEMBER - The order of operations in this delegate is EXTREMELY important.
                    // Always run this section in Before Solve Instance, if issues occur

                    // Toggle the mode
                    _Mode = !_Mode;

                    // Reset the simulation
                    ResetSimulation();

                    // Expire the solution to update the component
                    ExpireSolution(false);
                });
            }
        }

        #endregion

        // Method to reset the simulation
        private void ResetSimulation()
        {
            // Reset the iteration counter
            _Iteration = 0;
            // Both flags start true so the first live iteration passes its continuation check
            // before any agent is active.
            _ActiveAgents = true;
            _AgentsLeft = true;

            // Reset the list of agent instances
            _Simulation = new HIVE_Physics_Simulation();
            // This clears whichever dictionary _AllAgentInstances currently refers to, which after
            // a run is the one taken from the previous working simulation.
            _AllAgentInstances.Clear();
            _ActiveAgentInstances.Clear();
            _InactiveAgentInstances.Clear();
            _ActiveAgentInstancesLocations.Clear();
            _SimulationAgentInstances.Clear();
            _SimulationData = new HIVE_Physics_SimulationData();
            _MovingAgents.Clear();
            _SocializingAgents.Clear();
            // A reset leaves the component playing, so the next solve with Run true starts
            // iterating without pressing Play.
            _Play = true;
        }

        #endregion
    }
}
