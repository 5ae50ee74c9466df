using Grasshopper.Kernel;
using System;
using System.Diagnostics;
using System.IO;

namespace HIVE.Utilities
{
    public class Logger
    {
        // Writes to the IDE log (System.Diagnostics.Debug) when true; nothing is written at all when false
        public bool _LoggingEnabled;

        // Also appends every message to the log file when true
        public bool _WriteLogs;

        // The component whose messages are logged
        public GH_Component _Component;

        private readonly string _LogFilePath = Path.Combine(Path.GetTempPath(), "HIVE_Log.txt");

        public Logger(bool loggingEnabled, bool writeLogs)
        {
            _LoggingEnabled = loggingEnabled;
            _WriteLogs = writeLogs;
        }

        internal void Log(string message, string level)
        {
            if (!_LoggingEnabled) return;

            string source = _Component == null ? "H.I.V.E." : _Component.GetType().Name;
            // Local time to the millisecond. The source is "H.I.V.E." when no component is set.
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {source}: {message}";
            Debug.WriteLine(line);

            if (_WriteLogs)
            {
                // The file is opened for every message and only ever appended to, so it grows
                // across sessions. I/O errors reach the caller.
                File.AppendAllText(_LogFilePath, line + Environment.NewLine);
            }
        }
    }
}
