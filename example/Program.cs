/*
 * Runs one simulation family from the command line and turns its outcome into an exit code. The
 * first argument picks the scene; then the whole document is solved and every component's runtime
 * messages are printed. Two outputs of the Run component are read. The first "Remarks" string sets
 * the exit code, and the first "Simulation Results" item, matched by its data type, gives the
 * iteration, agent and interaction counts.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using HIVE.CustomObjectClasses;

namespace HIVE.Example
{
    /// <summary>
    /// The start: builds the named family's scene on a stand-in Grasshopper document, runs it and prints what the
    /// components say. First it asks the plug-in's loading gate, as Grasshopper does before it creates any component.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (new HIVEPriority().PriorityLoad() == GH_LoadingInstruction.Abort)
            {
                Console.WriteLine("H.I.V.E. did not load: its end-user licence agreement was not accepted.");
                return 3;
            }

            Scene scene;
            // With no argument the empty string falls to the default case; the match ignores case,
            // so "CA" also picks the CA scene.
            switch (args.Length > 0 ? args[0].ToLowerInvariant() : "")
            {
                case "ca":
                    scene = Scene.CA();
                    break;
                case "physics":
                    scene = Scene.Physics();
                    break;
                case "network":
                    scene = Scene.Network();
                    break;
                default:
                    Console.WriteLine("Usage: HIVE.Example.exe ca|physics|network");
                    return 1;
            }

            scene.Solve();

            foreach (GH_Component component in scene.Components)
            {
                // Within each component, errors print before warnings and warnings before remarks.
                foreach (GH_RuntimeMessageLevel level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
                {
                    foreach (string message in component.RuntimeMessages(level))
                    {
                        Console.WriteLine($"{component.Name} ({component.SubCategory}) {level}: {message}");
                    }
                }
            }

            // OfType skips any item that is not a string; with no string the value is null, the
            // line prints "Remarks: " and the exit code is 2.
            string remarks = Scene.Output(scene.Run, "Remarks").OfType<string>().FirstOrDefault();
            Console.WriteLine($"Remarks: {remarks}");

            // Only the first item is inspected; an empty output or an unmatched type prints no
            // report.
            switch (Scene.Output(scene.Run, "Simulation Results").FirstOrDefault())
            {
                case HIVE_CA_SimulationData ca:
                    Report(ca._TotalIterations, ca._SimulationAgentInstances.Count, ca._TotalSocialInteractions);
                    Console.WriteLine($"Ground cells visited: {ca._GroundCells.Count(cell => cell._VisitsCount > 0)} of {ca._GroundCells.Count}");
                    break;
                case HIVE_Physics_SimulationData physics:
                    Report(physics._TotalIterations, physics._SimulationAgentInstances.Count, physics._TotalSocialInteractions);
                    break;
                case HIVE_Network_SimulationData network:
                    Report(network._TotalIterations, network._SimulationAgentInstances.Count, network._TotalSocialInteractions);
                    break;
            }

            // The check is case-sensitive.
            return remarks != null && remarks.StartsWith("Simulation converged") ? 0 : 2;
        }

        private static void Report(int iterations, int agents, int interactions)
        {
            Console.WriteLine($"Iterations: {iterations}");
            Console.WriteLine($"Agents: {agents}");
            Console.WriteLine($"Social interactions: {interactions}");
        }
    }
}
