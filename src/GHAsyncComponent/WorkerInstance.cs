using Grasshopper.Kernel;

namespace HIVE.GHAsyncComponent
{
    /// <summary>
    /// The Grasshopper component instance a <see cref="Worker{T}"/> works for.
    /// </summary>
    /// <typeparam name="T">The type corresponding to the Grasshopper component instance.</typeparam>
    internal class WorkerInstance<T> where T : GH_Component
    {
    }
}
