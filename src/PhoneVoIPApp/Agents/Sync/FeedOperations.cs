/*
 * Fills the phone's social feeds (the home feed, per-contact feeds and per-contact dashboards)
 * with posts, in response to download operations the OS passes to the agent. Each public Sync
 * overload checks the integration setting, runs the matching Process method, and signals
 * completion to the operation in a finally block, so completion is reported even when processing
 * throws. The Process methods load posts through FeedVm or TimelineFeedVm with AwaitLoad, open the
 * OS feed or dashboard through SocialManager, and hand the posts to SaveFacebookFeed or
 * SetDashboardContent. Those two map post fields onto FeedItem or DashboardItem fields and then
 * save. Errors inside processing are logged rather than rethrown.
 */
using Facebook.Common;
using Facebook.Data;
using Facebook.Localization;
using Facebook.ViewModels;
using PhoneVoIPApp.Agents.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Windows.Phone.Networking.Sms;
using Windows.Phone.SocialInformation;
using Facebook.Services;
using Facebook.Models;
using Facebook.Utils;
using System.Collections.ObjectModel;
using Windows.Phone.PersonalInformation;
using Newtonsoft.Json;
using FeedType = Facebook.Models.FeedType;

namespace PhoneVoIPApp.Agents.Sync
{
    /// <summary>
    /// Has no fields, so instances keep no state between syncs; each call works only on the
    /// operation passed in and on static settings.
    /// </summary>
    public class FeedOperations
    {     
        //HOME Feed - Single
        public async Task Sync(DownloadHomeFeedOperation downloadHomeFeedOperation)
        {
            try
            {
                // When integration is off nothing is written to the home feed, but completion is
                // still reported in the finally block.
                if (PeopleHubSettingsVm.IntergrationEnabled)
                    await ProcessHomeFeed(downloadHomeFeedOperation);
            }
            catch (Exception ex)
            {

            }
            finally
            {
                // Runs on every path (integration off, success, or an escaped exception), so the
                // OS operation is always completed.
                downloadHomeFeedOperation.SafeNotifyCompletion(true);
            }
        }

        //PF Feed - Multiple
        public async Task Sync(DownloadFeedOperation downloadFeedOperation)
        {
            try
            {
                // Same gate as the home feed: a disabled setting skips every contact in the
                // operation.
                if (PeopleHubSettingsVm.IntergrationEnabled)
                    await ProcessFeed(downloadFeedOperation);
            }
            catch (Exception ex)
            {

            }
            finally
            {                
                // Reported once for the whole operation, after every contact feed in it has been
                // processed or processing has failed.
                downloadFeedOperation.SafeNotifyCompletion(true);
            }            
        }

        //PDF Feed - Multiple Only used for PF Feed and Status
        public async Task Sync(DownloadDashboardFeedOperation downloadDashboardFeedOperation)
        {
            try
            {
                // Dashboard requests share the same integration gate as the two feed overloads.
                if (PeopleHubSettingsVm.IntergrationEnabled)
                    await ProcessDashboardFeed(downloadDashboardFeedOperation);
            }
            catch (Exception ex)
            {

            }
            finally
            {
                downloadDashboardFeedOperation.SafeNotifyCompletion(true);
            }           
        }

        private async Task ProcessHomeFeed(DownloadHomeFeedOperation downloadHomeFeedOperation)
        {
            try
            {
                FeedOperationDetails feedOperationDetails = downloadHomeFeedOperation.FeedOperationDetails;
                // The OS feed is opened before any loading, so a failure here skips the network
                // load entirely.
                var localOsHomeFeed = await SocialManager.OpenHomeFeedAsync(feedOperationDetails);

                var feedVm = new FeedVm
                {
                    UserId = AppAndUserSettings.AppSettings.CurrentUserId,
                    FeedType = FeedType.NewsFeed,
                    IsSocialExtensibility = true
                };

                // Holds a percentage scale and is used as-is (100) until the UI thread replaces it
                // with the device's real factor.
                int scaleFactor = 100;
                AutoResetEvent Wait = new AutoResetEvent(false);
                
                // ScaleFactor has to be read on the UI thread, so the read is posted to the
                // dispatcher while this background thread blocks on the AutoResetEvent until the
                // lambda sets it.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    scaleFactor = Application.Current.Host.Content.ScaleFactor;
                    Wait.Set();
                });

