// Stand-in for Grasshopper (Grasshopper.Kernel.Data): the goo tree a parameter holds, branches of goo sorted by path.

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    /// <summary>
    /// A tree whose contents can be read without knowing its item type (DataTree&lt;T&gt; handed to SetDataTree).
    /// </summary>
    public interface IGH_DataTree
    {
        IList<GH_Path> Paths { get; }
        IList get_Branch(GH_Path path);
    }

    public class GH_Structure<T> where T : IGH_Goo
    {
        private readonly SortedList<GH_Path, List<T>> _Data = new SortedList<GH_Path, List<T>>();

        public IList<GH_Path> Paths => _Data.Keys;

        public IList<List<T>> Branches => _Data.Values;

        // Written as a method because the plug-in calls the (VB-style) indexed property Branch as get_Branch(path).
        public List<T> get_Branch(GH_Path path) => _Data.TryGetValue(path, out List<T> branch) ? branch : null;

        public IEnumerable<T> AllData(bool skipNulls) => _Data.Values.SelectMany(branch => branch).Where(item => !skipNulls || item != null);

        internal int DataCount => _Data.Values.Sum(branch => branch.Count);

        internal List<T> EnsurePath(GH_Path path)
        {
            if (!_Data.TryGetValue(path, out List<T> branch))
            {
                branch = new List<T>();
                _Data.Add(new GH_Path(path), branch);
            }
            return branch;
        }

        internal void Append(T data, GH_Path path) => EnsurePath(path).Add(data);

        internal void Clear() => _Data.Clear();
    }
}
