namespace Facebook.WebRequestQueue
{
    /// <summary>
    /// Decides which waiting request WebRequestService sends next.
    /// </summary>
    public interface IQueueScheduler
    {
        bool IsEmpty { get; }

        void Enqueue(QueueRequest request);

        bool TryDequeue(out QueueRequest request);

        void Cancel(QueueRequest request);

        bool TryChangePriority(ref QueueRequest request, QueuePriority newPriority);
    }
}
