/*
 * Turns the current user's saved LockScreen settings into lock-screen JPEGs and rotates the
 * phone's lock screen through them. GenerateSingleImage reloads the settings, takes the next
 * photos from the PhotosWebUris queue, parses a XAML preview and starts each named Image loading.
 * Every ImageOpened sets one flag and calls BuildTemplate. Once all five flags are set,
 * BuildTemplate renders the preview to a bitmap, writes it to isolated storage, appends its path,
 * optionally applies it and saves the settings. UpdateLockScreenImage steps through the stored
 * paths, and PurgeImages drops deleted files from them.
 */
using Facebook.Models;
using Microsoft.Phone.Shell;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Facebook.Services;
using Facebook.Extensions;


namespace Facebook.Common.Helpers
{
    public class LockScreenImageGenerator
    {
        private string fileName;
        private Uri largePhoto;
        private Uri thumbnailPhoto1;
        private Uri thumbnailPhoto2;
        private Uri thumbnailPhoto3;
        /// <summary>
        /// Parsed again by UpdatePreview for each generation and never attached to a page;
        /// PrepareImage fills its named Image children and BuildTemplate renders it.
        /// </summary>
        private FrameworkElement preview;
        /// <summary>
        /// The five load flags are reset at the start of each generation; BuildTemplate renders
        /// only when all of them are true.
        /// </summary>
        private bool mainImageLoaded = false;
        private bool childImage1Loaded = false;
        private bool childImage2Loaded = false;
        private bool childImage3Loaded = false;
        private bool bottomAdornerLoaded = false;
        /// <summary>
        /// Reloaded from the repository at the start of each public method; BuildTemplate adds to
        /// this same object and saves it.
        /// </summary>
        private LockScreen lockScreen;
        private Random random = new Random();
        private LockScreenRepository repository = new LockScreenRepository();

        /// <summary>
        /// Generates images one after another, not in parallel. Each completion callback decrements
        /// count and recurses, so count 3 runs three generations, each starting only after the
        /// previous BuildTemplate invoked its callback. The try covers only the synchronous part,
        /// because the real work runs later on the dispatcher. If a generation never reaches its
        /// callback, the remaining ones are not started.
        /// </summary>
        public void CreateImages(int count)
        {
            if (count > 0)
            {
                try
                {
                    this.GenerateSingleImage(false, () =>
                    {
                        count -= 1;
                        this.CreateImages(count);
                    });
                }
                catch (Exception ex)
                {
                }
            }
        }

