// Stand-in for Grasshopper (Grasshopper.Kernel): the interfaces through which the plug-in and a host reach
// document objects, parameters, attributes, previews and the data of a solving component.

using System.Collections;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public interface IGH_DocumentObject
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        IGH_Attributes Attributes { get; }
        GH_Document OnPingDocument();
        void ExpireSolution(bool recompute);
    }

    public interface IGH_Component : IGH_DocumentObject
    {
    }

    public interface IGH_Param : IGH_DocumentObject
    {
        bool Optional { get; set; }
        GH_ParamAccess Access { get; set; }
        GH_ParamWireDisplay WireDisplay { get; set; }
        bool MutableNickName { get; set; }
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }

        // What the parameter holds after the last solution (an input: what it collected; an output: what was set).
        GH_Structure<IGH_Goo> VolatileData { get; }

        // Wires the source (an output) into this parameter: both ends know the wire.
        void AddSource(IGH_Param source);

        // The values the parameter uses when nothing is wired into it.
        void SetPersistentData(params object[] values);
    }

    public interface IGH_Attributes
    {
        IGH_Attributes GetTopLevel { get; }
        IGH_DocumentObject DocObject { get; }
    }

    public interface IGH_PreviewObject
    {
        bool IsPreviewCapable { get; }
        BoundingBox ClippingBox { get; }
    }

    public interface IGH_PreviewArgs
    {
        DisplayPipeline Display { get; }
    }

    /// <summary>
    /// The preview arguments a host hands to DrawViewportWires/DrawViewportMeshes: the pipeline to draw into.
    /// </summary>
    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        public GH_PreviewArgs(DisplayPipeline display)
        {
            Display = display;
        }

        public DisplayPipeline Display { get; }
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_DataTree tree);
    }

    public interface IGH_VariableParameterComponent
    {
        bool CanInsertParameter(GH_ParameterSide side, int index);
        bool CanRemoveParameter(GH_ParameterSide side, int index);
        IGH_Param CreateParameter(GH_ParameterSide side, int index);
        bool DestroyParameter(GH_ParameterSide side, int index);
        void VariableParameterMaintenance();
    }
}
