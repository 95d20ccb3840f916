namespace Facebook.Models.Messaging
{
    using System;

    /// <summary>
    /// The generic interface for a participant in a messaging thread.
    /// </summary> 
    public interface IParticipant
    {
        /// <summary>
        /// Gets or sets the name of the participant.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets the short name.
        /// </summary>
        string ShortName { get; }
       
        /// <summary>
        /// Gets or sets the id of the person participating in the thread
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// Gets or sets the Uri to the person's picture
        /// </summary>
        Uri ThumbnailUri { get; set; }
    }
}
