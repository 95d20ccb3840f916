/*
 * Builds and submits a new post (text, preview photos, or one video) to a feed through
 * FacebookData.Current, and reports the result through an onComplete callback taking a success
 * flag and a handled-error flag. Post stores the message, callback, tags and photo arguments in
 * fields, then picks a route. Text goes straight to "{id}/feed". A single photo for a friend's
 * wall goes through PostToFriendsWall. Other photos upload one by one through the
 * PostNextPhoto/PostPhotoStep2 chain, after which FinishPostingPhotos sends a batch that creates
 * the status update and publishes the photos against it. Video is handed to a background upload.
 * Because those callbacks read the shared fields, each instance handles one post at a time.
 */
using Facebook.Api;
using Facebook.Data;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using Facebook.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Windows.Storage;
using Microsoft.Phone.Net.NetworkInformation;

namespace Facebook.ViewModels
{
    /// <summary>
    /// View model behind the new-post screen; also exposes upload limits and progress through
    /// IUploadable.
    /// </summary>
    public class NewPostVm : ViewModelBase, IUploadable
    {
        // 20 MB max video size for mobile upload
        private const int MaxVideoUploadOnMobile = 20000000;
        /// <summary>
        /// Written by RememberFriendsAndPlaceForNextPhase, read by OnTextPostedPhase2 for the
        /// follow-up update, and cleared in OnPhotoPosted.
        /// </summary>
        private List<User> deferredUpdateFriends;
        private Place deferredUpdatePlace;
        private bool inlineTaggingDisabled;
        private string userId;

        /// <summary>
        /// Posting as the logged-in user enables privacy, place and friend tagging; photos are
        /// disabled for the Views and Users feed types. PrivacyVm is always created and loaded when
        /// privacy can change, so AddPrivacy can read it without a null check.
        /// </summary>
        public NewPostVm(string userId, FeedType feedType)
        {
            this.userId = userId;
            FeedType = feedType;
            CanChangePrivacy = UserId == LoggedInUserId;
            CanAddPhoto = FeedType != FeedType.Views && FeedType != FeedType.Users;
            CanAddPlace = CanChangePrivacy;
            CanAddFriends = CanChangePrivacy;

            if (CanChangePrivacy)
            {
                if (PrivacyVm == null)
                {
                    PrivacyVm = new PrivacySettingsVm();
                }
                PrivacyVm.UserId = this.userId;
                PrivacyVm.Load(false);
            }

            // On a Views feed, inline tagging is turned off when the target id is one of the
            // logged-in user's pages.
            if (FeedType == Models.FeedType.Views)
            {
                var page = UserVm.Pages.FirstOrDefault(x => x.Id == UserId);
                InlineTaggingDisabled = page != null;
            }

            // Own feed and someone else's feed get different placeholder text.
            Watermark = UserId == LoggedInUserId ? StringLibrary.LabelStatusMessageWatermarkUser : StringLibrary.LabelStatusMessageWatermarkFriend;
        }
        private string watermark;
        private string statusMessage;
        private ObservableCollection<PictureInfo> previewImages;
        /// <summary>
        /// Shared arguments for every photo upload in the chain and for the final batch; rebuilt on
        /// each call to Post or PostToFriendsWall.
        /// </summary>
        private Dictionary<string, string> photoArgs;

        /*
        This is used to tag the people selected to appear in the photo post via two-phase write process 
        */
        Place taggedPlace;
        List<User> taggedFriends;
        /// <summary>
        /// Saved in Post so the asynchronous photo callbacks can report the final result; arguments
        /// are (succeeded, errorWasHandled).
        /// </summary>
        Action<bool, bool> onComplete;

        //progress bar
        private bool isUploading;
        private double steps;
        private double stepsCompleted;

