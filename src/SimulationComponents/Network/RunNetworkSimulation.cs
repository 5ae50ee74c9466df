/*
 * Runs a compiled network agent simulation inside a Grasshopper component, either one iteration
 * per solution as an animation or all iterations in a single solve, depending on _Mode.
 * SolveInstance validates the inputs and resets the run when the input simulation or iteration cap
 * changes. It then advances the simulation through a fixed sequence of simulation calls and stores
 * the results as outputs. The agent point lists and the recoloured environment curves that the
 * simulation produces are kept in fields, and DrawViewportWires reads them to draw the preview.
 * ResetSimulation clears the shared run state; the mode toggle, Run=false and a changed input all
 * trigger it.
 */
using System;
using Rhino;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Eto.Forms;
using HIVE.Templates;
using HIVE.CustomObjectClasses;
using HIVE.Utilities;
using HIVE.Properties;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;
using Rhino.Geometry.Collections;
using Eto.Drawing;
using Grasshopper.GUI.Canvas;
using Rhino.Display;
using Colour = System.Drawing.Color;
using Plane = Rhino.Geometry.Plane;

namespace HIVE.SimulationComponents.Network
{
    public class RunNetworkSimulation : HIVE_ComponentTemplate
    {
        public RunNetworkSimulation()
          : base("Run Simulation", "Run Simulation",
              "Run a compiled H.I.V.E. network simulation",
              "H.I.V.E.", "Network Simulation")
        {
            // Logging, benchmarking and frame recording are switched off for this component, and
            // the logger is tied to this instance so that its messages are reported against it.
            _Logger._LoggingEnabled = false;
            _Logger._WriteLogs = false;
            _Logger._Component = this;
            _Benchmark._Enabled = false;
            _Recorder._IsRecording = false;
            _Recorder._CreateGIF = false;
            _Recorder._ExportFrames = false;
        }

        /// <summary>
        /// Parameter indices are filled in by RegisterInputParams and RegisterOutputParams and used
        /// by SolveInstance to read and write data.
        /// </summary>
        int _SimulationIndex;
        int _IterationsIndex;
        int _RunIndex;
        int _SimulationDataIndex;
        int _RemarksIndex;
        HIVE_Network_Simulation _Simulation = new HIVE_Network_Simulation();
        /// <summary>
        /// SolveInstance compares each new input against this field and resets the run when they
        /// differ.
        /// </summary>
        HIVE_Network_Simulation _SourceSimulation; // the input the run was started from
        /// <summary>
        /// Agent instances grouped under Point3d keys; this field is replaced by the running
        /// simulation's own collection whenever a run starts.
        /// </summary>
        Dictionary<Point3d, List<HIVE_Network_AgentInstance>> _AllAgentInstances = new Dictionary<Point3d, List<HIVE_Network_AgentInstance>>();
        public List<HIVE_Network_AgentInstance> _ActiveAgentInstances = new List<HIVE_Network_AgentInstance>();
        List<HIVE_Network_AgentInstance> _InactiveAgentInstances = new List<HIVE_Network_AgentInstance>();
        List<Point3d> _ActiveAgentInstancesLocations = new List<Point3d>();
        HIVE_Network_SimulationData _SimulationData = new HIVE_Network_SimulationData();
        List<HIVE_Network_AgentInstance> _SimulationAgentInstances = new List<HIVE_Network_AgentInstance>();
        List<Point3d> _MovingAgents = new List<Point3d>();
        List<Point3d> _SocializingAgents = new List<Point3d>();
        List<Point3d> _DestinationAgents = new List<Point3d>();
        List<Point3d> _AgentLocations = new List<Point3d>();
        /// <summary>
        /// The loop stops only once both flags are false: no agents are active and no agents remain
        /// to be activated.
        /// </summary>
        bool _ActiveAgents = true;
        bool _AgentsLeft = true;

