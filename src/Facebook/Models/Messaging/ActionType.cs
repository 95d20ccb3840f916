namespace Facebook.Models.Messaging
{
    /// <summary>
    /// Action types that are possible
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// Subscribed
        /// </summary>
        Subscribe,

        /// <summary>
        /// Unsubscribed
        /// </summary>
        Unsubscribe,

        /// <summary>
        /// Participants were added; the same value as Subscribe
        /// </summary>
        Participant_Added_By_Authenticated_User = Subscribe
    }
}