        public bool IsUploading
        {
            get { return isUploading; }
            set
            {
                if (value != isUploading)
                {
                    isUploading = value;
                    // need to update the main progress bar (not a view model property)
                    FacebookData.Current.UpdateProgressBar();
                }
            }
        }

        /// <summary>
        /// Post sets this to the photo count plus one, so three photos give 4. PostPhotoStep2 adds
        /// one to StepsCompleted per uploaded photo, reaching 3 of 4 before the batch is sent.
        /// </summary>
        public double Steps
        {
            get { return steps; }
            set
            {
                if (value != steps)
                {
                    steps = value;
                    // need to update the main progress bar (not a view model property)
                    FacebookData.Current.UpdateProgressBar();
                }
            }
        }

        public double StepsCompleted
        {
            get { return stepsCompleted; }
            set
            {
                if (value != stepsCompleted)
                {
                    stepsCompleted = value;
                    // need to update the main progress bar (not a view model property)
                    FacebookData.Current.UpdateProgressBar();
                }
            }
        }
        /// <summary>
        /// Unlike CanAddPhoto, these auto-properties raise no change notification, so they only
        /// take effect when set before the view binds, as the constructor does.
        /// </summary>
        public bool CanAddFriends { get; set; }
        private bool canAddPhoto;
        public bool CanAddPhoto
        {
            get { return canAddPhoto; }
            set
            {
                if (canAddPhoto != value)
                {
                    canAddPhoto = value;
                    this.RaisePropertyChanged(() => CanAddPhoto);
                }
            }
        }
        public bool CanAddPlace { get; set; }
        public bool CanChangePrivacy { get; set; }
        private bool canChangeFolder;
        /// <summary>
        /// Recomputed by CheckIfCanShowFolder; true only when privacy can change and at least one
        /// preview image exists.
        /// </summary>
        public bool CanChangeFolder
        {
            get { return canChangeFolder; }
            set
            {
                if (value != canChangeFolder)
                {
                    canChangeFolder = value;
                    RaisePropertyChanged(() => CanChangeFolder);
                }
            }
        }

        public FeedType FeedType { get; set; }
        public Album SelectedAlbum { get; set; }

        private StorageFile selectedVideo;
        public StorageFile SelectedVideo
        {
            get { return selectedVideo; }
            set
            {
                if (selectedVideo != value)
                {
                    selectedVideo = value;
                    RaisePropertyChanged(() => SelectedVideo);
                }
            }
        }
        public bool InlineTaggingDisabled
        {
            get { return inlineTaggingDisabled; }
            set
            {
                if (value != inlineTaggingDisabled)
                {
                    inlineTaggingDisabled = value;
                    RaisePropertyChanged(() => InlineTaggingDisabled);
                }
            }
        }

        public Photo PostedPhoto { get; set; }

        /// <summary>
        /// Created on first read, so callers going through the property always get a collection.
        /// </summary>
        public ObservableCollection<PictureInfo> PreviewImages
        {
            get { return previewImages ?? (previewImages = new ObservableCollection<PictureInfo>()); }
        }

        public string SourcePicture { get; set; }

        public string UserId { get { return userId; } set { userId = value; } }
        public PrivacySettingsVm PrivacyVm { get; set; }

        public string Watermark
        {
            get
            {
                return watermark;
            }

            set
            {
                if (watermark != value)
                {
                    watermark = value;
                    RaisePropertyChanged(() => Watermark);
                }
            }
        }

        /// <summary>
        /// Writes the backing field directly and does not recompute CanChangeFolder.
        /// </summary>
        public void AddSelectedPicture(PictureInfo postPicture)
        {
            if (previewImages == null)
            {
                previewImages = new ObservableCollection<PictureInfo>();
            }
            previewImages.Add(postPicture);
            RaisePropertyChanged(() => PreviewImages);
        }

        /// <summary>
        /// The ObservableCollection raises its own change event, so no property notification is
        /// needed here.
        /// </summary>
        public void RemoveSelectedPicture(PictureInfo picture)
        {
            PreviewImages.Remove(picture);
        }

