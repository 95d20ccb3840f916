/*
 * Wraps a full-size image address and a thumbnail address, plus optional size and id, behind the
 * image interface so galleries can choose either resolution.
 */
using System;

namespace Microsoft.Phone.Controls
{
    public class ThumbnailImage : IThumbnailEnabledImage
    {
        private readonly Uri imageUrl;
        private readonly Uri thumbnailImageUrl;

        /// <summary>
        /// Leaves Width and Height at zero and PhotoId null.
        /// </summary>
        public ThumbnailImage(Uri imageUrl, Uri thumbnailImageUrl)
        {
            this.imageUrl = imageUrl;
            this.thumbnailImageUrl = thumbnailImageUrl;
        }

        public ThumbnailImage(
            Uri imageUrl,
            Uri thumbnailImageUrl,
            double width,
            double height,
            string photoId)
        {
            this.imageUrl = imageUrl;
            this.thumbnailImageUrl = thumbnailImageUrl;
            this.Width = width;
            this.Height = height;
            this.PhotoId = photoId;
        }

        /// <summary>
        /// Neither constructor sets these; other code assigns them.
        /// </summary>
        public double CalculatedHeight { get; set; }

        public double CalculatedWidth { get; set; }

        public DateTime DateTaken { get; private set; }

        public double Height { get; set; }

        /// <summary>
        /// Same value as PhotoId, so null after the two-argument constructor.
        /// </summary>
        public string Id
        {
            get
            {
                return this.PhotoId;
            }
        }

        public string PhotoId { get; set; }

        /// <summary>
        /// LowResUri and ImageUri both return the thumbnail address, while HiResUri returns the
        /// full-size one.
        /// </summary>
        public Uri LowResUri
        {
            get
            {
                return GetThumbnailImage();
            }
        }

        public Uri HiResUri
        {
            get
            {
                return GetImage();
            }
        }

        public Uri ImageUri
        {
            get
            {
                return GetThumbnailImage();
            }
        }

        public double Width { get; set; }

        /// <summary>
        /// Both addresses are readonly, so they always match what the constructor received.
        /// </summary>
        public Uri GetImage()
        {
            return imageUrl;
        }

        public Uri GetThumbnailImage()
        {
            return thumbnailImageUrl;
        }
    }
}
