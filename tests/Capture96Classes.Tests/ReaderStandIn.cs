using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Capture96Classes.Tests
{
    /// <summary>
    /// Test helper: runs stubs/Ledetect96/ledetect96_standin.py and records what a Ledetect96 raises.
    /// </summary>
    internal sealed class ReaderStandIn : IDisposable
    {
        /// <summary>
        /// This is resolved once per test run by walking up from the test binary folder until it
        /// reaches a directory that contains stubs.
        /// </summary>
        public static readonly string RepositoryRoot = FindRepositoryRoot();

        private readonly Process _process;
        public readonly string PortName;

        public ReaderStandIn(string arguments)
        {
            _process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(RepositoryRoot, "stubs", "Ledetect96", "ledetect96_standin.py") + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // Blocks until the script prints its first line, and that line is taken as the port to
            // connect to.
            PortName = _process.StandardOutput.ReadLine();
        }

        public void Steer(string line)
        {
            _process.StandardInput.WriteLine(line);
            _process.StandardInput.Flush();
            // Waits for one reply line and discards it, so Steer returns only after the script has
            // answered and later reads stay in step.
            _process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill();
            // Waiting after Kill makes sure the process has ended before the next test starts
            // another one.
            _process.WaitForExit();
        }

        private static string FindRepositoryRoot()
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(directory, "stubs")))
                directory = Path.GetDirectoryName(directory.TrimEnd(Path.DirectorySeparatorChar));
            return directory;
        }
    }

    /// <summary>
    /// Test helper: what a Ledetect96 raises, in order, as "EventName:detail".
    /// </summary>
    internal sealed class RaisedEvents
    {
        private readonly List<string> _events = new List<string>();
        public readonly List<Measurement> Measurements = new List<Measurement>();

        public RaisedEvents(Ledetect96 ledetect96)
        {
            ledetect96.NewLogEntry += (s, e) => Add("Log:" + e.Type + ":" + e.Entry);
            ledetect96.OperationBlockStarted += (s, e) => Add("Started:" + e.Type + ":" + e.EstimatedDuration_ms);
            ledetect96.OperationBlockFinished += (s, e) => Add("Finished:" + e.Type);
            ledetect96.NewMeasurement += (s, e) => { lock (_events) Measurements.Add(e.MeasurementRef); Add("NewMeasurement"); };
            ledetect96.ConnectionLost += (s, e) => Add("ConnectionLost");
            ledetect96.ConnectionAttemptWarning += (s, e) => Add("ConnectionAttemptWarning");
            ledetect96.LightCylinderChanged += (s, e) => Add("LightCylinderChanged");
            ledetect96.PlatePositionChanged += (s, e) => Add("PlatePositionChanged:" + e.CurrentPlatePosition);
        }

        private void Add(string entry)
        {
            // The event handlers and the polling test thread share this list, so every access
            // takes the lock.
            lock (_events)
                _events.Add(entry);
        }

        public List<string> All
        {
            get
            {
                // Returns a copy, so callers can count or print it while events keep arriving.
                lock (_events)
                    return _events.ToList();
            }
        }

        /// <summary>
        /// Waits until an event that starts with the text has been raised (count times).
        /// </summary>
        public List<string> WaitFor(string start, int count = 1)
        {
            DateTime deadline = DateTime.Now.AddSeconds(20);
            // Counts the entries that start with the given prefix, so WaitFor("Log:", 2) returns
            // once two log entries exist. It polls every 20 ms, and after 20 seconds it throws
            // with every event seen so far.
            while (All.Count(e => e.StartsWith(start)) < count)
            {
                if (DateTime.Now > deadline)
                    throw new TimeoutException("No " + start + " in: " + string.Join(" | ", All));
                Thread.Sleep(20);
            }
            return All;
        }
    }
}
