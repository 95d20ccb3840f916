/*
 * Backs a photo viewer page: it loads an album's photos through the album service, shows one photo
 * at a time, and loads that photo's tags, comments and likes through the photo service. Photos and
 * MediaViewerImages are two parallel lists that stay aligned by index. CurrentPosition selects the
 * current photo, and each change starts a fetch whose result is dropped if the user has moved on
 * by the time it arrives. User actions such as liking, commenting, editing, deleting, tagging and
 * setting a profile picture go to FacebookData or the photo service, and their outcome reaches the
 * page through Action<bool, bool> callbacks, most of them dispatched to the UI thread.
 * CurrentHeight and CurrentWidth should be set before photos arrive, because they size every image
 * when Photos is assigned.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Facebook.Api;
using Facebook.Extensions;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using Facebook.Services.ServiceEventArgs;
using Facebook.ViewModels.Helpers;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;
using Windows.Storage;

#endregion

#pragma warning disable 1591

namespace Facebook.ViewModels
{
    /// <summary>
    /// Implements ICanPost through the CanPost property, which the page uses to enable or disable
    /// its post controls.
    /// </summary>
    public class PhotoPageViewModel : LoadableViewModel, ICanPost
    {
        private readonly AlbumService albumService;
        private readonly PhotoService photoService;
        /// <summary>
        /// Starts as an empty collection rather than null, so the first assignment to Comments goes
        /// through the merge path and the bound list object stays the same.
        /// </summary>
        private ObservableCollection<Comment> comments = new ObservableCollection<Comment>();
        /// <summary>
        /// While this is false, the CurrentPosition setter runs its reload even when the position
        /// has not changed. It is false on the first load and is reset by ReloadPhotoInformation.
        /// </summary>
        private bool isPastInitialLoad;
        private bool tagsButtonEnabled;
        private double currentHeight;
        private PageOrientation currentOrientation;
        private int currentPosition;
        private double currentWidth;
        /// <summary>
        /// URI of the image the caller was already showing. ConvertToThumbnailImages reuses it as
        /// the small source for the matching photo, and saving or sharing writes it out.
        /// </summary>
        private string existingPhotoUri;
        private bool isOverlayShowing;
        private bool isTagPhotoMode;
        private bool likesCommentsOverlayIsOpen;
        private double mediaViewHeight;
        private ObservableCollection<IThumbnailEnabledImage> mediaViewerImages;
        private Album photoAlbum;
        private PhotoAppBarViewModel photoAppBarViewModel;
        private string photoId;
        private bool photoLoaded;
        private ObservableCollection<Photo> photos;
        /// <summary>
        /// Only the most recent id passed to DeleteComment is kept here. OnDeleteCommentCompleted
        /// removes comments by this id, not by the id its own request carried.
        /// </summary>
        private string selectedCommentForDeletion;
        private PhotoInformation selectedPhotoInformation;
        private bool showActionCancelBar;
        private bool showMakeProfileButton;
        private bool showSavePhotoButton;
        private bool showSharePhotoButton;
        private bool showSavePhotoMessage;
        private bool showSharePhotoMessage;
        /// <summary>
        /// When true, the Photos setter opens on index 0 instead of the photo matching photoId.
        /// </summary>
        private bool showMostRecentPhoto;
        private bool isAlbumTagged;
        private string photoLink;
        private bool isObjectId;
        /// <summary>
        /// Combined with a loaded SelectedPhotoInformation in the CanPost getter. It is cleared
        /// while a comment post or edit is in flight.
        /// </summary>
        private bool canPost = true;
        private string albumId;
        private bool likePostIsEnabled = true;

        public PhotoPageViewModel(PhotoService photoService, AlbumService albumService)
        {
            this.photoService = photoService;
            this.albumService = albumService;
            PhotoAppBarViewModel = new PhotoAppBarViewModel();
            // Stays subscribed for the whole life of the view model, so every album load,
            // including the follow-up full load, flows into AlbumService_PhotosUpdated.
            this.albumService.PhotosUpdated += AlbumService_PhotosUpdated;
        }

        public event EventHandler<FriendSelectorEventArgs> FriendSelectorRequested;

        public event EventHandler GoBack;

        public event EventHandler<PhotoChangedEventArgs> PhotoLoadedChanged;

        /// <summary>
        /// Reads the like flag from the per-photo information that was fetched, not from the Photos
        /// list. It is false until that information has arrived.
        /// </summary>
        public bool AlreadyLiked
        {
            get
            {
                return SelectedPhotoInformation != null && SelectedPhotoInformation.LikeInfo != null && SelectedPhotoInformation.LikeInfo.UserLikes;
            }
        }

        public bool CanComment
        {
            // Each of these Can* getters checks Count > CurrentPosition before indexing, so they
            // return false rather than throw while Photos is still empty or shorter than the
            // position.
            get { return Photos != null && Photos.Count > CurrentPosition && Photos[CurrentPosition].CommentInfo != null && selectedPhotoInformation != null && Photos[CurrentPosition].CommentInfo.CanComment; }
        }

        public bool CanDelete
        {
            get { return Photos != null && Photos.Count > CurrentPosition && Photos[CurrentPosition].CanDelete; }
        }

        /// <summary>
        ///     Can like if the photo has a like info object and if the selectedphotoinformation is not null.
        /// </summary>
        public bool CanLike
        {
            get { return Photos != null && Photos.Count > CurrentPosition && Photos[CurrentPosition].LikeInfo != null && selectedPhotoInformation != null && Photos[CurrentPosition].LikeInfo.CanLike; }
        }

        public bool CanMakeProfilePicture
        {
            // True if the user owns the photo or is tagged in it. UserIsTagged looks at the tags
            // of the loaded SelectedPhotoInformation.
            get { return UserOwnsPhoto || UserIsTagged; }
        }

        public bool CanPost
        {
            get
            {
                // False until photo information has been loaded, even if canPost is true, so
                // nothing can be posted against a photo whose object ids are not known yet.
                return canPost && selectedPhotoInformation != null;
            }
            set
            {
                if (canPost != value)
                {
                    canPost = value;
                    RaisePropertyChanged(() => CanPost);
                }
            }
        }

        public string Caption
        {
            get
            {
                if (Photos != null && Photos.Count > CurrentPosition)
                {
                    // When tags exist, they are wrapped in a Tags object so PostHelper can turn
                    // the tagged names in the caption into rich text. Otherwise the raw caption is
                    // returned.
                    if (Photos[CurrentPosition].Tags != null && Photos[CurrentPosition].Tags.Count > 0)
                    {
                        var tags = new Tags { Tag = Photos[CurrentPosition].Tags };
                        return PostHelper.GetTaggedText(Photos[CurrentPosition].Caption, tags, null, null, "comment");
                    }

                    return Photos[CurrentPosition].Caption;
                }

                return null;
            }
        }

        public string CommentCount
        {
            get
            {
                if (Photos != null && Photos.Count > CurrentPosition && Photos[CurrentPosition].CommentInfo != null)
                {
                    // Formats with "N0" in the current culture, so 1234 becomes "1,234" under an
                    // English culture. A count of zero gives null while the overlay is closed, so
                    // no "0" is shown on the photo.
                    var count = Photos[CurrentPosition].CommentInfo.CommentCount.ToString("N0");
                    if (Photos[CurrentPosition].CommentInfo.CommentCount == 0 && !LikesCommentsOverlayIsOpen)
                    {
                        count = null;
                    }

                    return count;
                }

                return null;
            }
        }

        public string CommentHeader
        {
            get
            {
                if (Photos != null && Photos.Count > CurrentPosition && Photos[CurrentPosition].CommentInfo != null)
                {
                    var count = Photos[CurrentPosition].CommentInfo.CommentCount;
                    // Only counts above one take the plural label, so both 0 and 1 get the
                    // singular one.
                    var label = count > 1 ? StringLibrary.LabelComments : StringLibrary.LabelComment;
                    return label;
                }

                return null;
            }
        }
        public ObservableCollection<Comment> Comments
        {
            get
            {
                return comments;
            }

            set
            {
                // The merge runs on the UI thread, so this setter can be called from task
                // continuations.
                ExecuteOnUIThread(() =>
                {
                    if (value != comments)
                    {
                        if (comments == null)
                        {
                            comments = value;
                            RaisePropertyChanged(() => Comments);
                        }
                        else
                        {
                            // A null value is treated as an empty list, which clears every
                            // existing comment. Items are merged in place: for example, with old
                            // [A, B, C] and new [A, B2], where B2 has B's id but a different
                            // LikeCount, slot 1 becomes B2 and slot 2 is removed, leaving [A, B2].
                            var items = value ?? new ObservableCollection<Comment>();

                            for (var i = 0; i < Math.Min(items.Count, comments.Count); i++)
                            {
                                // Same-index items with different ids are replaced outright.
                                // Matching ids are replaced only when a like field changed, so
                                // unchanged rows keep their existing objects.
                                if (comments[i].CommentId != items[i].CommentId)
                                {
                                    comments[i] = items[i];
                                }
                                else
                                {
                                    if (comments[i].UserLikes != items[i].UserLikes ||
                                        comments[i].LikeCount != items[i].LikeCount ||
                                        comments[i].CanLike != items[i].CanLike)
                                    {
                                        comments[i] = items[i];
                                    }
                                }
                            }

                            // New items past the old length are appended in order.
                            for (var i = comments.Count; i < items.Count; i++)
                            {
                                comments.Add(items[i]);
                            }

                            // Reverse for loop used to avoid another Math.Min call
                            if (comments.Count > items.Count)
                            {
                                for (var i = comments.Count - 1; i >= items.Count; i--)
                                {
                                    comments.RemoveAt(i);
                                }
                            }
                        }
                    }
                });
            }
        }

        public string CommentsStatus
        {
            get
            {
                var status = Status;

                // A status set by the base class, such as the loading message, takes priority. The
                // "no comments" text appears only after loading has finished and an empty comment
                // list was actually fetched, not while the list is still null.
                if (string.IsNullOrEmpty(status) && !IsLoading && SelectedPhotoInformation != null && SelectedPhotoInformation.Comments != null && SelectedPhotoInformation.Comments.Count == 0)
                {
                    status = StringLibrary.MessageNoComments;
                }

                return status;
            }
        }
        public Visibility CommentsStatusVisibility
        {
            get
            {
                // Returns Visible only when loading is over and Comments is an empty list. This is
                // the state in which the empty-comments message is shown.
                if (IsLoading || (Comments == null))
                {
                    return Visibility.Collapsed;
                }

                if (Comments == null || !Comments.Any())
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }
        public Visibility LoadingVisibility
        {
            get
            {
                // Reading this property also raises a change for CommentsStatusVisibility, so a
                // binding that re-reads the loading state re-checks the empty-comments message
                // too.
                RaisePropertyChanged(() => CommentsStatusVisibility);
                return IsLoading ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public double CurrentHeight
        {
            get
            {
                return currentHeight;
            }

            set
            {
                currentHeight = value;
                RaisePropertyChanged(() => CurrentHeight);
            }
        }

        public PageOrientation CurrentOrientation
        {
            get
            {
                return currentOrientation;
            }

            set
            {
                currentOrientation = value;
                RaisePropertyChanged(() => CurrentOrientation);
            }
        }
        public IThumbnailEnabledImage SelectedPhotoItem
        {
            get
            {
                // An out-of-range position or a missing list yields a placeholder image with null
                // URIs instead of an exception.
                if (MediaViewerImages == null || CurrentPosition < 0 || CurrentPosition > MediaViewerImages.Count - 1)
                {
                    return new ThumbnailImage(null, null);
                }

                return MediaViewerImages[CurrentPosition];
            }

            set
            {
                // Only images already in MediaViewerImages are accepted. Selecting one moves
                // CurrentPosition, which loads that photo's details, and records its
                // high-resolution URI for saving and sharing.
                if (mediaViewerImages != null &&
                    value != null &&
                    mediaViewerImages.Contains(value))
                {
                    var index = MediaViewerImages.IndexOf(value);
                    CurrentPosition = index;

                    if (value.HiResUri != null)
                    {
                        existingPhotoUri = value.HiResUri.AbsoluteUri;
                    }
                }
            }
        }

        public int CurrentPosition
        {
            get
            {
                return currentPosition;
            }

            set
            {
                // Runs when the value changes, or on any call while isPastInitialLoad is false,
                // which is how ReloadPhotoInformation forces a refresh at the same index.
                if (currentPosition != value || !isPastInitialLoad)
                {
                    currentPosition = value;
                    // The value must be a valid index into Photos. The stored photoId is what
                    // LoadLimitedPhotoInformation compares against to drop results for photos the
                    // user has already swiped away from.
                    photoId = Photos[value].PhotoId;

                    // Starts an asynchronous fetch of tags and photo details with comments and
                    // likes. The notifications below refresh the count fields right away from the
                    // list entry, before that fetch returns.
                    LoadLimitedPhotoInformation(true, photoId, UserId, true, true);

                    RaisePropertyChanged(() => CurrentPosition);
                    RaisePropertyChanged(() => LikeCount);
                    RaisePropertyChanged(() => LikeHeader);
                    RaisePropertyChanged(() => CommentCount);
                    RaisePropertyChanged(() => CommentHeader);
                    RaisePropertyChanged(() => Caption);
                    RaisePropertyChanged(() => CanLike);
                    RaisePropertyChanged(() => CanComment);
                    RaisePropertyChanged(() => CanMakeProfilePicture);
                    RaisePropertyChanged(() => LikesStatus);
                    RaisePropertyChanged(() => CommentsStatusVisibility);

                    // Set last, so the first call always runs the full body.
                    isPastInitialLoad = true;
                }
            }
        }

        public double CurrentWidth
        {
            get
            {
                return currentWidth;
            }

            set
            {
                currentWidth = value;
                RaisePropertyChanged(() => CurrentWidth);
            }
        }

        public double DeviceHeight { get; set; }

        public double DeviceWidth { get; set; }

        public string ExistingPhotoUri
        {
            get
            {
                return existingPhotoUri;
            }

            private set
            {
                existingPhotoUri = value;
                RaisePropertyChanged(() => ExistingPhotoUri);
            }
        }

        public string GroupId { get; set; }

        public bool IsOverlayShowing
        {
            get
            {
                return isOverlayShowing;
            }

            set
            {
                isOverlayShowing = value;
                RaisePropertyChanged(() => IsOverlayShowing);
                RaisePropertyChanged(() => LikeCount);
            }
        }

        public bool IsTagPhotoMode
        {
            get
            {
                return isTagPhotoMode;
            }

            set
            {
                isTagPhotoMode = value;
                RaisePropertyChanged(() => IsTagPhotoMode);
            }
        }

        public string LikeCount
        {
            get
            {
                if (Photos != null && Photos.Count > CurrentPosition && Photos[CurrentPosition].LikeInfo != null)
                {
                    var count = Photos[CurrentPosition].LikeInfo.LikeCount.ToString("N0");
                    // Same rule as CommentCount: zero is hidden unless the likes and comments
                    // overlay is open.
                    if (Photos[CurrentPosition].LikeInfo.LikeCount == 0 && !LikesCommentsOverlayIsOpen)
                    {
                        count = null;
                    }

                    return count;
                }

                return null;
            }
        }

        public string LikeHeader
        {
            get
            {
                if (Photos != null && Photos.Count > CurrentPosition && Photos[CurrentPosition].LikeInfo != null)
                {
                    // Only counts above one take the plural label.
                    return Photos[CurrentPosition].LikeInfo.LikeCount > 1 ? StringLibrary.LabelLikesCount : StringLibrary.LabelLikeCount;
                }
                return null;
            }
        }

        public bool LikePostIsEnabled
        {
            get
            {
                return likePostIsEnabled;
            }

            set
            {
                likePostIsEnabled = value;
                RaisePropertyChanged(() => LikePostIsEnabled);
            }
        }

        public bool LikesCommentsOverlayIsOpen
        {
            get
            {
                return likesCommentsOverlayIsOpen;
            }

            set
            {
                likesCommentsOverlayIsOpen = value;
                RaisePropertyChanged(() => CommentCount); // These need to re-evaluate once the overlay is dismissed because it shows 0 still
                RaisePropertyChanged(() => LikeCount);    // if there are no comments or likes                
            }
        }

        public string LikesStatus
        {
            get
            {
                var status = Status;

                // Like CommentsStatus: the "no likes" text appears only after an empty likes list
                // has been fetched.
                if (string.IsNullOrEmpty(status) && !IsLoading && SelectedPhotoInformation != null && SelectedPhotoInformation.Likes != null && SelectedPhotoInformation.Likes.Count == 0)
                {
                    status = StringLibrary.MessageNoLikes;
                }

                return status;
            }
        }

        public ObservableCollection<IThumbnailEnabledImage> MediaViewerImages
        {
            get
            {
                return mediaViewerImages;
            }

            private set
            {
                mediaViewerImages = value;
                RaisePropertyChanged(() => MediaViewerImages);
            }
        }

        public string PageId { get; set; }

        public Album PhotoAlbum
        {
            get
            {
                return photoAlbum;
            }

            set
            {
                photoAlbum = value;
                RaisePropertyChanged(() => PhotoAlbum);
            }
        }

        public PhotoAppBarViewModel PhotoAppBarViewModel
        {
            get { return photoAppBarViewModel; }
            private set
            {
                photoAppBarViewModel = value;
                RaisePropertyChanged(() => PhotoAppBarViewModel);
            }
        }

        public int PhotoCount
        {
            get
            {
                // Throws if Photos has not been assigned yet.
                return Photos.Count;
            }
        }

        public bool PhotoLoaded
        {
            get
            {
                return photoLoaded;
            }

            set
            {
                photoLoaded = value;
                RaisePropertyChanged(() => PhotoLoaded);
            }
        }

        public ObservableCollection<Photo> Photos
        {
            get
            {
                return photos;
            }
            set
            {
                // The field is stored before the thumbnails are built, and the thumbnails are
                // built before CurrentPhoto is read. Sizing uses the current CurrentHeight and
                // CurrentWidth, and CurrentPhoto may rewrite photoId to the list's PhotoId.
                photos = value;
                var thumbnailImages = ConvertToThumbnailImages(value);
                MediaViewerImages = thumbnailImages;

                var currentPhoto = CurrentPhoto;

                RaisePropertyChanged(() => Photos);
                RaisePropertyChanged(() => LikeCount);
                RaisePropertyChanged(() => LikeHeader);
                RaisePropertyChanged(() => CommentCount);
                RaisePropertyChanged(() => CommentHeader);
                RaisePropertyChanged(() => Caption);
                RaisePropertyChanged(() => CanLike);
                RaisePropertyChanged(() => CanComment);
                RaisePropertyChanged(() => LikesStatus);
                RaisePropertyChanged(() => CommentsStatusVisibility);
                RaisePropertyChanged(() => CanDelete);

                // Chooses the opening photo. Index 0 is used when the most recent photo is wanted;
                // otherwise the index of the photo matching photoId; otherwise the last index. For
                // example, with five photos and no match, it opens at index 4.
                StartingPhotoIndex = 0;

                if (showMostRecentPhoto)
                {
                    StartingPhotoIndex = 0;
                }
                else if (currentPhoto != null)
                {
                    StartingPhotoIndex = Photos.IndexOf(currentPhoto);
                }
                else
                {
                    StartingPhotoIndex = photos.Count - 1;
                }

                // Selecting the item sets CurrentPosition, which starts loading that photo's
                // details.
                SelectedPhotoItem = MediaViewerImages[StartingPhotoIndex];
                RaisePropertyChanged(() => SelectedPhotoItem);
            }
        }
        
        public PhotoInformation SelectedPhotoInformation
        {
            get
            {
                return selectedPhotoInformation;
            }

            private set
            {
                selectedPhotoInformation = value;

                RaisePropertyChanged(() => SelectedPhotoInformation);
                RaisePropertyChanged(() => CanPost);

                // Every new photo information raises PhotoLoadedChanged with WholeAlbumLoaded
                // false. AlbumService_PhotosUpdated raises it with true once later photos are
                // merged in.
                OnPhotoLoaded(false);
            }
        }

        public bool ShowActionCancelBar
        {
            get
            {
                return showActionCancelBar;
            }

            set
            {
                showActionCancelBar = value;
                RaisePropertyChanged(() => ShowActionCancelBar);
            }
        }

        public bool ShowMakeProfileButton
        {
            get
            {
                // Uses the raw field currentPosition. The button shows only when enabled and the
                // user is tagged in the photo or owns it.
                return Photos != null && (showMakeProfileButton && (UserIsTagged || Photos[currentPosition].FqlOwner == CurrentUser.UserId));
            }

            set
            {
                showMakeProfileButton = value;
                RaisePropertyChanged(() => ShowMakeProfileButton);
            }
        }

        public bool ShowSavePhotoButton
        {
            get
            {
                // The save, share and message flags all read false while Photos is null, whatever
                // was stored.
                return Photos != null && showSavePhotoButton;
            }

            set
            {
                showSavePhotoButton = value;
                RaisePropertyChanged(() => ShowSavePhotoButton);
            }
        }

        public bool ShowSharePhotoButton
        {
            get { return Photos != null && showSharePhotoButton; }
            set
            {
                showSharePhotoButton = value;
                RaisePropertyChanged(() => ShowSharePhotoButton);
            }
        }

        public bool ShowSavePhotoMessage
        {
            get { return Photos != null && showSavePhotoMessage; }
            set
            {
                showSavePhotoMessage = value;
                RaisePropertyChanged(() => ShowSavePhotoMessage);
            }
        }

        public bool ShowSharePhotoMessage
        {
            get { return Photos != null && showSharePhotoMessage; }
            set
            {
                showSharePhotoMessage = value;
                RaisePropertyChanged(() => ShowSharePhotoMessage);
            }
        }

        public bool TagsButtonEnabled
        {
            get
            {
                return tagsButtonEnabled;
            }

            set
            {
                // Raises a change only on real changes. Loads set this false at their start, and
                // LoadUpdatedPhotoInformation sets it true when tags came back.
                if (tagsButtonEnabled != value)
                {
                    tagsButtonEnabled = value;
                    RaisePropertyChanged(() => TagsButtonEnabled);
                }
            }
        }

        public string UserId { get; set; }

        public bool UserIsTagged
        {
            get
            {
                if (SelectedPhotoInformation == null)
                {
                    return false;
                }

                // Compares each tag's Subject with the current user's id, and is false when no
                // photo information is loaded.
                var tags = from t in SelectedPhotoInformation.Tags where t.Subject == CurrentUser.UserId select t;

                return tags.Any();
            }
        }

        public bool UserOwnsPhoto { get; set; }

        public int StartingPhotoIndex { get; set; }

        private Photo CurrentPhoto
        {
            get
            {
                if (photos == null)
                {
                    return null;
                }

                // Matches by PhotoId first, then by FqlPid, so a caller can pass either form of
                // id.
                var photo = photos.FirstOrDefault(i => i.PhotoId == photoId);
                if (photo == null)
                {
                    photo = photos.FirstOrDefault(i => i.FqlPid == photoId);
                    if (photo != null)
                    {
                        // After an FqlPid match, photoId is rewritten to the PhotoId form, because
                        // later lookups such as LoadUpdatedPhotoInformation compare against
                        // PhotoId only.
                        photoId = photo.PhotoId;
                    }
                }

                return photo;
            }
        }

        public void ShowStartingPhoto()
        {
            if (MediaViewerImages == null)
            {
                return;
            }

            // Re-applies the index chosen by the Photos setter or by AlbumService_PhotosUpdated.
            // It does nothing before any images exist.
            SelectedPhotoItem = MediaViewerImages[StartingPhotoIndex];
        }

        public void ChangeCommentLike(Comment comment, Action<bool, bool> uiCallback)
        {
            // After a successful like change, comments and likes are reloaded for the current
            // photo and owner. That reload goes through LoadUpdatedCommentsAndLikesData, which
            // leaves IsLoading and Status untouched.
            photoService.ChangeCommentLike(
                comment,
                (success, errorHandled) =>
                {
                    if (success)
                    {
                        var photoInformationTask = photoService.LoadCommentsAndLikes(
                            photoId,
                            SelectedPhotoInformation.CurrentPhoto.FqlOwner);
                        photoInformationTask.ContinueWith(task => LoadUpdatedCommentsAndLikesData(task.Result));
                    }
                    // The callback runs as soon as the like request finishes, without waiting for
                    // the reload started above.
                    uiCallback(success, errorHandled);
                });
        }

        public void DeleteComment(string commentId)
        {
            // The id is stored before the request so OnDeleteCommentCompleted can find the comment
            // later. OnUpdateComplete dispatches that handler to the UI thread.
            selectedCommentForDeletion = commentId;
            FacebookData.Current.Delete<BooleanResponse>(
                commentId, (r, e, h) => OnUpdateComplete(r != null && r.Result, e, h, OnDeleteCommentCompleted, commentId));
        }

        public void DeleteCurrentPhoto()
        {
            // Deletion is offered only for photos whose owner is the logged-in user. The
            // confirmation and the request happen in DeletePhoto.
            if (SelectedPhotoInformation.CurrentPhoto.FqlOwner == CurrentUser.UserId)
            {
                DeletePhoto(OnDeletePhotoCompleted);
            }
        }

        public void DeletePhoto(Action<bool, bool> deleteComplete)
        {
            // Blocks on a confirmation dialog. Cancel leaves everything unchanged, and
            // deleteComplete is never called.
            var result = MessageBox.Show(StringLibrary.MessageConfirmPhotoDelete, string.Empty, MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                FacebookData.Current.Delete<BooleanResponse>(
                    SelectedPhotoInformation.CurrentPhoto.PhotoId, (r, e, h) => DeletePhotoComplete(SelectedPhotoInformation.CurrentPhoto, r, e, h, deleteComplete));
            }
        }
        
        public async Task<StorageFile> SaveCurrentPhoto()
        {
            StorageFile file = null;
            
            try
            {
                // Writes the image at ExistingPhotoUri and returns the file. On any failure it
                // shows an error and returns null. Either way, both progress messages are hidden.
                file = await SaveAndSharePhotoHelper.SavePhoto(ExistingPhotoUri);                
            }
            catch (Exception)
            {
                MessageBox.Show(StringLibrary.PhotoSaveError);                
            }            
            finally
            {
                ShowSavePhotoMessage = false;
                ShowSharePhotoMessage = false;
            }

            return file;
        }
        
        public async void ShareCurrentPhoto()
        {
            try
            {                
                // Shares only if saving produced a file; a null file means the save error was
                // already shown. Because this method is async void, every exception is caught
                // here.
                var file = await SaveCurrentPhoto();
                if (file != null)
                {                    
                    SaveAndSharePhotoHelper.SharePhoto(file);
                }                
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringLibrary.PhotoShareError);
                Log.Write(ex.ToString());
            }
            finally
            {
                ShowSavePhotoMessage = false;
                ShowSharePhotoMessage = false;
            }
        }

        public void InitiateFriendSelector(Point position)
        {
            if (FriendSelectorRequested != null)
            {
                // The page handles this event to open its friend picker at the tapped point, for
                // tagging.
                FriendSelectorRequested(this, new FriendSelectorEventArgs(position));
            }
        }

        public void OnPhotoLoaded(bool wholeAlbumLoaded)
        {
            if (PhotoLoadedChanged != null)
            {
                PhotoLoadedChanged(this, new PhotoChangedEventArgs { WholeAlbumLoaded = wholeAlbumLoaded });
            }
        }

        public void LikeOrUnlikePhoto()
        {
            LikePostIsEnabled = false;
            // The liked state is captured before the request, so the count and flag updates below
            // use the state from when the tap happened.
            var isAlreadyLiked = AlreadyLiked;

            // Without a service or loaded photo information, nothing is sent and the like control
            // is re-enabled at once.
            if (photoService == null || selectedPhotoInformation == null)
            {
                MessageBox.Show(StringLibrary.PostErrorLike);
                NotifyLoadComplete(false);
                LikePostIsEnabled = true;
                return;
            }

            photoService.ChangeLike(
                (success, handledError) =>
                {
                    // An unreported failure flips UserLikes on the photo information and shows an
                    // error.
                    if (!success && !handledError)
                    {
                        var p = SelectedPhotoInformation;
                        if (p != null)
                        {
                            p.UserLikes = !p.UserLikes;
                        }

                        MessageBox.Show(StringLibrary.PostErrorLike);
                        NotifyLoadComplete(false);
                    }
                    else if (Photos != null && SelectedPhotoInformation != null)
                    {
                        // This branch runs when the request succeeded or its error was already
                        // handled. It adjusts the counts locally instead of refetching, for
                        // example from 3 likes to 4 with the current user appended to Likes.
                        var photo = Photos[CurrentPosition];

                        if (isAlreadyLiked)
                        {
                            if (photo.LikeInfo != null)
                            {
                                photo.LikeInfo.LikeCount--;
                            }

                            if (SelectedPhotoInformation.Likes != null)
                            {
                                SelectedPhotoInformation.Likes.Remove(a => a.From.Id == LoggedInUserId);
                            }
                        }
                        else
                        {
                            if (photo.LikeInfo != null)
                            {
                                photo.LikeInfo.LikeCount++;
                            }

                            if (SelectedPhotoInformation.Likes == null)
                            {
                                SelectedPhotoInformation.Likes = new ObservableCollection<Like>();
                            }

                            SelectedPhotoInformation.Likes.Add(photoService.FillOutLikes(new Like(), CurrentUser));
                        }

                        // Assumes LikeInfo is present. CanLike, which the page checks before
                        // liking, requires the list photo's LikeInfo.
                        SelectedPhotoInformation.LikeInfo.UserLikes = !isAlreadyLiked;

                        RaisePropertyChanged(() => AlreadyLiked);
                        RaisePropertyChanged(() => CommentCount);
                        RaisePropertyChanged(() => LikeCount);
                        RaisePropertyChanged(() => LikesStatus);
                        RaisePropertyChanged(() => CommentsStatusVisibility);

                        NotifyLoadComplete(true);
                    }

                    // Re-enabled on every path so the user can tap again.
                    LikePostIsEnabled = true;
                },
                selectedPhotoInformation.FqlPid,
                AlreadyLiked);
        }

        public override void Load(bool isRefresh)
        {
        }

        public override void UnwireEventHandlers()
        {
        }

        /// <summary>
        /// Ignored while a load is in progress. Otherwise it records the ids and flags the
        /// follow-up album load in AlbumService_PhotosUpdated will reuse, then starts the album
        /// load with 1 as its last argument.
        /// </summary>
        public void LoadAlbumWithPhotoId(bool isRefresh, string albumId, string photoId, string photoLink, bool isAlbumTagged, bool isObjectId, string existingPhoto, bool showMostRecentPhoto)
        {
            if (IsLoading)
            {
                return;
            }

            this.showMostRecentPhoto = showMostRecentPhoto;
            this.photoId = photoId;
            ExistingPhotoUri = existingPhoto;

            Status = StringLibrary.MessageLoading;
            IsLoading = true;
            this.isAlbumTagged = isAlbumTagged;
            this.photoLink = photoLink;
            this.isObjectId = isObjectId;
            this.albumId = albumId;

            // Album service status messages send the user back from the page through
            // AlbumService_StatusUpdate.
            albumService.StatusUpdate += AlbumService_StatusUpdate;
            albumService.Load(isRefresh, this.isAlbumTagged, this.albumId, this.photoId, this.photoLink, UserId, GroupId, PageId, this.isObjectId, 1);            
        }

        public void LoadCommentsAndLikesInformation(bool isRefresh)
        {
            if (SelectedPhotoInformation != null && SelectedPhotoInformation.CurrentPhoto != null)
            {
                // Fetches only when comments have not been loaded yet or a refresh is asked for.
                // The loading notifications let the overlay show progress first.
                if (SelectedPhotoInformation.Comments == null || isRefresh)
                {
                    Status = StringLibrary.MessageLoading;
                    IsLoading = true;
                    RaisePropertyChanged(() => LikesStatus);
                    RaisePropertyChanged(() => CommentsStatusVisibility);
                    RaisePropertyChanged(() => LoadingVisibility);
                    var photoInformationTask = photoService.LoadCommentsAndLikes(photoId, SelectedPhotoInformation.CurrentPhoto.FqlOwner);
                    photoInformationTask.ContinueWith(task => LoadUpdatedCommentAndLikeItems(task.Result));
                }
            }
        }

        public void LoadLimitedPhotoInformation(bool isRefresh, string photoId, string loggedInUserId, bool reloadComments, bool reloadLikes)
        {
            // The tags button stays disabled until the photo information for this request has
            // arrived.
            TagsButtonEnabled = false;
            var photoInformationTask = photoService.LoadTagAndPhoto(isRefresh, photoId, loggedInUserId, reloadComments, reloadLikes, true);

            // The parameter photoId is captured, and the result is applied only if it still equals
            // the field. This drops results for photos the user has already swiped past.
            photoInformationTask.ContinueWith(task => { if (photoId == this.photoId) LoadUpdatedPhotoInformation(task.Result); });
        }

        public void LoadPhotoInformation(bool isRefresh, string photoId, string loggedInUserId, bool reloadComments, bool reloadLikes)
        {
            TagsButtonEnabled = false;
            // Same flow as LoadLimitedPhotoInformation, but calls the service's LoadPhoto instead
            // of LoadTagAndPhoto.
            var photoInformationTask = photoService.LoadPhoto(isRefresh, photoId, loggedInUserId, reloadComments, reloadLikes, true);

            photoInformationTask.ContinueWith(task => { if (photoId == this.photoId) LoadUpdatedPhotoInformation(task.Result); });
        }

        public void LoadPhotoAuxilaryInformation(string photoId)
        {
            // Fetches the caption, tags and comment details for one photo and merges them into the
            // list entry with the same id.
            var photoInformationTask = photoService.LoadCaptionAndCommentDetails(photoId);
            photoInformationTask.ContinueWith(task => UpdateCaptionAndCommentDetails(task.Result));
        }

        private void UpdateCaptionAndCommentDetails(Photo photo)
        {
            if (photo == null)
            {
                return;
            }

            // Only the caption, tags dictionary and comment info are copied into the existing list
            // entry. Other fields and the entry's position are kept.
            var updated = photos.FirstOrDefault(p => p.PhotoId == photo.PhotoId);

            if (updated != null)
            {
                updated.Caption = photo.Caption;
                updated.TagsDictionary = photo.TagsDictionary;
                updated.CommentInfo = photo.CommentInfo;

                RaisePropertyChanged(() => Caption);
                RaisePropertyChanged(() => CommentCount);
                RaisePropertyChanged(() => CommentHeader);
            }
        }

        public void LoadUpdatedCommentsAndLikesData(PhotoInformation photoInformation)
        {
            // Replaces the comments and likes on the UI thread without changing IsLoading, Status
            // or CanPost. It is used after a comment like changes.
            ExecuteOnUIThread(() =>
            {
                Comments = photoInformation.Comments;
                SelectedPhotoInformation.Comments = photoInformation.Comments;
                SelectedPhotoInformation.Likes = photoInformation.Likes;
            });
        }

        public void MakeProfilePicture(double width, double height, double x, double y, Action<bool, bool> makeProfilePicComplete)
        {
            // Width and height are truncated to whole numbers. X and y are sent with two decimals
            // in the invariant culture, so 12.5 is always sent as "12.50" and never with a comma.
            FacebookData.Current.Post<StringResponse>(
                                   "photos.cropProfilePic",
                                   new Dictionary<string, string>
                                       {
                                           { "pid", SelectedPhotoInformation.CurrentPhoto.FqlPid },
                                           { "width", ((int)width).ToString() },
                                           { "height", ((int)height).ToString() },
                                           { "x", x.ToString("0.00", CultureInfo.InvariantCulture) },
                                           { "y", y.ToString("0.00", CultureInfo.InvariantCulture) }
                                       },
                                           (r, e, h) => OnProfilePictureSet(r, e, h, makeProfilePicComplete));
        }

        public void PostComment(Action<bool, bool> callback)
        {
            // Posting is disabled at once to block a second submit. It is re-enabled on empty
            // text, on an unreported failure, or when the reloaded comments arrive.
            CanPost = false;
            if (!string.IsNullOrEmpty(SelectedPhotoInformation.NewCommentText))
            {
                photoService.PublishComment(
                    SelectedPhotoInformation.NewCommentText,
                    SelectedPhotoInformation.FqlObjectId,
                    (success, handledError) =>
                    {
                        // Without a callback, this method shows the error itself; with one, the
                        // caller reports it.
                        if (!success && !handledError)
                        {
                            CanPost = true;
                            if (callback == null)
                            {
                                MessageBox.Show(StringLibrary.PostErrorCommentAdd);
                            }
                        }
                        else
                        {
                            // The refetch goes through LoadUpdatedCommentAndLikeItems, which
                            // clears loading and re-enables posting. The count is incremented
                            // locally at once, so the display does not wait for that refetch.
                            var photoInformationTask = photoService.LoadCommentsAndLikes(
                                photoId,
                                SelectedPhotoInformation.CurrentPhoto.FqlOwner);
                            photoInformationTask.ContinueWith(
                                task => LoadUpdatedCommentAndLikeItems(task.Result));
                            SelectedPhotoInformation.NewCommentText = string.Empty;
                            Photos[CurrentPosition].CommentInfo.CommentCount++;
                            RaisePropertyChanged(() => CommentCount);
                            RaisePropertyChanged(() => LikesStatus);
                            RaisePropertyChanged(() => CommentsStatusVisibility);
                        }

                        if (callback != null)
                        {
                            callback(success, handledError);
                        }
                    });
            }
            else
            {
                CanPost = true;
            }
        }

        public void EditComment(string editedComment, string commentId, Action<bool, bool> callback)
        {                                    
            // Carriage-return pairs are converted before lone carriage returns, so "a\r\nb\rc"
            // becomes "a\nb\nc" and does not pick up doubled line breaks.
            editedComment = editedComment.Replace("\r\n","\n").Replace("\r", "\n");

            CanPost = false;
            FacebookData.Current.Post<BooleanResponse>(
                commentId,
                new Dictionary<string, string>
                    {
                        { "message", editedComment }
                    }, (c, e, h) => OnUpdateComplete(c != null && c.Result, e, h, callback, string.Empty));
        }

        public void ReloadPhotoInformation()
        {
            // Clearing the flag forces the CurrentPosition setter to reload even at the same
            // index. The position is clamped to the last photo, so after deleting the last of
            // three photos at index 2, it moves to index 1.
            isPastInitialLoad = false;
            CurrentPosition = Math.Min(currentPosition, Photos.Count - 1);
        }

        public void TagPhotoWithText(string text, double x, double y, Action<bool, bool> tagComplete)
        {
            // Free-text tags send the text under "tag_text".
            TagPhotoInternal("tag_text", text, x, y, tagComplete, false);
        }

        public void TagPhotoWithUserId(string userId, double x, double y, Action<bool, bool> tagComplete)
        {
            // User tags send the user id under "tag_uid".
            TagPhotoInternal("tag_uid", userId, x, y, tagComplete, true);
        }

        private void AlbumService_StatusUpdate(object sender, StatusEventArgs e)
        {
            // Any status from the album service is shown as a message, after which the page is
            // asked to navigate back.
            ExecuteOnUIThread(() =>
                {
                    MessageBox.Show(e.Status);
                    if (GoBack != null)
                    {
                        GoBack(this, EventArgs.Empty);
                    }
                });
        }

        private void DeletePhotoComplete(Photo photo, BooleanResponse result, Exception error, bool handledError, Action<bool, bool> onComplete)
        {
            // On success, the user's album list caches are cleared both on disk and in memory, the
            // photo is removed from Photos, and the album cache is rewritten with the remaining
            // photos.
            if (error == null && result != null && result.Result)
            {
                try
                {
                    IsoStorageFileExtensions.DeleteCache(string.Format("Albums_{0}", LoggedInUserId), LoggedInUserId);
                    Cache.Current.Invalidate(string.Format("Albums_{0}", LoggedInUserId));

                    // Only Photos changes here. OnDeletePhotoCompleted removes the matching
                    // thumbnail at CurrentPosition to keep the two lists aligned.
                    Photos.Remove(photo);

                    if (PhotoAlbum != null)
                    {
                        // The cached album is rewritten only when an album is known, using the key
                        // chosen by GetCacheKey.
                        Cache.Current.Set(
                            GetCacheKey(), new CachedAlbum { UserId = UserId, Album = PhotoAlbum, Photos = Photos.ToList() });
                    }

                    Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(true, handledError));
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    if (onComplete != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
                    }
                }
            }
            else
            {
                if (error != null)
                {
                    Log.Write(error.ToString());
                }

                if (onComplete != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
                }
            }
        }

        private string GetCacheKey()
        {
            // Picks the first available key source in this order: the album id, then the current
            // photo id, then the group id, and finally the page id.
            if (!string.IsNullOrEmpty(PhotoAlbum.AlbumId))
            {
                return AlbumPageVm.GetCacheKeyForAlbum(PhotoAlbum.AlbumId, UserId ?? string.Empty, string.Empty, string.Empty);
            }
            if (!string.IsNullOrEmpty(SelectedPhotoInformation.CurrentPhoto.PhotoId))
            {
                return AlbumPageVm.GetCacheKeyForAlbum(PhotoAlbum.AlbumId, UserId ?? string.Empty, SelectedPhotoInformation.CurrentPhoto.PhotoId, string.Empty);
            }
            if (!string.IsNullOrEmpty(GroupId))
            {
                return AlbumPageVm.GetCacheKeyForGroupPhotos(GroupId, UserId);
            }
            return AlbumPageVm.GetCacheKeyForAlbum(PageId, UserId);
        }

        private void LoadUpdatedCommentAndLikeItems(PhotoInformation photoInformation)
        {
            // Applies fetched comments and likes on the UI thread and ends the loading state
            // started by LoadCommentsAndLikesInformation or PostComment. It also copies the
            // data-load failure flag.
            ExecuteOnUIThread(() =>
            {
                DataLoadFailed = photoInformation.DataLoadFailed;
                Comments = photoInformation.Comments;
                SelectedPhotoInformation.Comments = photoInformation.Comments;
                SelectedPhotoInformation.Likes = photoInformation.Likes;
                IsLoading = false;
                Status = string.Empty;
                CanPost = true;
                RaisePropertyChanged(() => AlreadyLiked);
                RaisePropertyChanged(() => CommentCount);
                RaisePropertyChanged(() => LikesStatus);
                RaisePropertyChanged(() => CommentsStatusVisibility);
                RaisePropertyChanged(() => LoadingVisibility);
            });
        }

        private void LoadUpdatedPhotoInformation(PhotoInformation photoInformation)
        {
            // Finds the list entry with the current photoId, so the photoId rewrite in
            // CurrentPhoto matters here. If no entry matches, the fetched information is
            // discarded.
            var updated = Photos.FirstOrDefault(i => i.PhotoId == photoId);
            if (updated != null)
            {
                // Ids, caption and the list entry itself are copied into the fetched information,
                // so later posts and tags use the same object the list shows.
                photoInformation.CurrentPhoto = updated;
                photoInformation.Caption = updated.Caption;
                photoInformation.FqlPid = updated.FqlPid;
                photoInformation.FqlObjectId = updated.FqlObjectId;

                var userId = CurrentUser == null ? "" : CurrentUser.UserId;
                UserOwnsPhoto = updated.FqlOwner == userId;

                SelectedPhotoInformation = photoInformation;
                Comments = SelectedPhotoInformation.Comments;

                // PhotoLoaded is set only when the thumbnail at the current position is this
                // photo. The cast holds because ConvertToThumbnailImages builds only
                // ThumbnailImage items.
                if (MediaViewerImages.Count > CurrentPosition && ((ThumbnailImage)MediaViewerImages[CurrentPosition]).PhotoId == photoId)
                {
                    PhotoLoaded = true;
                }

                // Enables the tags button disabled at the start of the load, but only when tags
                // came back.
                TagsButtonEnabled = photoInformation.Tags != null;
                RaisePropertyChanged(() => AlreadyLiked);
                RaisePropertyChanged(() => ShowMakeProfileButton);
            }
        }

        private void OnDeleteCommentCompleted(bool success, bool handledError)
        {
            // Runs on the UI thread through OnUpdateComplete. An unreported failure shows an error
            // and leaves the lists unchanged.
            if (!success && !handledError)
            {
                ExecuteOnUIThread(() => MessageBox.Show(StringLibrary.CommentDeleteError));
                return;
            }

            Comments.Remove(c => c.Id == selectedCommentForDeletion);
            SelectedPhotoInformation.Comments.Remove(c => c.Id == selectedCommentForDeletion);
            // The displayed comment count is decremented locally instead of refetched.
            Photos[CurrentPosition].CommentInfo.CommentCount--;
            RaisePropertyChanged(() => CommentCount);
            RaisePropertyChanged(() => CommentsStatusVisibility);
        }

        private void OnDeletePhotoCompleted(bool success, bool handledError)
        {
            if (!success && !handledError)
            {
                MessageBox.Show(StringLibrary.PhotoDeleteError);
                return;
            }

            // When the last photo was deleted, the page is asked to go back. Otherwise the
            // thumbnail at the deleted position is removed, and the position is clamped and
            // reloaded.
            if (Photos.Count == 0)
            {
                if (GoBack != null)
                {
                    GoBack(this, EventArgs.Empty);
                }
            }
            else
            {
                MediaViewerImages.RemoveAt(CurrentPosition);
                RaisePropertyChanged(() => MediaViewerImages);

                ReloadPhotoInformation();
            }
        }

        private void OnProfilePictureSet(StringResponse response, Exception error, bool handledError, Action<bool, bool> onComplete)
        {
            // A successful profile picture change clears the cached home page and user info, both
            // in memory and on disk, and clears the profile cache in memory, so those pages
            // reload.
            if (error == null)
            {
                try
                {
                    ExecuteOnUIThread(
                        () =>
                        {
                            Cache.Current.Invalidate("HomePage");
                            IsoStorageFileExtensions.DeleteCache("HomePage", LoggedInUserId);

                            Cache.Current.Invalidate(string.Format("UserInfo_{0}", LoggedInUserId));
                            IsoStorageFileExtensions.DeleteCache(string.Format("UserInfo_{0}", LoggedInUserId), LoggedInUserId);

                            Cache.Current.Invalidate(string.Format("Profile_{0}", LoggedInUserId));

                            if (onComplete != null)
                            {
                                onComplete(true, handledError);
                            }
                        });
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    if (onComplete != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
                    }
                }
            }
            else
            {
                Log.Write(error.ToString());
                if (onComplete != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
                }
            }
        }

        private void OnUpdateComplete(bool result, Exception error, bool handledError, Action<bool, bool> uiCallback, string commentId)
        {
            // Reports true only when there is no error and the response result is true. A null
            // response counts as false, and the callback is always dispatched to the UI thread.
            if (error == null && result != false)
            {
                try
                {
                    if (uiCallback != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => uiCallback(true, handledError));
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    if (uiCallback != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => uiCallback(false, handledError));
                    }
                }
            }
            else
            {
                if (error != null)
                {
                    Log.Write(error.ToString());
                }

                if (uiCallback != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => uiCallback(false, handledError));
                }
            }
        }

        private void TagPhotoComplete(
            BooleanResponse result,
            Exception error,
            bool handledError,
            bool saveUserAsRecentFriend,
            string userId,
            Action<bool, bool> onComplete)
        {
            // Success is reported only for a response with a true result and no error.
            if (error == null && result != null && result.Result)
            {
                try
                {
                    if (onComplete != null)
                    {
                        ExecuteOnUIThread(() => onComplete(true, handledError));
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    if (onComplete != null)
                    {
                        ExecuteOnUIThread(() => onComplete(false, handledError));
                    }
                }
            }
            else
            {
                if (error != null)
                {
                    Log.Write(error.ToString());
                }

                if (onComplete != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
                }
            }
        }

        private void TagPhotoInternal(string tagArg, string tagValue, double x, double y, Action<bool, bool> tagComplete, bool saveUserAsRecentFriend)
        {
            // Coordinates are formatted in the invariant culture so the decimal separator is
            // always a dot. Both tag kinds share the same photo id and request.
            var parameters = new Dictionary<string, string>
            {
                { "pid", SelectedPhotoInformation.CurrentPhoto.FqlPid },
                { tagArg, tagValue },
                { "x", x.ToString(CultureInfo.InvariantCulture) },
                { "y", y.ToString(CultureInfo.InvariantCulture) }
            };

            FacebookData.Current.Post<BooleanResponse>(
                "photos.addTag", parameters, (r, e, h) => TagPhotoComplete(r, e, h, saveUserAsRecentFriend, tagValue, tagComplete));
        }

        private void AlbumService_PhotosUpdated(object sender, PhotoUpdatedEventArgs e)
        {
            // A null batch is ignored.
            var newPhotos = e.Photos;

            if (newPhotos == null)
            {
                return;
            }
            
            // The first batch becomes the photo list. If that batch holds exactly one photo, the
            // album is loaded again with 1000 as the last argument, and that result arrives here
            // through the merge branch.
            if (Photos == null || Photos.Count == 0)
            {                
                Photos = newPhotos;
                PhotoAlbum = e.PhotoAlbum;
                CanPost = true;                
                
                if (newPhotos.Count == 1)
                {
                    albumService.Load(true, isAlbumTagged, albumId, photoId, photoLink, UserId, GroupId, PageId, isObjectId, 1000);
                }
            }
            else
            {
                // Later batches are merged on the UI thread. Thumbnails are built before the merge
                // so index i in both lists refers to the same photo.
                var thumbnails = ConvertToThumbnailImages(newPhotos);

                ExecuteOnUIThread(
                    () =>
                    {
                        try
                        {
                            for (var i = 0; i < thumbnails.Count; i++)
                            {
                                var newPhoto = newPhotos[i];
                                var newImage = thumbnails[i];

                                // Photos already present are skipped, and new ones are inserted at
                                // their batch index in both lists. For example, with [P5] shown
                                // and a batch of [P1 through P5], P1 to P4 go to indexes 0 to 3,
                                // giving [P1 through P5].
                                if (newPhoto != null && !Photos.Any(p => p.PhotoId == newPhoto.PhotoId))
                                {
                                    MediaViewerImages.Insert(i, newImage);
                                    Photos.Insert(i, newPhoto);                                    
                                }
                            }

                            // The starting index is recalculated because insertions before the
                            // current photo shift its index.
                            StartingPhotoIndex = Photos.IndexOf(CurrentPhoto);
                            OnPhotoLoaded(true);
                        }
                        catch (Exception)
                        {
                        }                        
                    });
            }
        }

        private ObservableCollection<IThumbnailEnabledImage> ConvertToThumbnailImages(IEnumerable<Photo> value)
        {
            // Builds one ThumbnailImage per photo, scaled to fit within CurrentWidth by
            // CurrentHeight while keeping its aspect ratio. An image that already fits keeps its
            // original size.
            var result = new ObservableCollection<IThumbnailEnabledImage>();

            if (value != null)
            {
                foreach (var photo in value)
                {
                    // For the photo that was already on screen, the small source is replaced by
                    // the existing URI so the viewer can reuse the image it already has.
                    if (photo.PhotoId == photoId && !string.IsNullOrEmpty(existingPhotoUri))
                    {
                        photo.FqlSrcSmall = existingPhotoUri;
                    }
                    
                    var thumbnailImage = new ThumbnailImage(
                        new Uri(photo.FqlSrcBig),
                        new Uri(photo.FqlSrcSmall),
                        photo.FqlSrcWidth,
                        photo.FqlSrcHeight,
                        photo.PhotoId)
                        {
                            CalculatedWidth = photo.FqlSrcWidth,
                            CalculatedHeight = photo.FqlSrcHeight
                        };

                    // The height is fitted first, then the width if it still overflows. For
                    // example, in a 480 by 800 area, an image 960 wide and 1200 high becomes 640
                    // by 800, then 480 by 600.
                    if (thumbnailImage.Height > CurrentHeight)
                    {                        
                        thumbnailImage.CalculatedHeight = CurrentHeight;
                        thumbnailImage.CalculatedWidth = (thumbnailImage.Width * (thumbnailImage.CalculatedHeight / thumbnailImage.Height));

                        if (thumbnailImage.CalculatedWidth > CurrentWidth)
                        {
                            var wRatio = CurrentWidth / thumbnailImage.CalculatedWidth;                            
                            thumbnailImage.CalculatedWidth = CurrentWidth;
                            thumbnailImage.CalculatedHeight *= wRatio;
                        }
                    }
                    else if (thumbnailImage.Width > CurrentWidth)
                    {                        
                        // When only the width overflows, the width is fitted first and then the
                        // height. For example, in a 480 by 800 area, an image 960 by 600 becomes
                        // 480 by 300.
                        thumbnailImage.CalculatedWidth = CurrentWidth;
                        thumbnailImage.CalculatedHeight = (thumbnailImage.Height * (thumbnailImage.CalculatedWidth / thumbnailImage.Width));

                        if (thumbnailImage.CalculatedHeight > CurrentHeight)
                        {                            
                            var heightRatio = CurrentHeight / thumbnailImage.CalculatedHeight;
                            thumbnailImage.CalculatedHeight = CurrentHeight;
                            thumbnailImage.CalculatedWidth *= heightRatio;
                        }
                    }

                    result.Add(thumbnailImage);
                }
            }

            return result;
        }
    }
}
