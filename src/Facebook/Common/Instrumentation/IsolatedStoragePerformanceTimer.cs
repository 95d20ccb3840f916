namespace Facebook.Common.Instrumentation
{
    using Facebook.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Represents a timer that stores the scenario execution timings in isolated storage.
    /// </summary>
    public class IsolatedStoragePerformanceTimer : IPerformanceTimer
    {
        private const string LogFileName = "PerformanceLog.csv";
        private const string LogEntryHeader = "Scenario Id, Scenario execution time (ms), Scenario name, The full date and time (local to the device) that the scenario timing finished {0}";
        private const string LogEntryFormat = "{0}, {1}, {2}, {3}";

        private static readonly Dictionary<TimerScenario, Stopwatch> Timers = new Dictionary<TimerScenario, Stopwatch>();
        private static readonly StringBuilder Log = new StringBuilder(
            string.Format(CultureInfo.InvariantCulture, LogEntryHeader, Environment.NewLine));

        /// <summary>
        /// Starts timing a scenario
        /// </summary>
        /// <param name="scenario">the scenario to start timing</param>
        public void StartTimingScenario(TimerScenario scenario)
        {
            if (scenario == TimerScenario.None)
            {
                throw new ArgumentOutOfRangeException("scenario");
            }

            Stopwatch stopwatch;
            if (Timers.ContainsKey(scenario))
            {
                stopwatch = Timers[scenario];
            }
            else
            {
                stopwatch = new Stopwatch();
                Timers.Add(scenario, stopwatch);
            }

            if (stopwatch.IsRunning)
            {
                stopwatch.Reset();
            }

            stopwatch.Start();
        }

        /// <summary>
        /// Stops timing a scenario
        /// </summary>
        /// <param name="scenario">the scenario to stop timing</param>
        /// <returns>true if the stop was successful, false otherwise</returns>
        public bool StopTimingScenario(TimerScenario scenario)
        {
            if (scenario == TimerScenario.None)
            {
                throw new ArgumentOutOfRangeException("scenario");
            }

            if (!Timers.ContainsKey(scenario))
            {
                return false;
            }

            Stopwatch stopwatch = Timers[scenario];
            if (!stopwatch.IsRunning)
            {
                return false;
            }

            stopwatch.Stop();
            IsolatedStoragePerformanceTimer.Log.AppendLine(
                string.Format(
                    CultureInfo.InvariantCulture,
                    LogEntryFormat,
                    (int)scenario,
                    stopwatch.ElapsedMilliseconds,
                    scenario,
                    DateTime.Now.ToString("G")));
            stopwatch.Reset();
            return true;
        }

        /// <summary>
        /// Persists the performance log
        /// </summary>
        public void PersistLog()
        {
            // Number of attempts to dump the log (5)
            int retries = 5;

            // Attempt to persist the log several times over - we don't want to miss out on any information
            while (retries > 0)
            {
                try
                {
                    IsoStorageFileExtensions.SaveFile(
                        IsolatedStoragePerformanceTimer.LogFileName,
                        IsolatedStoragePerformanceTimer.Log.ToString(),
                        FileMode.Append);

                    // Once persisted, clear the logs
                    IsolatedStoragePerformanceTimer.Log.Clear();
                    IsolatedStoragePerformanceTimer.Timers.Clear();
                }
                catch (Exception)
                {
                    retries--;
                    if (retries == 0)
                    {
                        // last chance
                        throw;
                    }

                    continue;
                }

                break;
            }
        }
    }
}
