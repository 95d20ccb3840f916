/*
 * Sorts a storage file or item into video, photo or any supported upload media by checking the
 * extension of its path against the upload lists in Constants.MediaFormats; file contents are
 * never read.
 */
using System.IO;
using System.Linq;
using Facebook.Common.Helpers;

namespace Facebook.Common.StorageExtensions
{
    public static class StorageFileExtensions
    {
        public static bool IsVideo(this Windows.Storage.StorageFile file)
        {
            // For a path ending in clip.mp4, Path.GetExtension gives .mp4 with the dot, and that
            // exact string is looked up.
            return Constants.MediaFormats.SupportedVideoUploadExtensions.Contains(Path.GetExtension(file.Path));
        }

        /// <summary>
        /// Same test for callers holding only an IStorageItem.
        /// </summary>
        public static bool IsVideo(this Windows.Storage.IStorageItem file)
        {
            return Constants.MediaFormats.SupportedVideoUploadExtensions.Contains(Path.GetExtension(file.Path));
        }

        public static bool IsPhoto(this Windows.Storage.StorageFile file)
        {
            return Constants.MediaFormats.SupportedPhotoUploadExtensions.Contains(Path.GetExtension(file.Path));
        }

        public static bool IsPhoto(this Windows.Storage.IStorageItem file)
        {
            return Constants.MediaFormats.SupportedPhotoUploadExtensions.Contains(Path.GetExtension(file.Path));
        }

        public static bool IsMediaFile(this Windows.Storage.StorageFile file)
        {
            return Constants.MediaFormats.SupportedMediaUploadExtensions.Contains(Path.GetExtension(file.Path));
        }
    }
}
