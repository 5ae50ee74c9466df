/*
 * Splits a tree of HIVE elements into one output per field, creating and naming the outputs from
 * the first element's field list. Each solution reads the whole input tree, and DeconstructorClass
 * lists each element's name and value pairs. The field list is compared with the one the outputs
 * were last built for. A difference schedules a later output rebuild and outputs nothing this
 * time. A match converts each element's value for every output into branches prefixed with that
 * element's index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Collections;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

using HIVE.Templates;
using HIVE.CustomObjectClasses;
using HIVE.Utilities;
using Grasshopper.Kernel.Attributes;
using Eto;
using Rhino.UI;
using Grasshopper.Kernel.Data;
using System.Reflection;

namespace HIVE.Auxillary
{
    public class DynamicDeconstructor : HIVE_ComponentTemplate, IGH_VariableParameterComponent
    {
        private string _Units;

        private int _IncomingClassIndex;

        /// <summary>
        /// The saved list is what the outputs were last built for; the current list comes from the
        /// first element of the latest input.
        /// </summary>
        private List<Tuple<string, object>> _SavedFieldList = new List<Tuple<string, object>>();
        private List<Tuple<string, object>> _CurrentFieldList = new List<Tuple<string, object>>();

        public DynamicDeconstructor() : base("HIVE Deconstruct Element", "HIVE Deconstruct Element",
            "Deconstructs any type of H.I.V.E. element",
            "H.I.V.E.", "Utilities")
        {
            this.Message = GetVersion() + ": Deconstructor";
            _Units = GetUnits();
            _Logger._LoggingEnabled = false;
            _Logger._WriteLogs = false;
            _Logger._Component = this;
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Tree access hands the whole input to one solution instead of one call per item.
            _IncomingClassIndex = pManager.AddGenericParameter("HIVE Element", "HIVE Element", "A compiled H.I.V.E. element to be deconstructed. This deconstructor is used for any simulation. Please plug in any H.I.V.E. element and the outputs will be automatically generated", GH_ParamAccess.tree);
            pManager[_IncomingClassIndex].WireDisplay = GH_ParamWireDisplay.faint;
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_Goo> inputTree = new GH_Structure<IGH_Goo>();
            if (!DA.GetDataTree(_IncomingClassIndex, out inputTree))
                return;

            var treeList = DeconstructorClass.StructureToList(inputTree);

            var deconstruction = DeconstructorClass.GetProperties(treeList, out Type hiveType, out string error);

            if (error != "") { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error); return; }

            if (deconstruction.AllData().Count == 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Unable to detect H.I.V.E. element properties"); return; }

            // Outputs are named after the first element only; every other element is read by the
            // same positions.
            var currFieldList = deconstruction.Branch(0);

            _CurrentFieldList.Clear();
            _CurrentFieldList = DeconstructorClass.DeepCopy(currFieldList);

            _Logger.Log($"_CurrentFieldList: {_CurrentFieldList.Count}", "DEBUG");
            _Logger.Log($"_SavedFieldList: {_SavedFieldList.Count}", "DEBUG");


            // Decides whether the outputs must be rebuilt by comparing against the list they were
            // last built for.
            bool RECOMPUTE = DeconstructorClass.CheckForUpdates(_SavedFieldList, _CurrentFieldList);
            _Logger.Log($"Recompute: {RECOMPUTE}", "DEBUG");

            if (RECOMPUTE)
            {
                // Outputs cannot change during a solution, so the rebuild runs in a callback 100
                // ms later and this run sets no data.
                OnPingDocument().ScheduleSolution(100, d => { UpdateOutputs(false, _CurrentFieldList); });
            }
            else
            {
                _Logger.Log($"outputs match", "DEBUG");
                for (int j = 0; j < Params.Output.Count; j++)
                {
                    DataTree<object> tree = new DataTree<object>();

                    var idx = 0;
                    foreach (var branch in deconstruction.Branches)
                    {
                        // The j-th pair of every element goes to output j, which relies on each
                        // element listing its fields in the same order as the first.
                        var tup = branch[j];

                        var rawOut = DeconstructorClass.ConvertOutput(tup.Item2, _Logger, out string conversionError);

                        // A single conversion error stops the rest of the solution.
                        if (conversionError != null) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, conversionError); return; }
                        // An element with nothing to output is skipped but still advances idx, so
                        // every element keeps its own first path index.
                        if (rawOut == null || rawOut.AllData().Count == 0) { idx++; continue; }

                        for (int i = 0; i < rawOut.Branches.Count; i++)
                        {

                            // Example: element 2 with a converted branch at path {0;1} is written
                            // to {2;0;1}.
                            var newHeader = new List<int>();
                            newHeader.Add(idx);
                            newHeader.AddRange(rawOut.Paths[i].Indices);

                            var tempHeader = new GH_Path(newHeader.ToArray());
                            tree.AddRange(rawOut.Branch(i), tempHeader);
                        }

                        idx++;

                    }

                    DA.SetDataTree(j, tree);
                }
            }
        }

        /// <summary>
        /// Adds or removes generic outputs at the end until there is one per field, keeping the
        /// existing ones. It then records the list as saved and renames every output. An empty list
        /// returns with the outputs unchanged.
        /// </summary>
        private void UpdateOutputs(bool recompute, List<Tuple<string, object>> currFieldList)
        {

            int newCount = currFieldList.Count;
            if (newCount == 0) { return; }

            // Ensure the number of output parameters matches the expected count
            if (Params.Output.Count < newCount)
            {
                while (Params.Output.Count < newCount)
                {
                    var param = CreateParameter(GH_ParameterSide.Output, Params.Output.Count);
                    Params.RegisterOutputParam(param);
                }
            }
            else if (Params.Output.Count > newCount)
            {
                while (Params.Output.Count > newCount)
                {
                    Params.UnregisterOutputParameter(Params.Output[Params.Output.Count - 1]);
                }
            }

            _SavedFieldList = DeconstructorClass.DeepCopy(currFieldList);
            _Logger.Log($"CurrList: {currFieldList.Count}", "DEBUG");
            _Logger.Log($"_SavedFieldList: {_SavedFieldList.Count}", "DEBUG");

            Params.OnParametersChanged();
            VariableParameterMaintenance();
            this.ExpireSolution(recompute);
        }
        protected override Bitmap Icon => HIVE.Properties.Resources.Aux_DeconstructComponent_Icon;
        public override IEnumerable<string> Keywords
        {
            get
            {
                return new[]
                {
                    "hive", "HIVE", "Hive",
                };
            }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.primary;
            }
        }
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("2694B297-2634-45DC-9723-95694C65E849");
            }
        }

        #region IGH_VariableParameterComponent implementation
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            return side == GH_ParameterSide.Output;
        }
        /// <summary>
        /// Any output can be removed by the user, since none is registered as fixed.
        /// </summary>
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            return side == GH_ParameterSide.Output;
        }
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            return new Param_GenericObject();
        }
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }
        /// <summary>
        /// Gives each output its field's name, a description and tree access, so per-element
        /// branches survive. Nothing is changed while the output count differs from the current
        /// field list.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            // Validate output list
            if (Params.Output.Count != _CurrentFieldList.Count)
            {
                _Logger.Log("Component outputs not matched with input parameter list", "DEBUG");
                return;
            }

            for (int i = 0; i < Params.Output.Count; i++)
            {
                string name = _CurrentFieldList[i].Item1;

                Params.Output[i].Name = name ?? "";
                Params.Output[i].NickName = name ?? "";
                Params.Output[i].Description = "Deconstructed H.I.V.E. Parameter: " + name;
                Params.Output[i].MutableNickName = false;
                Params.Output[i].Access = GH_ParamAccess.tree;
            }
        }
        #endregion
    }
}