        public override void CreateAttributes()
        {
            // Button labels map to actions by position: the mode text runs ToggleMode and
            // "Visibility Settings" opens the settings form; the remaining callbacks drive play,
            // pause and step.
            m_attributes = new Button_GUIAttributes(this, new List<string>() { _ModeText, "Visibility Settings" }, new List<System.Action>() { ToggleMode, OpenNetworkVisibilitySettings }, PlaySimulation, PauseSimulation, StepSimulation);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Only the mode is persisted, so a reopened file keeps time-based or single-solve
            // mode, but iteration progress always restarts.
            writer.SetBoolean("Mode", _Mode);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            _Mode = reader.GetBoolean("Mode");
            return base.Read(reader);
        }

        public override BoundingBox ClippingBox
        {
            get
            {
                if (_Simulation._Instantiated)
                {
                    // The preview box is the environment's bounds grown by a tenth of its diagonal
                    // on every side. For example, a diagonal of 100 grows each side by 10, so
                    // agents at the edges stay visible.
                    var clippingBox = _Simulation._Environment._BoundingBox;
                    clippingBox.Inflate(clippingBox.Diagonal.Length * 0.1);
                    return clippingBox;
                }

                else
                {
                    // Before a run starts there is nothing to draw, so an empty box adds nothing
                    // to the viewport extents.
                    return BoundingBox.Empty;
                }
            }
        }

        // This method will register the input parameters for the component
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            //Add _Simulation to Run
            _RunIndex = pManager.AddBooleanParameter("Run", "Run", "A boolean to run the simulation in the defined mode", GH_ParamAccess.item, false);
            // This parameter has no default, so an unconnected input makes GetData fail, and
            // SolveInstance then shows the compile warning.
            _SimulationIndex = pManager.AddGenericParameter("Simulation", "Simulation", "The compiled H.I.V.E. simulation to run", GH_ParamAccess.item);
            // A default of 500 gives at most 500 iterations; the run can finish sooner.
            _IterationsIndex = pManager.AddIntegerParameter("Max Iterations", "Max Iterations", "The maximum number of iterations in the simulation. The simulation may terminate prior to this number if all agents complete their journeys", GH_ParamAccess.item, 500);

            //Show faint wires for all the input parameters
            for (int i = 0; i < pManager.ParamCount; i++) { pManager[i].WireDisplay = Grasshopper.Kernel.GH_ParamWireDisplay.faint; }
        }

