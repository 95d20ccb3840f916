/*
 * Describes a photo album either by a name and a given picture count, or by a name and a storage
 * folder whose files are loaded as thumbnails. When a folder is given, Pictures stays null until
 * LoadPictures is awaited, so FirstPicture returns null before then. LoadPictures also overwrites
 * Count with the number of files it loaded, which ties FirstPicture's count check to the real
 * collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Search;

namespace Facebook.Models
{
    public class PhotoAlbumInfo
    {
        /// <summary>
        /// Set only by the folder constructor; when it is null, Path returns null and LoadPictures
        /// does nothing.
        /// </summary>
        private StorageFolder storageFolder;

        /// <summary>
        /// Null until LoadPictures runs with a folder; each call builds a new collection instead of
        /// adding to the old one.
        /// </summary>
        private ObservableCollection<PictureInfo> pictures;

        public PhotoAlbumInfo()
        {
          
        }

        /// <summary>
        /// An empty name is rejected like null, both with ArgumentNullException. Pictures is never
        /// filled for this constructor, so FirstPicture stays null even when pictureCount is
        /// positive.
        /// </summary>
        public PhotoAlbumInfo(string name, int pictureCount)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            this.Name = name;
            this.Count = pictureCount;
        }

        public PhotoAlbumInfo(string name, StorageFolder storageFolder)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            this.Name = name;
            this.storageFolder = storageFolder;
        }

        public string Path
        {
            get
            {
                if (this.storageFolder != null)
                {
                    return this.storageFolder.Path;
                }
                return null;
            }
        }

        public int Count
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public ObservableCollection<PictureInfo> Pictures
        {
            get
            {
                return pictures;
            }
        }

        public PictureInfo FirstPicture
        {
            get
            {
                // Count is checked first, so a Count of 0 returns null without looking at
                // Pictures; a Count of 3 with nothing loaded still falls through to null.
                if (Count < 1)
                {
                    return null;
                }

                if(this.Pictures != null && this.Pictures.Count>0)
                {
                    return this.Pictures.FirstOrDefault();
                }
                else
                {
                    return null;
                }
            }
        }

        public async Task LoadPictures()
        {
            if (this.storageFolder != null)
            {
                var list = await this.storageFolder.GetFilesAsync();

                this.pictures = new ObservableCollection<PictureInfo>();
                foreach (var item in list)
                {
                    // Thumbnails are awaited one file at a time, so pictures are added in the
                    // order GetFilesAsync returned the files.
                    var thumbnail = await item.GetThumbnailAsync(ThumbnailMode.PicturesView);
                    var pictureItem = new PictureInfo(thumbnail);
                    pictureItem.PictureName = item.Name;
                    pictureItem.AlbumName = this.Name;
                    this.pictures.Add(pictureItem);
                }
                // For example, a folder with 4 files sets Count to 4, which lets FirstPicture
                // return the first loaded picture.
                Count = this.pictures.Count;
            }
        }
    }
}
