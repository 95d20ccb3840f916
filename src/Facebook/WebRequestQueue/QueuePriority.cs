namespace Facebook.WebRequestQueue
{
    /// <summary>
    /// The order in which queued requests are sent: DefaultQueueScheduler empties High before Normal before Low.
    /// </summary>
    public enum QueuePriority
    {
        High,
        Normal,
        Low
    }
}
