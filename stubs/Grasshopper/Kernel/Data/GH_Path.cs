// Stand-in for Grasshopper (Grasshopper.Kernel.Data): the address of a branch in a data tree, a list of indices.
// Paths order as Grasshopper sorts them: index by index, a shorter path before the longer ones it starts.

using System;
using System.Linq;

namespace Grasshopper.Kernel.Data
{
    /// <summary>
    /// ToString is not overridden here, so a path prints as its type name, unlike Grasshopper,
    /// which prints it as {0;1}.
    /// </summary>
    public class GH_Path : IComparable<GH_Path>
    {
        private readonly int[] _Indices;

        public GH_Path(params int[] indices)
        {
            _Indices = (int[])indices.Clone();
        }

        public GH_Path(GH_Path other) : this(other._Indices) { }

        public int[] Indices => (int[])_Indices.Clone();

        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(_Indices.Length, other._Indices.Length); i++)
            {
                if (_Indices[i] != other._Indices[i])
                {
                    return _Indices[i].CompareTo(other._Indices[i]);
                }
            }
            return _Indices.Length.CompareTo(other._Indices.Length);
        }

        public override bool Equals(object obj) => obj is GH_Path other && _Indices.SequenceEqual(other._Indices);

        public override int GetHashCode() => _Indices.Aggregate(17, (hash, index) => hash * 31 + index);
    }
}
