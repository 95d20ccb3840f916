namespace Facebook.Common.Instrumentation
{
    /// <summary>
    /// Provides methods related to timing a scenario in an application
    /// </summary>
    public interface IPerformanceTimer
    {
        /// <summary>
        /// Starts a timer for an application scenario
        /// </summary>
        /// <param name="scenario">The scenario that should be timed</param>
        void StartTimingScenario(TimerScenario scenario);

        /// <summary>
        /// Stops a timer for an application scenario and returns whether it worked correctly
        /// </summary>
        /// <param name="scenario">The scenario that should be timed</param>
        /// <returns>Whether the method worked correctly</returns>
        bool StopTimingScenario(TimerScenario scenario);

        /// <summary>
        /// Persists the current timing log
        /// </summary>
        void PersistLog();
    }
}
