// Stand-in for Grasshopper (namespace Grasshopper): the typed data tree scripts and plug-ins build,
// lists of items under paths kept in Grasshopper's path order.

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;

namespace Grasshopper
{
    public class DataTree<T> : IGH_DataTree
    {
        private readonly SortedList<GH_Path, List<T>> _Data = new SortedList<GH_Path, List<T>>();

        public DataTree() { }

        // A copy with its own paths and branch lists holding the same items.
        public DataTree(DataTree<T> other)
        {
            foreach (KeyValuePair<GH_Path, List<T>> branch in other._Data)
            {
                _Data.Add(new GH_Path(branch.Key), new List<T>(branch.Value));
            }
        }

        public int BranchCount => _Data.Count;

        public IList<GH_Path> Paths => _Data.Keys;

        public IList<List<T>> Branches => _Data.Values;

        public void Add(T data, GH_Path path) => EnsurePath(path).Add(data);

        public void AddRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        public List<T> Branch(int index) => _Data.Values[index];

        public List<T> Branch(GH_Path path) => _Data.TryGetValue(path, out List<T> branch) ? branch : null;

        public List<T> AllData() => _Data.Values.SelectMany(branch => branch).ToList();

        IList IGH_DataTree.get_Branch(GH_Path path) => Branch(path);

        private List<T> EnsurePath(GH_Path path)
        {
            if (!_Data.TryGetValue(path, out List<T> branch))
            {
                branch = new List<T>();
                _Data.Add(new GH_Path(path), branch);
            }
            return branch;
        }
    }
}
