namespace Facebook.Models
{
    /// <summary>
    /// The RSVP type of the person attending
    /// </summary>
    public enum RsvpType
    {
        /// <summary>
        /// No reply,
        /// </summary>
        NoReply,

        /// <summary>
        /// May attend
        /// </summary>
        Maybe,
      
        /// <summary>
        /// Is attending
        /// </summary>
        Attending,

        /// <summary>   
        /// Is not attending
        /// </summary>
        Declined,

        /// <summary>   
        /// Invited
        /// </summary>
        Invited,
    }
}
