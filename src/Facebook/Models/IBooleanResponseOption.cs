namespace Facebook.Models
{
    /// <summary>
    /// The interface for an object that can respond to a "true" or "false" option.
    /// </summary>
    public interface IBooleanResponseOption
    {
        /// <summary>
        /// Gets or sets a value indicating whether user has responded either affirmatively or negatively to the item.
        /// </summary>
        bool BooleanResult { get; set; }
    }
}
