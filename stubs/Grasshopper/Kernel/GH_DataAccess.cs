// Stand-in for Grasshopper (Grasshopper.Kernel): what one SolveInstance call of a component sees: for every
// input the branch of this iteration and the item of this iteration, and the path its outputs are set at.

using System;
using System.Collections;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    internal sealed class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component _Component;
        private readonly IList<IGH_Goo>[] _Branches;
        private readonly int _Item;
        private readonly GH_Path _Path;

        internal GH_DataAccess(GH_Component component, IList<IGH_Goo>[] branches, int item, GH_Path path)
        {
            _Component = component;
            _Branches = branches;
            _Item = item;
            _Path = path;
        }

        // The item of this iteration (the last one of a shorter list), cast to T.
        public bool GetData<T>(int index, ref T destination)
        {
            if (index < 0 || index >= _Branches.Length || _Branches[index].Count == 0)
            {
                return false;
            }
            IList<IGH_Goo> branch = _Branches[index];
            IGH_Goo goo = branch[Math.Min(_Item, branch.Count - 1)];
            if (goo == null || !Cast(goo, out T value))
            {
                return false;
            }
            destination = value;
            return true;
        }

        // Adds every item of this iteration's branch that casts to T; false when the branch is empty.
        public bool GetDataList<T>(int index, List<T> list)
        {
            if (index < 0 || index >= _Branches.Length || _Branches[index].Count == 0)
            {
                return false;
            }
            foreach (IGH_Goo goo in _Branches[index])
            {
                if (goo != null && Cast(goo, out T value))
                {
                    list.Add(value);
                }
            }
            return true;
        }

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = new GH_Structure<T>();
            if (index < 0 || index >= _Branches.Length)
            {
                return false;
            }
            GH_Structure<IGH_Goo> data = _Component.Params.Input[index].VolatileData;
            foreach (GH_Path path in data.Paths)
            {
                tree.EnsurePath(path);
                foreach (IGH_Goo goo in data.get_Branch(path))
                {
                    if (goo != null && !(goo is T))
                    {
                        _Component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {goo.TypeName} to {typeof(T).Name}");
                        return false;
                    }
                    tree.Append((T)goo, path);
                }
            }
            return true;
        }

        public bool SetData(int index, object data)
        {
            GH_Param output = Output(index);
            output?.AddVolatileData(_Path, GH_Convert.ToGoo(data));
            return output != null;
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            GH_Param output = Output(index);
            if (output == null)
            {
                return false;
            }
            output.VolatileData.EnsurePath(_Path);
            foreach (object item in data)
            {
                output.AddVolatileData(_Path, GH_Convert.ToGoo(item));
            }
            return true;
        }

        public bool SetDataTree(int index, IGH_DataTree tree)
        {
            GH_Param output = Output(index);
            if (output == null)
            {
                return false;
            }
            foreach (GH_Path path in tree.Paths)
            {
                output.VolatileData.EnsurePath(path);
                foreach (object item in tree.get_Branch(path))
                {
                    output.AddVolatileData(path, GH_Convert.ToGoo(item));
                }
            }
            return true;
        }

        private GH_Param Output(int index)
        {
            List<IGH_Param> outputs = _Component.Params.Output;
            return index >= 0 && index < outputs.Count ? (GH_Param)outputs[index] : null;
        }

        // To object or any goo type the goo itself; otherwise its value cast to T, or an Error as in Grasshopper.
        private bool Cast<T>(IGH_Goo goo, out T value)
        {
            if (goo is T itself)
            {
                value = itself;
                return true;
            }
            if (GH_Convert.TryCast(goo, out value))
            {
                return true;
            }
            _Component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {goo.TypeName} to {typeof(T).Name}");
            return false;
        }
    }
}
