namespace Facebook.Data
{
    /// <summary>
    /// Different cache expiration times
    /// </summary>
    public enum CacheExpiration
    {
        /// <summary>
        /// Short expiration time
        /// </summary>
        Short = 5,

        /// <summary>
        /// Medium expiration time
        /// </summary>
        Medium = 10,

        /// <summary>
        /// Long expiration time
        /// </summary>
        Long = 15,
    }
}
