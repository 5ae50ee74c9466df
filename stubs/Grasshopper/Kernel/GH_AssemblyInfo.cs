// Stand-in for Grasshopper (Grasshopper.Kernel): what a plug-in assembly declares to Grasshopper when it loads.
// A host loads a plug-in by asking each GH_AssemblyPriority for its loading instruction before using its components.

using System;
using System.Drawing;

namespace Grasshopper.Kernel
{
    public abstract class GH_AssemblyInfo
    {
        public abstract string Name { get; }
        public abstract Bitmap Icon { get; }
        public abstract string Description { get; }
        public abstract Guid Id { get; }
        public abstract string AuthorName { get; }
        public abstract string AuthorContact { get; }
        public abstract string AssemblyVersion { get; }
    }

    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }
}
