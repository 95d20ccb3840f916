/*
 * Keeps one photo for upload, either as bytes copied from a stream or thumbnail or as a device
 * StorageFile, and returns the full image or a thumbnail as a stream. When a StorageFile is set,
 * GetImage and GetThumbnail use it instead of the copied bytes. Bytes returns the copied buffer if
 * there is one, and otherwise reads the whole image stream. Orientation is read from the file in
 * the background, and changes to Angle and Caption raise PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.IO;
using Microsoft.Xna.Framework.Media;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;
using Facebook.Services;

namespace Facebook.Models
{
    /// <summary>
    /// Represents a photo that has been or will be uploaded to Facebook.
    /// </summary>
    public class PictureInfo : INotifyPropertyChanged
    {
        private string caption;

        public PictureInfo(StorageItemThumbnail storageItem)
        {
            // The whole thumbnail is copied into imageData here, so its stream must report a
            // length. Angle starts at 0 because no orientation is read for a thumbnail.
            var imageStream = storageItem.AsStream();

            if (imageStream == null)
            {
                throw new ArgumentException("either picture or imageStream are required parameters.");
            }

            if (imageStream != null)
            {
                this.imageData = new byte[imageStream.Length];

                ReadFully(imageStream, this.imageData);
            }

            this.Angle = 0;
        }

        /// <summary>
        /// StorageFile objects for handling photos in uploads from  WinRT and Winpob8
        /// </summary>
        public PictureInfo(StorageFile storageFile) : this(storageFile, null)
        {
            // This runs after the chained constructor has started the background rotation read, so
            // Angle ends up with whichever value is assigned last.
            Angle = 0;
        }

        public PictureInfo(StorageFile storageFile, Stream imageStream)
        {
            // This call is not awaited, so the constructor returns before Angle is set, and Angle
            // changes later when the file properties arrive.
            UpdateImageRotation(storageFile);

            if (imageStream != null)
            {
                this.imageData = new byte[imageStream.Length];
                ReadFully(imageStream, imageData);
            }


            if (storageFile != null)
            {
                this.PictureName = storageFile.Name;
                this.StorageFile = storageFile;
            }
        }

        private int angle;
        private async void UpdateImageRotation(StorageFile storageFile)
        {
            try
            {
                var properties = await storageFile.Properties.GetImagePropertiesAsync();

                // Rotate270 sets Angle to 90 and Rotate90 sets it to 270, while flipped, normal
                // and unspecified orientations all give 0.
                switch (properties.Orientation)
                {
                    case PhotoOrientation.Rotate180:
                        this.Angle = 180;
                        break;
                    case PhotoOrientation.Rotate270:
                        this.Angle = 90;
                        break;
                    case PhotoOrientation.Rotate90:
                        this.Angle = 270;
                        break;
                    default:
                        this.Angle = 0;
                        break;
                }

            }
            catch (Exception e)
            {
                Log.Write("Image Rotation failed: " + e);
            }

        }

        public PictureInfo(Stream imageStream)
        {
            if (imageStream == null)
            {
                throw new ArgumentException("either picture or imageStream are required parameters.");
            }

            if (imageStream != null)
            {
                this.imageData = new byte[imageStream.Length];

                ReadFully(imageStream, this.imageData);
            }
        }

        public int Angle
        {
            get { return this.angle; }
            set
            {
                this.angle = value;
                this.OnPropertyChanged();
            }
        }

        public string Id { get; set; }

        public bool Posted { get; set; }

        public string FbId { get; set; }

        public Microsoft.Xna.Framework.Media.Picture Picture { get; set; }
        
        private byte[] imageData;

        public byte[] Bytes
        {
            get
            {
                return ReadImageStream();
            }
        }

        /// <summary>
        /// If a stream was copied at construction, that buffer is returned even when a file is also
        /// set. Otherwise the image is opened through GetImage, rewound if needed, and read again
        /// on every call.
        /// </summary>
        private byte[] ReadImageStream()
        {
            if (this.imageData != null) return this.imageData;

            using (Stream image = this.GetImage())
            {
                if (image.CanSeek && image.Position != 0)
                {
                    image.Seek(0, SeekOrigin.Begin);
                }

                byte[] result = new byte[image.Length];
                ReadFully(image, result);
                return result;
            }
        }

        /// <summary>Reads until the buffer is full or the stream ends, as one Read may return fewer bytes.</summary>
        private static void ReadFully(Stream stream, byte[] buffer)
        {
            int offset = 0, read;
            while (offset < buffer.Length && (read = stream.Read(buffer, offset, buffer.Length - offset)) > 0)
            {
                offset += read;
            }
        }

        public string PictureName { get; set; }

        public string AlbumName { get; set; }

        // For Windows 8 and WP8
        public StorageFile StorageFile { get; private set; }

        public string Caption
        {
            get
            {
                return this.caption;
            }

            set
            {
                // Setting an equal caption raises no event, unlike Angle, which notifies on every
                // set.
                if (value != this.caption)
                {
                    this.caption = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public Stream GetThumbnail()
        {
            // A file-backed picture always takes its thumbnail from the file, and this call blocks
            // until the thumbnail is ready.
            if (StorageFile != null)
            {
                var thumbnail = StorageFile.GetThumbnailAsync(ThumbnailMode.SingleItem).GetAwaiter().GetResult();

                return thumbnail.AsStream();
            }
            // Without a file, a live Picture supplies the thumbnail. If it is missing or disposed,
            // the full copied bytes are returned as the thumbnail.
            if (this.Picture == null || this.Picture.IsDisposed)
            {
                if (this.imageData != null)
                {
                    return new MemoryStream(this.imageData);
                }
            }
            else
            {
                return this.Picture.GetThumbnail();
            }

            return new MemoryStream(this.imageData);
        }

        public Stream GetImage()
        {
            // The file is opened again on each call, and the caller owns the returned stream.
            if (StorageFile != null)
            {
                return StorageFile.OpenStreamForReadAsync().GetAwaiter().GetResult();
            }

            return new MemoryStream(this.imageData);
        }

        public override string ToString()
        {
            return string.Format("PictureInfo - FbId {0} Caption {1}", this.FbId, this.Caption);
        }

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            // Angle and Caption call this without a name, so listeners receive a null property
            // name.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        private object GetPictureFromAlbum()
        {
            return null;
        }


        public event PropertyChangedEventHandler PropertyChanged;
    }
}