        /// <summary>
        /// Replaces the collection reference rather than copying items, so bindings held to the old
        /// collection need the PreviewImages notification raised below.
        /// </summary>
        public void AddSelectedPictures(ObservableCollection<PictureInfo> postPictures)
        {
            this.previewImages = postPictures;
            CheckIfCanShowFolder();
            RaisePropertyChanged(() => PreviewImages);
        }

        /// <summary>
        /// Entry point. The caller supplies the tagged friends, the place and the completion
        /// callback. The method is async void, so callers learn the outcome only through
        /// onComplete.
        /// </summary>
        public async void Post(string message, List<User> friends, Place place, Action<bool, bool> onComplete)
        {
            // Normalizes line endings to "\n": "a\r\nb\rc" becomes "a\nb\nc".
            this.statusMessage = message.Replace("\r\n", "\n").Replace("\r", "\n");
            this.onComplete = onComplete;

            // For feed types other than the five listed, the post goes to the logged-in user's own
            // feed rather than to userId.
            string postFeedId = userId;
            if (FeedType != FeedType.FeedObject && FeedType != FeedType.GroupFeed && FeedType != FeedType.Views && FeedType != FeedType.Users && FeedType != FeedType.EventFeed)
            {
                postFeedId = LoggedInUserId;
            }

            var postArgs = new Dictionary<string, string>
            {
                {"message", this.statusMessage},
                {"uid", postFeedId}
            };

            // Two phases apply only to photo posts on one's own feed: the post is created
            // unpublished ("0") and tags/place are held back for a later step.
            bool twoPhaseWriteNeeded = DoesPostIncludePhoto() && IsPostingToOwnFeed();
            var postingToOwnFeed = IsPostingToOwnFeed();
            if (twoPhaseWriteNeeded)
            {
                if (postingToOwnFeed) // can only set location or tag friends when posting to own feed
                {
                    RememberFriendsAndPlaceForNextPhase(friends, place);
                }
                if (DoesPostIncludePhoto())
                {
                    postArgs["published"] = PhotoConstants.PhotoNotYetPublished;
                }
            }
            else
            {
                // Tags and place go into the same request, but AddTaggedFriendsAndPlaceArgs adds
                // them only when posting to the own feed.
                AddTaggedFriendsAndPlaceArgs(friends, place, postArgs, postingToOwnFeed);
            }

            // AddPrivacy additionally returns without change when CanChangePrivacy is false.
            if (postingToOwnFeed)
            {
                AddPrivacy(postArgs);
            }

            if (DoesPostIncludePhoto())
            {
                // On a friend's wall only one photo is allowed (see GetMaxPhotosUploadCount), so
                // it is uploaded directly and the chain is skipped.
                if (!postingToOwnFeed && FeedType == FeedType.FeedObject)
                {
                    PostToFriendsWall();
                    return;
                }

                Steps = PreviewImages.Count + 1;
                FacebookData.Current.UpdateProgressBar();

                // Fresh per post so arguments from an earlier post do not leak into this one.
                this.photoArgs = new Dictionary<string, string>
                {
                    {"message", this.statusMessage}
                };

                if (postingToOwnFeed)
                {
                    AddPlaceArgs(place, photoArgs);
                }

                taggedFriends = friends;
                taggedPlace = place;

                // Album uploads carry tags as JSON with coordinates 0,0. The place may already
                // have been added by AddPlaceArgs above, and the ContainsKey check avoids the
                // ArgumentException that Dictionary.Add throws on a duplicate key.
                if (SelectedAlbum != null)
                {
                    if (IsPostingToOwnFeed() && taggedFriends != null)
                    {
                        var tags = taggedFriends.Select(user => new Dictionary<string, object>
                        {
                            {"tag_uid", user.UserId},
                            {"x", 0},
                            {"y", 0}
                        }).ToList();
                        photoArgs.Add("tags", JSONHelper.SerializeObject(tags));
                    }

                    if (taggedPlace != null && !photoArgs.ContainsKey("place"))
                    {
                        photoArgs.Add("place", taggedPlace.Id);
                    }
                }
                else
                {
                    // Without an album, each photo is uploaded unpublished to the user's id and
                    // published later by the batch in FinishPostingPhotos.
                    photoArgs.Add("uid", UserId);
                    photoArgs.Add("published", PhotoConstants.PhotoNotYetPublished);
                }

                // Starts the upload chain; PostPhotoStep2 calls back into PostNextPhoto until
                // every preview is Posted.
                PostNextPhoto();
            }
            else if (SelectedVideo == null)
            {
                // Text-only post. Here no photo is included, so twoPhaseWriteNeeded is false, and
                // the callback goes to the OnTextPosted path unless that flag is set.
                FacebookData.Current.Post<Post>(postFeedId + "/feed", postArgs, (p, e, h) =>
                {
                    if (twoPhaseWriteNeeded)
                    {
                        OnTextPostedPhase2(p, e, h, onComplete);
                    }
                    else
                    {
                        OnTextPosted(p, e, h, onComplete);
                    }
                });
            }
            else
            {
                // On cellular or any other non-Wi-Fi connection, a video over 20,000,000 bytes
                // needs the user's OK. Cancelling reports onComplete(false, true) so the caller
                // treats it as handled rather than as an error.
                if (NetworkInterface.NetworkInterfaceType != NetworkInterfaceType.Wireless80211)
                {
                    var basicProperties = await SelectedVideo.GetBasicPropertiesAsync();
                    if (basicProperties.Size > MaxVideoUploadOnMobile)
                    {
                        var result = MessageBox.Show(StringLibrary.VideoUploadSizeWarningText, StringLibrary.VideoUploadHeaderWarningText, MessageBoxButton.OKCancel);

                        if (result != MessageBoxResult.OK)
                        {
                            onComplete(false, true);
                            return;
                        }
                    }
                }
                ToastHelper.ShowToast(string.Empty, StringLibrary.UploadingVideo);
                // The background upload receives the callback and reports the result itself; this
                // method returns without waiting.
                FacebookData.Current.BackgroundVideoUpload(SelectedVideo, postArgs, userId, statusMessage, this.onComplete);
            }
        }



