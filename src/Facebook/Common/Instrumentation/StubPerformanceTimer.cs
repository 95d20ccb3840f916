namespace Facebook.Common.Instrumentation
{
    /// <summary>
    /// Represents a stub performance timer that does not actually do anything
    /// </summary>
    public class StubPerformanceTimer : IPerformanceTimer
    {
        /// <summary>
        /// Starts timing a scenario
        /// </summary>
        /// <param name="scenario">the scenario to start timing</param>
        public void StartTimingScenario(TimerScenario scenario)
        {
        }

        /// <summary>
        /// Stops timing a scenario
        /// </summary>
        /// <param name="scenario">the scenario to stop timing</param>
        /// <returns>true if the stop was successful, false otherwise</returns>
        public bool StopTimingScenario(TimerScenario scenario)
        {
            return true;
        }

        /// <summary>
        /// Persists the performance log
        /// </summary>
        public void PersistLog()
        {
        }
    }
}
