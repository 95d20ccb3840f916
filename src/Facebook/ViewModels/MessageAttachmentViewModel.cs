using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Facebook.Localization;
using Facebook.Models.Messaging;
using Facebook.Services;
using Facebook.Utils;
using Facebook.ViewModels.Messaging;
using Microsoft.Phone.Controls;

namespace Facebook.ViewModels
{
    using Facebook.ViewModels.Helpers;

    /// <summary>
    /// Provides an object from the thread's views .. 
    /// Photos and Photo Albums
    /// </summary>
    public class MessageAttachmentViewModel : LoadableViewModel
    {
        /// <summary>
        /// The thread id associated with the the image(s)
        /// </summary>
        private String threadId;

        /// <summary>
        /// private member for CurrentPosition
        /// </summary>
        private int currentPosition = 0;

        /// <summary>
        /// Property that can be used to store initial URL for a single image
        /// CurrentImageUri will return this value if there are no images in Attachments
        /// </summary>
        private readonly string initialImageUri;

        /// <summary>
        /// Private thread view model.
        /// Intent is to reuse existing code to pull out photo attachmenets
        /// It is disposable, so we don't want to share the one used in this viewmodel.
        /// </summary>
        private readonly ThreadDetailVm threadVm;

        /// <summary>
        /// Action that will be invoked to return back to Message Profile after sharing.
        /// </summary>
        private readonly Action goBackAction;

        /// <summary>
        /// Property that can be used to identify the threadId for the albums
        /// </summary>
        public String ThreadId
        {
            get
            {
                return threadId;
            }

            set
            {
                if (threadId != value)
                {
                    threadId = value;
                    RaisePropertyChanged(() => ThreadId);
                }
            }
        }

        /// <summary>
        /// User for image. Used when single image.
        /// </summary>
        public string InitialImageUri
        {
            get
            {
                return initialImageUri;
            }
        }

        /// <summary>
        /// Selects photo to display as a starting point for this view.
        /// </summary>
        public void ShowStartingPhoto()
        {
            // Check for null
            if (Attachments == null)
            {
                return;
            }

            var selectedPhoto = Attachments.FirstOrDefault(a => a.HiResUri.AbsoluteUri == initialImageUri);

            if (selectedPhoto != null)
            {
                this.SelectedPhotoItem = selectedPhoto;
            }
        }

        /// <summary>
        /// The collection of of photos to show
        /// </summary>
        public ObservableCollection<IThumbnailEnabledImage> Attachments
        {
            get
            {
                return attachments;
            }

            private set
            {
                attachments = value;
                RaisePropertyChanged(() => Attachments);
            }
        }

        private ObservableCollection<IThumbnailEnabledImage> attachments;

        /// <summary>
        /// The current selected Photo Item
        /// </summary>
        public IThumbnailEnabledImage SelectedPhotoItem
        {
            get
            {
                if (Attachments == null || CurrentPosition < 0 || CurrentPosition > Attachments.Count - 1)
                {
                    return new ThumbnailImage(null, null);
                }

                return Attachments[CurrentPosition];
            }

            set
            {
                if (Attachments != null && value != null)
                {
                    int index = Attachments.IndexOf(value);
                    this.CurrentPosition = index;
                    this.RaisePropertyChanged(() => this.SelectedPhotoItem);
                }
            }
        }

        /// <summary>
        /// Current position in the laert
        /// </summary>
        public int CurrentPosition
        {

            get { return currentPosition; }
            set
            {
                if (value != this.currentPosition)
                {
                    this.currentPosition = value;
                    this.RaisePropertyChanged(() => this.CurrentPosition);
                    this.RaisePropertyChanged(() => this.CurrentImageUri);
                }
            }
        }

        /// <summary>
        /// Current image uri for the position
        /// </summary>
        public string CurrentImageUri
        {
            get
            {
                if (CurrentPosition >= 0 &&
                        Attachments != null &&
                        Attachments.Count - 1 >= CurrentPosition)
                {
                    return Attachments.ElementAt(CurrentPosition).GetImage().AbsoluteUri;
                }

                return initialImageUri;
            }
        }