        // This method will register the output parameters for the component
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // The results object is written on every solve while Run is true, including paused
            // solves.
            _SimulationDataIndex = pManager.AddGenericParameter("Simulation Results", "Simulation Results", "A compiled H.I.V.E. class which contains the results of the simulation", GH_ParamAccess.item);
            _RemarksIndex = pManager.AddTextParameter("Remarks", "Remarks", "Remarks or comments related to the simulation", GH_ParamAccess.item);
        }

        protected override void BeforeSolveInstance()
        {
            _Logger.Log("Initiating Before Solve Instance", "DEBUG");

            // The version and unit labels are refreshed before each solve.
            Message = GetVersion();
            _RhinoUnits = GetUnits();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            _Logger.Log("Getting Input Data", "DEBUG");

            bool _Run = false;
            int _UserDefinedMaxIterations = 0;
            HIVE_Network_Simulation _InputSimulation = new HIVE_Network_Simulation();
            // The local instance is only a placeholder for GetData; on success it holds the
            // connected input.
            if (!DA.GetData(_SimulationIndex, ref _InputSimulation))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please initialize a H.I.V.E. simulation using the Compile Simulation component.");
                return;
            }

            // A missing iteration count or Run value ends the solve without a message.
            if (!DA.GetData(_IterationsIndex, ref _UserDefinedMaxIterations)) { return; }
            if (!DA.GetData(_RunIndex, ref _Run)) { return; }

            _Logger.Log("Validating Input Data", "DEBUG");

            // Zero or negative caps are rejected here, so the loops below always have at least one
            // iteration to attempt.
            if (_UserDefinedMaxIterations < 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please set at least one iteration");
                return;
            }

            if (_InputSimulation == null || !_InputSimulation._Instantiated)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please initialize the simulation before running.");
                return;
            }

            // Changing either the iteration cap or the input simulation discards all progress. If
            // both are unchanged, the run continues from the stored _Iteration.
            if (_UserDefinedMaxIterations != _MaxIterations || _InputSimulation != _SourceSimulation)
            {
                _MaxIterations = _UserDefinedMaxIterations;
                _SourceSimulation = _InputSimulation;
                ResetSimulation();
            }

            else
            {
                _MaxIterations = _UserDefinedMaxIterations;
            }

            // With Run off, every solve resets the state. ResetSimulation also sets _Play back to
            // true, so switching Run on starts playing at once.
            if (!_Run)
            {

                _Logger.Log("Resetting Simulation", "DEBUG");

                ResetSimulation();

                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please set Run to true to activate component functionality");
                return;
            }

            else
            {
                // When paused, no iteration is advanced, but the existing data is still stored and
                // output below. A step request allows exactly one iteration, because _Step is
                // cleared after it.
                if (_Play || _Step)
                {

                    // At iteration 0 the run swaps in the object returned by Duplicate, so the
                    // simulation calls below work on that object rather than the input.
                    if (_Iteration == 0)
                    {
                        _Logger.Log("Initializing Simulation", "DEBUG");

                        _Simulation = _InputSimulation.Duplicate(_HIVEColors);

                        _AllAgentInstances = _Simulation._AgentInstances;
                    }

                    if (_Mode) // Time-Based Mode Enabled
                    {
                        // Each solve advances one iteration. The loop continues only because the
                        // end of this block schedules another solution, so once this condition
                        // fails, nothing more is scheduled and the animation stops.
                        if (_Iteration < _MaxIterations && (_ActiveAgents || _AgentsLeft))
                        {
                            _Logger.Log($"Iteration: {_Iteration} - Checking for Local Destination", "DEBUG");

                            _Benchmark.Start("CheckForLocalDestination");
                            // The order matters. Destination checks come first, then termination
                            // splits off inactive agents and returns the locations of the
                            // remaining ones. Socialization reads those locations. Agents then
                            // move, and new agents are activated last.
                            _Simulation.CheckForLocalDestination(_ActiveAgentInstances, _Iteration);
                            _Benchmark.Stop("CheckForLocalDestination", true);

                            _Logger.Log($"Iteration: {_Iteration} - Checking for Termination", "DEBUG");

                            _Benchmark.Start("CheckForTermination");
                            // The out parameter reassigns _ActiveAgentInstances, so every later
                            // step in this iteration uses the filtered list.
                            _Simulation.CheckForTermination(_ActiveAgentInstances, out _ActiveAgentInstances, out _InactiveAgentInstances, out _ActiveAgentInstancesLocations);
                            _Benchmark.Stop("CheckForTermination", true);

                            _Logger.Log($"Iteration: {_Iteration} - Checking for Socialization", "DEBUG");

                            _Benchmark.Start("CheckForSocialization");
                            _Simulation.CheckForSocialization(_ActiveAgentInstances, _ActiveAgentInstancesLocations, _SimulationData, _Iteration);
                            _Benchmark.Stop("CheckForSocialization", true);

                            _Logger.Log($"Iteration: {_Iteration} - Moving Agents", "DEBUG");

                            _Benchmark.Start("MoveActiveAgentInstances");
                            _Simulation.MoveActiveAgentInstances(_ActiveAgentInstances);
                            _Benchmark.Stop("MoveActiveAgentInstances", true);

                            _Logger.Log($"Iteration: {_Iteration} - Adding New Agents to Simulation", "DEBUG");

                            _Benchmark.Start("ActivateNewAgentInstance");
                            // _AgentsLeft is reported here and used with _ActiveAgents to decide
                            // whether the run has converged.
                            _Simulation.ActivateNewAgentInstance(_AllAgentInstances, _ActiveAgentInstances, _SimulationAgentInstances, _Iteration, out _AgentsLeft);
                            _Benchmark.Stop("ActivateNewAgentInstance", true);

                            _Simulation.LogSimulation(_ActiveAgentInstances, out _MovingAgents, out _SocializingAgents, out _DestinationAgents);

                            // In this mode the location list is cleared each iteration, so curve
                            // colours reflect only the current iteration's agents.
                            _AgentLocations.Clear();
                            _AgentLocations.AddRange(_MovingAgents);
                            _AgentLocations.AddRange(_SocializingAgents);
                            _AgentLocations.AddRange(_DestinationAgents);

                            _Logger.Log($"Moving Agents: {_MovingAgents.Count}, Socializing Agents: {_SocializingAgents.Count}, Destination Agents: {_DestinationAgents.Count}", "DEBUG");

                            _Recorder.CaptureFrame(_Iteration);
                            _Logger.Log($"Iteration: {_Iteration} - Complete", "DEBUG");

                            _Iteration++;
                            _Step = false;

                            _ActiveAgents = _ActiveAgentInstances.Count != 0; // agents that start later make it active again
                            var _Document = OnPingDocument();
                            // The wait time from the simulation defaults sets the delay in
                            // milliseconds. The callback expires this component, so the scheduled
                            // solution runs SolveInstance again for the next iteration.
                            if (_Document != null) { _Document.ScheduleSolution(_Simulation._SimulationDefaults._IterationWaitTime, IterateSimulation => { ExpireSolution(false); }); }
                            else { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "GH Document Not Identified"); return; }
                        }

                        if (_AgentLocations.Count > 0)
                        {
                            // Curves are recoloured from the agent locations, using the model's
                            // absolute tolerance as the distance for matching.
                            _Simulation._Environment._CurveList = _Simulation.GetSimulationColorsDiscrete(_Simulation._Environment._CurveList, _AgentLocations, _HIVEColors, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                        }
                    }

                    else // Time-Based Mode Disabled
                    {
                        _Logger.Log("Running Zombie Solver", "DEBUG");

                        // This mode always starts from scratch, so every solve repeats the whole
                        // run up to the cap.
                        ResetSimulation();

                        _Simulation = _InputSimulation.Duplicate(_HIVEColors);

                        _AllAgentInstances = _Simulation._AgentInstances;

                        // The loop ends at the iteration cap or at the convergence break below,
                        // whichever comes first.
                        while (_Iteration < _MaxIterations)
                        {
                            _Logger.Log($"Iteration: {_Iteration} - Checking for Local Destination", "DEBUG");

                            _Simulation.CheckForLocalDestination(_ActiveAgentInstances, _Iteration);

                            _Logger.Log($"Iteration: {_Iteration} - Checking for Termination", "DEBUG");

                            _Simulation.CheckForTermination(_ActiveAgentInstances, out _ActiveAgentInstances, out _InactiveAgentInstances, out _ActiveAgentInstancesLocations);

                            _Logger.Log($"Iteration: {_Iteration} - Checking for Socialization", "DEBUG");

                            _Simulation.CheckForSocialization(_ActiveAgentInstances, _ActiveAgentInstancesLocations, _SimulationData, _Iteration);

                            _Logger.Log($"Iteration: {_Iteration} - Moving Agents", "DEBUG");

                            _Simulation.MoveActiveAgentInstances(_ActiveAgentInstances);

                            _Logger.Log($"Iteration: {_Iteration} - Adding New Agents to Simulation", "DEBUG");

                            _Simulation.ActivateNewAgentInstance(_AllAgentInstances, _ActiveAgentInstances, _SimulationAgentInstances, _Iteration, out _AgentsLeft);

                            _Simulation.LogSimulation(_ActiveAgentInstances, out _MovingAgents, out _SocializingAgents, out _DestinationAgents);

                            // Unlike time-based mode, _AgentLocations is not cleared inside this
                            // loop, so it collects every iteration's locations before the curves
                            // are recoloured once.
                            _AgentLocations.AddRange(_MovingAgents);
                            _AgentLocations.AddRange(_SocializingAgents);
                            _AgentLocations.AddRange(_DestinationAgents);

                            _Recorder.CaptureFrame(_Iteration);

                            _Logger.Log($"Iteration: {_Iteration} - Complete", "DEBUG");

                            _Iteration++;
                            _ActiveAgents = _ActiveAgentInstances.Count != 0; // agents that start later make it active again
                            // The break runs after _Iteration is incremented, so the reported
                            // convergence iteration is one past the last one processed.
                            if (!_ActiveAgents && !_AgentsLeft) { break; }
                        }

                        if (_AgentLocations.Count > 0)
                        {
                            _Simulation._Environment._CurveList = _Simulation.GetSimulationColorsDiscrete(_Simulation._Environment._CurveList, _AgentLocations, _HIVEColors, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                        }
                    }
                }

                _Logger.Log($"Iteration: {_Iteration} - Storing Simulation Data", "DEBUG");

                // Data is stored from the agents activated so far and the current active list,
                // tagged with the current iteration.
                _SimulationData.StoreData(_SimulationAgentInstances, _ActiveAgentInstances, _Iteration);

                _Logger.Log("Outputting Data", "DEBUG");

                DA.SetData(_SimulationDataIndex, _SimulationData);

                // The convergence remark appears only when no agents are active and none remain. A
                // run that stopped at the cap, or one still in progress, reports the generic text
                // instead.
                if (!_ActiveAgents && !_AgentsLeft) { DA.SetData(_RemarksIndex, $"Simulation converged at iteration: {_Iteration}"); }
                else { DA.SetData(_RemarksIndex, $"DATA"); }


            }
        }

        protected override void AfterSolveInstance()
        {
            _Logger.Log("Initiating After Solve Instance", "DEBUG");

            base.AfterSolveInstance();
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            // Call the base method first if needed
            base.DrawViewportWires(args);

            // Drawing moving agent locations
            args.Display.DrawPoints(_MovingAgents, Rhino.Display.PointStyle.RoundActivePoint, _AgentSize, _MovingAgentColor);

            // Drawing socializing agent locations
            args.Display.DrawPoints(_SocializingAgents, Rhino.Display.PointStyle.RoundActivePoint, _AgentSize, _SocializingAgentColor);

            // Drawing destination agent locations
            args.Display.DrawPoints(_DestinationAgents, Rhino.Display.PointStyle.RoundActivePoint, _AgentSize, _DestinationAgentColor);

            // Curves are drawn only after a run has produced an environment; ResetSimulation
            // replaces the simulation, which removes them.
            if (_Simulation != null && _Simulation._Environment != null)
            {
                if (_Simulation._Environment._CurveList is not null && _Simulation._Environment._CurveList.Count != 0)
                {
                    foreach (HIVE_Network_Curve _HIVECurve in _Simulation._Environment._CurveList)
                    {
                        // A null curve, an invalid curve or one with an empty colour is skipped,
                        // so only curves that received a colour are drawn.
                        if (_HIVECurve._Curve is null)
                        {
                            continue;
                        }

                        if (!_HIVECurve._Curve.IsValid)
                        {
                            continue;
                        }

                        if (_HIVECurve._Color.IsEmpty)
                        {
                            continue;
                        }

                        // Curves are drawn at a fixed thickness of 2.
                        args.Display.DrawCurve(_HIVECurve._Curve, _HIVECurve._Color, 2);
                    }
                }
            }
        }

        public override IEnumerable<string> Keywords
        {
            get { return new string[] { "hive", "HIVE", "Hive", "Simulation", "simulation" }; }
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override System.Drawing.Bitmap Icon => Resources.N_RunComponent_Icon;

        /// <summary>
        /// Grasshopper identifies this component in saved files by this GUID, so changing it stops
        /// existing files from loading the component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("ac66be28-c12e-406b-8f86-59499b8b8408");

        private void ToggleMode()
        {
            var _Document = OnPingDocument();
            // The mode flip, reset and expiry happen together inside a callback 100 ms later, so
            // the next solution sees a fresh state in the new mode.
            if (_Document != null) { _Document.ScheduleSolution(100, SwitchMode => { _Mode = !_Mode; ResetSimulation(); ExpireSolution(false); }); }
        }

        private void ResetSimulation()
        {
            // Setting the iteration to 0 makes the time-based branch duplicate the input again on
            // the next run.
            _Iteration = 0;
            _ActiveAgents = true;
            _AgentsLeft = true;
            // Replacing the simulation with a new, uninstantiated one makes ClippingBox return an
            // empty box and clears the drawn curves.
            _Simulation = new HIVE_Network_Simulation();
            _AllAgentInstances.Clear();
            _ActiveAgentInstances.Clear();
            _InactiveAgentInstances.Clear();
            _ActiveAgentInstancesLocations.Clear();
            _SimulationAgentInstances.Clear();
            _SimulationData = new HIVE_Network_SimulationData();
            _MovingAgents.Clear();
            _SocializingAgents.Clear();
            _DestinationAgents.Clear();
            _AgentLocations.Clear();
            // After a reset, playback is on, so a later solve with Run true advances without
            // pressing play.
            _Play = true;
        }
        protected void OpenNetworkVisibilitySettings()
        {
            // Each call builds a new form whose controls write straight into the component's
            // display fields.
            Form visibilityForm = _EtoFormsUI.CreateEtoForm("Visibility Settings", 400, 250);

            // Moving Agent Color
            var moveAgentOnLBL = _EtoFormsUI.CreateEtoLabel("Moving Agent Color");
            ColorPicker movingColorPicker = _EtoFormsUI.CreateEtoColorPicker(_MovingAgentColor);
            // Colour changes are stored at once, but they show only on the next viewport redraw;
            // only the size stepper forces a redraw.
            movingColorPicker.ValueChanged += (sender, e) => _MovingAgentColor = ConvertEtoColortoSystemColor(movingColorPicker.Value);

            // Socializing Agent Color
            var socializingAgentOnLBL = _EtoFormsUI.CreateEtoLabel("Socializing Agent Color");
            ColorPicker socializingColorPicker = _EtoFormsUI.CreateEtoColorPicker(_SocializingAgentColor);
            socializingColorPicker.ValueChanged += (sender, e) => _SocializingAgentColor = ConvertEtoColortoSystemColor(socializingColorPicker.Value);

            // At Destination Agent Color
            var destinationAgentOnLBL = _EtoFormsUI.CreateEtoLabel("At Program Agent Color");
            var destinationColorPicker = _EtoFormsUI.CreateEtoColorPicker(_DestinationAgentColor);
            destinationColorPicker.ValueChanged += (sender, e) => _DestinationAgentColor = ConvertEtoColortoSystemColor(destinationColorPicker.Value);

            // Agent Size
            var agentSizeLBL = _EtoFormsUI.CreateEtoLabel("Agent Size");
            var agentSizeStepper = _EtoFormsUI.CreateEtoNumericStepper(_AgentSize);
            // The stepper value is cast to float for point drawing, and all views are redrawn so
            // the new size shows at once.
            agentSizeStepper.ValueChanged += (sender, e) => { _AgentSize = (float)agentSizeStepper.Value; RhinoDoc.ActiveDoc.Views.Redraw(); };

            // Layout for Display Settings group
            var displaySpecificSettingsLayout = new TableLayout
            {
                Padding = new Padding(10),
                Spacing = new Size(10, 10),
                Rows =
        {
            new TableRow(new TableCell { ScaleWidth = true }, moveAgentOnLBL, movingColorPicker, new TableCell { ScaleWidth = true }),
            new TableRow(new TableCell { ScaleWidth = true }, socializingAgentOnLBL, socializingColorPicker, new TableCell { ScaleWidth = true }),
            new TableRow(new TableCell { ScaleWidth = true }, destinationAgentOnLBL, destinationColorPicker, new TableCell { ScaleWidth = true }),
            new TableRow(new TableCell { ScaleWidth = true }, agentSizeLBL, agentSizeStepper, new TableCell { ScaleWidth = true })
        }
            };

            // Main layout
            var mainLayout = new TableLayout
            {
                Padding = new Padding(10),
                Spacing = new Size(10, 10),
                Rows =
        {
            // Display Settings Group
            new TableRow(new TableCell { ScaleWidth = true }, _EtoFormsUI.CreateGroupBox("Display Settings",displaySpecificSettingsLayout), new TableCell { ScaleWidth = true }),
            // Spacer at the bottom
            new TableRow(new TableCell { ScaleWidth = true })
        }
            };

            // The main layout centres the settings group between stretchable cells, and an extra
            // empty row sits at the bottom.
            visibilityForm.Content = mainLayout;

            // Display the form
            if (!_EtoFormsUI._FormOpen)
            {
                // The form is shown only when no settings form is flagged as open; otherwise the
                // newly built form is never displayed.
                visibilityForm.Show();
                _EtoFormsUI._FormOpen = true;
            }
        }
    }
}
