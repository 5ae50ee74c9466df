// Stand-in for Grasshopper (Grasshopper.Kernel): the base of every component. Placed in a GH_Document it
// registers its parameters and creates its attributes; solving it collects its inputs, runs SolveInstance once
// per item iteration and gathers what every iteration sets on its outputs.
// Simplification: previews draw into the display pipeline the host hands over (points and curves as wires,
// meshes through the pipeline's only mesh call); nothing is shown on a screen.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public abstract class GH_Component : IGH_Component, IGH_PreviewObject
    {
        private static readonly Color _PreviewColour = Color.FromArgb(150, 0, 0);

        private readonly Dictionary<GH_RuntimeMessageLevel, List<string>> _Messages = new Dictionary<GH_RuntimeMessageLevel, List<string>>();
        private bool _ParamsRegistered;
        internal GH_Document _Document;
        internal bool _Expired = true;

        protected IGH_Attributes m_attributes;

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
            Params = new GH_ComponentParamServer(this);
        }

        #region Identity

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }

        // The text shown under the component.
        public string Message { get; set; }

        public abstract Guid ComponentGuid { get; }
        protected virtual Bitmap Icon => null;
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        public virtual IEnumerable<string> Keywords => null;

        public GH_ComponentParamServer Params { get; }

        public IGH_Attributes Attributes => m_attributes;

        public virtual void CreateAttributes()
        {
            m_attributes = new GH_ComponentAttributes(this);
        }

        public GH_Document OnPingDocument() => _Document;

        // Raised when the component asks the canvas to redraw it (the flag: redraw at once).
        public event Action<GH_Component, bool> DisplayExpired;

        public void OnDisplayExpired(bool redraw) => DisplayExpired?.Invoke(this, redraw);

        // A hook for the component's own menu items; Grasshopper's base adds none.
        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
        }

        #endregion

        #region Parameters

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);

        // Called by GH_Document.AddObject: registers the parameters once and creates the attributes.
        internal void PlaceInDocument(GH_Document document)
        {
            _Document = document;
            if (!_ParamsRegistered)
            {
                _ParamsRegistered = true;
                RegisterInputParams(new GH_InputParamManager(this));
                RegisterOutputParams(new GH_OutputParamManager(this));
            }
            if (m_attributes == null)
            {
                CreateAttributes();
            }
            (m_attributes as GH_ComponentAttributes)?.PerformLayout();
        }

        private int Register(GH_Param param, bool input, string name, string nickname, string description, GH_ParamAccess access, object defaultValue = null)
        {
            param.Name = name;
            param.NickName = nickname;
            param.Description = description;
            param.Access = access;
            if (defaultValue != null)
            {
                param._PersistentData.Add(GH_Convert.ToGoo(defaultValue));
            }
            if (input)
            {
                Params.RegisterInputParam(param);
                return Params.Input.Count - 1;
            }
            Params.RegisterOutputParam(param);
            return Params.Output.Count - 1;
        }

        public class GH_InputParamManager : IEnumerable<IGH_Param>
        {
            private readonly GH_Component _Owner;

            internal GH_InputParamManager(GH_Component owner)
            {
                _Owner = owner;
            }

            public int ParamCount => _Owner.Params.Input.Count;

            public IGH_Param this[int index] => _Owner.Params.Input[index];

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool defaultValue)
                => _Owner.Register(new Param_Boolean(), true, name, nickname, description, access, defaultValue);

            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access)
                => _Owner.Register(new Param_Curve(), true, name, nickname, description, access);

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access)
                => _Owner.Register(new Param_GenericObject(), true, name, nickname, description, access);

            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access)
                => _Owner.Register(new Param_Geometry(), true, name, nickname, description, access);

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int defaultValue)
                => _Owner.Register(new Param_Integer(), true, name, nickname, description, access, defaultValue);

            public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access, Interval defaultValue)
                => _Owner.Register(new Param_Interval(), true, name, nickname, description, access, defaultValue);

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double defaultValue)
                => _Owner.Register(new Param_Number(), true, name, nickname, description, access, defaultValue);

            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access)
                => _Owner.Register(new Param_Point(), true, name, nickname, description, access);

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string defaultValue)
                => _Owner.Register(new Param_String(), true, name, nickname, description, access, defaultValue);

            public IEnumerator<IGH_Param> GetEnumerator() => _Owner.Params.Input.GetEnumerator();

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }

        public class GH_OutputParamManager
        {
            private readonly GH_Component _Owner;

            internal GH_OutputParamManager(GH_Component owner)
            {
                _Owner = owner;
            }

            public IGH_Param this[int index] => _Owner.Params.Output[index];

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access)
                => _Owner.Register(new Param_GenericObject(), false, name, nickname, description, access);

            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access)
                => _Owner.Register(new Param_Mesh(), false, name, nickname, description, access);

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access)
                => _Owner.Register(new Param_String(), false, name, nickname, description, access);

            // A hidden output is left out of the component's preview.
            public void HideParameter(int index) => ((GH_Param)_Owner.Params.Output[index]).Hidden = true;
        }

        #endregion

        #region Solving

        protected abstract void SolveInstance(IGH_DataAccess DA);

        // Hooks around the iterations of one solution; Grasshopper's base does nothing in them.
        protected virtual void BeforeSolveInstance()
        {
        }

        protected virtual void AfterSolveInstance()
        {
        }

        // Clears the messages and outputs, collects the inputs and (when every required input has data) solves.
        public virtual void ComputeData()
        {
            ClearData();
            bool collected = true;
            foreach (IGH_Param input in Params.Input)
            {
                GH_Param param = (GH_Param)input;
                param.CollectData();
                if (!param.Optional && param.VolatileData.DataCount == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {param.Name} failed to collect data");
                    collected = false;
                }
            }
            _Expired = false;
            if (!collected)
            {
                return;
            }
            BeforeSolveInstance();
            SolveIterations();
            AfterSolveInstance();
        }

        // Branch by branch (the input with most branches leads), SolveInstance runs once per item of the longest
        // item-access input; a shorter input repeats its last item, list inputs give the branch, tree inputs all.
        private void SolveIterations()
        {
            List<IGH_Param> inputs = Params.Input;
            IGH_Param master = null;
            foreach (IGH_Param input in inputs)
            {
                if (input.Access != GH_ParamAccess.tree && (master == null || input.VolatileData.Paths.Count > master.VolatileData.Paths.Count))
                {
                    master = input;
                }
            }
            int branchCount = Math.Max(1, master?.VolatileData.Paths.Count ?? 0);
            for (int b = 0; b < branchCount; b++)
            {
                IList<IGH_Goo>[] branches = new IList<IGH_Goo>[inputs.Count];
                int itemCount = 1;
                for (int k = 0; k < inputs.Count; k++)
                {
                    GH_Structure<IGH_Goo> data = inputs[k].VolatileData;
                    branches[k] = data.Paths.Count == 0 ? new List<IGH_Goo>() : data.Branches[Math.Min(b, data.Paths.Count - 1)];
                    if (inputs[k].Access == GH_ParamAccess.item)
                    {
                        itemCount = Math.Max(itemCount, branches[k].Count);
                    }
                }
                GH_Path path = master != null && master.VolatileData.Paths.Count > 0 ? master.VolatileData.Paths[b] : new GH_Path(0);
                for (int i = 0; i < itemCount; i++)
                {
                    try
                    {
                        SolveInstance(new GH_DataAccess(this, branches, i, path));
                    }
                    catch (Exception exception)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + exception.Message);
                        return;
                    }
                }
            }
        }

        // Expires this component and everything downstream; with recompute its document solves again.
        public void ExpireSolution(bool recompute)
        {
            ExpireDownStream();
            if (recompute)
            {
                _Document?.NewSolution(false);
            }
        }

        internal void ExpireDownStream()
        {
            if (_Expired)
            {
                return;
            }
            _Expired = true;
            ClearData();
            foreach (IGH_Param output in Params.Output)
            {
                foreach (IGH_Param recipient in output.Recipients)
                {
                    ((GH_Param)recipient).Owner?.ExpireDownStream();
                }
            }
        }

        private void ClearData()
        {
            _Messages.Clear();
            foreach (IGH_Param param in Params)
            {
                param.VolatileData.Clear();
            }
        }

        #endregion

        #region Runtime messages

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            if (!_Messages.TryGetValue(level, out List<string> messages))
            {
                _Messages[level] = messages = new List<string>();
            }
            if (!messages.Contains(text))
            {
                messages.Add(text);
            }
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
            => _Messages.TryGetValue(level, out List<string> messages) ? new List<string>(messages) : new List<string>();

        // The most severe level the component holds a message for (Blank when it holds none).
        public GH_RuntimeMessageLevel RuntimeMessageLevel
            => _Messages.Where(pair => pair.Value.Count > 0).Select(pair => pair.Key).DefaultIfEmpty(GH_RuntimeMessageLevel.Blank).Max();

        #endregion

        #region Preview

        public virtual bool IsPreviewCapable => PreviewParams().Any(param => param.IsPreviewCapable);

        public virtual BoundingBox ClippingBox
        {
            get
            {
                BoundingBox box = BoundingBox.Empty;
                foreach (GH_Param param in PreviewParams())
                {
                    box.Union(param.ClippingBox);
                }
                return box;
            }
        }

        public virtual void DrawViewportWires(IGH_PreviewArgs args)
        {
            // Only points and curves are drawn, in one fixed colour whether or not the component
            // is selected, where Grasshopper switches to its selected preview colour for a
            // selected component.
            foreach (IGH_Goo goo in PreviewParams().SelectMany(param => param.VolatileData.AllData(true)))
            {
                switch (goo.ScriptVariable())
                {
                    case Point3d point:
                        args.Display.DrawPoint(point, PointStyle.RoundSimple, 3, _PreviewColour);
                        break;
                    case Curve curve:
                        args.Display.DrawCurve(curve, _PreviewColour, 1);
                        break;
                }
            }
        }

        public virtual void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            foreach (IGH_Goo goo in PreviewParams().SelectMany(param => param.VolatileData.AllData(true)))
            {
                if (goo.ScriptVariable() is Mesh mesh)
                {
                    // Meshes are drawn with their false colours, where Grasshopper shades them
                    // with its preview material.
                    args.Display.DrawMeshFalseColors(mesh);
                }
            }
        }

        private IEnumerable<GH_Param> PreviewParams() => Params.Output.Cast<GH_Param>().Where(param => !param.Hidden);

        #endregion

        #region Serialization

        // The base keeps the component's nickname; subclasses add their own items.
        public virtual bool Write(GH_IWriter writer)
        {
            // Only the nickname is written, where Grasshopper's base also writes the object's
            // identity, such as its name and instance ID, and its parameters.
            writer.SetString("NickName", NickName);
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            // Only the nickname is read back, so everything else stays as the constructor and
            // parameter registration set it.
            if (reader.ItemExists("NickName"))
            {
                NickName = reader.GetString("NickName");
            }
            return true;
        }

        #endregion
    }
}
