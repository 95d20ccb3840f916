using System;
using System.Collections.Generic;
using System.IO;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using System.Threading;

namespace Facebook.ViewModels.Helpers
{
    public class SaveAndSharePhotoHelper
    {
        private static ManualResetEvent barrier;
        private static Exception error;
        private static StorageFile image;
        private static BitmapImage photoImage;  
        private static readonly object saveLock = new object();

        /// <summary>
        /// Asynchronously saves the photo at the given address to the library.
        /// This is a wrapper function around SavePhotoSynchronous, you are expected to access the returned task and
        /// check the .IsFaulted and .Exception properties once the task is completed.
        /// </summary>
        /// <param name="photoUri"></param>
        /// <returns></returns>
        public static Task<StorageFile> SavePhoto(string photoUri)
        {
            return Task.Factory.StartNew(() =>
            {
                return SavePhotoSynchronous(photoUri);
            });
        }

        public static void SharePhoto(StorageFile storageFile)
        {
            DataTransferManager dataTransferManager = DataTransferManager.GetForCurrentView();
            TypedEventHandler<DataTransferManager, DataRequestedEventArgs> handler = null;
            handler = new TypedEventHandler<DataTransferManager, DataRequestedEventArgs>(delegate(DataTransferManager sender, DataRequestedEventArgs eventArgs)
            {
                sender.DataRequested -= handler;
                eventArgs.Request.Data.Properties.Title = storageFile.DisplayName;
                eventArgs.Request.Data.SetStorageItems(new List<StorageFile> { storageFile });
            });
            dataTransferManager.DataRequested += handler;
            DataTransferManager.ShowShareUI();
        }

        /// <summary>
        /// Saves the photo at the given address to the library.
        /// Will block the current thread, cannot be run on the UI thread as we need to process events on the
        /// UI thread and it will be busy processing this function!
        /// </summary>
        /// <param name="photoUri"></param>
        private static StorageFile SavePhotoSynchronous(string photoUri)
        {
            lock (saveLock)
            {
                barrier = new ManualResetEvent(false);
                error = null;
                image = null;
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    photoImage = new BitmapImage();
                    photoImage.CreateOptions = BitmapCreateOptions.None;
                    photoImage.UriSource = new Uri(photoUri, UriKind.Absolute);
                    photoImage.ImageOpened += new EventHandler<RoutedEventArgs>(PhotoImage_ImageOpened);
                });

                // Blocking Wait, we need the image to be loaded inside a UI event before we can save!

                if (!barrier.WaitOne(5000)) // Timeout is 5 seconds
                {
                    throw new TimeoutException("Timed out waiting for a SavePhoto operation to complete.");
                }

                if (error != null) // Pass the exceptions up to the top level
                {
                    throw error;
                }

                return image;
            }
        }

        private static async void PhotoImage_ImageOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                WriteableBitmap writableBitmap = new WriteableBitmap(photoImage);

                using (MemoryStream jpegPhotoStream = new MemoryStream())
                {
                    writableBitmap.SaveJpeg(jpegPhotoStream, writableBitmap.PixelWidth, writableBitmap.PixelHeight, 0, 100);

                    jpegPhotoStream.Seek(0, SeekOrigin.Begin);

                    DateTime now = DateTime.Now;
                    string fileName = String.Format("FB_{0}{1}{2}_{3}_{4}_{5}",
                                                        now.Year,
                                                        now.Month.ToString("D2"),
                                                        now.Day.ToString("D2"),
                                                        now.Hour.ToString("D2"),
                                                        now.Minute.ToString("D2"),
                                                        now.Second.ToString("D2"));
         
                    image = await KnownFolders.SavedPictures.CreateFileAsync(string.Format("{0}_Saved_Picture.jpg", fileName));
                    using (var stream = await image.OpenStreamForWriteAsync())
                    {
                        await jpegPhotoStream.CopyToAsync(stream);
                        stream.Close();
                    }

                    jpegPhotoStream.Close();
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                barrier.Set();
            }
        }
    }
}
