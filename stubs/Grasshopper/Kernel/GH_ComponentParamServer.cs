// Stand-in for Grasshopper (Grasshopper.Kernel): the input and output parameters of a component.

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Attributes;

namespace Grasshopper.Kernel
{
    public class GH_ComponentParamServer : IEnumerable<IGH_Param>
    {
        private readonly GH_Component _Owner;

        internal GH_ComponentParamServer(GH_Component owner)
        {
            _Owner = owner;
        }

        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        public bool RegisterInputParam(IGH_Param param) => Register(param, Input);
        public bool RegisterOutputParam(IGH_Param param) => Register(param, Output);

        // An unregistered parameter loses its wires.
        public bool UnregisterInputParameter(IGH_Param param) => Unregister(param, Input);
        public bool UnregisterOutputParameter(IGH_Param param) => Unregister(param, Output);

        // The component's attributes lay themselves out again around the new parameters.
        public void OnParametersChanged() => (_Owner.Attributes as GH_ComponentAttributes)?.PerformLayout();

        public IEnumerator<IGH_Param> GetEnumerator() => Input.Concat(Output).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private bool Register(IGH_Param param, List<IGH_Param> side)
        {
            if (!(param is GH_Param ghParam) || ghParam.Owner != null)
            {
                return false;
            }
            ghParam.Owner = _Owner;
            side.Add(param);
            return true;
        }

        private bool Unregister(IGH_Param param, List<IGH_Param> side)
        {
            if (!side.Remove(param))
            {
                return false;
            }
            GH_Param ghParam = (GH_Param)param;
            ghParam.Isolate();
            ghParam.Owner = null;
            return true;
        }
    }
}
