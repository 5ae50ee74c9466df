/*
 * Runs a compiled cellular-automaton simulation inside Grasshopper, either one iteration per solve
 * (step solver, when _Mode is true) or all iterations inside a single solve (zombie solver), and
 * outputs a results object plus a remark. The inputs are Run, the simulation, and a maximum
 * iteration count. The iteration counter, agent lists, working simulation copy and results object
 * live in fields, so they carry across solves until ResetSimulation clears them. A reset happens
 * when Run is false, when the input simulation or iteration count changes, when the mode is
 * toggled, and at the start of every zombie solve. The preview draws a point on each ground cell
 * holding agents and each cell mesh in false colors.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Display;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using HIVE.Templates;
using HIVE.CustomObjectClasses;
using HIVE.Utilities;

namespace HIVE.Simulation.CA
{
    /// <summary>
    /// Run a H.I.V.E. simulation
    /// </summary>
    public class RunCASimulation : HIVE_ComponentTemplate
    {
        //------------------------------------------------
        //----GLOBAL INPUT INDEX
        //------------------------------------------------

        int _SimulationIndex;
        /// <summary>
        /// Parameter indices are taken from the values pManager returns at registration, so they
        /// stay correct if the order of the Add calls changes.
        /// </summary>
        int _IterationsIndex;
        int _RunIndex;

        int _SimulationDataIndex;

        int _RemarksIndex;

        //------------------------------------------------
        //----GLOBAL DATA
        //------------------------------------------------

        HIVE_CA_Simulation _Simulation = new HIVE_CA_Simulation();
        /// <summary>
        /// Each new input is compared against this with != in SolveInstance; when they differ, the
        /// run restarts from iteration 0.
        /// </summary>
        HIVE_CA_Simulation _SourceSimulation; // the input the run was started from

        /// <summary>
        /// After initialization this refers to the duplicated simulation's own _AgentInstances
        /// dictionary, not a separate copy, so ResetSimulation's Clear acts on that dictionary.
        /// </summary>
        Dictionary<int,List<HIVE_CA_AgentInstance>> _AllAgentInstances = new Dictionary<int, List<HIVE_CA_AgentInstance>>();

        /// <summary>
        /// Replaced each iteration by the first out list of CheckForTermination, then grown by
        /// ActivateNewAgentInstance; its count decides _ActiveAgents.
        /// </summary>
        public List<HIVE_CA_AgentInstance> _ActiveAgentInstances = new List<HIVE_CA_AgentInstance>();

        /// <summary>
        /// Receives the second out list of CheckForTermination on every iteration.
        /// </summary>
        List<HIVE_CA_AgentInstance> _InactiveAgentInstances =
            new List<HIVE_CA_AgentInstance>();

        /// <summary>
        /// Passed to CheckForSocialization each iteration and filled by StoreData after each solve;
        /// ResetSimulation swaps in a new instance.
        /// </summary>
        HIVE_CA_SimulationData _SimulationData = new HIVE_CA_SimulationData();

        /// <summary>
        /// Filled through ActivateNewAgentInstance and handed to StoreData with the results.
        /// </summary>
        List<HIVE_CA_AgentInstance> _SimulationAgentInstances = new List<HIVE_CA_AgentInstance>();

        /// <summary>
        /// Both flags start true so the first iteration passes the continue test; the run counts as
        /// converged only when both are false.
        /// </summary>
        bool _ActiveAgents = true;
        bool _AgentsLeft = true;

        //------------------------------------------------
        //----CONSTRUCTOR
        //------------------------------------------------
        public RunCASimulation() : base
        (
            "Run Simulation",
            "Run Simulation",
            "Run a compiled H.I.V.E. CA simulation",
            "H.I.V.E.",
            "CA Simulation"
        )
        {
            //----------------------------
            //----SET_LOGGER
            //----------------------------
            _Logger._LoggingEnabled = false;
            _Logger._WriteLogs = false;
            // Gives the logger a reference back to this component instance.
            _Logger._Component = this;

            //----------------------------
            //----SET_BENCHMARK
            //----------------------------
            _Benchmark._Enabled = false;

            //----------------------------
            //----SET_RECORDER
            //----------------------------
            _Recorder._IsRecording = false;
            _Recorder._CreateGIF = false;
            _Recorder._ExportFrames = false;
        }

        //------------------------------------------------
        //----DESIGN CUSTOM GUI
        //------------------------------------------------
        public override void CreateAttributes()
        {
            // The first button's label comes from _ModeText and its click toggles between step and
            // zombie solving; play, pause and step actions are wired to the transport controls.
            m_attributes = new Button_GUIAttributes
            (
                owner: this,
                buttonText: new List<string>() { _ModeText, "Visibility Settings" },
                clickHandle: new List<Action>() { ToggleMode, OpenVisibilitySettings },
                playAction: PlaySimulation,
                pauseAction: PauseSimulation,
                stepAction: StepSimulation
            );
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Stores the solver mode in the saved document under the key "Mode", so the
            // step/zombie choice survives save and reload.
            writer.SetBoolean("Mode", _Mode);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Restores the mode written by Write before the base class reads the rest of the
            // component state.
            _Mode = reader.GetBoolean("Mode");
            return base.Read(reader);
        }

        /// <summary>
        /// DrawViewportWires Clipping Box
        /// </summary>
        /// <returns></returns>
        public override BoundingBox ClippingBox
        {
            get
            {
                // The preview box follows the ground geometry of the working simulation; it is
                // inflated by a tenth of its diagonal on every side, so a ground box with a
                // diagonal of 100 grows by 10 in each direction and points near the edges are not
                // clipped.
                if (_Simulation._Instantiated)
                {
                    BoundingBox ClippingBox = _Simulation._Environment._Ground.GetBoundingBox(false);
                    ClippingBox.Inflate(ClippingBox.Diagonal.Length * .1);
                    return ClippingBox;
                }
                else
                {
                    // An empty box while nothing is instantiated, which is the state right after
                    // ResetSimulation.
                    return BoundingBox.Empty;
                }
            }
        }

        //------------------------------------------------
        //----REGISTER INPUT AND OUTPUT PARAMETERS
        //------------------------------------------------
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Defaults to false, so a newly placed component resets and warns until Run is
            // switched on.
            _RunIndex = pManager.AddBooleanParameter
            (
                "Run",
                "Run",
                "A boolean to run the simulation in the defined mode",
                GH_ParamAccess.item,
                false
            );

            _SimulationIndex = pManager.AddGenericParameter
            (
                "Simulation",
                "Simulation",
                "The compiled H.I.V.E. simulation to run",
                GH_ParamAccess.item
            );

            // Defaults to 500; the run may stop earlier once no agents are active and none remain
            // to activate.
            _IterationsIndex = pManager.AddIntegerParameter
            (
                "Max Iterations",
                "Max Iterations",
                "The maximum number of iterations in the simulation. The simulation may terminate prior to this number if all agents complete their journeys.",
                GH_ParamAccess.item,
                500
            );

            // Hides the wires of every input registered above, which is all three at this point.
            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].WireDisplay = GH_ParamWireDisplay.hidden;
            }
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            _SimulationDataIndex = pManager.AddGenericParameter
            (
                "Simulation Results",
                "Simulation Results",
                "A compiled H.I.V.E. class which contains the results of the simulation",
                GH_ParamAccess.item
            );

            // Holds either a convergence message with the final iteration count or the text
            // "DATA".
            _RemarksIndex = pManager.AddTextParameter
            (
                "Remarks", 
                "Remarks",
                "Remarks or comments related to the simulation",
                GH_ParamAccess.item
            );
        }

        //------------------------------------------------
        //----BEFORE SOLVE INSTANCE
        //------------------------------------------------
        protected override void BeforeSolveInstance()
        {
            _Logger.Log("Initiating Before Solve Instance", "DEBUG");
            // The component message shows the version on every solve, and the Rhino units are
            // reread before each solve.
            Message = GetVersion();
            _RhinoUnits = GetUnits();
        }

        //------------------------------------------------
        //----SOLVE INSTANCE
        //------------------------------------------------
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            _Logger.Log("Initiating Solve Instance", "DEBUG");

            //------------------------
            //-------TEMPORARY VARIABLES
            //------------------------
            _Logger.Log("Get Input Data", "DEBUG");

            bool RunSimulation = false;
            int TotalIterations = 0;
            HIVE_CA_Simulation Simulation = new HIVE_CA_Simulation();

            // Without a simulation the solve ends with a warning and sets no outputs.
            if (!DA.GetData(_SimulationIndex, ref Simulation))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please initialize a H.I.V.E. simulation using the Compile Simulation component.");
                return;
            }

            // A failed read of either remaining input ends the solve silently, without resetting
            // state.
            if (!DA.GetData(_IterationsIndex, ref TotalIterations)) { return; }
            if (!DA.GetData(_RunIndex, ref RunSimulation)) { return; }

            _Logger.Log("Validate Input Data", "DEBUG");

            // Zero or negative iteration counts are rejected before any state is touched.
            if (!(TotalIterations > 0))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please set at least one iteration");
                return;
            }

            if (Simulation == null || !Simulation._Instantiated)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please initialize a H.I.V.E. simulation using" +
                                                               " the Compile Simulation component.");
                return;
            }

            // Changing Max Iterations mid-run, for example from 500 to 600, or feeding a different
            // simulation object discards progress and restarts from iteration 0.
            if (TotalIterations != _MaxIterations || Simulation != _SourceSimulation)
            {
                _MaxIterations = TotalIterations;
                _SourceSimulation = Simulation;
                ResetSimulation();
            }
            else
            {
                _MaxIterations = TotalIterations;
            }

            

            // With Run off, every solve resets, so switching Run off and on again always starts
            // from iteration 0.
            if (!RunSimulation)
            {
                _Logger.Log("Resetting Simulation", "DEBUG");
                ResetSimulation();
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please set Run to true to activate component functionality");
                return;
            }

            // When neither flag is set, no iteration runs and the current state is simply stored
            // and output again.
            if (_Play || _Step)
            {
                // Iteration 0 marks a fresh run, so the working simulation is built from the
                // input's Duplicate result instead of iterating on the input object itself.
                if (_Iteration == 0)
                {
                    //initialize teh simulation for the first iteration
                    _Logger.Log("Initializing Simulation", "DEBUG");
                    _Simulation = Simulation.Duplicate();
                    _AllAgentInstances = _Simulation._AgentInstances;
                }

                // True selects the step solver, which advances one iteration per solve and
                // reschedules itself; false runs the whole simulation within this solve.
                if (_Mode)
                {
                    //solve as step solver
                    _Logger.Log("Running Step Solver", "DEBUG");


                    // Iterating continues only below the maximum and while agents are active or
                    // still waiting to be activated; otherwise the solve only stores and outputs.
                    if (_Iteration < _MaxIterations && (_ActiveAgents || _AgentsLeft))
                    {
                        _Logger.Log("Iteration: " + _Iteration + " - Checking for Termination", "DEBUG");
                        _Benchmark.Start("CheckForTermination");
                        // Each iteration runs the same fixed order: termination, socialization,
                        // local destination, movement, activation of new agents, then frame
                        // capture; the zombie loop below repeats it without benchmarking.
                        _Simulation.CheckForTermination(
                            _ActiveAgentInstances,
                            _Simulation._GroundDictionary,
                            out _ActiveAgentInstances,
                            out _InactiveAgentInstances
                        );
                        _Benchmark.Stop("CheckForTermination");

                        _Logger.Log("Iteration: " + _Iteration + " - Checking for Socialization", "DEBUG");
                        _Benchmark.Start("CheckForSocialization");
                        // Receives the iteration number and the shared results object, so
                        // socialization results accumulate in _SimulationData across iterations.
                        _Simulation.CheckForSocialization(
                            _ActiveAgentInstances,
                            _Simulation._GroundDictionary,
                            _Iteration,
                            _SimulationData
                        );
                        _Benchmark.Stop("CheckForSocialization");

                        _Logger.Log("Iteration: " + _Iteration + " - Checking for Local Destination", "DEBUG");
                        _Benchmark.Start("CheckForLocalDestination");
                        _Simulation.CheckForLocalDestination(
                            _ActiveAgentInstances
                        );
                        _Benchmark.Stop("CheckForLocalDestination");

                        _Logger.Log("Iteration: " + _Iteration + " - Moving Agents", "DEBUG");
                        _Benchmark.Start("MoveActiveAgentInstances");
                        // The colors and the minimum and maximum values are not declared in this
                        // class and come from the component template.
                        _Simulation.MoveActiveAgentInstances(
                            _ActiveAgentInstances,
                            _Simulation._GroundDictionary,
                            _Simulation._Environment._Ground,
                            _HIVEColors,
                            _MinimumValue,
                            _MaximumValue
                            );
                        _Benchmark.Stop("MoveActiveAgentInstances");

                        _Logger.Log("Iteration: " + _Iteration + " - Adding New Agents to Simulation", "DEBUG");
                        _Benchmark.Start("ActivateNewAgentInstance");
                        // Works from the full agent dictionary for the current iteration; its out
                        // value becomes _AgentsLeft, which together with _ActiveAgents decides
                        // whether iterating continues.
                        _Simulation.ActivateNewAgentInstance(
                            _AllAgentInstances,
                            _ActiveAgentInstances,
                            _SimulationAgentInstances,
                            _Simulation._GroundDictionary,
                            _Iteration,
                            out _AgentsLeft
                            );
                        _Benchmark.Stop("ActivateNewAgentInstance");
                        
                        // The frame index is the iteration just computed, taken before the counter
                        // is incremented.
                        _Recorder.CaptureFrame(_Iteration);

                        _Logger.Log("Iteration: " + _Iteration + " - Complete", "DEBUG");
                        _Iteration++;
                        // Clearing _Step makes a single step request produce one iteration; _Play
                        // is left as it is, so play mode keeps iterating on each scheduled solve.
                        _Step = false;
                        // Recomputed after activation, so agents activated in this iteration keep
                        // the run going even when all earlier agents have ended.
                        _ActiveAgents = _ActiveAgentInstances.Count != 0; // agents that start later make it active again

                        //schedule next solve
                        GH_Document GrasshopperDocument = OnPingDocument();

                        // Without a document no next solve can be scheduled, so the solve ends
                        // with an error and sets no outputs this time.
                        if (GrasshopperDocument == null)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "GH Document Not Identified");
                            return;
                        }

                        // The next solve is scheduled after each iteration, even after a single
                        // step; if _Play is not set at that solve, nothing iterates and the chain
                        // stops there.
                        GrasshopperDocument.ScheduleSolution
                        (
                            delay: _Simulation._SimulationDefaults._IterationWaitTime,
                            callback: delegate (GH_Document IterateSimulation)
                            { ExpireSolution(false); }
                        );
                    }


                }
                else
                {
                    // Every zombie solve resets and duplicates again, so the whole run is
                    // recomputed from iteration 0 and any stepped progress is discarded.
                    _Logger.Log("Running Zombie Solver", "DEBUG");
                    //solve as zombie solver
                    ResetSimulation();
                    _Simulation = Simulation.Duplicate();
                    _AllAgentInstances = _Simulation._AgentInstances;

                    // The loop stops at the maximum or breaks early below; if both flags turn
                    // false in the pass with _Iteration 120, the counter is already 121 at the
                    // break and the remark reports 121.
                    while (_Iteration < _MaxIterations)
                    {
                        _Logger.Log("Iteration: " + _Iteration + " - Checking for Termination", "DEBUG");
                        _Simulation.CheckForTermination(
                            _ActiveAgentInstances,
                            _Simulation._GroundDictionary,
                            out _ActiveAgentInstances,
                            out _InactiveAgentInstances
                        );

                        _Logger.Log("Iteration: " + _Iteration + " - Checking for Socialization", "DEBUG");
                        _Simulation.CheckForSocialization(
                            _ActiveAgentInstances,
                            _Simulation._GroundDictionary,
                            _Iteration,
                            _SimulationData
                        );

                        _Logger.Log("Iteration: " + _Iteration + " - Checking for Local Destination", "DEBUG");
                        _Simulation.CheckForLocalDestination(
                            _ActiveAgentInstances
                        );

                        _Logger.Log("Iteration: " + _Iteration + " - Moving Agents", "DEBUG");
                        _Simulation.MoveActiveAgentInstances(
                            _ActiveAgentInstances,
                            _Simulation._GroundDictionary,
                            _Simulation._Environment._Ground,
                            _HIVEColors,
                            _MinimumValue,
                            _MaximumValue
                            );

                        _Logger.Log("Iteration: " + _Iteration + " - Adding New Agents to Simulation", "DEBUG");
                        _Simulation.ActivateNewAgentInstance(
                            _AllAgentInstances,
                            _ActiveAgentInstances,
                            _SimulationAgentInstances,
                            _Simulation._GroundDictionary,
                            _Iteration,
                            out _AgentsLeft
                            );

                        // Frames are still captured per iteration in zombie mode, all within this
                        // one solve.
                        _Recorder.CaptureFrame(_Iteration);

                        _Logger.Log("Iteration: " + _Iteration + " - Complete", "DEBUG");
                        _Iteration++;

                        _ActiveAgents = _ActiveAgentInstances.Count != 0; // agents that start later make it active again

                        if(!_ActiveAgents && !_AgentsLeft)
                        {
                            break;
                        }
                    }
                }
            }



            //------------------------
            //-------TERMINATION CONDITIONS
            //------------------------

            _Logger.Log("Iteration: " + _Iteration + " - Storing Simulation Data", "DEBUG");
            // Runs after every solve that passed validation, including solves where no iteration
            // ran, with the current iteration count and a fresh list of the ground cells.
            _SimulationData.StoreData(
                  _SimulationAgentInstances,
                  _ActiveAgentInstances,
                  _Simulation._GroundDictionary.Values.ToList(),
                  _Iteration);

            //------------------------
            //-------SET_DATA
            //------------------------

            _Logger.Log("Outputting Data", "DEBUG");
            // The same results object is output on each step solve until a reset replaces it.
            DA.SetData(_SimulationDataIndex, _SimulationData);

            // Reaching Max Iterations while agents remain gives the remark "DATA", not the
            // convergence message.
            if (!_ActiveAgents && !_AgentsLeft)
            {
                DA.SetData(_RemarksIndex,"Simulation converged at iteration: " + _Iteration);
            }
            else
            {
                DA.SetData(_RemarksIndex, "DATA");
            }
        }

        /// <summary>
        /// After Solve Instance
        /// </summary>
        protected override void AfterSolveInstance()
        {
            _Logger.Log("Initiating After Solve Instance", "DEBUG");
            base.AfterSolveInstance();
        }


        /// <summary>
        /// DrawViewportWires
        /// </summary>
        /// <param name="args"></param>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);

            // ResetSimulation replaces _Simulation with a new object, and drawing happens only
            // once _Instantiated is true.
            if (!_Simulation._Instantiated) return;

            foreach (var p in _Simulation._GroundDictionary.Values)
            {
                // Only occupied cells are drawn as points; cells without agents are skipped.
                if(p._Agents.Count == 0)
                {
                    continue;
                }
                Point3d pt = p._Location;

                // Cells whose location is invalid or unset are skipped so no point is drawn at a
                // meaningless position.
                if (!pt.IsValid || pt == Point3d.Unset)
                {
                    continue;
                }

                // Size and color come from members not declared in this class.
                args.Display.DrawPoint(pt, PointStyle.RoundSimple, _AgentSize, _MovingAgentColor);
            }
        }


        /// <summary>
        /// DrawViewportMeshes
        /// </summary>
        /// <param name="args"></param>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            base.DrawViewportMeshes(args);

            if (!_Simulation._Instantiated) return;

            foreach (var p in _Simulation._GroundDictionary.Values)
            {
                Mesh ms = p._MeshCell;

                // Null or invalid cell meshes are skipped; valid ones are drawn with their vertex
                // colors.
                if (ms == null || !ms.IsValid)
                {
                    continue;
                }

                args.Display.DrawMeshFalseColors(ms);
            }
        }


        /// <summary>
        /// Search terms offered when the component is looked up on the canvas.
        /// </summary>
        public override IEnumerable<string> Keywords => new[] { "hive", "HIVE", "Hive", "Simulation", "simulation"};

        /// <summary>
        /// Exposure
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        /// <summary>
        /// Icon
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.CA_RunComponent_Icon;

        /// <summary>
        /// Guid
        /// </summary>
        public override Guid ComponentGuid => new Guid("54eb2ff8-ea10-48aa-b2ed-d0c52c445dee");


        //------------------------
        //----TOGGLE MODE
        //------------------------
        void ToggleMode()
        {
            // The flip, reset and expiry happen in the callback of a solution scheduled 100 ms
            // later, not directly in the click handler; without a document the click does nothing.
            GH_Document GrasshopperDocument = OnPingDocument();
            if (GrasshopperDocument != null)
            {
                GrasshopperDocument.ScheduleSolution(100, delegate (GH_Document SwitchMode)
                {
                    _Mode = !_Mode;
                    ResetSimulation();
                    ExpireSolution(false);
                });
            }
        }

        /// <summary>
        /// Returns every piece of run state to iteration 0: both continue flags true, new
        /// simulation and results objects, all lists emptied; setting _Play means the next solve
        /// with Run on iterates without waiting for a step request.
        /// </summary>
        void ResetSimulation()
        {
            _Iteration = 0;
            _ActiveAgents = true;
            _AgentsLeft = true;
            _Simulation = new HIVE_CA_Simulation();
            // Empties whichever dictionary this currently refers to, which after a run is the
            // duplicated simulation's agent dictionary.
            _AllAgentInstances.Clear();
            _ActiveAgentInstances.Clear();
            _InactiveAgentInstances.Clear();
            _SimulationAgentInstances.Clear();
            _SimulationData = new HIVE_CA_SimulationData();
            _Play = true;
        }
    }
}
