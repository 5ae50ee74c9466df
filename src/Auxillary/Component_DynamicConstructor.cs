/*
 * Builds a defaults object for whatever component its single output feeds, and exposes one
 * optional input per field of that object so users can override individual values. Each solution
 * identifies the recipient input name and the attached component's class. It asks ConstructorClass
 * for the matching field list and a fresh instance, and compares the connection with the one last
 * seen. A changed connection schedules a later solution that rebuilds the inputs, since
 * Grasshopper parameters cannot be changed mid-solve. An unchanged one casts each supplied input
 * onto its field by reflection and outputs the instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Rhino;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.GUI;

using GH_IO.Serialization;

using HIVE.Templates;
using HIVE.CustomObjectClasses;
using HIVE.Utilities;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Reflection;

namespace HIVE.Auxillary
{
    public class DynamicConstructor : HIVE_ComponentTemplate, IGH_VariableParameterComponent
    {

        /// <summary>
        /// Index of the only registered output, set in RegisterOutputParams; every input is added
        /// later at run time by UpdateInputs.
        /// </summary>
        private int _OutgoingDataIndex;

        /// <summary>
        /// Starts at -1 so the first solution always differs from any real recipient count and
        /// triggers an input rebuild.
        /// </summary>
        private int _LastRecipientCount = -1;
        /// <summary>
        /// Recipient input name and attached component class name from the last connection,
        /// compared by CheckRecompute and persisted in Write.
        /// </summary>
        private string _LastRecipientName = "";
        private string _LastComponentName = "";

        /// <summary>
        /// Unit string from GetUnits, passed to ConstructorClass.GetProperties and written to the
        /// saved file.
        /// </summary>
        private string _Units;

        /// <summary>
        /// Type and instance most recently built; Read can restore them from JSON, but every
        /// solution that reaches GetProperties replaces both.
        /// </summary>
        private Type _SavedClassType = null;
        private object _SavedClassInstance = null;

        /// <summary>
        /// The saved list is written to file and set when inputs are rebuilt; the current list is
        /// refreshed each solution and drives input naming and casting by index.
        /// </summary>
        private List<Tuple<string, Type>> _SavedFieldList = new List<Tuple<string, Type>>();
        private List<Tuple<string, Type>> _CurrentFieldList = new List<Tuple<string, Type>>();

        /// <summary>
        /// Recipients matching these are skipped when identifying the connection: an input named
        /// _IgnoreOutputName, or a component whose class name equals _IgnoreComponentName.
        /// </summary>
        private string _IgnoreOutputName = "HIVE Element";
        private string _IgnoreComponentName = "DynamicDeconstructor";

        public DynamicConstructor() : base("H.I.V.E. Defaults Override", "H.I.V.E. Defaults Overrid",
            "Overrides Defaults for any H.I.V.E. component",
            "H.I.V.E.", "Utilities")
        {
            this.Message = GetVersion() + ": Defaults Constructor";
            _Units = GetUnits();
            _Logger._LoggingEnabled = false;
            _Logger._WriteLogs = false;
            _Logger._Component = this;
        }
        public override void CreateAttributes()
        {
            // Replaces the default attributes with a single button labelled Update Type that calls
            // Recompute.
            m_attributes = new Button_GUIAttributes_Recompute(this, new List<string>() { "Update Type" }, new List<Action>() { Recompute });
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            _OutgoingDataIndex = pManager.AddGenericParameter("HIVE Defaults", "HIVE Defaults", "A compiled H.I.V.E. default class. This is used for any simulation. Please attach this output to a defaults input to get started.", GH_ParamAccess.item);
            pManager[_OutgoingDataIndex].WireDisplay = GH_ParamWireDisplay.faint;
        }

        public override bool Write(GH_IWriter writer)
        {
            // Every key written here must match the key read back in Read.
            writer.SetInt32("_LastRecipientCount", _LastRecipientCount);
            writer.SetString("_LastRecipientName", _LastRecipientName);
            writer.SetString("_LastComponentName", _LastComponentName);
            writer.SetString("Units", _Units);

            writer.SetInt32("FieldCount", _SavedFieldList.Count);
            for (int i = 0; i < _SavedFieldList.Count; i++)
            {
                writer.SetString($"Field_{i}_Name", _SavedFieldList[i].Item1);
                // Types are stored by assembly-qualified name so Type.GetType can resolve them on
                // load; Read drops any field whose type no longer resolves.
                writer.SetString($"Field_{i}_Type", _SavedFieldList[i].Item2.AssemblyQualifiedName);
            }

            if (_SavedClassInstance != null)
            {
                // The instance is written as JSON next to its type name, and only when one exists,
                // so Read checks both keys before restoring.
                string jsonData = JsonConvert.SerializeObject(_SavedClassInstance);

                string className = _SavedClassInstance.GetType().AssemblyQualifiedName;
                writer.SetString("SavedClassJson", jsonData);
                writer.SetString("SavedClassType", className);
            }

            return base.Write(writer);
        }
        public override bool Read(GH_IReader reader)
        {
            _LastRecipientCount = reader.GetInt32("_LastRecipientCount");
            _LastRecipientName = reader.GetString("_LastRecipientName");
            _LastComponentName = reader.GetString("_LastComponentName");
            _Units = reader.GetString("Units");

            _SavedFieldList.Clear();
            int count = reader.GetInt32("FieldCount");
            for (int i = 0; i < count; i++)
            {
                string name = reader.GetString($"Field_{i}_Name");
                string typeName = reader.GetString($"Field_{i}_Type");
                Type type = Type.GetType(typeName);
                if (type != null)
                    _SavedFieldList.Add(new Tuple<string, Type>(name, type));
            }

            bool classExists = reader.ItemExists("SavedClassJson");
            bool typeExists = reader.ItemExists("SavedClassType");
            if (classExists && typeExists)
            {
                string jsonData = reader.GetString("SavedClassJson");
                string typeName = reader.GetString("SavedClassType");

                try
                {
                    Type classType = Type.GetType(typeName);
                    // Only types from this component's own assembly are deserialized; any other
                    // type name leaves the saved instance as it was.
                    if (classType != null && classType.Assembly == typeof(DynamicConstructor).Assembly)
                    {
                        _SavedClassInstance = JsonConvert.DeserializeObject(jsonData, classType);
                        _SavedClassType = classType;
                    }
                }
                catch (Exception ex)
                {
                    // A failed deserialisation is reported on the component, and base.Read still
                    // runs afterwards.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Failed to restore saved class: {ex.Message}");
                }
            }

            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            // Nothing is built without a connection; the helpers below repeat this check, but this
            // returns first.
            if (Params.Output[_OutgoingDataIndex].Recipients.Count < 1) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please connect the output of this component to the input of another component's defaults to override them"); return; }

            // Either helper returns null after posting its own warning or error, which ends the
            // solution here.
            string outputName = FindOutputSourceName(_IgnoreOutputName);
            if (outputName == null) return;
            string componentName = GetAttachedComponentName(_IgnoreComponentName);
            if (componentName == null) return;

            AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, $"Connected to: {componentName} - {outputName}");
            // CheckRecompute stores the current connection as it compares, so a second solution
            // with the same connection gets false.
            bool RECOMPUTE = CheckRecompute(outputName, componentName);

            _Logger.Log($"Recompute: {RECOMPUTE}", "DEBUG");

            // Fetches the field list plus a fresh instance and its type for this recipient name
            // and component class. The instance is stored before the error check, so even a failed
            // lookup replaces the previous one.
            List<Tuple<string, Type>> currFieldList = ConstructorClass.GetProperties(outputName, componentName, _Units, out Type hiveType, out object classInstance, out string error);
            _SavedClassInstance = classInstance;
            _SavedClassType = hiveType;

            if (error != "") { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error); return; }

            if (currFieldList == null) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not identify a valid HIVE defaults element. Please connect the output of this component to the input of a component's defaults to override them"); return; }
            _CurrentFieldList.Clear();
            // Field i of this copy is paired with input i in the loop below and in
            // VariableParameterMaintenance.
            _CurrentFieldList = ConstructorClass.DeepCopy(currFieldList);
            if (RECOMPUTE)
            {
                // Inputs are rebuilt in a callback 100 ms later, outside this solution, and no
                // data is output now. The solution that follows finds the connection unchanged and
                // reaches the override loop.
                OnPingDocument().ScheduleSolution(100, d => { UpdateInputs(currFieldList); });
                return;
            }
            

        _Logger.Log("Inputs match, proceeding to defaults override", "DEBUG");

            // Input i is taken to carry field i of _CurrentFieldList, the order in which
            // UpdateInputs created and named them.
            for (int i = 0; i < Params.Input.Count; i++)
            {
                object inputData = null;
                DA.GetData(i, ref inputData);

                string fieldName = _CurrentFieldList[i].Item1;
                Type expectedType = _CurrentFieldList[i].Item2;

                // Looked up as a public field; a name that is not a public field gives null, and
                // the ?. calls below then skip it.
                FieldInfo targetField = _SavedClassInstance.GetType().GetField(fieldName);

                if (inputData != null)
                {
                    // The cast result must have exactly the field's type. A null result or a
                    // derived type falls to the warning branch, and the field keeps its default.
                    object castValue = ConstructorClass.TryCastObject(inputData, _CurrentFieldList[i].Item2, _Logger);
                    if (castValue != null && castValue.GetType() == _CurrentFieldList[i].Item2)
                    {
                        try
                        {
                            targetField?.SetValue(_SavedClassInstance, castValue);
                            // The input's tooltip shows the applied value, e.g. a double field
                            // named Height given 3.5 reads Height (Double) = 3.5.
                            Params.Input[i].Description = $"{fieldName} ({castValue.GetType().Name}) = {castValue}";
                            _Logger.Log($"{fieldName} set to: {castValue.ToString()}", "DEBUG");
                        }
                        catch (Exception ex)
                        {
                            _Logger.Log($"Error setting field: {ex.Message}", "DEBUG");
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Could not set the value of the field: {_CurrentFieldList[i].Item1}. Default Values will be used instead");
                        }
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Could not convert {inputData.GetType()} to {_CurrentFieldList[i].Item2}. Default values will be used instead.");
                    }

                }
                else
                {
                    // An unconnected or empty input leaves the instance's own default in place and
                    // only displays it.
                    object value = targetField?.GetValue(_SavedClassInstance);
                    Params.Input[i].Description = $"{fieldName} ({expectedType.Name}) = {value}";
                    _Logger.Log($"{fieldName} uses default: {value}", "DEBUG");
                }
            }


            foreach (var prop in _SavedClassInstance.GetType().GetFields())
            {
                _Logger.Log($"New Class Fields: {prop.Name} = {prop.GetValue(_SavedClassInstance).ToString()}", "DEBUG");
            }

            // The instance, now carrying any overrides applied above, goes to the single output.
            DA.SetData(_OutgoingDataIndex, _SavedClassInstance);
            return;
        }

        /// <summary>
        /// Returns true when the recipient count, recipient input name or component class differs
        /// from the stored values, and stores the new ones. For example, adding a second wire to an
        /// input of the same name still moves the count from 1 to 2 and forces a rebuild.
        /// </summary>
        private bool CheckRecompute(string outputName, string componentName)
        {
            bool RECOMPUTE = false;

            if (Params.Output[_OutgoingDataIndex].Recipients.Count != _LastRecipientCount || outputName != _LastRecipientName || componentName != _LastComponentName)
            {
                _Logger.Log("New output connected, recompute required", "DEBUG");
                _LastRecipientCount = Params.Output[_OutgoingDataIndex].Recipients.Count;
                _LastRecipientName = outputName;
                _LastComponentName = componentName;
                RECOMPUTE = true;
            }

            else
            {
                _Logger.Log("No new output connected, no recompute required", "DEBUG");
            }

            return RECOMPUTE;
        }

        /// <summary>
        /// Returns the one name shared by all recipient inputs other than ignoreName. With
        /// recipients Defaults, HIVE Element, Defaults it returns Defaults; with Defaults and
        /// Settings it posts an error at Settings and returns null. If every recipient carries
        /// ignoreName, it returns an empty string.
        /// </summary>
        private string FindOutputSourceName(string ignoreName)
        {
            string nameToConnect = "";
            _Logger.Log($"Recipients count: {Params.Output[_OutgoingDataIndex].Recipients.Count}", "DEBUG");
            if (Params.Output[_OutgoingDataIndex].Recipients.Count == 0)
            {
                _Logger.Log("found 0 Recipients", "DEBUG");

                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please connect the output of this component to the input of a component's defaults to override them");
                return null;
            }

            _Logger.Log("found recipients", "DEBUG");
            for (int i = 0; i < Params.Output[_OutgoingDataIndex].Recipients.Count; i++)
            {
                string recipientName = Params.Output[_OutgoingDataIndex].Recipients[i].Name;
                _Logger.Log($"Recipient Name: {recipientName}", "DEBUG");
                if (nameToConnect == "" && recipientName != ignoreName)
                {
                    nameToConnect = recipientName;
                    continue;
                }
                else if (nameToConnect != recipientName && recipientName != ignoreName)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The output of this component is connected to two or more unique inputs. Please ensure that all connections carry the same name. Otherwise, the output data of this component may be incorrect.");
                    return null;
                }
            }
            return nameToConnect;
        }

        /// <summary>
        /// Applies the same rule as FindOutputSourceName to the runtime class name of each
        /// recipient's owner. Any recipient not owned by a component ends the search with an error
        /// and null.
        /// </summary>
        private string GetAttachedComponentName(string ignoreName)
        {
            string componentName = "";
            if (Params.Output[_OutgoingDataIndex].Recipients.Count == 0)
            {
                _Logger.Log("found 0 Recipients", "DEBUG");
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please connect the output of this component to the input of a component's defaults to override them");
                return null;
            }

            for (int i = 0; i < Params.Output[_OutgoingDataIndex].Recipients.Count; i++)
            {

                // GetTopLevel climbs from the parameter's attributes to the object that owns it,
                // so a component input yields that component.
                if (Params.Output[_OutgoingDataIndex].Recipients[i].Attributes?.GetTopLevel.DocObject is IGH_Component foundComponent)
                {
                    string connectedClassName = foundComponent.GetType().Name;
                    _Logger.Log($"Connected Component Class Name: {connectedClassName}", "DEBUG");

                    if (componentName == "" && connectedClassName != ignoreName)
                    {
                        componentName = connectedClassName;
                        continue;
                    }
                    else if (componentName != connectedClassName && connectedClassName != ignoreName)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The output of this component is connected to two or more components which are not the same type. Please ensure that all connected components are from the same simulation. Otherwise, the output data of this component may be incorrect.");
                        return null;
                    }
                }

                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The output of this component is not connected to a proper component. Please ensure that the outputs of this component are connected correctly. Otherwise, the output data of this component may be incorrect.");
                    return null;
                }
            }

            return componentName;
        }

        /// <summary>
        /// Replaces the inputs with newCount fresh generic inputs, records the field list as saved,
        /// then names them through VariableParameterMaintenance. An empty list returns before
        /// anything is removed, so the old inputs stay.
        /// </summary>
        private void UpdateInputs(List<Tuple<string, Type>> currFieldList)
        {

            int newCount = currFieldList.Count;
            if (newCount == 0) { return; }
            // All inputs are dropped first so none keeps a name, access or setting from the
            // previous field list.
            DestroyAllInputs();

            // Ensure the number of input parameters matches the expected count
            if (Params.Input.Count < newCount)
            {
                while (Params.Input.Count < newCount)
                {
                    var param = CreateParameter(GH_ParameterSide.Input, Params.Input.Count);
                    Params.RegisterInputParam(param);
                }
            }
            else if (Params.Input.Count > newCount)
            {
                while (Params.Input.Count > newCount)
                {
                    Params.UnregisterInputParameter(Params.Input[Params.Input.Count - 1]);
                }
            }

            _SavedFieldList = ConstructorClass.DeepCopy(currFieldList);
            _Logger.Log($"CurrList: {currFieldList.Count}", "DEBUG");
            _Logger.Log($"_SavedFieldList: {_SavedFieldList.Count}", "DEBUG");

            // OnParametersChanged announces the new layout. ExpireSolution(false) marks the
            // component expired without starting a solution itself, leaving the scheduled solution
            // to compute it.
            Params.OnParametersChanged();
            VariableParameterMaintenance();
            this.ExpireSolution(false);
            return;
        }

        private void DestroyAllInputs()
        {
            for (int i = Params.Input.Count - 1; i >= 0; i--)
            {
                Params.UnregisterInputParameter(Params.Input[i]);
            }
        }

        /// <summary>
        /// Handler for the Update Type button: schedules a solution 100 ms later that expires the
        /// component. Because the stored count is then -1, CheckRecompute reports a change and the
        /// inputs are rebuilt.
        /// </summary>
        private void Recompute()
        {
            _LastRecipientCount = -1; // forget the last connection, so that the next solution rebuilds the inputs
            GH_Document gh_doc = OnPingDocument();
            if (gh_doc != null)
            {
                gh_doc.ScheduleSolution(100, d =>
                {
                    ExpireSolution(false);
                });
            }

        }

        protected override Bitmap Icon => HIVE.Properties.Resources.Aux_OverrideComponent_Icon;
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("5F45C705-9528-481C-BB74-E685DA758452");
            }
        }

        #region IGH_VariableParameterComponent implementation
        /// <summary>
        /// Users may only add or remove outputs, and never the defaults output itself; inputs
        /// change only through UpdateInputs and DestroyAllInputs.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            return side == GH_ParameterSide.Output;
        }
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            return side == GH_ParameterSide.Output && index != _OutgoingDataIndex;
        }
        /// <summary>
        /// Every parameter is a generic object parameter, so any input data reaches TryCastObject
        /// unconverted.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            return new Param_GenericObject();
        }
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }
        /// <summary>
        /// Names each input after its field and makes it optional with item access, so unconnected
        /// inputs are allowed and fall back to defaults. Nothing is changed while the input count
        /// differs from the current field list.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            // Validate input list
            if (Params.Input.Count != _CurrentFieldList.Count)
            {
                _Logger.Log("Component inputs not matched with parameter list", "DEBUG");
                return;
            }

            for (int i = 0; i < Params.Input.Count; i++)
            {
                string name = _CurrentFieldList[i].Item1;


                Params.Input[i].Name = name ?? "";
                Params.Input[i].NickName = name ?? "";
                Params.Input[i].MutableNickName = false;
                Params.Input[i].Access = GH_ParamAccess.item;
                Params.Input[i].Optional = true;
            }
        }
        #endregion
    }
}
