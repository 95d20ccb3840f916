namespace Facebook.Common.Helpers
{
    /// <summary>
    /// Supported resolutions.
    /// </summary>
    public enum Resolutions
    {
        /// <summary>
        /// 480x800
        /// </summary>
        WVGA,

        /// <summary>
        /// 768x1280
        /// </summary>
        WXGA,

        /// <summary>
        /// 720x1280
        /// </summary>
        HD720p,

        /// <summary>
        /// 1080x1920
        /// </summary>
        HD1080p
    }
}
