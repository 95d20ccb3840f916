namespace Facebook.Data.Scheduling
{
    /// <summary>
    /// Keeps the scheduled requests that are run on their interval.
    /// </summary>
    internal interface IScheduledApi
    {
        bool ScheduleRequest(ScheduledRequest request);

        bool UnscheduleRequest(ScheduledRequest scheduledRequest);
    }
}
