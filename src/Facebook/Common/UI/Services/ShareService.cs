/*
 * Reads the data another app passes in through a share-target activation and exposes it as a share
 * kind, a text string and a list of files. The constructor stores the activation arguments and
 * immediately starts InitializeShareProperties, which fills SharingType, SharedText and
 * SharedStorageFiles. The picture and video lists are rebuilt from SharedStorageFiles on every
 * read, so they always match its current contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Common.StorageExtensions;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;

namespace Facebook.Common.UI.Services
{
    public class ShareService
    {
        private ShareTargetActivatedEventArgs shareTargetActivatedEventArgs;

        private List<string> PictureFileTypes = new List<string> { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };

        public ShareService(ShareTargetActivatedEventArgs shareTargetActivatedEventArgs)
        {
            this.shareTargetActivatedEventArgs = shareTargetActivatedEventArgs;
            InitializeShareProperties();
        }

        public ShareType SharingType { get; private set; }

        public string SharedText { get; private set; }

        public List<StorageFile> SharedStorageFiles { get; private set; }

        public List<StorageFile> SharedPictureStorageFiles
        {
            get { return SharedStorageFiles.Where(sf => sf.IsPhoto()).ToList(); }
        }

        public List<StorageFile> SharedVideoStorageFiles
        {
            get { return SharedStorageFiles.Where(sf => sf.IsVideo()).ToList(); }
        }

        /// <summary>
        /// Defaults are assigned before the first await, so they are already in place when the
        /// constructor returns. The remaining values arrive later, as each awaited read completes.
        /// </summary>
        private async void InitializeShareProperties()
        {
            SharingType = ShareType.None;
            SharedStorageFiles = new List<StorageFile>();
            SharedText = string.Empty;

            if (shareTargetActivatedEventArgs != null)
            {
                var dataPackageView = shareTargetActivatedEventArgs.ShareOperation.Data;

                // Storage items take priority: when present, only the files are read, and the
                // method returns without looking at any text format.
                if (dataPackageView.Contains(StandardDataFormats.StorageItems))
                {
                    var items = await dataPackageView.GetStorageItemsAsync();

                    // All returns true for an empty collection, so an empty item list is
                    // classified as Video. A list where every item passes IsPhoto but not every
                    // item passes IsVideo becomes Pictures, and anything else becomes Mixed.
                    if (items.All(item => item.IsVideo()))
                    {
                        SharingType = ShareType.Video;
                    }
                    else if (items.All(item => item.IsPhoto()))
                    {
                        SharingType = ShareType.Pictures;
                    }
                    else
                    {
                        SharingType = ShareType.Mixed;
                    }

                    foreach (var item in items)
                    {
                        SharedStorageFiles.Add((StorageFile)item);
                    }

                    return;
                }

                // The text checks are independent ifs rather than else-ifs, so each later format
                // that is present overwrites SharedText. When several formats are offered, Rtf
                // (read only when no plain Text is offered) wins over ApplicationLink, which wins
                // over WebLink, then Uri, then plain Text.
                if (dataPackageView.Contains(StandardDataFormats.Text))
                {
                    SharingType = ShareType.Text;
                    SharedText = await dataPackageView.GetTextAsync();
                }

                if (dataPackageView.Contains(StandardDataFormats.Uri))
                {
                    SharingType = ShareType.Text;
                    var uri = await dataPackageView.GetUriAsync();
                    SharedText = uri.ToString();
                }

                if (dataPackageView.Contains(StandardDataFormats.WebLink))
                {
                    SharingType = ShareType.Text;
                    var weblink = await dataPackageView.GetWebLinkAsync();
                    SharedText = weblink.ToString();
                }

                if (dataPackageView.Contains(StandardDataFormats.ApplicationLink))
                {
                    SharingType = ShareType.Text;
                    var applink = await dataPackageView.GetApplicationLinkAsync();
                    SharedText = applink.ToString();
                }

                if (dataPackageView.Contains(StandardDataFormats.Rtf) && !dataPackageView.Contains(StandardDataFormats.Text))
                {
                    SharingType = ShareType.Text;
                    SharedText = await dataPackageView.GetRtfAsync();
                }
            }
        }
    }
}
