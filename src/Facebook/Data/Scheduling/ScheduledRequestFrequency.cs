namespace Facebook.Data.Scheduling
{
    /// <summary>
    /// How often a scheduled request runs, in seconds (ScheduledRequest adds the value to its next execution time).
    /// </summary>
    public enum ScheduledRequestFrequency
    {
        VeryShortInterval = 15,
        Fivish = 300,
        VeryUnusual = 3600
    }
}
