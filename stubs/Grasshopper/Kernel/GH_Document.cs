// Stand-in for Grasshopper (Grasshopper.Kernel): the document that holds the components and solves them.
// Simplification: no timer runs scheduled solutions. The host runs them (RunNextScheduledSolution,
// RunScheduledSolutions); a callback's delay only orders it among the callbacks of the same solution.

using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Kernel
{
    public class GH_Document
    {
        public delegate void GH_ScheduleDelegate(GH_Document doc);

        private readonly List<IGH_DocumentObject> _Objects = new List<IGH_DocumentObject>();
        private readonly List<Tuple<int, GH_ScheduleDelegate>> _Callbacks = new List<Tuple<int, GH_ScheduleDelegate>>();
        private bool _SolutionScheduled;
        private bool _Solving;

        // Places the object: a component registers its parameters and creates its attributes. With update
        // the document solves at once; otherwise the new (expired) component waits for the next solution.
        public bool AddObject(IGH_DocumentObject obj, bool update)
        {
            if (obj == null || _Objects.Contains(obj))
            {
                return false;
            }
            _Objects.Add(obj);
            (obj as GH_Component)?.PlaceInDocument(this);
            if (update)
            {
                NewSolution(false);
            }
            return true;
        }

        // Solves every expired component, the components it depends on first.
        public void NewSolution(bool expireAllObjects)
        {
            if (_Solving)
            {
                return;
            }
            _Solving = true;
            try
            {
                List<GH_Component> components = _Objects.OfType<GH_Component>().ToList();
                if (expireAllObjects)
                {
                    components.ForEach(component => component.ExpireDownStream());
                }
                HashSet<GH_Component> visited = new HashSet<GH_Component>();
                foreach (GH_Component component in components)
                {
                    Solve(component, visited);
                }
            }
            finally
            {
                _Solving = false;
            }
        }

        private void Solve(GH_Component component, HashSet<GH_Component> visited)
        {
            if (!component._Expired || !visited.Add(component))
            {
                return;
            }
            foreach (IGH_Param input in component.Params.Input)
            {
                foreach (IGH_Param source in input.Sources)
                {
                    GH_Component upstream = ((GH_Param)source).Owner;
                    if (upstream != null && upstream._Document == this)
                    {
                        Solve(upstream, visited);
                    }
                }
            }
            component.ComputeData();
        }

        // Queues a solution: every callback queued before it runs is called first (shorter delays first).
        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
        {
            _SolutionScheduled = true;
            if (callback != null)
            {
                _Callbacks.Add(Tuple.Create(delay, callback));
            }
        }

        // Runs the scheduled solution, if any: its callbacks ordered by delay (then by order of scheduling),
        // then a new solution of what is expired. Callbacks scheduled meanwhile wait for the next one.
        public bool RunNextScheduledSolution()
        {
            if (!_SolutionScheduled)
            {
                return false;
            }
            _SolutionScheduled = false;
            List<Tuple<int, GH_ScheduleDelegate>> due = _Callbacks.OrderBy(entry => entry.Item1).ToList();
            _Callbacks.Clear();
            foreach (Tuple<int, GH_ScheduleDelegate> entry in due)
            {
                entry.Item2(this);
            }
            NewSolution(false);
            return true;
        }

        // Runs scheduled solutions until none is left or maxSolutions have run; returns how many ran.
        public int RunScheduledSolutions(int maxSolutions)
        {
            int count = 0;
            while (count < maxSolutions && RunNextScheduledSolution())
            {
                count++;
            }
            return count;
        }
    }
}
