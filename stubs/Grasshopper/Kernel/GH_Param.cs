// Stand-in for Grasshopper (Grasshopper.Kernel): a parameter of a component. It is wired output -> input,
// collects what its sources hold (or its persistent values when nothing is wired) and converts every item
// to its own type; an item it cannot convert becomes null with an Error on its component.

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public abstract class GH_Param : IGH_Param, IGH_PreviewObject
    {
        private readonly List<IGH_Param> _Sources = new List<IGH_Param>();
        private readonly List<IGH_Param> _Recipients = new List<IGH_Param>();
        private readonly GH_LinkedParamAttributes _Attributes;
        internal readonly List<IGH_Goo> _PersistentData = new List<IGH_Goo>();

        protected GH_Param(string typeName)
        {
            TypeName = typeName;
            _Attributes = new GH_LinkedParamAttributes(this);
        }

        // The name of the data type the parameter converts to, as in "Data conversion failed from Text to Number".
        internal string TypeName { get; }
        internal GH_Component Owner { get; set; }
        internal bool Hidden { get; set; }

        public string Name { get; set; } = "";
        public string NickName { get; set; } = "";
        public string Description { get; set; } = "";
        public bool Optional { get; set; }
        public GH_ParamAccess Access { get; set; }
        public GH_ParamWireDisplay WireDisplay { get; set; }
        public bool MutableNickName { get; set; } = true;
        public IList<IGH_Param> Sources => _Sources;
        public IList<IGH_Param> Recipients => _Recipients;
        public GH_Structure<IGH_Goo> VolatileData { get; } = new GH_Structure<IGH_Goo>();

        // A parameter has attributes (linked to its component's) once its component has them.
        public IGH_Attributes Attributes => Owner?.Attributes != null ? _Attributes : null;

        public bool IsPreviewCapable => VolatileData.AllData(true).Any(goo => goo.ScriptVariable() is Point3d || goo.ScriptVariable() is GeometryBase);

        public BoundingBox ClippingBox
        {
            get
            {
                BoundingBox box = BoundingBox.Empty;
                foreach (IGH_Goo goo in VolatileData.AllData(true))
                {
                    switch (goo.ScriptVariable())
                    {
                        case Point3d point:
                            box.Union(new BoundingBox(point, point));
                            break;
                        case GeometryBase geometry:
                            box.Union(geometry.GetBoundingBox(true));
                            break;
                    }
                }
                return box;
            }
        }

        public GH_Document OnPingDocument() => Owner?.OnPingDocument();

        public void ExpireSolution(bool recompute) => Owner?.ExpireSolution(recompute);

        public void AddSource(IGH_Param source)
        {
            if (source == null || _Sources.Contains(source))
            {
                return;
            }
            _Sources.Add(source);
            source.Recipients.Add(this);
            ExpireSolution(false);
        }

        // Each value (each item of an array or list) becomes one item at path {0}; the component expires.
        public void SetPersistentData(params object[] values)
        {
            _PersistentData.Clear();
            foreach (object value in values ?? new object[0])
            {
                if (value is IList items)
                {
                    _PersistentData.AddRange(items.Cast<object>().Select(GH_Convert.ToGoo));
                }
                else
                {
                    _PersistentData.Add(GH_Convert.ToGoo(value));
                }
            }
            ExpireSolution(false);
        }

        // The parameter's own type of goo for the item, or null when it cannot convert it.
        internal abstract IGH_Goo Convert(IGH_Goo goo);

        internal void AddVolatileData(GH_Path path, IGH_Goo goo)
        {
            IGH_Goo converted = goo == null ? null : Convert(goo);
            if (goo != null && converted == null)
            {
                Owner?.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {goo.TypeName} to {TypeName}");
            }
            VolatileData.Append(converted, path);
        }

        internal void CollectData()
        {
            VolatileData.Clear();
            if (_Sources.Count == 0)
            {
                foreach (IGH_Goo goo in _PersistentData)
                {
                    AddVolatileData(new GH_Path(0), goo);
                }
                return;
            }
            foreach (IGH_Param source in _Sources)
            {
                foreach (GH_Path path in source.VolatileData.Paths)
                {
                    VolatileData.EnsurePath(path);
                    foreach (IGH_Goo goo in source.VolatileData.get_Branch(path))
                    {
                        AddVolatileData(path, goo);
                    }
                }
            }
        }

        // Removes every wire to and from the parameter; the components downstream expire.
        internal void Isolate()
        {
            foreach (IGH_Param source in _Sources)
            {
                source.Recipients.Remove(this);
            }
            foreach (IGH_Param recipient in _Recipients.ToList())
            {
                recipient.Sources.Remove(this);
                recipient.ExpireSolution(false);
            }
            _Sources.Clear();
            _Recipients.Clear();
        }
    }
}
