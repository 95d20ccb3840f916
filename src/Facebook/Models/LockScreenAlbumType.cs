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

        /// <summary>
        /// Lock screen album will contain friends' photos.
        /// </summary>
        FriendPhotos,

        /// <summary>
        /// Lock screen album will contain the current user's photos.
        /// </summary>
        YourPhotos,

        /// <summary>
        /// Lock screen album will contain customized albums.
        /// </summary>
        CustomAlbums,

        /// <summary>
        /// Lock screen album will contain selected individual albums.
        /// </summary>
        Individual,

        /// <summary>
        /// Lock screen album will contain selected group albums.
        /// </summary>
        Group,

        /// <summary>
        /// Lock screen album will contain photos of the current user.
        /// </summary>
        All
    }
}
