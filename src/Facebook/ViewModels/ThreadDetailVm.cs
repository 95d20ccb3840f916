/*
 * Backs the view of one message thread. It first works out whether a conversation already exists
 * for the recipient, then fills a time-ordered list of message and action items, either from the
 * cache or from FQL multiqueries. It also sends new messages, replies and photo uploads, and runs
 * thread operations (archive, delete, unsubscribe, mark read, add people) through
 * FacebookData.Current. Loading runs Load → LoadInternal → CheckIfNewThread, then either
 * LoadFromCache plus GetNewer, or LoadFromWeb. Web reads go through HandleFqlReadResponse into
 * PopulateMessagesAndActions, which rewrites the cache entry keyed by
 * "UnifiedThreadMessagesEvents_" plus ThreadId. After a load, SetUpAutoRefresh schedules a
 * repeating newer-than query whose results come back through OnScheduledResultsReady, and the
 * shared IsLoading flag gates GetOlder and Load and drives CanPost and CanSelectImage.
 */
namespace Facebook.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using Api;
    using Common;
    using Common.Instrumentation;
    using Data;
    using Data.Helpers;
    using Data.Scheduling;
    using Extensions;
    using Facebook.Models;
    using Facebook.Models.Messaging;
    using Facebook.Helpers;
    using Localization;
    using Models;
    using Services;
    using ViewModels.Messaging;

    /// <summary>
    /// Implements IRefreshOnNotification through IsRelevantNotification and IUploadable through
    /// IsUploading, Steps and StepsCompleted. Each of those three setters asks FacebookData.Current
    /// to redraw its progress bar.
    /// </summary>
    public class ThreadDetailVm : LoadableViewModel, IRefreshOnNotification, IUploadable
    {
        private bool isUploading;
        private double steps;
        private double stepsCompleted;
        private bool isNewThread;
        /// <summary>
        /// Starts true so the reply box shows before any thread is known. The Thread setter
        /// recomputes it, and LoadInternal forces it back to true for a new conversation.
        /// </summary>
        private bool replyAllowed = true;
        /// <summary>
        /// The event whose timestamp bounds the latest incremental query. GetOlder sets it to the
        /// first (oldest) item, GetNewer and SetUpAutoRefresh set it to the last (newest) item, and
        /// LoadInternal clears it before loading an existing thread.
        /// </summary>
        private ThreadEventVm lastUpdateBoundary;
        private UnifiedThread thread;
        /// <summary>
        /// Recipient resolved only for a new conversation, from the friends list or LoadUser.
        /// RecipientsLabel shows its name.
        /// </summary>
        private User user;
        private ObservableCollection<PictureInfo> selectedPictures = new ObservableCollection<PictureInfo>();
        private string message = string.Empty;

        /// <summary>
        /// ThreadId is assigned before UpdateCacheIfExists because the cache key is built from it.
        /// An existing cache entry then gets this thread object while keeping its cached events.
        /// </summary>
        public ThreadDetailVm(string threadId, UnifiedThread thread)
            : this()
        {
            this.ThreadId = threadId;
            this.Thread = thread;
            this.UpdateCacheIfExists(thread);
        }

        public ThreadDetailVm()
        {
            this.MessagesAndActions = new ObservableCollection<ThreadEventVm>();
        }

        public event EventHandler ThreadLoaded;

        public bool IsUploading
        {
            get
            {
                return this.isUploading;
            }

            set
            {
                // The progress bar is redrawn only on an actual change, so assigning the same
                // value again costs nothing.
                if (value != this.isUploading)
                {
                    this.isUploading = value;
                    FacebookData.Current.UpdateProgressBar();
                }
            }
        }

        public double Steps
        {
            get
            {
                return this.steps;
            }

            set
            {
                if (value != this.steps)
                {
                    this.steps = value;
                    FacebookData.Current.UpdateProgressBar();
                }
            }
        }

        public double StepsCompleted
        {
            get
            {
                return this.stepsCompleted;
            }

            set
            {
                if (value != this.stepsCompleted)
                {
                    this.stepsCompleted = value;
                    FacebookData.Current.UpdateProgressBar();
                }
            }
        }

        public ObservableCollection<PictureInfo> SelectedPictures
        {
            get
            {
                return this.selectedPictures;
            }

            set
            {
                if (value != this.selectedPictures)
                {
                    this.selectedPictures = value;
                    this.RaisePropertyChanged(() => this.SelectedPictures);
                    this.RaisePropertyChanged(() => this.HasSelectedPictures);
                    this.RaisePropertyChanged(() => this.HasSelectedPicturesVisibility);
                }
            }
        }

        public RelayCommand<ThreadEventVm> CopyMessageCommand
        {
            get
            {
                // Builds a new command each time the property is read. The command parameter is
                // the event whose Message text is placed on the clipboard.
                return new RelayCommand<ThreadEventVm>(messageToCopy =>
                    {
                        Clipboard.SetText(messageToCopy.Message);
                    });
            }
        }

        public Visibility HasSelectedPicturesVisibility
        {
            get
            {
                return this.HasSelectedPictures ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool HasSelectedPictures
        {
            get
            {
                // Checks for null because the SelectedPictures setter accepts any value.
                return this.SelectedPictures != null && this.SelectedPictures.Count > 0;
            }
        }

        public bool CanInvite
        {
            get
            {
                return this.Thread != null && !this.IsNewThread && !this.Thread.IsTwoPersonConversation // Cannot invite to a 1:1 conversation
                       && this.Thread.CanReply && this.Thread.IsSubscribed; // Need to be subscribed to a conversation to invite people
            }
        }

        public bool CanLeave
        {
            get
            {
                return this.Thread != null && this.Thread.CanLeave;
            }
        }

        public bool IsNewThread
        {
            get
            {
                return this.isNewThread;
            }

            set
            {
                // There is no equality check here, so every assignment re-raises this property and
                // the three properties that depend on it.
                this.isNewThread = value;
                this.RaisePropertyChanged(() => this.CanInvite);
                this.RaisePropertyChanged(() => this.Watermark);
                this.RaisePropertyChanged(() => this.IsNewThread);
                this.RaisePropertyChanged(() => this.RecipientsLabel);
            }
        }

        public ObservableCollection<ThreadEventVm> MessagesAndActions { get; private set; }

        public string RecipientsLabel
        {
            get
            {
                // A new conversation shows the recipient's name, which stays empty until
                // LoadInternal resolves the user. An existing thread shows its title, or null
                // while no thread is held.
                if (this.IsNewThread)
                {
                    return this.user != null ? this.user.Name : string.Empty;
                }

                return this.thread == null ? null : this.thread.Title;
            }
        }

        public User SingleRecipient
        {
            get
            {
                // Searches only the current user's friends, so a recipient who is not a friend
                // yields null. A non-null UserId takes precedence over the thread's
                // single-recipient id.
                if (!string.IsNullOrEmpty(this.UserId) || (this.Thread != null && !string.IsNullOrEmpty(this.Thread.SingleRecipientId)))
                {
                    string userId = this.UserId ?? this.Thread.SingleRecipientId;
                    return FriendsService.Current.FriendsWithCurrentUser.FirstOrDefault(u => u.UserId == userId);
                }

                return null;
            }
        }

        public bool RecipientsLabelSupportsExpand
        {
            get
            {
                // Expansion is offered only once a thread is held and it lists at least one
                // subscriber.
                return this.thread != null && this.thread.Subscribers.Any();
            }
        }

        public bool ReplyAllowed
        {
            get
            {
                return this.replyAllowed;
            }

            private set
            {
                if (value != this.replyAllowed)
                {
                    this.replyAllowed = value;
                    this.RaisePropertyChanged("ReplyAllowed");
                    this.RaisePropertyChanged("ReplyAllowedVisibility");
                }
            }
        }

        public Visibility ReplyAllowedVisibility
        {
            get
            {
                return this.ReplyAllowed ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public UnifiedThread Thread
        {
            get
            {
                return this.thread;
            }

            private set
            {
                // Setting a new thread re-raises the label properties that read it, then
                // recomputes ReplyAllowed.
                if (value != this.thread)
                {
                    this.thread = value;
                    this.RaisePropertyChanged("Thread");
                    this.RaisePropertyChanged("Recipients");
                    this.RaisePropertyChanged("RecipientsLabel");
                    this.RaisePropertyChanged("RecipientsLabelSupportsExpand");
                    // A 1:1 thread only needs CanReply, while a group thread also needs the user
                    // to be subscribed. For example, a group thread with CanReply true and
                    // IsSubscribed false gives false and collapses the reply area.
                    this.ReplyAllowed = this.Thread.IsTwoPersonConversation ? this.Thread.CanReply : (this.Thread.CanReply && this.Thread.IsSubscribed);
                }
            }
        }

        /// <summary>
        /// Empty for a conversation that does not exist yet. CheckIfNewThread fills it when a
        /// matching thread is found, and Post fills it from the server's response.
        /// </summary>
        public string ThreadId { get; set; }

        /// <summary>
        /// The other participant when starting a conversation. Used by CheckIfNewThread, LoadUser,
        /// SingleRecipient and Post's "to" parameter.
        /// </summary>
        public string UserId { get; set; }

        public string Watermark
        {
            get
            {
                return this.IsNewThread ? StringLibrary.LabelMessageWatermark : StringLibrary.LabelReplyWatermark;
            }
        }

        public string Message
        {
            get
            {
                return this.message;
            }

            set
            {
                // CanPost depends on the text, so it is re-raised on every change.
                this.message = value;
                this.RaisePropertyChanged(() => this.Message);
                this.RaisePropertyChanged(() => this.CanPost);
            }
        }

        public bool CanPost
        {
            get
            {
                // Trim means whitespace-only text does not count, and pictures alone are enough to
                // post. Message "  " with one picture gives true, and with no pictures gives
                // false. Message is expected to be non-null because Trim is called on it.
                return !this.IsLoading && ((!string.IsNullOrEmpty(this.Message.Trim())) || (this.SelectedPictures != null && this.SelectedPictures.Count > 0));
            }
        }

        public bool CanSelectImage
        {
            get
            {
                return !this.IsLoading;
            }
        }

        public override bool IsLoading
        {
            get
            {
                return base.IsLoading;
            }

            // Re-raising CanPost and CanSelectImage disables posting and image picking while any
            // request that sets IsLoading is running.
            set
            {
                base.IsLoading = value;
                this.RaisePropertyChanged(() => this.CanPost);
                this.RaisePropertyChanged(() => this.CanSelectImage);
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it, and failures only show through
        /// HandleDataLoadError. The recipients' ids are sent as one serialized list. The thread is
        /// then reloaded fresh so new subscribers appear, and the refreshed Thread is pushed into
        /// MessagePageVm's list cache.
        /// </summary>
        public async void AddPeopleToThread(List<User> peopleToAdd)
        {
            this.IsLoading = true;

            try
            {
                var parameters = new Dictionary<string, string>();
                parameters.Add("tid", this.ThreadId);
                parameters.Add("recipients", FacebookData.Current.Serialize(peopleToAdd.Select(u => u.UserId)));

                // The returned value is not inspected; only an exception takes the error path.
                var subscribeResponse = await FacebookData.Current.Post<IntegerResponse>("messaging.subscribe", parameters);

                await this.LoadInternal(isRefresh: true);

                MessagePageVm.UpdateThreadInCache(this.Thread, this.LoggedInUserId);
            }
            catch (Exception error)
            {
                this.HandleDataLoadError(error);
            }
            finally
            {
                this.IsLoading = false;
            }
        }

        /// <summary>
        /// Callback-based: onComplete gets (success, handledError), where success means the server
        /// returned Result 1. When there is no error, the thread is marked archived locally and
        /// removed from the message list cache before the callback runs.
        /// </summary>
        public void Archive(Action<bool, bool> onComplete)
        {
            this.IsLoading = true;

            FacebookData.Current.Post<IntegerResponse>(
                "messaging.mark",
                new Dictionary<string, string>
                {
                    { "mark", "archived" },
                    { "tids", FacebookData.Current.Serialize(new List<string> { this.ThreadId }) }
                },
                (IntegerResponse response, Exception error, bool handledError) =>
                    {
                        if (error == null)
                        {
                            this.Thread.IsArchived = true;
                            MessagePageVm.RemoveThreadFromCache(this.ThreadId, this.LoggedInUserId);
                        }

                        this.HandleApiWriteResponse(response != null && response.Result == 1, error, handledError, onComplete);
                        this.IsLoading = false;
                    });
        }

        /// <summary>
        /// On a call without error, both this thread's event cache entry and its entry in the
        /// message list cache are dropped, so neither list shows it again from cache.
        /// </summary>
        public void DeleteThread(Action<bool, bool> onComplete)
        {
            this.IsLoading = true;

            FacebookData.Current.Post<IntegerResponse>(
                "messaging.delete",
                new Dictionary<string, string> { { "tids", FacebookData.Current.Serialize(new List<string> { this.ThreadId }) } },
                (IntegerResponse response, Exception error, bool handledError) =>
                    {
                        if (error == null)
                        {
                            Cache.Current.Invalidate(string.Format("UnifiedThreadMessagesEvents_{0}", this.ThreadId));
                            MessagePageVm.RemoveThreadFromCache(this.ThreadId, this.LoggedInUserId);
                        }

                        this.HandleApiWriteResponse(response != null && response.Result == 1, error, handledError, onComplete);
                        this.IsLoading = false;
                    });
        }

        /// <summary>
        /// Does nothing when a load is already running or when the list is empty, because the
        /// oldest shown item is needed as the boundary. Results are merged without clearing, so
        /// earlier items are kept and older ones are inserted in timestamp order.
        /// </summary>
        public async Task GetOlder(bool silent = false)
        {
            if (this.IsLoading || this.MessagesAndActions == null)
            {
                return;
            }

            this.IsLoading = true;
            // The list is kept in ascending timestamp order, so the first item is the oldest
            // shown.
            this.lastUpdateBoundary = this.MessagesAndActions.FirstOrDefault();
            if (this.lastUpdateBoundary == null)
            {
                this.IsLoading = false;
                return;
            }

            this.Status = StringLibrary.MessageLoading;

            try
            {
                List<object> multiqueryResults = await FacebookData.Current.Multiquery(FqlQueries.GetUnifiedThreadEventsOlderThan(this.ThreadId, false, this.lastUpdateBoundary.ThreadEvent.EpochMillisecondTimestamp.ToString()));

                var results = multiqueryResults;
                await this.HandleFqlReadResponse(results, false);
            }
            catch (Exception error)
            {
                this.HandleDataLoadError(error);
            }
            finally
            {
                this.IsLoading = false;
            }
        }

        public override void Load(bool isRefresh)
        {
            if (this.IsLoading)
            {
                return;
            }

            // Runs on a background task and returns at once. The outer task from StartNew finishes
            // at the first await inside the lambda, so nothing here observes completion;
            // ThreadLoaded reports the end of the loading paths that call DataRequestComplete.
            Task.Factory.StartNew(async () =>
                {
                    await this.LoadInternal(isRefresh);
                });
        }

        public override void UnwireEventHandlers()
        {
            // Clearing the scheduled request lets SetUpAutoRefresh create a fresh one on the next
            // load, because it returns early while one exists.
            this.ScheduledDataRequest = null;
        }

        /// <summary>
        /// Does nothing until a Thread is held. After the server call returns, the local flags,
        /// this thread's cache entry and the message list cache are all updated so other views
        /// agree.
        /// </summary>
        public async Task SetReadStatus(bool read)
        {
            if (this.Thread != null)
            {
                try
                {
                    this.IsLoading = true;

                    string threadId = this.ThreadId;
                    if (this.Thread != null)
                    {
                        threadId = this.Thread.ThreadId;
                    }

                    var parameters = new Dictionary<string, string>();
                    parameters.Add("mark", "read");
                    parameters.Add("tids", FacebookData.Current.Serialize(new List<string> { threadId }));
                    // bool.ToString gives "True" or "False"; the invariant culture keeps that text
                    // fixed.
                    parameters.Add("state", read.ToString(CultureInfo.InvariantCulture));
                    await FacebookData.Current.Post<IntegerResponse>("messaging.mark", parameters);

                    this.Thread.ContainsUnread = !read; // The 'unseen' field means that the user has not clicked it to open it yet 
                    // Marking unread sets a nominal count of 1 rather than a per-message count.
                    this.Thread.UnreadCount = read ? 0 : 1; // The 'unread' field means there are messages that weren't read by the user
                    this.UpdateCacheIfExists(this.Thread);
                    MessagePageVm.UpdateThreadInCache(this.Thread, this.LoggedInUserId);
                }
                catch (Exception error)
                {
                    this.HandleDataLoadError(error);
                }
                finally
                {
                    this.IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Starts a conversation addressed to UserId through the "{LoggedInUserId}/threads"
        /// endpoint, with or without photos. It returns true on success and false after recording
        /// an error. On failure the typed text and the selected pictures stay in place so the user
        /// can retry.
        /// </summary>
        public async Task<bool> Post()
        {
            this.IsLoading = true;

            var parameters = new Dictionary<string, string>();
            // "\r\n" must be replaced before a lone "\r". In the other order "a\r\nb" would become
            // "a\n\nb" instead of "a\nb".
            parameters.Add("message", this.Message.Replace("\r\n", "\n").Replace("\r", "\n"));
            parameters.Add("to", FacebookData.Current.Serialize(new List<string> { this.UserId }));

            string endpoint = string.Format(CultureInfo.InvariantCulture, "{0}/threads", this.LoggedInUserId);

            try
            {
                // check any photos from +new thread
                if (this.SelectedPictures.Count > 0)
                {
                    // Picture bytes are queued in selection order. Clearing the temporary list
                    // afterwards does not affect the queue, which holds its own references to the
                    // arrays.
                    Queue<byte[]> filesToUpload = new Queue<byte[]>();
                    var data = this.SelectedPictures.Select(p => p.Bytes).ToList();
                    data.ForEach(filesToUpload.Enqueue);

                    data.Clear();

                    // The upload reports no intermediate progress, so the bar is parked halfway
                    // until the response arrives.
                    this.StartUnknownStepsUploadProgress();
                    var response = await FacebookData.Current.UploadFiles<NewMessageResponse>(endpoint, parameters, filesToUpload, "image/jpeg");
                    this.EndUnknownStepsUploadProgress();

                    var msgResponse = response;
                    // Adopting the server's thread id makes CheckIfNewThread return false in the
                    // reload below, so the view switches to the now-existing thread.
                    this.ThreadId = msgResponse.ThreadId;

                    // Clear message UI
                    this.SelectedPictures.Clear();
                    this.RaisePropertyChanged(() => this.HasSelectedPictures);
                    this.RaisePropertyChanged(() => this.HasSelectedPicturesVisibility);
                }
                else
                {
                    var multiQresponse = await FacebookData.Current.Post<NewMessageResponse>(endpoint, parameters);
                    var msgResponse = multiQresponse;
                    this.ThreadId = msgResponse.ThreadId;
                }

                await this.LoadInternal(isRefresh: true);

                // Clear message UI
                this.Message = string.Empty;

                return true;
            }
            catch (Exception error)
            {
                this.HandleDataLoadError(error);
            }
            finally
            {
                this.IsLoading = false;
            }

            return false;
        }

        /// <summary>
        /// Sends a reply to the current thread, with or without photos, and returns true on
        /// success. Instead of a full reload, it fetches only events newer than the last shown item
        /// through GetNewer, then clears the status and raises ThreadLoaded.
        /// </summary>
        public async Task<bool> PublishReply()
        {
            this.IsLoading = true;

            try
            {
                var parameters = new Dictionary<string, string>();
                parameters.Add("message", this.Message.Replace("\r\n", "\n").Replace("\r", "\n"));
                parameters.Add("tid", this.ThreadId);

                string threadId = this.ThreadId;
                if (this.Thread != null)
                {
                    threadId = this.Thread.ThreadId;
                }

                // The thread id (preferring Thread.ThreadId) is URL-encoded into the query string,
                // and it is also sent as the "tid" parameter.
                string endpoint = "?id=" + HttpUtility.UrlEncode(threadId);

                // check any photos
                if (this.SelectedPictures.Count > 0)
                {
                    Queue<byte[]> filesToUpload = new Queue<byte[]>();
                    var data = this.SelectedPictures.Select(p => p.Bytes).ToList();
                    data.ForEach(filesToUpload.Enqueue);

                    data.Clear();

                    this.StartUnknownStepsUploadProgress();
                    var response = await FacebookData.Current.UploadFiles<StringResponse>(endpoint, parameters, filesToUpload, "image/jpeg");
                    this.EndUnknownStepsUploadProgress();

                    // Clear message UI
                    this.SelectedPictures.Clear();
                    this.RaisePropertyChanged(() => this.HasSelectedPictures);
                    this.RaisePropertyChanged(() => this.HasSelectedPicturesVisibility);
                }
                else
                {
                    await FacebookData.Current.Post<StringResponse>(endpoint, parameters);
                }

                // GetNewer records its own errors instead of throwing, so a failed fetch here
                // still lets the reply count as sent.
                await this.GetNewer();

                this.DataRequestComplete();

                // Clear message UI
                this.Message = string.Empty;

                return true;
            }
            catch (Exception error)
            {
                this.HandleDataLoadError(error);
            }
            finally
            {
                this.IsLoading = false;
            }

            return false;
        }

        /// <summary>
        /// The callback is async and waits for the fresh reload before calling
        /// HandleApiWriteResponse, so onComplete sees the updated Thread. The reload's own finally
        /// has already cleared IsLoading before the last line of the callback runs.
        /// </summary>
        public void Unsubscribe(Action<bool, bool> onComplete)
        {
            this.IsLoading = true;

            string threadId = this.ThreadId;
            if (this.Thread != null)
            {
                threadId = this.Thread.ThreadId;
            }

            FacebookData.Current.Post<IntegerResponse>(
                "messaging.unsubscribe",
                new Dictionary<string, string> { { "tids", FacebookData.Current.Serialize(new List<string> { threadId }) } },
                async (IntegerResponse response, Exception error, bool handledError) =>
                    {
                        if (error == null)
                        {
                            await this.LoadInternal(isRefresh: true);
                            MessagePageVm.UpdateThreadInCache(this.Thread, this.LoggedInUserId);
                        }

                        this.HandleApiWriteResponse(response != null && response.Result == 1, error, handledError, onComplete);
                        this.IsLoading = false;
                    });
        }

        /// <summary>
        /// Replaces the selection. Each picture's Id is set to its position ("0", "1", "2" for
        /// three pictures) so RemoveSelectedPicture can find it. The passed PictureInfo objects
        /// themselves are modified.
        /// </summary>
        public void AddSelectedPictures(ObservableCollection<PictureInfo> selected)
        {
            this.SelectedPictures.Clear();
            for (int i = 0; i < selected.Count; i++)
            {
                PictureInfo pic = selected[i];
                pic.Id = i.ToString();
                this.SelectedPictures.Add(pic);
            }

            this.RaisePropertyChanged(() => this.HasSelectedPictures);
            this.RaisePropertyChanged(() => this.HasSelectedPicturesVisibility);
            this.RaisePropertyChanged(() => this.CanPost);
        }

        /// <summary>
        /// Ids are not renumbered afterwards, so removing "1" from "0","1","2" leaves "0" and "2".
        /// ToArray takes a snapshot because removing items while enumerating the live collection
        /// would throw.
        /// </summary>
        public void RemoveSelectedPicture(string imageId)
        {
            var pics = this.SelectedPictures.Where(p => p.Id == imageId).ToArray();
            foreach (PictureInfo info in pics)
            {
                this.SelectedPictures.Remove(info);
            }

            this.RaisePropertyChanged(() => this.HasSelectedPictures);
            this.RaisePropertyChanged(() => this.HasSelectedPicturesVisibility);
            this.RaisePropertyChanged(() => this.CanPost);
        }

        /// <summary>
        /// Only entity ids starting with "msg" can match. Replace removes every "msg" in the id,
        /// not only the prefix, and the remainder must end ThreadId. For example, with ThreadId
        /// "abc123", the id "msg123" matches.
        /// </summary>
        public bool IsRelevantNotification(string entityId)
        {
            if (string.IsNullOrWhiteSpace(this.ThreadId))
            {
                return false;
            }

            if (entityId.StartsWith("msg"))
            {
                entityId = entityId.Replace("msg", string.Empty);
                return this.ThreadId.EndsWith(entityId);
            }

            return false;
        }

        protected override async void OnScheduledResultsReady(object sender, ScheduledRequestCompleteEventArgs autoRefreshArgs)
        {
            // Scheduled results are merged without clearing, and only when data arrived without an
            // error. The base handler runs in every case.
            if (autoRefreshArgs.Data != null && autoRefreshArgs.Error == null)
            {
                await this.HandleFqlReadResponse((List<object>)autoRefreshArgs.Data, false);
            }

            base.OnScheduledResultsReady(sender, autoRefreshArgs);
        }

        /// <summary>
        /// Fetches events after the newest shown item, or after the thread's own timestamp when the
        /// list is empty. The timestamp is unsigned, so the check below only skips a zero value.
        /// This method leaves IsLoading alone because its callers already hold it, and it records
        /// errors instead of throwing.
        /// </summary>
        private async Task GetNewer()
        {
            if (this.MessagesAndActions == null)
            {
                return;
            }

            this.lastUpdateBoundary = this.MessagesAndActions.LastOrDefault();

            ulong lastUpdateBoundaryTimestampMilliseconds = 0;
            if (this.lastUpdateBoundary != null)
            {
                lastUpdateBoundaryTimestampMilliseconds = this.lastUpdateBoundary.EpochMillisecondTimestamp;
            }
            else if (this.Thread != null)
            {
                lastUpdateBoundaryTimestampMilliseconds = this.Thread.EpochTimestamp;
            }

            if (lastUpdateBoundaryTimestampMilliseconds <= 0)
            {
                return;
            }

            this.Status = StringLibrary.MessageLoading;

            try
            {
                List<object> multiqueryResults = await FacebookData.Current.Multiquery(FqlQueries.GetUnifiedThreadEventsNewerThan(this.ThreadId, false, lastUpdateBoundaryTimestampMilliseconds.ToString(CultureInfo.InvariantCulture)));
                var results = multiqueryResults;
                await this.HandleFqlReadResponse(results, false);
            }
            catch (Exception error)
            {
                this.HandleDataLoadError(error);
            }
        }

        /// <summary>
        /// Creates at most one scheduled request, and only once at least one item exists to act as
        /// the boundary. The query text is fixed when the request is created, using the newest
        /// item's timestamp at that moment.
        /// </summary>
        private void SetUpAutoRefresh()
        {
            if (this.ScheduledDataRequest != null)
            {
                return;
            }

            if (this.MessagesAndActions == null)
            {
                return;
            }

            this.lastUpdateBoundary = this.MessagesAndActions.LastOrDefault();
            if (this.lastUpdateBoundary == null)
            {
                return;
            }

            List<FqlMultiQueryInfo> queries = FqlQueries.GetUnifiedThreadEventsNewerThan(this.ThreadId, false, this.lastUpdateBoundary.EpochMillisecondTimestamp.ToString());

            this.ScheduledDataRequest = new ScheduledMultiqueryRequest(queries, ScheduledRequestFrequency.VeryShortInterval, null);
        }

        /// <summary>
        /// The progress bar was designed for uploading photos, where we know ahead of time the number of steps.
        /// Otherwise, it stops midway, waiting for the response to come back.
        /// </summary>
        private void StartUnknownStepsUploadProgress()
        {
            // Steps 100 with 50 completed shows a half-full bar for the whole unknown-length
            // request.
            this.IsUploading = true;
            this.Steps = 100;
            this.StepsCompleted = 50;
        }

        private void EndUnknownStepsUploadProgress()
        {
            this.StepsCompleted = 100;
            this.IsUploading = false;
        }

        /// <summary>
        /// Decides between a new and an existing conversation. A new conversation only resolves the
        /// recipient: from friends first, then from FQL. An existing thread reads the cache (unless
        /// refreshing), falls back to the web, then sets up auto-refresh. The finally block stops
        /// the thread-load timer and clears IsLoading on both branches.
        /// </summary>
        private async Task LoadInternal(bool isRefresh)
        {
            try
            {
                this.IsNewThread = await this.CheckIfNewThread();

                // Reads the field that was just set through IsNewThread, whose setter has already
                // raised its notifications.
                if (this.isNewThread)
                {
                    this.ReplyAllowed = true;
                    this.user = FriendsService.Current.FriendsWithCurrentUser.FirstOrDefault(u => u.UserId == this.UserId);

                    if (this.user == null)
                    {
                        this.user = await this.LoadUser();
                    }

                    this.RaisePropertyChanged(() => this.RecipientsLabel);
                }
                else
                {
                    this.lastUpdateBoundary = null;

                    // Only attempt to load from cache when this thread detail is NOT new (indicating it was in memory only, and server has never responded with saved data)
                    bool cacheDataRead = false;
                    this.IsLoading = true;
                    if (!isRefresh)
                    {
                        // On a refresh the cache is skipped entirely so the server copy replaces
                        // the list.
                        cacheDataRead = await this.LoadFromCache();
                    }

                    if (!cacheDataRead)
                    {
                        await this.LoadFromWeb(isRefresh);
                        // The cache path calls DataRequestComplete itself, so it is only called
                        // here after a web load.
                        this.DataRequestComplete();
                    }

                    // Runs after either the cache or the web path so the boundary is the newest
                    // item now shown.
                    this.SetUpAutoRefresh();
                }
            }
            catch (Exception error)
            {
                this.HandleDataLoadError(error);
            }
            finally
            {
                this.PerformanceTimer.StopTimingScenario(TimerScenario.MessagePageThreadLoad);
                this.IsLoading = false;
            }
        }

        /// <summary>
        /// Returns null when there is no UserId; otherwise returns the first row of the basic user
        /// query, or null if the query returns no rows.
        /// </summary>
        private async Task<User> LoadUser()
        {
            if (string.IsNullOrEmpty(this.UserId))
            {
                return null;
            }

            List<User> theUser = await FacebookData.Current.Query<List<User>>(FqlQueries.GetUserBasicById(this.UserId));
            return theUser.FirstOrDefault();
        }

        private async Task<bool> CheckIfNewThread()
        {
            if (!string.IsNullOrEmpty(this.ThreadId))
            {
                // If we already have a thread id, return false immediately
                return false; // NOT new
            }

            try
            {
                // Looks for an existing thread with UserId. If one is found, its id is adopted so
                // the caller loads that thread instead of starting a new one.
                List<UnifiedThread> threads = await FacebookData.Current.Query<List<UnifiedThread>>(FqlQueries.GetThread(this.UserId));

                if (threads != null && threads.Count > 0)
                {
                    this.ThreadId = threads[0].ThreadId;
                    return false; // NOT new
                }
            }
            catch (Exception error)
            {
                this.HandleDataLoadError(error);
            }

            return true; // new thread even if error check
        }

        /// <summary>
        /// Returns false on a cache miss or an entry of the wrong type, which makes LoadInternal go
        /// to the web. On a hit it restores the thread and recent events, then fetches anything
        /// newer than them.
        /// </summary>
        private async Task<bool> LoadFromCache()
        {
            object threadRaw = null;
            if (!Cache.Current.TryGet(string.Format("UnifiedThreadMessagesEvents_{0}", this.ThreadId), out threadRaw))
            {
                return false;
            }

            if (threadRaw == null || (!(threadRaw is CachedThread)))
            {
                Log.Write("ERROR! Tried to load message thread from cache but cache data was null or unexpected value.");
                return false;
            }

            var cachedThread = (CachedThread)threadRaw;
            this.Thread = cachedThread.TheThread;

            // Only the last 8 events are shown. With 20 cached events, 12 are skipped and events
            // 13–20 appear; with 5 events, none are skipped.
            int numberOfThreads = cachedThread.ThreadEvents.Count;
            Action onComplete = () =>
            {
                this.RaisePropertyChanged(() => this.MessagesAndActions);
            };

            if (this.MessagesAndActions != null)
            {
                ExecuteOnUIThread(() =>
                {
                    this.MessagesAndActions.Clear();

                    // Initially, only show the last 8 messages (using 8 to be consistent with 'load' limit).
                    this.MessagesAndActions.AddRange(
                        cachedThread.ThreadEvents.Skip(numberOfThreads > 8 ? numberOfThreads - 8 : 0),
                        onComplete);
                });
            }
            else
            {
                onComplete();
            }

            await this.GetNewer();

            this.DataRequestComplete();

            return true;
        }

        /// <summary>
        /// The second query argument is true when refreshing or when no Thread is held yet. The
        /// result is merged with refresh true, so the list is cleared before the events are added.
        /// </summary>
        private async Task LoadFromWeb(bool isRefresh)
        {
            this.Status = StringLibrary.MessageLoading;

            bool loadFreshThread = isRefresh || this.Thread == null;

            List<object> multiqueryResults = await FacebookData.Current.Multiquery(FqlQueries.GetUnifiedThreadEventsNow(this.ThreadId, loadFreshThread, 8));
            var results = multiqueryResults;

            await this.HandleFqlReadResponse(results, true);
        }

        /// <summary>
        /// Merges fetched messages and actions into MessagesAndActions, keeping it in ascending
        /// timestamp order, then caches the whole list together with the Thread. A refresh clears
        /// the list first; otherwise items already present are replaced in place and new ones are
        /// inserted at their timestamp position.
        /// </summary>
        private void PopulateMessagesAndActions(List<UnifiedMessage> messages, List<UnifiedThreadAction> actions, bool isRefresh)
        {
            if (isRefresh)
            {
                this.MessagesAndActions.Clear();
            }

            // With no messages this stays at MaxValue, so the filter below drops every action.
            // Otherwise only actions newer than this batch's oldest message are kept.
            var oldestMessageTimeCreated = DateTime.MaxValue;
            if (messages != null && messages.Count > 0)
            {
                oldestMessageTimeCreated = messages.Min(m => m.TimeCreated);
                var orderedMessages = from m in messages orderby m.EpochMillisecondTimestamp select m;

                orderedMessages.ForEach(message =>
                    {
                        // Cleanup existing
                        ThreadEventVm existingMEvent = this.MessagesAndActions.FirstOrDefault(ma => ma.MessageId == message.MessageId);
                        if (existingMEvent != null)
                        {
                            this.MessagesAndActions[this.MessagesAndActions.IndexOf(existingMEvent)] = new ThreadEventVm(message, existingMEvent.Grouped);
                            return; // exists, update
                        }

                        // Find next greater event (assuming add at the end only)
                        ThreadEventVm nextGreater = this.MessagesAndActions.FirstOrDefault(item => item.EpochMillisecondTimestamp >= message.EpochMillisecondTimestamp);
                        // Stays -1 only when the list is empty, because then neither an
                        // equal-or-later nor an earlier item exists.
                        int nextGreaterIndex = -1;

                        // Check if we found the next greater, if so we can determine if previous timestamp is what we're looking for as the insert point
                        bool grouped = false;
                        if (nextGreater != null)
                        {
                            nextGreaterIndex = this.MessagesAndActions.IndexOf(nextGreater);
                        }
                        else
                        {
                            // No greater times stamp exists, therefore we'll be adding at the end, update index
                            ThreadEventVm greatestLesser = this.MessagesAndActions.LastOrDefault(item => item.EpochMillisecondTimestamp <= message.EpochMillisecondTimestamp);
                            if (greatestLesser != null)
                            {
                                // Nothing is equal or later here, so the greatest earlier item is
                                // the last one, and this index equals Count.
                                nextGreaterIndex = this.MessagesAndActions.IndexOf(greatestLesser) + 1;
                            }
                        }

                        // Found/updated index for new item, find the next previous item, check if we can group by sender
                        if (nextGreaterIndex > 0)
                        {
                            var insertAfter = this.MessagesAndActions[nextGreaterIndex - 1];
                            if (insertAfter.ThreadEvent is UnifiedMessage && insertAfter.ActorId == message.Sender.Id)
                            {
                                // Group the message if from the same user and received within the past 5 minutes of the other message
                                if (message.TimeCreated.Subtract(insertAfter.When) <= TimeSpan.FromSeconds(300))
                                {
                                    grouped = true;
                                }
                            }
                        }

                        // Add the item, inserting it at the appropriate spot
                        if (nextGreaterIndex == this.MessagesAndActions.Count || nextGreaterIndex == -1)
                        {
                            // At the very end (or empty), add at the end
                            this.MessagesAndActions.Add(new ThreadEventVm(message, grouped));
                        }
                        else
                        {
                            this.MessagesAndActions.Insert(nextGreaterIndex, new ThreadEventVm(message, grouped));
                        }
                    });
            }

            if (actions != null)
            {
                var orderedActions = from a in actions where a.TimeCreated > oldestMessageTimeCreated select a;
                orderedActions.ForEach(action =>
                    {
                        // Cleanup existing
                        ThreadEventVm existingAction = this.MessagesAndActions.FirstOrDefault(ma => ma.ActionText == action.Text && ma.EpochMillisecondTimestamp == action.EpochMillisecondTimestamp);

                        // Add the item
                        if (existingAction != null)
                        {
                            this.MessagesAndActions[this.MessagesAndActions.IndexOf(existingAction)] = new ThreadEventVm(action, false);
                            return; // exists, update
                        }

                        // Find next greater event (assuming add at the end only)
                        var nextGreater = this.MessagesAndActions.FirstOrDefault(item => item.EpochMillisecondTimestamp > action.EpochMillisecondTimestamp);

                        if (nextGreater == null)
                        {
                            this.MessagesAndActions.Add(new ThreadEventVm(action, false));
                        }
                        else
                        {
                            int nextGreaterIndex = this.MessagesAndActions.IndexOf(nextGreater);
                            this.MessagesAndActions.Insert(nextGreaterIndex, new ThreadEventVm(action, false));
                        }
                    });
            }

            // Cache data
            var threadToCache = new CachedThread { ThreadEvents = this.MessagesAndActions.ToList(), TheThread = this.Thread };
            Cache.Current.Set(string.Format("UnifiedThreadMessagesEvents_{0}", this.ThreadId), threadToCache);
        }

        /// <summary>
        /// Clears the loading status and raises ThreadLoaded for listeners waiting on a finished
        /// load.
        /// </summary>
        private void DataRequestComplete()
        {
            this.Status = string.Empty;
            if (this.ThreadLoaded != null)
            {
                this.ThreadLoaded(this, new EventArgs());
            }
        }

        /// <summary>
        /// Reports a write's outcome to onComplete through the dispatcher as (success,
        /// handledError). Without an error the success flag is passed through and the typed message
        /// is cleared, but only when a callback exists. With an error it is logged and false is
        /// reported.
        /// </summary>
        private void HandleApiWriteResponse(bool response, Exception error, bool handledError, Action<bool, bool> onComplete)
        {
            if (error == null)
            {
                try
                {
                    if (onComplete != null)
                    {
                        this.Message = string.Empty;
                        Deployment.Current.Dispatcher.BeginInvoke(
                            () =>
                            {
                                onComplete(response, handledError);
                            });
                    }
                }
                catch (Exception exc)
                {
                    this.HandleDataLoadError(exc);
                    if (onComplete != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(
                            () =>
                            {
                                onComplete(false, handledError);
                            });
                    }
                }
            }
            else
            {
                this.HandleDataLoadError(error);
                if (onComplete != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(
                        () =>
                        {
                            onComplete(false, handledError);
                        });
                }
            }
        }

        /// <summary>
        /// Result layout: index 0 holds messages and index 1 holds thread actions. When more
        /// entries exist, index 2 holds the thread list and indexes 3 and 4 hold user lists for
        /// MessageHelper; the "as" casts turn other types into null. The list is changed through
        /// the awaited ExecuteOnUIThread call.
        /// </summary>
        private async Task HandleFqlReadResponse(List<object> results, bool refresh)
        {
            var messages = (List<UnifiedMessage>)results[0];
            var threadActions = (List<UnifiedThreadAction>)results[1];

            if (results.Count > 2)
            {
                // Creates the users object in the FQL multiquery
                MessageHelper.BuildThreadModelFromFqlResults((List<UnifiedThread>)results[2], results[3] as List<User>, results[4] as List<User>);
                var thread = (List<UnifiedThread>)results[2];
                if (thread != null && thread.Count > 0)
                {
                    // Adopting the returned thread also recomputes ReplyAllowed and the recipient
                    // labels through the Thread setter.
                    this.Thread = thread[0];
                }
                else
                {
                    Log.Write("The specific thread was not returned");
                }
            }

            await ExecuteOnUIThread(() =>
            {
                this.PopulateMessagesAndActions(messages, threadActions, refresh);
            });
        }

        /// <summary>
        /// Logs the exception and flags DataLoadFailed without rethrowing, so every caller carries
        /// on to its finally block.
        /// </summary>
        private void HandleDataLoadError(Exception error)
        {
            Log.Write(error.ToString());
            this.DataLoadFailed = true;
        }

        /// <summary>
        /// Only updates an existing cache entry, replacing its thread and keeping its events.
        /// Nothing is cached when there is no entry yet or the thread is null.
        /// </summary>
        private void UpdateCacheIfExists(UnifiedThread thread = null)
        {
            if (thread == null)
            {
                return;
            }

            CachedThread cachedThread;
            if (Cache.Current.TryGet(string.Format("UnifiedThreadMessagesEvents_{0}", this.ThreadId), out cachedThread))
            {
                cachedThread.TheThread = thread;
                Cache.Current.Set(string.Format("UnifiedThreadMessagesEvents_{0}", this.ThreadId), cachedThread);
            }
        }
    }
}
