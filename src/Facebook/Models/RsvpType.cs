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

        /// <summary>
        /// May attend; the same value as Maybe
        /// </summary>
        Unsure = Maybe,

        /// <summary>
        /// Is attending; the same value as Attending
        /// </summary>
        attending = Attending,

        /// <summary>
        /// May attend; the same value as Maybe
        /// </summary>
        unsure = Maybe,

        /// <summary>
        /// Is not attending; the same value as Declined
        /// </summary>
        declined = Declined,

        /// <summary>
        /// No reply; the same value as NoReply
        /// </summary>
        noreply = NoReply
    }
}
