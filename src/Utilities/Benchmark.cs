/*
 * Times labelled sections of code using one reusable Stopwatch per label. Every measured duration
 * is kept in milliseconds, and summaries are printed to the Rhino command line. A section is
 * measured by calling Start and then Stop with the same label; Report or ReportAll then prints
 * count, average, minimum and maximum. While _Enabled is false, every method returns at once, so
 * nothing is timed, stored or printed.
 */
using Rhino;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace HIVE.Utilities
{
    public class Benchmark
    {
        public bool _Enabled = false;

        private readonly Dictionary<string, Stopwatch> _Timers = new Dictionary<string, Stopwatch>();
        private readonly Dictionary<string, List<double>> _Samples = new Dictionary<string, List<double>>();

        internal void Start(string label)
        {
            if (!_Enabled) return;
            if (!_Timers.ContainsKey(label))
            {
                _Timers[label] = new Stopwatch();
            }
            // Restart zeroes the elapsed time, so starting a label again discards any run not yet
            // stopped.
            _Timers[label].Restart();
        }

        internal void Stop(string label, bool logToConsole = true)
        {
            if (!_Enabled) return;
            // Stop for a label that was never started is ignored. Calling Stop again without a new
            // Start records the same elapsed time a second time.
            if (!_Timers.ContainsKey(label)) return;

            _Timers[label].Stop();
            double elapsed = _Timers[label].Elapsed.TotalMilliseconds;

            if (!_Samples.ContainsKey(label))
            {
                _Samples[label] = new List<double>();
            }
            _Samples[label].Add(elapsed);

            if (logToConsole)
            {
                Print($"{label}: {elapsed:F3} ms");
            }
        }

        internal void Report(string label)
        {
            if (!_Enabled) return;
            if (!_Samples.ContainsKey(label)) return;

            List<double> values = _Samples[label];
            double avg = 0;
            if (values.Count > 0)
            {
                avg = Total(values) / values.Count;
            }
            // Example: samples 2, 4 and 6 ms print Count 3, Avg 4.000, Min 2.000, Max 6.000.
            Print($"⏱ {label} — Count: {values.Count}, Avg: {avg:F3} ms, Min: {Min(values):F3}, Max: {Max(values):F3}");
        }

        internal void ReportAll()
        {
            if (!_Enabled) return;
            foreach (var label in _Samples.Keys)
            {
                Report(label);
            }
        }

        /// <summary>
        /// These helpers return 0 for an empty list instead of letting Sum, Min or Max run on no
        /// elements.
        /// </summary>
        private double Total(List<double> data) => data.Count == 0 ? 0 : data.Sum();
        private double Min(List<double> data) => data.Count == 0 ? 0 : data.Min();
        private double Max(List<double> data) => data.Count == 0 ? 0 : data.Max();

        private void Print(string message)
        {
            RhinoApp.WriteLine(message);
        }
    }
}
