// Stand-in for the phone's People Hub integration: SocialManager's operation queue holds the operations the host queues
// (as the hub would ask for them) and it keeps the feeds and dashboards the agent opens; the online media manager keeps
// the photo albums and pictures the agent saves, in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Phone.Stubs;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Phone.SocialInformation
{
    /// <summary>
    /// Imitates the People hub and the photos hub in memory: static dictionaries hold the feeds and
    /// dashboard items the agent opens, a single media manager holds the albums and pictures it
    /// saves, and all of this stays until deprovisioning.
    /// </summary>
    public enum FeedType
    {
        Contact = 0,
        Dashboard = 1,
        Home = 2
    }

    public enum SocialOperationType
    {
        DownloadFeed = 0,
        DownloadDashboard = 1,
        DownloadHomeFeed = 2,
        DownloadRichConnectData = 4,
        DownloadAlbumItems = 5,
        DownloadAlbumCover = 6,
        DownloadImage = 7
    }

    public enum ImageType
    {
        Content = 0,
        ThumbnailLarge = 1
    }

    public enum ReactionDisplayKind
    {
        Comments = 1
    }

    public enum FeedItemStyle
    {
        MediaPreview = 2
    }

    public interface ISocialOperation
    {
        SocialOperationType Type { get; }
        void NotifyCompletion();
        void NotifyCompletion(bool success);
    }

    /// <summary>An operation the phone asks of the app; the app notifies its completion once.</summary>
    public abstract class SocialOperation : ISocialOperation
    {
        private readonly TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>();

        protected SocialOperation(SocialOperationType type)
        {
            Type = type;
        }

        public SocialOperationType Type { get; private set; }

        /// <summary>Completes with the success the app notified.</summary>
        public Task<bool> Completion
        {
            get { return completion.Task; }
        }

        public void NotifyCompletion()
        {
            NotifyCompletion(true);
        }

        public void NotifyCompletion(bool success)
        {
            if (!completion.TrySetResult(success))
            {
                throw new InvalidOperationException("The operation has already been completed.");
            }
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }

    public sealed class FeedOperationDetails
    {
        public string OwnerRemoteId { get; set; }
        public DateTimeOffset FeedItemTimestamp { get; set; }
        public int ItemCount { get; set; }
    }

    public sealed class DownloadHomeFeedOperation : SocialOperation
    {
        public DownloadHomeFeedOperation(FeedOperationDetails details) : base(SocialOperationType.DownloadHomeFeed)
        {
            FeedOperationDetails = details;
        }

        public FeedOperationDetails FeedOperationDetails { get; private set; }
    }

    public sealed class DownloadFeedOperation : SocialOperation
    {
        public DownloadFeedOperation(IList<FeedOperationDetails> details) : base(SocialOperationType.DownloadFeed)
        {
            FeedOperationDetails = details;
        }

        public IList<FeedOperationDetails> FeedOperationDetails { get; private set; }
    }

    public sealed class DownloadDashboardFeedOperation : SocialOperation
    {
        public DownloadDashboardFeedOperation(IList<FeedOperationDetails> details) : base(SocialOperationType.DownloadDashboard)
        {
            FeedOperationDetails = details;
        }

        public IList<FeedOperationDetails> FeedOperationDetails { get; private set; }
    }

    public sealed class DownloadRichConnectDataOperation : SocialOperation
    {
        public DownloadRichConnectDataOperation(IList<string> ids) : base(SocialOperationType.DownloadRichConnectData)
        {
            Ids = ids;
        }

        public IList<string> Ids { get; private set; }
    }

    public sealed class DownloadAlbumItemsOperation : SocialOperation
    {
        public DownloadAlbumItemsOperation(string parentAlbumId) : base(SocialOperationType.DownloadAlbumItems)
        {
            ParentAlbumId = parentAlbumId;
        }

        public string ParentAlbumId { get; private set; }
    }

    public sealed class DownloadAlbumCoverOperation : SocialOperation
    {
        public DownloadAlbumCoverOperation(string albumId) : base(SocialOperationType.DownloadAlbumCover)
        {
            AlbumId = albumId;
        }

        public string AlbumId { get; private set; }
    }

    public sealed class DownloadImageOperation : SocialOperation
    {
        public DownloadImageOperation(string photoId, ImageType desiredImageType) : base(SocialOperationType.DownloadImage)
        {
            PhotoId = photoId;
            DesiredImageType = desiredImageType;
        }

        public string PhotoId { get; private set; }
        public ImageType DesiredImageType { get; private set; }
    }

    public sealed class SocialOperationQueue
    {
        private readonly Queue<ISocialOperation> operations = new Queue<ISocialOperation>();

        /// <summary>The hub asks the app for an operation (the host queues it).</summary>
        public void Enqueue(ISocialOperation operation)
        {
            lock (operations) { operations.Enqueue(operation); }
        }

        /// <summary>The next queued operation, or null when none is left.</summary>
        public IAsyncOperation<ISocialOperation> GetNextOperationAsync()
        {
            lock (operations) { return Async.Result(operations.Count > 0 ? operations.Dequeue() : null); }
        }
    }

    public sealed class FeedAuthor
    {
        public string DisplayName { get; set; }
        public string RemoteId { get; set; }
    }

    public sealed class FeedContent
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Target { get; set; }
    }

    public sealed class ImageResolution
    {
        public uint Width { get; set; }
        public uint Height { get; set; }
    }

    public sealed class FeedMediaThumbnail
    {
        public string ImageUrl { get; set; }
        public string Target { get; set; }
        public ImageResolution Resolution { get; set; }
    }

    public sealed class FeedItemSharedStory
    {
        public FeedItemSharedStory()
        {
            Content = new FeedContent();
        }

        public string Source { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public string DefaultTarget { get; set; }
        public FeedContent Content { get; private set; }
        public FeedMediaThumbnail Thumbnail { get; set; }
    }

    public sealed class FeedChildItem
    {
        public FeedChildItem()
        {
            Author = new FeedAuthor();
            PrimaryContent = new FeedContent();
            SecondaryContent = new FeedContent();
        }

        public string DefaultTarget { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public FeedAuthor Author { get; private set; }
        public FeedContent PrimaryContent { get; private set; }
        public FeedContent SecondaryContent { get; private set; }
    }

    public sealed class FeedItem
    {
        public FeedItem()
        {
            Author = new FeedAuthor();
            PrimaryContent = new FeedContent();
            SecondaryContent = new FeedContent();
            Thumbnails = new List<FeedMediaThumbnail>();
        }

        public string RemoteId { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public string DefaultTarget { get; set; }
        public int ReactionDisplayCount { get; set; }
        public ReactionDisplayKind ReactionDisplayKind { get; set; }
        public FeedItemStyle Style { get; set; }
        public FeedAuthor Author { get; private set; }
        public FeedContent PrimaryContent { get; private set; }
        public FeedContent SecondaryContent { get; private set; }
        public FeedItemSharedStory SharedStory { get; set; }
        public IList<FeedMediaThumbnail> Thumbnails { get; private set; }
    }

    public sealed class Feed
    {
        internal Feed(string ownerRemoteId, FeedType feedType)
        {
            OwnerRemoteId = ownerRemoteId;
            FeedType = feedType;
            Items = new List<FeedItem>();
        }

        public string OwnerRemoteId { get; private set; }
        public FeedType FeedType { get; private set; }
        public IList<FeedItem> Items { get; private set; }

        /// <summary>When the app last saved the feed.</summary>
        public DateTimeOffset? SavedOn { get; private set; }

        public IAsyncAction SaveAsync()
        {
            // Saving only stamps the time in memory, so that SavedFeeds lists the feed; on the
            // phone it stores the feed's items in the hub.
            return Async.Do(() => SavedOn = DateTimeOffset.Now);
        }
    }

    public sealed class DashboardItem
    {
        internal DashboardItem(string ownerRemoteId)
        {
            OwnerRemoteId = ownerRemoteId;
            Content = new FeedContent();
        }

        public string OwnerRemoteId { get; private set; }
        public DateTimeOffset Timestamp { get; set; }
        public string DefaultTarget { get; set; }
        public FeedContent Content { get; private set; }

        /// <summary>When the app last saved the item.</summary>
        public DateTimeOffset? SavedOn { get; private set; }

        public IAsyncAction SaveAsync()
        {
            // Saving only stamps the time in memory, so that SavedDashboards lists the item; on
            // the phone it stores the item in the hub.
            return Async.Do(() => SavedOn = DateTimeOffset.Now);
        }
    }

    public static class SocialManager
    {
        private static readonly SocialOperationQueue queue = new SocialOperationQueue();
        private static readonly Dictionary<string, Feed> feeds = new Dictionary<string, Feed>();
        private static readonly Dictionary<string, DashboardItem> dashboards = new Dictionary<string, DashboardItem>();

        public static IAsyncOperation<SocialOperationQueue> GetOperationQueueAsync()
        {
            return Async.Result(queue);
        }

        /// <summary>The feeds the app has saved, for the host to show.</summary>
        public static IList<Feed> SavedFeeds
        {
            get { lock (feeds) { return feeds.Values.Where(f => f.SavedOn != null).ToList(); } }
        }

        /// <summary>The dashboard items the app has saved, for the host to show.</summary>
        public static IList<DashboardItem> SavedDashboards
        {
            get { lock (dashboards) { return dashboards.Values.Where(d => d.SavedOn != null).ToList(); } }
        }

        public static IAsyncOperation<Feed> OpenHomeFeedAsync(FeedOperationDetails details)
        {
            return Async.Result(OpenFeed("home:" + details.OwnerRemoteId, details.OwnerRemoteId, FeedType.Home));
        }

        public static IAsyncOperation<Feed> OpenContactFeedAsync(FeedOperationDetails details)
        {
            return Async.Result(OpenFeed("contact:" + details.OwnerRemoteId, details.OwnerRemoteId, FeedType.Contact));
        }

        public static IAsyncOperation<DashboardItem> OpenContactDashboardAsync(FeedOperationDetails details)
        {
            lock (dashboards)
            {
                DashboardItem item;
                if (!dashboards.TryGetValue(details.OwnerRemoteId, out item))
                {
                    item = dashboards[details.OwnerRemoteId] = new DashboardItem(details.OwnerRemoteId);
                }
                return Async.Result(item);
            }
        }

        public static IAsyncAction MarkFeedAsStaleAsync(string ownerRemoteId, FeedType kind)
        {
            // This does nothing here; on the phone it marks the feed as out of date in the hub.
            return Async.Done();
        }

        public static IAsyncAction UpdateReactionDisplayCountAsync(string itemRemoteId, int reactionDisplayCount)
        {
            // This does nothing here; on the phone it changes the reaction count the hub shows for
            // the item.
            return Async.Done();
        }

        public static IAsyncAction ProvisionAsync()
        {
            // This does nothing here; on the phone it registers the app with the People hub as a
            // social provider.
            return Async.Done();
        }

        /// <summary>Removes what the app gave the hub.</summary>
        public static IAsyncAction DeprovisionAsync()
        {
            return Async.Do(() =>
            {
                lock (feeds) { feeds.Clear(); }
                lock (dashboards) { dashboards.Clear(); }
            });
        }

        private static Feed OpenFeed(string key, string owner, FeedType type)
        {
            lock (feeds)
            {
                Feed feed;
                if (!feeds.TryGetValue(key, out feed))
                {
                    feed = feeds[key] = new Feed(owner, type);
                }
                return feed;
            }
        }
    }
}

namespace Windows.Phone.SocialInformation.OnlineMedia
{
    public interface IOnlineMediaItem
    {
        string Id { get; }
        string RemoteId { get; }
    }

    public sealed class OnlineMediaItemQueryResult
    {
        private readonly Func<IList<IOnlineMediaItem>> items;

        internal OnlineMediaItemQueryResult(Func<IList<IOnlineMediaItem>> items)
        {
            this.items = items;
        }

        public IAsyncOperation<IList<IOnlineMediaItem>> GetItemsAsync()
        {
            return Async.Result(items);
        }
    }

    public class OnlinePictureAlbum : IOnlineMediaItem
    {
        private readonly OnlineMediaManager manager;

        internal OnlinePictureAlbum(OnlineMediaManager manager, string remoteId, string parentId)
        {
            this.manager = manager;
            Id = Guid.NewGuid().ToString("N");
            RemoteId = remoteId;
            ParentId = parentId;
        }

        public string Id { get; private set; }
        public string RemoteId { get; private set; }
        public string ParentId { get; private set; }
        public string Title { get; set; }
        public string VersionStamp { get; set; }
        public Uri CoverImageUrl { get; set; }
        public bool RequiresAuthentication { get; set; }

        /// <summary>The cover image's bytes, once set.</summary>
        public byte[] CoverImage { get; private set; }

        public IAsyncAction SetCoverImageAsync(IInputStream stream)
        {
            return Async.Do(() => CoverImage = OnlineMediaManager.ReadAll(stream));
        }

        public OnlineMediaItemQueryResult GetContentsQuery()
        {
            return new OnlineMediaItemQueryResult(() => manager.ItemsIn(Id));
        }
    }

    public class OnlinePicture : IOnlineMediaItem
    {
        internal OnlinePicture(string remoteId, string parentId)
        {
            Id = Guid.NewGuid().ToString("N");
            RemoteId = remoteId;
            ParentId = parentId;
        }

        public string Id { get; private set; }
        public string RemoteId { get; private set; }
        public string ParentId { get; private set; }
        public string Title { get; set; }
        public DateTimeOffset CreationTime { get; set; }
        public Uri ThumbnailLargeUrl { get; set; }
        public Uri ThumbnailSmallUrl { get; set; }

        /// <summary>The image bytes set, by kind.</summary>
        public byte[] Content { get; private set; }
        public byte[] ThumbnailLarge { get; private set; }
        public byte[] ThumbnailSmall { get; private set; }

        public IAsyncAction SetContentAsync(IInputStream stream)
        {
            return Async.Do(() => Content = OnlineMediaManager.ReadAll(stream));
        }

        public IAsyncAction SetThumbnailLargeAsync(IInputStream stream)
        {
            return Async.Do(() => ThumbnailLarge = OnlineMediaManager.ReadAll(stream));
        }

        public IAsyncAction SetThumbnailSmallAsync(IInputStream stream)
        {
            return Async.Do(() => ThumbnailSmall = OnlineMediaManager.ReadAll(stream));
        }
    }

    /// <summary>The photo hub's store for the app: a root album, its albums and their pictures, as saved.</summary>
    public class OnlineMediaManager
    {
        private static readonly OnlineMediaManager instance = new OnlineMediaManager();

        private readonly List<IOnlineMediaItem> saved = new List<IOnlineMediaItem>();
        private readonly OnlinePictureAlbum root;

        private OnlineMediaManager()
        {
            root = new OnlinePictureAlbum(this, string.Empty, null);
        }

        public static IAsyncOperation<OnlineMediaManager> RequestMediaManagerAsync()
        {
            return Async.Result(instance);
        }

        public IAsyncAction ProvisionAsync()
        {
            // This does nothing here; on the phone it registers the app with the photos hub as an
            // online picture provider.
            return Async.Done();
        }

        public IAsyncAction DeprovisionAsync()
        {
            return Async.Do(() => { lock (saved) { saved.Clear(); } });
        }

        /// <summary>The albums and pictures the app has saved, for the host to show.</summary>
        public IList<IOnlineMediaItem> SavedItems
        {
            get { lock (saved) { return saved.ToList(); } }
        }

        public IAsyncOperation<OnlinePictureAlbum> GetRootPictureAlbumAsync()
        {
            return Async.Result(root);
        }

        public OnlinePictureAlbum CreatePictureAlbum(string remoteId, string parentId)
        {
            return new OnlinePictureAlbum(this, remoteId, parentId);
        }

        public OnlinePicture CreatePicture(string remoteId, string parentId)
        {
            return new OnlinePicture(remoteId, parentId);
        }

        public IAsyncOperation<OnlinePictureAlbum> GetPictureAlbumByRemoteIdAsync(string remoteId)
        {
            lock (saved)
            {
                return Async.Result(saved.OfType<OnlinePictureAlbum>().FirstOrDefault(a => a.RemoteId == remoteId));
            }
        }

        public IAsyncOperation<OnlinePicture> GetPictureByRemoteIdAsync(string remoteId)
        {
            lock (saved)
            {
                return Async.Result(saved.OfType<OnlinePicture>().FirstOrDefault(p => p.RemoteId == remoteId));
            }
        }

        public IAsyncAction SavePictureAlbumAsync(OnlinePictureAlbum album)
        {
            return Async.Do(() => Save(album));
        }

        public IAsyncAction SavePictureAlbumsAsync(IEnumerable<OnlinePictureAlbum> albums)
        {
            return Async.Do(() => { foreach (var album in albums) { Save(album); } });
        }

        public IAsyncAction SaveMediaItemAsync(IOnlineMediaItem item)
        {
            return Async.Do(() => Save(item));
        }

        public IAsyncAction SaveMediaItemsAsync(IEnumerable<IOnlineMediaItem> items)
        {
            return Async.Do(() => { foreach (var item in items) { Save(item); } });
        }

        public IAsyncAction DeleteMediaItemAsync(IOnlineMediaItem item)
        {
            return Async.Do(() => { lock (saved) { saved.RemoveAll(i => i.Id == item.Id || (i is OnlinePicture && ((OnlinePicture)i).ParentId == item.Id)); } });
        }

        internal IList<IOnlineMediaItem> ItemsIn(string albumId)
        {
            lock (saved)
            {
                return saved.Where(i => (i is OnlinePictureAlbum ? ((OnlinePictureAlbum)i).ParentId : ((OnlinePicture)i).ParentId) == albumId).ToList();
            }
        }

        internal static byte[] ReadAll(IInputStream stream)
        {
            using (var buffer = new MemoryStream())
            {
                stream.AsStreamForRead().CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        private void Save(IOnlineMediaItem item)
        {
            lock (saved)
            {
                saved.RemoveAll(i => i.Id == item.Id);
                saved.Add(item);
            }
        }
    }
}
