namespace Facebook.Models.Messaging
{
    /// <summary>
    /// The IThreadEvent must describe itself according to the guidelines.
    /// </summary>
    public interface IThreadEvent
    {
        /// <summary>
        /// Gets the epoch timestamp for this event
        /// </summary>
        ulong EpochTimestamp { get; }

        /// <summary>
        /// Gets the epoch in milliseconds of this event
        /// </summary>
        ulong EpochMillisecondTimestamp { get; }

        /// <summary>
        /// Gets the actor who generated this event
        /// </summary>
        string ActorId { get; }
    }
}