        /// <summary>
        /// Uploads the first preview not yet marked Posted, one image per request, to the selected
        /// album or else to the user's id. When none remain, it does nothing; completion is
        /// detected in PostPhotoStep2 instead.
        /// </summary>
        private void PostNextPhoto()
        {
            var photoToPublish = PreviewImages.Where(x => !x.Posted).FirstOrDefault();

            var targetAlbumId = SelectedAlbum != null ? SelectedAlbum.AlbumId : UserId;

            if (photoToPublish != null)
            {
                Queue<byte[]> photos = new Queue<byte[]>();
                photos.Enqueue(photoToPublish.Bytes);
                FacebookData.Current.UploadFile<Photo>(
                                    string.Format(CultureInfo.InvariantCulture, "{0}/photos", targetAlbumId),
                                    photoArgs,
                                    photos,
                                    "image/jpeg",
                                    (p, e, h) => PostPhotoStep2(p, e, h, photoToPublish));
            }
        }

        public bool IsPostingToOwnFeed()
        {
            return UserId == LoggedInUserId;
        }

        public void CheckIfCanShowFolder()
        {
            CanChangeFolder = CanChangePrivacy && PreviewImages != null && PreviewImages.Any();
        }

        #region PostToFriends
        /// <summary>
        /// Uploads only the first preview image to the friend's photos endpoint with no "published"
        /// flag, then finishes through OnPhotoPosted. An empty preview list returns without calling
        /// onComplete.
        /// </summary>
        private void PostToFriendsWall()
        {
            var pictureInfo = PreviewImages.FirstOrDefault();
            if (pictureInfo == null)
            {
                return;
            }

            this.photoArgs = new Dictionary<string, string>
            {
                {"uid", UserId},
                {"message", this.statusMessage.Replace("\r\n", "\n").Replace("\r", "\n")}
            };

            var postUrl = string.Format(CultureInfo.InvariantCulture, "{0}/photos", UserId);
            Queue<byte[]> photos = new Queue<byte[]>();
            photos.Enqueue(pictureInfo.Bytes);

            FacebookData.Current.UploadFile<Photo>(
                postUrl,
                photoArgs,
                photos,
                "image/jpeg",
                (p, e, h) => OnPhotoPosted(p, e, h, onComplete));
        }
        #endregion