                // read before the load: the load completes on the UI thread, where waiting for it would block
                Wait.WaitOne();

                // Loads the news feed from the timestamp and item count that the OS asked for.
                await feedVm.AwaitLoad(feedOperationDetails.FeedItemTimestamp.UtcDateTime, feedOperationDetails.ItemCount);

                // The scale factor only affects the size of map thumbnails for check-ins that have
                // no photos.
                await SaveFacebookFeed(localOsHomeFeed, feedVm.Feed, scaleFactor);
            }
            catch (Exception ex)
            {
                Log.Write("FACEBOOK : [PHF] Processing home feed failed with exception - "+ex.ToString());
            }
        }

        private async Task ProcessFeed(DownloadFeedOperation downloadFeedOperation)
        {
            try
            {
                // Settings are loaded from cache once, before any TimelineFeedVm begins to load.
                AppAndUserSettings.CacheLoad();

                // Every contact's load is started inside the loop and awaited together afterwards,
                // so the requests run concurrently. The tuples keep each operation detail paired
                // with its view model for the save loop.
                List<Task> cachedPF = new List<Task>();
                var feedVms = new List<Tuple<FeedOperationDetails, TimelineFeedVm>>();

                foreach (FeedOperationDetails feedOperationDetails in downloadFeedOperation.FeedOperationDetails)
                {
                    var feedVm = new TimelineFeedVm { FeedSourceId = feedOperationDetails.OwnerRemoteId, FeedType = FeedType.ProfileFeed, IsSocialExtensibility = true };

                    var local = feedOperationDetails.FeedItemTimestamp.UtcDateTime;
                    // The lower date bound is three years before the current local time, while the
                    // start point is the OS timestamp converted to UTC.
                    var max = DateTime.Now.AddYears(-3);

                    cachedPF.Add(feedVm.AwaitLoad(local, max, feedOperationDetails.ItemCount));

                    feedVms.Add(new Tuple<FeedOperationDetails, TimelineFeedVm>(feedOperationDetails, feedVm));
                }
                await Task.WhenAll(cachedPF.ToArray());
                
                // Saves run one after another, only after all loads have finished. An exception
                // while opening or saving one contact's feed jumps to the catch below, so the
                // remaining contacts are not saved.
                foreach (var item in feedVms)
                {
                    var feedOperationDetails = item.Item1;

                    var localOsPFFeed = await SocialManager.OpenContactFeedAsync(feedOperationDetails);
                    // No scale factor is passed, so map thumbnails for contacts use the default of
                    // 100.
                    await SaveFacebookFeed(localOsPFFeed, item.Item2.PostsForAsyc);
                }
            }
            catch (Exception ex)
            {
                Log.Write("FACEBOOK : [PF] Processing feed failed with exception - "+ex.ToString());
            }
        }

        private async Task ProcessDashboardFeed(DownloadDashboardFeedOperation downloadDashboardFeedOperation)
        {
            try
            {
                AppAndUserSettings.CacheLoad();

                var tasks = new List<Task>();

                // The contact picture and details are only refreshed when the operation holds
                // exactly one contact.
                bool updateContact = downloadDashboardFeedOperation.FeedOperationDetails.Count == 1;

                foreach (FeedOperationDetails feedOperationDetails in downloadDashboardFeedOperation.FeedOperationDetails)
                {
                    var task = ProcessSingleDashboardRequest(feedOperationDetails, updateContact);
                    tasks.Add(task);

                    // Each request is already running once it is added, and this check caps how
                    // many run at once. With more than six pending, the whole group is awaited
                    // before any more start, which gives batches of seven: 15 contacts run as 7,
                    // 7, then 1.
                    if (tasks.Count > 6)
                    {
                        await Task.WhenAll(tasks.ToArray());
                        tasks.Clear();
                    }
                }

                // Awaits the last partial batch; if the count was an exact multiple of seven, the
                // list is already empty here.
                if (tasks.Count > 0)
                {
                    await Task.WhenAll(tasks.ToArray());
                    tasks.Clear();
                }
            }
            catch (Exception ex)
            {
                Log.Write("FACEBOOK : [PDF] Processing dashboard feed failed with exception message - " + ex.ToString());
            }
        }

        /// <summary>
        /// Catches its own exceptions, so one contact's failure does not fault the Task.WhenAll
        /// batch it belongs to.
        /// </summary>
        private async Task ProcessSingleDashboardRequest(FeedOperationDetails feedOperationDetails, bool updateContact)
        {
            try
            {
                var local_uid = feedOperationDetails.OwnerRemoteId;
                var localDashboard = await SocialManager.OpenContactDashboardAsync(feedOperationDetails);

                // Restricts the load to the contact's own status posts; only the first post
                // returned is used by SetDashboardContent.
                TimelineFeedVm feedVm = new TimelineFeedVm
                {
                    FeedSourceId = local_uid,
                    FeedType = FeedType.SelfFeed,
                    PostFilter = PostFilter.Status,
                    IsSocialExtensibility = true
                };

                var now = DateTime.Now;
                var max = now.AddYears(-3);
                var min = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                feedVm.LastRequestedDateTime = min;

                // Asks for a single post, from now back to at most three years ago.
                await feedVm.AwaitLoad(now, max, 1);

                await SetDashboardContent(localDashboard, feedVm, local_uid);

                // The contact is only updated when the profile was loaded and has a user id.
                if (updateContact && feedVm.UserProfile != null && !string.IsNullOrWhiteSpace(feedVm.UserProfile.UserId))
                {
                    // The update runs on a separate task that is not awaited, so this request
                    // completes without waiting for it, and exceptions raised there do not reach
                    // the catch below.
                    Task.Factory.StartNew(async () =>
                    {
                        await PhoneContacts.UpdateContactPicture(feedVm.UserProfile);
                        await PhoneContacts.UpdateContact(feedVm.UserProfile);

                    });
                }
            }
            catch (Exception ex)
            {
                Log.Write("FACEBOOK : [PDF] Processing dashboard feed request failed with exception message - " + ex.ToString());
            }
        }

        /// <summary>
        /// Shows only the newest post. With no posts the dashboard is not saved, so whatever it
        /// showed before stays. Branches are tried in order: place or check-in, attachment with
        /// media, attachment with caption, then plain message.
        /// </summary>
        private async Task SetDashboardContent(DashboardItem dashboard, TimelineFeedVm feedVm, string userId)
        {
            if (feedVm.PostsForAsyc != null && feedVm.PostsForAsyc.Any())
            {
                Post post = feedVm.PostsForAsyc.First();
                dashboard.Timestamp = post.CreatedTime;
                dashboard.DefaultTarget = DeepLinkMapper.GetSpecificPostDeepLink(post.PostId);

                if (post.IsCheckin || post.IsOnlyAPlace)
                {
                    if (!string.IsNullOrEmpty(post.Message)) dashboard.Content.Message = post.Message;
                    // The place name is inserted into the localized check-in format string to make
                    // the title.
                    if (!string.IsNullOrEmpty(post.Place.Name)) dashboard.Content.Title = string.Format(StringLibrary.FeedCheckIn, post.Place.Name);
                }
                else if (post.Attachment != null && post.Attachment.Media != null)
                {
                    // In the media branch the post description is preferred over its message; the
                    // caption branch below uses the opposite order.
                    if (!string.IsNullOrEmpty(post.Description))
                        dashboard.Content.Message = post.Description;
                    else
                        dashboard.Content.Message = post.Message;

                    switch (post.PostType)
                    {
                        case PostType.Link:
                            dashboard.Content.Title = post.Attachment.Name;
                            break;

                        case PostType.PhotoStories:
                            // Two or more media items give the multi-photo title and a single item
                            // gives the single-photo one; for example, 3 items give
                            // FeedMultiPhoto.
                            dashboard.Content.Title = post.Attachment.Media.Count > 1 ? StringLibrary.FeedMultiPhoto : StringLibrary.FeedSinglePhoto;
                            break;

                        default:
                            // For any other post type, a title is set only when the first media
                            // item is a photo; otherwise the title is left unchanged.
                            if (post.Attachment.Media != null && post.Attachment.Media.Any() && post.Attachment.Media[0].Type.Equals("photo"))
                            {
                                dashboard.Content.Title = post.Attachment.Media.Count > 1 ? StringLibrary.FeedMultiPhoto : StringLibrary.FeedSinglePhoto;
                            }
                            break;
                    }
                }
                else if (post.Attachment != null && !string.IsNullOrEmpty(post.Attachment.Caption))
                {
                    if (!string.IsNullOrEmpty(post.Message))
                        dashboard.Content.Message = post.Message;
                    else if (!string.IsNullOrEmpty(post.Description))
                        dashboard.Content.Message = post.Description;

                    // The attachment description is preferred as the title, falling back to the
                    // caption, which is known to be non-empty here.
                    if (!string.IsNullOrEmpty(post.Attachment.Description))
                        dashboard.Content.Title = post.Attachment.Description;
                    else
                        dashboard.Content.Title = post.Attachment.Caption;
                }
                else if (!string.IsNullOrEmpty(post.Message))
                {
                    dashboard.Content.Message = post.Message;
                }

                // Reached only when there is at least one post, so the dashboard is saved once per
                // contact.
                await dashboard.SaveAsync();
            }
        }

        /// <summary>
        /// Turns each post into one FeedItem and adds it to the given OS feed, which may be the
        /// home feed or a contact feed. The feed is saved once at the end, and only when the
        /// collection is non-empty.
        /// </summary>
        private static async Task SaveFacebookFeed(Feed localOsHomeFeed, ObservableCollection<Post> posts, int scaleFactor = 100)
        {
            if (posts.Any())
            {
                foreach (Post post in posts)
                {
                    // Posts with no id are skipped because the id drives RemoteId and every deep
                    // link built below.
                    if (post == null || string.IsNullOrEmpty(post.PostId))
                    {
                        continue;
                    }

                    FeedItem feed_item = new FeedItem();
                    feed_item.RemoteId = post.PostId;
                    feed_item.ReactionDisplayCount = post.CommentCount;
                    // The reaction count shown on the item is the post's comment count.
                    feed_item.ReactionDisplayKind = ReactionDisplayKind.Comments;
                    feed_item.Timestamp = post.CreatedTime;
                    feed_item.DefaultTarget = DeepLinkMapper.GetCommentsLikesDeepLink(post.PostId, post.FeedUserId, FeedType.SocialFeed, true);

                    feed_item.PrimaryContent.Target = DeepLinkMapper.GetSpecificPostDeepLink(post.PostId);
                    // The title is first set to the description when both a display message and a
                    // description exist. The next line overrides it with "From ▶ Target" whenever
                    // a target name exists, so a post from A to B is titled "A ▶ B" whatever its
                    // description.
                    feed_item.PrimaryContent.Title = !string.IsNullOrEmpty(post.DisplayMessage) && !string.IsNullOrEmpty(post.Description) ? post.Description : feed_item.PrimaryContent.Title;
                    feed_item.PrimaryContent.Title = !string.IsNullOrEmpty(post.TargetName) ? post.FromName + " ▶ " + post.TargetName : feed_item.PrimaryContent.Title;
                    feed_item.Author.DisplayName = post.FromName;

                    string author_remote_id;
                    // Page authors get a prefixed id; for example, ActorId 123 with Author.Type
                    // "page" becomes "page:123". A missing ActorId gives a fixed placeholder id.
                    if (!string.IsNullOrEmpty(post.ActorId))
                        if (!string.IsNullOrEmpty(post.Author.Type) && post.Author.Type.Contains("page"))
                        {
                            author_remote_id = "page:" + post.ActorId;
                        }
                        else
                        {
                            author_remote_id = post.ActorId;
                        }
                    else
                        author_remote_id = "_unknown_remote_id_";

                    feed_item.Author.RemoteId = author_remote_id;

                    feed_item.PrimaryContent.Message = !string.IsNullOrEmpty(post.DisplayMessage) ? post.DisplayMessage :
                                    !string.IsNullOrEmpty(post.Description) ? post.Description : " "; //The message needs to be blankspace to accomodate SharedStory


                    if (post.Attachment != null && post.Attachment.Media != null)
                    {
                        // Attachments with no media, or whose first media item is neither a photo
                        // nor a video, are shown as a shared story linked to the caption, or to
                        // the href when there is no caption.
                        if (post.Attachment.Media.Count == 0 ||
                            (post.Attachment.Media.Count > 0 && post.Attachment.Media[0].Type != "photo" && post.Attachment.Media[0].Type != "video" ))
                        {
                            //Social Extensibility - Line between items
                            var target = !string.IsNullOrEmpty(post.Attachment.Caption) ? post.Attachment.Caption : post.Attachment.HRef;
                            if (!string.IsNullOrEmpty(target))
                            {                                
                                FeedItemSharedStory item = new FeedItemSharedStory();
                                item.Timestamp = post.CreatedTime;
                                item.Source = target;
                                item.Content.Title = post.Attachment.Name;                                
                                item.Content.Message = post.Attachment.Description;
                                // The link opens the attachment's href when there is one, and
                                // otherwise the post itself.
                                item.DefaultTarget = !string.IsNullOrEmpty(post.Attachment.HRef) ? post.Attachment.HRef : DeepLinkMapper.GetSpecificPostDeepLink(post.PostId);

                                if (post.ThumbnailUri != null)
                                {
                                    item.Thumbnail = new FeedMediaThumbnail()
                                                                        {
                                                                            Target = post.Attachment.HRef,
                                                                            ImageUrl = post.ThumbnailUri.ToString()
                                                                        };
                                }

                                var include_source = !string.IsNullOrEmpty(item.Source);
                                var include_content = !string.IsNullOrEmpty(item.Content.Title) || !string.IsNullOrEmpty(item.Content.Message);

                                // The story is attached only when it has both a source and some
                                // title or message text; otherwise it is discarded and the item
                                // keeps only its primary content.
                                if (include_content && include_source)
                                {
                                    feed_item.SharedStory = item;
                                }
                            }
                        }
                        else
                        {
                            // A video with a thumbnail becomes a media preview whose thumbnail
                            // opens the post. Photos, and videos without a thumbnail, instead show
                            // the attachment caption as secondary text.
                            if (post.Attachment.Media[0].Type.Equals("video") && post.ThumbnailUri != null)
                            {
                                var thumbnail = new FeedMediaThumbnail();
                                thumbnail.Target = feed_item.PrimaryContent.Target;
                                thumbnail.ImageUrl = post.ThumbnailUri.ToString();
                                feed_item.Thumbnails.Add(thumbnail);

                                feed_item.Style = FeedItemStyle.MediaPreview;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(post.Attachment.Caption))
                                {
                                    // Skips the caption when it is the same as the primary
                                    // message, so the same text is not shown twice.
                                    if (string.IsNullOrEmpty(feed_item.PrimaryContent.Message) || !feed_item.PrimaryContent.Message.Equals(post.Attachment.Caption))
                                    {
                                        feed_item.SecondaryContent.Message = post.Attachment.Caption;
                                        feed_item.SecondaryContent.Target = feed_item.PrimaryContent.Target;
                                    }
                                }
                            }
                        }
                    }

                    if (post.IsCheckin || post.IsOnlyAPlace)
                    {
                        if (!post.Photos.Any())
                        {
                            // The map size scales with the screen using integer math that
                            // truncates. With scaleFactor 160 the width is 250*160/100 = 400 and
                            // the height is 456*160/100 = 729 (729.6 truncated). Note that
                            // GetMapImage takes height before width.
                            var width = 250 * scaleFactor / 100;
                            var height = 456 * scaleFactor / 100;
                            feed_item.Thumbnails.Add(new FeedMediaThumbnail()
                                                        {
                                                            Target = feed_item.PrimaryContent.Target,
                                                            ImageUrl = post.Place.Coordinates.GetMapImage((int)height, (int)width, true, post.Place.Name).ToString(),
                                                            Resolution = new ImageResolution()
                                                                            {
                                                                                Height = (uint)height,
                                                                                Width = (uint)width
                                                                            }
                                                        });
                            feed_item.Style = FeedItemStyle.MediaPreview;
                            localOsHomeFeed.Items.Add(feed_item);
                            // A check-in without photos is added here with its map thumbnail, and
                            // the photo section below is skipped for it.
                            continue;
                        }
                    }

                    if (post.Photos != null)
                    {
                        // PhotoImages holds several sizes per photo, so images are grouped by
                        // PhotoId and at most the first three photos become thumbnails.
                        foreach (var groupedPhoto in post.PhotoImages.GroupBy(photo => photo.PhotoId).Take(3))
                        {
                            // Picks the size whose width is nearest 480; for widths 320, 600 and
                            // 960 the distances are 160, 120 and 480, so 600 is chosen. On a tie
                            // the earlier image wins, because OrderBy keeps the original order.
                            var thumbnailPicture = groupedPhoto.OrderBy(i => Math.Abs(480 - i.Width)).First();

                            // The matching PostMedia supplies the FqlPhotoId that the photo deep
                            // link needs, which the image entry alone does not carry.
                            PostMedia postMedia = post.Photos.Find(photoIds => photoIds.Photo.GraphPhotoId == thumbnailPicture.PhotoId);

                            feed_item.AddImage(DeepLinkMapper.GetPhotoDeepLink(postMedia.Photo.FqlPhotoId, thumbnailPicture.Source), new Uri(thumbnailPicture.Source));
                            feed_item.Style = FeedItemStyle.MediaPreview;
                        }
                    }
                    // Every post that was not returned early by the check-in branch is added here,
                    // including posts with no media.
                    localOsHomeFeed.Items.Add(feed_item);
                }

                Log.Write("FACEBOOK : [SF] Saving feed.");
                // A single save commits all items added in the loop.
                await localOsHomeFeed.SaveAsync();
                Log.Write("FACEBOOK : [SF] Feed saved.");
            }
        }

        /// <summary>
        /// Builds a child item whose secondary title joins the comment and like count labels, and
        /// whose author fields are set to single spaces. If filling it throws, the partly filled
        /// child is still returned.
        /// </summary>
        private static FeedChildItem CreateFeedChildItem(Post post)
        {
            FeedChildItem child = new FeedChildItem();
            try
            {
                child.SecondaryContent.Title = post.CommentCountLabel + " " + post.LikeCountLabel;
                child.DefaultTarget = DeepLinkMapper.GetSpecificPostDeepLink(post.PostId);
                child.Timestamp = post.CreatedTime;
                child.Author.DisplayName = " ";
                child.Author.RemoteId = " ";
            }
            catch
            { }

            return child;
        }

    }
}
