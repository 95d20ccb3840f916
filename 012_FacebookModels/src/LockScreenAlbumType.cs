namespace Facebook.Models
{
    /// <summary>
    /// Represents the screen state that the phone is currently in.
    /// </summary>
    public enum LockScreenAlbumType
    {
        /// <summary>
        /// LockScreen Album is not configured.
        /// </summary>
        None,

        /// <summary>
        /// Lock screen album will contain all albums associated with the current user.
        /// </summary>
        LockScreenAllAlbums,

        /// <summary>
        /// Lock screen album will contain all images associated with the tagged details of the current user.
        /// </summary>
        LockScreenPhotosOfMe,

        /// <summary>
        /// Lock screen album will contain customized albums.
        /// </summary>
        LockScreenCustom,
    }
}