        private bool DoesPostIncludePhoto()
        {
            return PreviewImages != null && PreviewImages.Count > 0;
        }

        /// <summary>
        /// Clears two cache entries from both isolated storage and the in-memory cache. With
        /// FeedType FeedObject and UserId "123", the first key is "Feed_FeedObject_123" and the
        /// second adds "-" plus PostFilter.None to the id part.
        /// </summary>
        private void InvalidateCache()
        {
            var friendsFeedKey = string.Format("Feed_{0}_{1}", FeedType, UserId);
            var photosKey = string.Format("Feed_{0}_{1}", FeedType.FeedObject, UserId + "-" + PostFilter.None);

            // invalidate the cache, we posted a new entry to the user's feed
            IsoStorageFileExtensions.DeleteCache(friendsFeedKey, LoggedInUserId);
            Cache.Current.Invalidate(friendsFeedKey);
            IsoStorageFileExtensions.DeleteCache(photosKey, LoggedInUserId);
            Cache.Current.Invalidate(photosKey);
        }

        #region OnPhotoPosted
        /// <summary>
        /// Completion for the friend's-wall photo. It clears deferred tags and invalidates the feed
        /// cache, and every outcome is marshalled to the UI dispatcher before onComplete runs.
        /// </summary>
        private void OnPhotoPosted(Photo result, Exception error, bool handledError, Action<bool, bool> onComplete)
        {

            if (error == null)
            {
                try
                {
                    deferredUpdatePlace = null;
                    deferredUpdateFriends = null;
                    InvalidateCache();

                    if (onComplete != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(true, handledError));
                    }
                }
                catch (Exception e)
                {
                    Log.Write(e.ToString());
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
        #endregion

        #region OnTextPosted
        /// <summary>
        /// Final step for text posts; the People Hub feed is invalidated only when a callback is
        /// present.
        /// </summary>
        private void OnTextPosted(Post post, Exception error, bool handledError, Action<bool, bool> onComplete)
        {
            if (error == null)
            {
                try
                {
                    if (onComplete != null)
                    {
                        PeopleHubHelper.InvalidateFeed(UserId);
                        Deployment.Current.Dispatcher.BeginInvoke(
                            () => onComplete(true, handledError));
                    }

                }
                catch (Exception e)
                {
                    Log.Write(e.ToString());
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
        #endregion

        #region OnTextPostedPhase2
        /// <summary>
        /// Second phase: sends a follow-up post to the created post's id carrying the deferred
        /// tags, place and privacy, then finishes through OnTextPosted. An exception while building
        /// or sending it is logged and reported as failure.
        /// </summary>
        private void OnTextPostedPhase2(Post post, Exception error, bool handledError, Action<bool, bool> onComplete)
        {
            if (error == null)
            {
                try
                {
                    var args = new Dictionary<string, string>();
                    AddTaggedFriendsAndPlaceArgs(deferredUpdateFriends, deferredUpdatePlace, args, true);
                    if (IsPostingToOwnFeed())
                    {
                        AddPrivacy(args);
                    }

                    FacebookData.Current.Post<Post>(post.Id, args, (p, e, h) => OnTextPosted(p, e, h, onComplete));
                }
                catch (Exception e)
                {
                    Log.Write(e.ToString());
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
        #endregion

        #region PostPhotoStep2
        /// <summary>
        /// Success needs no exception and a returned photo. The photo's FqlObjectId is stored as
        /// FbId because the final batch addresses each photo by it. Any failure stops the chain and
        /// reports (false, false), while photos already uploaded stay marked Posted.
        /// </summary>
        private void PostPhotoStep2(Photo photo, Exception exception, bool exceptionHandled, PictureInfo postPicture)
        {
            if (exception == null && postPicture != null && photo != null)
            {
                postPicture.Posted = true;
                postPicture.FbId = photo.FqlObjectId;
                StepsCompleted++;

                if (PreviewImages != null)
                {
                    if (PreviewImages.All(p => p.Posted))
                    {
                        FinishPostingPhotos();
                        return;
                    }
                }

                if (PreviewImages != null)
                {
                    PostNextPhoto();
                }
            }
            else
            {
                if (onComplete != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, false));
                }
            }
        }
        #endregion

        #region FinishPostingPhotos
        /// <summary>
        /// Album uploads need no publishing step, so they complete at once. Otherwise the method
        /// builds one batch: a "status_update" request to the feed, followed by one request per
        /// photo setting published=true with target_post pointing at the status update's id through
        /// the batch result reference.
        /// </summary>
        private void FinishPostingPhotos()
        {
            if (SelectedAlbum != null)
            {
                if (onComplete != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(true, false));
                }
                return;
            }
            bool isPostingToOwnFeed = IsPostingToOwnFeed();

            if (isPostingToOwnFeed)
            {
                AddTaggedFriends(taggedFriends, photoArgs);
            }
            // "%26" is the percent-encoded ampersand and separates the fields inside this single
            // body string; tags are user ids joined with ", ".
            var statusFields = "message=" + HttpUtility.UrlEncode(statusMessage);

            if (PrivacyVm != null && PrivacyVm.SelectedPrivacy != null)
            {
                if (isPostingToOwnFeed)
                {
                    statusFields += "%26privacy=" + PrivacyVm.SelectedPrivacy.GetJsonString();
                }
            }

            if (taggedPlace != null)
            {
                statusFields += "%26place=" + taggedPlace.Id;
            }
            if (taggedFriends != null)
            {
                statusFields += "%26tags=" + string.Join(", ", taggedFriends.Select(f => f.UserId).ToArray());
            }

            var targetPostText = "%26target_post={result=status_update:$.id}";
            var photoBatches = PreviewImages.Select(image =>
                    new BatchRequest("POST", image.FbId, "/" + image.FbId, "published=true" + targetPostText)
                 ).ToList();

            if (!String.IsNullOrEmpty(targetPostText))
            {
                // Chains the photo requests in order. With FbIds A, B, C: B depends on A and C on
                // B, while A gets no DependsOn here and has only its target_post reference.
                var i = 1;

                photoBatches.Skip(1).ForEach((batch) =>
                {
                    batch.DependsOn = photoBatches[i - 1].Name;
                    i++;
                });
            }

            if (this.SelectedAlbum != null)
            {
                //album yet does not support tagging and place on photos creation, so we are falling back to the old way
                photoArgs.Remove("aid");
                photoArgs.Add("uid", UserId);
            }

            var photoBatch = new BatchRequest(
                "POST",
                "status_update",
                String.Format("{0}/feed", UserId),
                statusFields);
            // The status update goes first so the photo requests' reference to its result points
            // at an earlier request.
            photoBatches.Insert(0, photoBatch);


            FacebookData.Current.BatchQuery(photoBatches, this.photoArgs, PostingPhotosFinished);
        }
        #endregion

        #region PostingPhotosFinished
        /// <summary>
        /// Success needs no exception, a non-null response array, and code 200 on every non-null
        /// entry, with null entries skipped. [200, null, 200] succeeds; [200, 400] fails.
        /// </summary>
        private void PostingPhotosFinished(GraphApiBatchResponse[] responses, Exception exception, bool exceptionHandled)
        {
            if (onComplete != null)
            {
                PeopleHubHelper.InvalidateFeed(UserId);
                var responseCodeStatus = false;
                if ((responses != null && responses.Where(x => x != null).All(x => x.Code == 200)) && exception == null)
                {
                    responseCodeStatus = true;
                }

                Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(responseCodeStatus, false));
            }
        }
        #endregion

        #region RememberFriendsAndPlaceForNextPhase
        private void RememberFriendsAndPlaceForNextPhase(List<User> friends, Place place)
        {
            deferredUpdateFriends = friends;
            deferredUpdatePlace = place;
        }
        #endregion

        private bool WeHaveAlreadyStoredThisPhoto()
        {
            return PostedPhoto != null;
        }

        /// <summary>
        /// The shown code subscribes to no events, so there is nothing to detach.
        /// </summary>
        public override void UnwireEventHandlers()
        {
        }

        #region AddTaggedFriendsAndPlaceArgs
        /// <summary>
        /// When the flag is false, args is left untouched, so tags and place are silently dropped.
        /// </summary>
        private static void AddTaggedFriendsAndPlaceArgs(
            List<User> friends,
            Place place,
            Dictionary<string, string> args,
            bool placeAndPeopleTagsSupported)
        {
            if (placeAndPeopleTagsSupported)
            {
                AddTaggedFriends(friends, args);
                AddPlaceArgs(place, args);
            }
        }
        #endregion

        #region AddTaggedFriends
        /// <summary>
        /// friends must be non-null; an empty list adds nothing. Ids are joined as "1, 2", and
        /// Dictionary.Add throws if "tags" is already present.
        /// </summary>
        private static void AddTaggedFriends(List<User> friends, Dictionary<string, string> args)
        {
            if (friends.Count > 0)
            {
                args.Add("tags", string.Join(", ", friends.Select(f => f.UserId).ToArray()));
            }
        }
        #endregion

        #region AddPlaceArgs
        private static void AddPlaceArgs(Place place, Dictionary<string, string> args)
        {
            if (place != null)
            {
                args.Add("place", place.Id);
            }
        }
        #endregion

        /// <summary>
        /// Reads PrivacyVm only after the CanChangePrivacy check, which guarantees the constructor
        /// created it. A null or empty JSON string adds no "privacy" key.
        /// </summary>
        private void AddPrivacy(Dictionary<string, string> args)
        {
            if (!CanChangePrivacy)
            {
                return;
            }

            var privacySetting = PrivacyVm.SelectedPrivacy;

            if (privacySetting != null)
            {
                var value = privacySetting.GetJsonString();

                if (!string.IsNullOrEmpty(value))
                {
                    args.Add("privacy", value);
                }
            }
        }

        /// <summary>
        /// 1 when posting to a friend's wall, otherwise 5.
        /// </summary>
        public int GetMaxPhotosUploadCount()
        {
            // posting to friends wall, so limit to 1 photo
            return FeedType == FeedType.FeedObject && !IsPostingToOwnFeed() ? 1 : 5;
        }

        public int GetMaxVideosUploadCount()
        {
            return 1;
        }
        public string CallingFeedCacheKey { get; set; }
        public System.Uri PostingAsUserThumbnailUri { get; set; }

        /// <summary>
        /// "0" is sent as the published flag so uploads stay hidden until published; the batch
        /// publishes them with the literal "published=true".
        /// </summary>
        private struct PhotoConstants
        {
            public const string PhotoNotYetPublished = "0";
            public const string PhotoPublished = "1";
        }

    }
}