        public void GenerateSingleImage(bool updateLockScreen, Action onImageGenerated = null)
        {
            // Nothing is generated without settings. The checks below also require at least one
            // photo URI and, outside the YourPhotos album type, at least one selected album.
            lockScreen = repository.Load();

            if (lockScreen == null)
            {
                return;
            }

            if (lockScreen.AlbumType == LockScreenAlbumType.YourPhotos)
            {
                if (!lockScreen.PhotosWebUris.Any())
                {
                    return;
                }
            }
            else
            {
                if (!lockScreen.Albums.Where(a => a.Selected).Any() || !lockScreen.PhotosWebUris.Any())
                {
                    return;
                }
            }

            // XAML parsing, Image elements and BitmapImage loading belong on the UI thread, so the
            // rest is queued to the dispatcher and this method returns before any image exists.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                this.UpdatePhotoUri();

                // Cleared before any load starts, so flags left over from a previous generation
                // cannot satisfy BuildTemplate early.
                this.childImage1Loaded = false;
                this.childImage2Loaded = false;
                this.childImage3Loaded = false;
                this.bottomAdornerLoaded = false;
                this.mainImageLoaded = false;

                // A single full-screen photo: one Image sized to the whole screen, whose loaded
                // callback sets all five flags at once.
                if (lockScreen.IsFullScreenImage)
                {
                    this.PrepareImage(
                      0,
                      0,
                      ResolutionHelper.DeviceHeight,
                      ResolutionHelper.DeviceWidth,
                      Stretch.UniformToFill,
                      this.largePhoto,
                      "MainImage",
                      this.SetFullMainImageLoaded,
                      updateLockScreen,
                      100,
                      onImageGenerated);
                }
                else
                {
                    // The collage geometry comes from the screen size. On 768x1280, mainImageHeight is
                    // 396.8; each thumbnail is 153.6 high and (768 - 10) / 3 ≈ 252.67 wide.
                    // thumbnailRowTop, 401.8, is 5 below the main image.
                    double mainImageHeight = ResolutionHelper.DeviceHeight * 0.31;
                    double mediumImageHeight = ResolutionHelper.DeviceHeight * 0.12;
                    double imageWidth = (ResolutionHelper.DeviceWidth - 10) / 3;
                    double thumbnailRowTop = mainImageHeight + 5;
                    double bottomAdornerTop = 0;
                    double bottomAdornerHeight = ResolutionHelper.DeviceHeight;
                    Uri bottomAdornerUri = new Uri("/Assets/LockScreenAdorner.png", UriKind.Relative);

                    this.PrepareImage(
                        0,
                        0,
                        mainImageHeight,
                        ResolutionHelper.DeviceWidth,
                        Stretch.UniformToFill,
                        this.largePhoto,
                        "MainImage",
                        this.SetMainImageLoaded,
                        updateLockScreen,
                        100,
                        onImageGenerated);

                    this.PrepareImage(
                        0,
                        thumbnailRowTop,
                        mediumImageHeight,
                        imageWidth,
                        Stretch.UniformToFill,
                        this.thumbnailPhoto1,
                        "ThumbnailPhoto1",
                        this.SetChildImage1Loaded,
                        updateLockScreen,
                        100,
                        onImageGenerated);

                    // Thumbnail lefts are 0, imageWidth + 5 and 2 * imageWidth + 10, so the three
                    // are separated by 5-pixel gaps and the last ends at 3 * 252.67 + 10 ≈ 768,
                    // the right edge.
                    this.PrepareImage(
                        imageWidth + 5,
                        thumbnailRowTop,
                        mediumImageHeight,
                        imageWidth,
                        Stretch.UniformToFill,
                        this.thumbnailPhoto2,
                        "ThumbnailPhoto2",
                        this.SetChildImage2Loaded,
                        updateLockScreen,
                        100,
                        onImageGenerated);

                    this.PrepareImage(
                        (imageWidth * 2) + 10,
                        thumbnailRowTop,
                        mediumImageHeight,
                        imageWidth,
                        Stretch.UniformToFill,
                        this.thumbnailPhoto3,
                        "ThumbnailPhoto3",
                        this.SetChildImage3Loaded,
                        updateLockScreen,
                        100,
                        onImageGenerated);

                    // Stretch.Fill and a z-index of 10 against the photos' 100 stretch the adorner
                    // over the whole screen, beneath the photos.
                    this.PrepareImage(
                        0,
                        bottomAdornerTop,
                        bottomAdornerHeight,
                        ResolutionHelper.DeviceWidth,
                        Stretch.Fill,
                        bottomAdornerUri,
                        "BottomAdorner",
                        this.SetAdornerLoaded,
                        updateLockScreen,
                        10,
                        onImageGenerated);
                }                
            });
        }

        /// <summary>
        /// Advances CurrentLockScreenIndex with wrap-around and applies that image. With 3 paths,
        /// index 1 becomes 2, while 2 (the last) or any out-of-range value becomes 0. The settings
        /// are saved even when there are no paths.
        /// </summary>
        public void UpdateLockScreenImage()
        {
            lockScreen = repository.Load();

            if (lockScreen == null)
                return;

            if (lockScreen.GeneratedImageLocalPaths != null && lockScreen.GeneratedImageLocalPaths.Count > 0)
            {
                if (lockScreen.CurrentLockScreenIndex < 0 || lockScreen.CurrentLockScreenIndex >= (lockScreen.GeneratedImageLocalPaths.Count - 1))
                {
                    lockScreen.CurrentLockScreenIndex = 0;
                }
                else
                {
                    lockScreen.CurrentLockScreenIndex += 1;
                }

                SetLockScreenImage(lockScreen.GeneratedImageLocalPaths[lockScreen.CurrentLockScreenIndex]);
            }
            repository.Save(lockScreen);
        }

        public void PurgeImages()
        {
            lockScreen = repository.Load();

            if (lockScreen == null)
                return;

            // Paths are removed from the list by exact string match with the returned names, and
            // the settings are saved only when something was deleted.
            List<String> deletedFiles = IsoStorageFileExtensions.PurgeLockScreenIamges();

            foreach (String filename in deletedFiles)
            {
                lockScreen.GeneratedImageLocalPaths.Remove(filename);
            }

            if (deletedFiles.Count > 0)
            {
                repository.Save(lockScreen);
            }
        }

        public void SetLockscreenToDefaultImage()
        {
            // A packaged image addressed by ms-appx; like any other image, it is applied only when
            // this app is the lock-screen provider.
            Uri uri = (new Uri("ms-appx:///DefaultLockScreen.jpg", UriKind.Absolute));
            SetLockScreenImage(uri);
        }

        /// <summary>
        /// Positions and sizes the named Image in the preview and starts loading uri into it;
        /// completed runs from ImageOpened with the two pass-through arguments. If no element has
        /// that name, or the image fails to load, that image's flag is never set and BuildTemplate
        /// never renders this generation.
        /// </summary>
        private void PrepareImage(double left, double top, double height, double width, Stretch stretch, Uri uri, string imageName, Action<bool, Action> completed, bool updateLockScreen, int depthIndex, Action onImageGenerated)
        {
            var image = this.preview.FindVisualChild(imageName) as Image;

            if (image != null)
            {
                Canvas.SetTop(image, top);
                Canvas.SetLeft(image, left);
                Canvas.SetZIndex(image, depthIndex);
                image.Margin = new Thickness(left, top, 0, 0);
                image.HorizontalAlignment = HorizontalAlignment.Left;
                image.VerticalAlignment = VerticalAlignment.Top;
                Grid.SetRow(image, 0);
                Grid.SetColumn(image, 0);
                Grid.SetRowSpan(image, 3);
                Grid.SetColumnSpan(image, 3);
                image.Stretch = stretch;
                image.Height = height;
                image.Width = width;
                // BitmapCreateOptions.None starts decoding as soon as UriSource is set, instead of
                // waiting until the image is displayed, which an off-screen preview never is.
                var bitmap = new BitmapImage { CreateOptions = BitmapCreateOptions.None };

                bitmap.ImageFailed += (s, e) =>
                {
                };

                bitmap.ImageOpened += (s, e) =>
                {
                    completed(updateLockScreen, onImageGenerated);
                };

                bitmap.UriSource = uri;
                image.Source = bitmap;
            }
        }

        private void SetFullMainImageLoaded(bool updateLockScreen, Action onImageGenerated)
        {
            this.childImage1Loaded = true;
            this.childImage2Loaded = true;
            this.childImage3Loaded = true;
            this.bottomAdornerLoaded = true;
            this.mainImageLoaded = true;
            this.BuildTemplate(updateLockScreen, onImageGenerated);
        }

        private void SetMainImageLoaded(bool updateLockScreen, Action onImageGenerated)
        {
            this.mainImageLoaded = true;
            this.BuildTemplate(updateLockScreen, onImageGenerated);
        }

        private void SetChildImage1Loaded(bool updateLockScreen, Action onImageGenerated)
        {
            this.childImage1Loaded = true;
            this.BuildTemplate(updateLockScreen, onImageGenerated);
        }

        private void SetChildImage2Loaded(bool updateLockScreen, Action onImageGenerated)
        {
            this.childImage2Loaded = true;
            this.BuildTemplate(updateLockScreen, onImageGenerated);
        }

        private void SetChildImage3Loaded(bool updateLockScreen, Action onImageGenerated)
        {
            this.childImage3Loaded = true;
            this.BuildTemplate(updateLockScreen, onImageGenerated);
        }

        private void SetAdornerLoaded(bool updateLockScreen, Action onImageGenerated)
        {
            this.bottomAdornerLoaded = true;
            this.BuildTemplate(updateLockScreen, onImageGenerated);
        }

        /// <summary>
        /// Every loaded callback calls this, but only the call that finds all five flags set does
        /// any work. In a collage the flags can arrive in any order, and the fifth call renders.
        /// </summary>
        private void BuildTemplate(bool updateLockScreen, Action onImageGenerated)
        {
            // An exception anywhere here is caught and logged; onImageGenerated is still
            // called, so a CreateImages chain goes on.
            try
            {
                if (this.mainImageLoaded && this.childImage1Loaded && this.childImage2Loaded && this.childImage3Loaded && this.bottomAdornerLoaded)
                {
                    // The preview is not in the visual tree, so it is sized to the screen and laid
                    // out explicitly before Render.
                    this.preview.Width = ResolutionHelper.DeviceWidth;
                    this.preview.Height = ResolutionHelper.DeviceHeight;
                    this.preview.InvalidateMeasure();
                    this.preview.InvalidateArrange();
                    this.preview.UpdateLayout();

                    var newWB = new WriteableBitmap(ResolutionHelper.DeviceWidth, ResolutionHelper.DeviceHeight);
                    newWB.Render(this.preview, null);
                    newWB.Invalidate();
                    // The local clock's ticks give each image a distinct name under
                    // LockScreenImages, as long as two images are not written within the same
                    // tick.
                    this.fileName = "LockScreenImages/" + DateTime.Now.Ticks.ToString() + ".jpg";
                    IsoStorageFileExtensions.WriteImage("LockScreenImages", this.fileName, newWB);
                    this.lockScreen.GeneratedImageLocalPaths.Add(this.fileName);
                    if (updateLockScreen)
                    {
                        this.SetLockScreenImage(fileName);
                    }
                    // Saving here also persists the photo queue rotated by UpdatePhotoUri, so the
                    // next generation starts from the following photo.
                    repository.Save(lockScreen);

                    if (onImageGenerated != null)
                    {
                        onImageGenerated();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("Lockscreen image generation failed, Exception: {0}", ex);

                if (onImageGenerated != null)
                {
                    onImageGenerated();
                }
            }
        }

        private void SetLockScreenImage(string fileName)
        {
            var uriString = "ms-appdata:///local/" + fileName;
            Uri uri = new Uri(uriString, UriKind.Absolute);
            SetLockScreenImage(uri);
        }

        private void SetLockScreenImage(Uri uri)
        {
            // When this app is not the chosen lock-screen provider, nothing is changed.
            bool isProvided = global::Windows.Phone.System.UserProfile.LockScreenManager.IsProvidedByCurrentApplication;

            if (isProvided)
            {
                try
                {
                    // The image is set only when it differs from the one already shown, and a
                    // failure is logged rather than thrown.
                    if (global::Windows.Phone.System.UserProfile.LockScreen.GetImageUri() != uri)
                    {
                        global::Windows.Phone.System.UserProfile.LockScreen.SetImageUri(uri);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write("Lockscreen failed to set with uri: {0}, Exception: {1}", uri, ex);
                }
            }
        }

        private void UpdatePhotoUri()
        {
            // Three rotations plus a Peek: from [A, B, C, D] the large photo is A, the thumbnails
            // are B, C and D, and the queue becomes [D, A, B, C]. With one photo, all four are the
            // same.
            if (this.lockScreen != null && this.lockScreen.PhotosWebUris != null && this.lockScreen.PhotosWebUris.Count > 0)
            {
                this.largePhoto = this.GetNextImageUrl(this.lockScreen.PhotosWebUris);
                this.thumbnailPhoto1 = this.GetNextImageUrl(this.lockScreen.PhotosWebUris);
                this.thumbnailPhoto2 = this.GetNextImageUrl(this.lockScreen.PhotosWebUris);
                this.thumbnailPhoto3 = this.lockScreen.PhotosWebUris.Peek();

                UpdatePreview();
            }
        }

        private Uri GetNextImageUrl(Queue<Uri> photoUris)
        {
            var uri = photoUris.Dequeue();
            photoUris.Enqueue(uri);
            return uri;
        }

        /// <summary>
        /// A new preview is parsed for each generation; its x:Name values must match the names
        /// PrepareImage looks up.
        /// </summary>
        private void UpdatePreview()
        {
            if (this.lockScreen.IsFullScreenImage)
            {
                const string Template1Xaml = @"<Grid xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">
                                <Image x:Name=""MainImage"" Stretch=""UniformToFill"" Source=""{Binding LargePhoto}"" />
                        </Grid>";

                this.preview = XamlReader.Load(Template1Xaml) as FrameworkElement;
            }
            else
            {
                const string Template2Xaml = @"<Grid xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" VerticalAlignment=""Stretch"" HorizontalAlignment=""Stretch"">
                                <Grid.RowDefinitions>
                                    <RowDefinition Height=""400"" />
                                    <RowDefinition Height=""300"" />
                                    <RowDefinition Height=""*"" />
                                </Grid.RowDefinitions>
                                <Grid.ColumnDefinitions>
                                    <ColumnDefinition Width=""*"" />
                                    <ColumnDefinition Width=""*"" />
                                    <ColumnDefinition Width=""*"" />
                                </Grid.ColumnDefinitions>
                                <Image x:Name=""MainImage"" Stretch=""UniformToFill"" Grid.Row=""0"" Grid.ColumnSpan=""3"" Source=""{Binding LargePhoto}"" />
                                <Image x:Name=""ThumbnailPhoto1"" Stretch=""UniformToFill"" Grid.Row=""1"" Grid.Column=""0"" Source=""{Binding ThumbnailPhoto1}"" />
                                <Image x:Name=""ThumbnailPhoto2"" Stretch=""UniformToFill"" Grid.Row=""1"" Grid.Column=""1"" Source=""{Binding ThumbnailPhoto2}"" />
                                <Image x:Name=""ThumbnailPhoto3"" Stretch=""UniformToFill"" Grid.Row=""1"" Grid.Column=""2"" Source=""{Binding ThumbnailPhoto3}"" />
                                <Image x:Name=""BottomAdorner"" Stretch=""Fill"" Grid.Row=""2"" Grid.ColumnSpan=""3"" Source=""/Assets/Images/LockScreenBackground.png"" />
                        </Grid>";

                this.preview = XamlReader.Load(Template2Xaml) as FrameworkElement;
            }
        }
    }
}