        /// <summary>
        /// property for showing the saving photo message
        /// </summary>
        public bool ShowSavePhotoMessage
        {
            get
            {
                return this.showSavePhotoMessage;
            }

            set
            {
                this.showSavePhotoMessage = value;
                RaisePropertyChanged(() => this.ShowSavePhotoMessage);
            }
        }

        private bool showSavePhotoMessage;

        /// <summary>
        /// property for showing the sharing photo message
        /// </summary>
        public bool ShowSharePhotoMessage
        {
            get
            {
                return this.showSharePhotoMessage;
            }

            set
            {
                this.showSharePhotoMessage = value;
                RaisePropertyChanged(() => this.ShowSharePhotoMessage);
            }
        }

        private bool showSharePhotoMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageAttachmentViewModel"/> class.
        /// </summary>
        /// <param name="threadId">The thread id used to load the attachments.</param>
        /// <param name="initialImageUri">The image to preload.</param>
        /// <param name="goBackAction">The action to invoke to go back after sharing.</param>
        public MessageAttachmentViewModel(String threadId, string initialImageUri,Action goBackAction)
        {
            this.threadId = threadId;

            this.threadVm = new ThreadDetailVm();
            this.threadVm.ThreadId = this.threadId;
            this.threadVm.ThreadLoaded += threadVm_ThreadLoaded;

            this.initialImageUri = initialImageUri;

            this.goBackAction = goBackAction;
        }

        /// <summary>
        /// Loads the message thread.
        /// </summary>
        /// <param name="isRefresh">Designates this is a refresh.</param>
        public override void Load(bool isRefresh)
        {
            this.threadVm.Load(isRefresh);
        }

        /// <summary>
        /// Unregisters the event handlers.
        /// </summary>
        public override void UnwireEventHandlers()
        {
          
        }

        /// <summary>
        /// Reacts to an on thread view model loaded event by populating the attachments and the current position.
        /// </summary>
        /// <param name="sender">The sender of the message thread loaded event.</param>
        /// <param name="e">The event arguments.</param>
        private void threadVm_ThreadLoaded(object sender, EventArgs e)
        {
            var mapped = this.GetAttachedImages().Select(i => new ThumbnailImage(new Uri(i.ImageData.Url), new Uri(i.ImageData.PreviewUrl)));

            this.Attachments = new ObservableCollection<IThumbnailEnabledImage>(mapped.OfType<IThumbnailEnabledImage>());
            this.CurrentPosition = mapped.Select(i => i.GetThumbnailImage().AbsoluteUri).ToList().IndexOf(this.initialImageUri);
        }

        /// <summary>
        /// Returns the attached images to this thread.
        /// </summary>
        /// <returns>The enumerable attached images.</returns>
        private IEnumerable<UnifiedMessageAttachment> GetAttachedImages()
        {
            if (this.threadVm != null && this.threadVm.MessagesAndActions != null)
            {
                return 
                    this.threadVm.MessagesAndActions
                                .SelectMany(m => m.AttachedImages ?? Enumerable.Empty<UnifiedMessageAttachment>())
                                .Where(i => i.IsImage);
            }

            return null;
        }

        /// <summary>
        /// Saves the current photo.
        /// </summary>
        public async void SaveCurrentPhoto()
        {
            try
            {
                this.ShowSavePhotoMessage = true;
                await SaveAndSharePhotoHelper.SavePhoto(this.CurrentImageUri);
            }
            catch (Exception)
            {
                MessageBox.Show(StringLibrary.PhotoSaveError);
            }
            finally
            {
                this.ShowSavePhotoMessage = false;
            }
        }

        /// <summary>
        /// Shares the current photo.
        /// </summary>
        public async void ShareCurrentPhoto()
        {
            try
            {
                this.ShowSharePhotoMessage = true;

                var storageFile = await SaveAndSharePhotoHelper.SavePhoto(this.CurrentImageUri);

                SaveAndSharePhotoHelper.SharePhoto(storageFile);

                this.goBackAction();
            }
            catch (Exception)
            {
                MessageBox.Show(StringLibrary.PhotoShareError);
            }
            finally
            {
                this.ShowSharePhotoMessage = false;
            }
        }
    }
}
