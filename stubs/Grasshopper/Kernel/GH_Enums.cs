// Stand-in for Grasshopper (Grasshopper.Kernel): the kernel enumerations the plug-in and its hosts use.

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess
    {
        item,
        list,
        tree
    }

    public enum GH_ParameterSide
    {
        Input,
        Output
    }

    public enum GH_ParamWireDisplay
    {
        @default,
        faint,
        hidden
    }

    // Ordered by severity: a component's RuntimeMessageLevel is the highest level it holds a message for.
    public enum GH_RuntimeMessageLevel
    {
        Blank,
        Remark,
        Warning,
        Error
    }

    public enum GH_Exposure
    {
        primary,
        secondary,
        tertiary
    }

    public enum GH_LoadingInstruction
    {
        Proceed,
        Abort
    }
}
