/*
 * Represents one news-feed post. Json.NET fills the service fields, and the IBinarySerializable
 * Read and Write pair caches them in a fixed field order. Computed properties derive display
 * flags, counts, labels and sort keys from those fields. Read ends with ProcessRichText, which
 * builds two HTML strings, the author line and the post body, by passing the current text through
 * a chain of Fix methods in a set order, each returning it possibly rewritten with links.
 * Thumbnail data is computed once from the first attachment media item, and the photo list is
 * cached on first access.
 */
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Facebook.Models
{
    [JsonObject]
    public class Post : IBinarySerializable, INotifyPropertyChanged
    {
        /// <summary>
        /// Href written into the target link that GetTargetNameHtml appends to the author line.
        /// </summary>
        public const string TargetUri = "Target";

        /// <summary>
        /// Set after the first LoadThumbnail call whatever it found, so the four thumbnail fields
        /// are computed at most once per instance.
        /// </summary>
        private bool loadedThumbnail;
        /// <summary>
        /// Cache of the photo-typed attachment media, filled on first Photos access and never
        /// refreshed afterwards.
        /// </summary>
        private List<PostMedia> photos;
        private string thumbnail;
        private string thumbnailLink;
        private string thumbnailSource;
        private ThumbnailType thumbnailType;
        /// <summary>
        /// authorName, postText, richText and authorRichText are outputs of ProcessRichText and
        /// stay null until it runs; none is in the binary form, so Read rebuilds them.
        /// </summary>
        private string authorName;
        private string postText;
        private RichText richText;
        private RichText authorRichText;
        private Likes likes;

        /// <summary>
        /// Starts with a no-op handler, so the event always has at least one subscriber.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (param0, param1) =>
        {
        };

        [JsonProperty(PropertyName = "actor_id")]
        public string ActorId { get; set; }

        [JsonProperty(PropertyName = "attachment")]
        public PostAttachment Attachment { get; set; }

        [JsonProperty(PropertyName = "attribution")]
        public string Attribution { get; set; }

        public User Author { get; set; }

        /// <summary>
        /// False when no share info came with the post.
        /// </summary>
        public bool CanShare
        {
            get
            {
                return (ShareInfo != null && ShareInfo.CanShare);
            }
        }

        /// <summary>
        /// A missing Comments object counts as zero, and CommentCountLabel is built from this
        /// number.
        /// </summary>
        public int CommentCount
        {
            get
            {
                if (Comments == null)
                {
                    return 0;
                }
                return Comments.Count;
            }
        }

        public string CommentCountLabel
        {
            get { return CountExtensions.CommentCountLabel(CommentCount); }
        }

        [JsonProperty(PropertyName = "comments")]
        public Comments Comments { get; set; }

        /// <summary>
        /// Round-trips DateTime.MinValue through an empty EpochCreatedTime: a null or empty epoch
        /// string reads back as MinValue, and setting MinValue stores an empty string instead of a
        /// Unix time.
        /// </summary>
        public DateTime CreatedTime
        {
            get
            {
                return !string.IsNullOrEmpty(EpochCreatedTime) ? DateHelper.ConvertToDate(EpochCreatedTime) : DateTime.MinValue;
            }
            set
            {
                EpochCreatedTime = value == DateTime.MinValue ? string.Empty : DateHelper.ConvertToUnixTime(value);
            }
        }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "description_tags")]
        public Tags DescriptionTags { get; set; }

        /// <summary>
        /// Has no JSON mapping. DisplayMessageHtml is where ProcessPostRichText starts, and a
        /// non-blank value alone makes IsValid true.
        /// </summary>
        public string DisplayMessage { get; set; }

        public string DisplayMessageHtml { get; set; }

        [JsonProperty(PropertyName = "created_time")]
        public string EpochCreatedTime { get; set; }

        [JsonProperty(PropertyName = "updated_time")]
        public string EpochUpdatedTime { get; set; }

        public FeedType FeedType { get; set; }

        public string FeedUserId { get; set; }

        public string FromId
        {
            get
            {
                if (Author == null)
                {
                    return string.Empty;
                }
                return Author.UserId;
            }
        }

        public string FromName
        {
            get
            {
                if (Author == null)
                {
                    return string.Empty;
                }

                return Author.Name;
            }
        }

        public string FromType
        {
            get
            {
                if (Author == null)
                {
                    return string.Empty;
                }

                return Author.Type;
            }
        }

        [JsonProperty(PropertyName = "icon_url")]
        public string Icon { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// A check-in needs a non-blank check-in Id; a Checkin object without an Id does not count.
        /// </summary>
        public bool IsCheckin
        {
            get
            {
                return Attachment != null && Attachment.Checkin != null && !string.IsNullOrWhiteSpace(Attachment.Checkin.Id);
            }
        }

        /// <summary>
        /// True for a place with an Id that is not also a check-in, which sends the author line to
        /// FixAuthorNameForPlace rather than FixAuthorNameForCheckIn.
        /// </summary>
        public bool IsOnlyAPlace
        {
            get
            {
                return Place != null && !string.IsNullOrWhiteSpace(Place.Id) && !IsCheckin;
            }
        }

        public bool IsSelected { get; set; }

        /// <summary>
        /// Decides whether the post has anything to show. Prebuilt HTML is enough on its own. A
        /// status update needs a message or description. Any other type passes with a check-in,
        /// video thumbnail, photo or description, and otherwise needs an attachment with a
        /// non-blank name, caption or description.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(DisplayMessageHtml))
                {
                    return true;
                }

                switch (PostType)
                {
                    case PostType.StatusUpdate:
                        return !string.IsNullOrEmpty(Message) || !string.IsNullOrEmpty(Description);
                    default:
                        // IsVideo reads ThumbnailType, which runs LoadThumbnail, and Photos fills
                        // its cache here if it has not already.
                        if (IsCheckin || IsVideo || Photos.Any())
                        {
                            return true;
                        }
                        else if (!string.IsNullOrEmpty(Description))
                        {
                            return true;
                        }

                        return Attachment != null && (!string.IsNullOrWhiteSpace(Attachment.Name) || !string.IsNullOrWhiteSpace(Attachment.Caption) || !string.IsNullOrWhiteSpace(Attachment.Description));
                }
            }
        }

        /// <summary>
        /// Same place test as IsOnlyAPlace, without excluding check-ins.
        /// </summary>
        public bool IsValidPlace
        {
            get
            {
                return (Place != null && !string.IsNullOrWhiteSpace(Place.Id));
            }
        }

        /// <summary>
        /// Both video and swf media count as video.
        /// </summary>
        public bool IsVideo
        {
            get
            {
                return ThumbnailType == ThumbnailType.Video || ThumbnailType == ThumbnailType.Swf;
            }
        }

        /// <summary>
        /// A missing Likes object counts as zero likes.
        /// </summary>
        public int LikeCount
        {
            get
            {
                if (Likes == null)
                {
                    return 0;
                }

                return Likes.Count;
            }
        }

        public string LikeCountLabel
        {
            get { return CountExtensions.LikeCountLabel(LikeCount); }
        }

        [JsonProperty(PropertyName = "likes")]
        public Likes Likes
        {
            get { return likes; }
            set { likes = value; }
        }

        /// <summary>
        /// Shown only for a check-in or a place with an Id, and hidden whenever there are photos or
        /// the post is a posted link. Because &amp;&amp; binds tighter than ||, the first test is
        /// true only when there is neither a check-in nor a valid place.
        /// </summary>
        public bool LocationIsShown
        {
            get
            {
                if (!IsCheckin && !IsValidPlace || Photos.Any() || PostType == PostType.LinkPosted)
                {
                    return false;
                }
                return true;
            }
        }

        public bool MapIsShown
        {
            get
            {
                // The map needs a wide map from the check-in or from a valid place, then the same
                // photo and link exclusions as LocationIsShown apply. A check-in without its own
                // wide map still shows one if its place has one.
                if ((!(IsCheckin && Attachment.Checkin.WideMap != null) && !(IsValidPlace && Place.WideMap != null)) || Photos.Any() || PostType == PostType.LinkPosted)
                {
                    return false;
                }
                return true;
            }
        }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "message_tags")]
        public Tags MessageTags { get; set; }

        [JsonProperty(PropertyName = "parent_post_id")]
        public string ParentPostId { get; set; }

        [JsonProperty(PropertyName = "permalink")]
        public string Permalink { get; set; }

        public List<PhotoSource> PhotoImages { get; set; }

        /// <summary>
        /// Keeps only media whose type is exactly "photo"; because the list is cached, later
        /// changes to Attachment are not reflected.
        /// </summary>
        public List<PostMedia> Photos
        {
            get
            {
                if (photos == null)
                {
                    photos = Attachment.Media == null ? new List<PostMedia>() : Attachment.Media.Where((m) => m.Type == "photo").ToList();
                }
                return photos;
            }
        }

        public Place Place { get; set; }

        /// <summary>
        /// The JSON place field carries only an id. Place itself has no JSON mapping and is set in
        /// this class only by the binary Read.
        /// </summary>
        [JsonProperty(PropertyName = "place")]
        public string PlaceId { get; set; }

        [JsonProperty(PropertyName = "post_id")]
        public string PostId { get; set; }

        /// <summary>
        /// Casts the raw integer Type to the enum. Values with no matching member still cast and
        /// reach the default branches of the switches below.
        /// </summary>
        public PostType PostType
        {
            get
            {
                return (PostType)Type;
            }
        }

        [JsonProperty(PropertyName = "privacy")]
        public PrivacySetting Privacy { get; set; }

        public List<Post> RelatedPosts { get; set; }

        public string RelativeCreatedTime
        {
            get { return DateExtensions.RelativeDateTime(CreatedTime); }
        }

        public bool ShowAttachmentAndThumbnail { get; set; }

        public bool ShowMediaAttachments { get; set; }

        public bool ShowTarget { get; set; }

        [JsonProperty(PropertyName = "app_id")]
        public string Source { get; set; }

        [JsonProperty(PropertyName = "tagged_ids")]
        public List<string> TaggedIds { get; set; }

        public List<User> TaggedUsers { get; set; }

        [JsonProperty(PropertyName = "target_id")]
        public string TargetId { get; set; }

        public string TargetName { get; set; }

        public string TargetType { get; set; }

        /// <summary>
        /// Thumbnail and the other thumbnail properties all go through LoadThumbnail, so whichever
        /// is read first computes all four.
        /// </summary>
        public string Thumbnail
        {
            get
            {
                LoadThumbnail();
                return thumbnail;
            }
        }

        public string ThumbnailLink
        {
            get
            {
                LoadThumbnail();
                return thumbnailLink;
            }
        }

        public string ThumbnailSource
        {
            get
            {
                LoadThumbnail();
                return thumbnailSource;
            }
        }

        public ThumbnailType ThumbnailType
        {
            get
            {
                LoadThumbnail();
                return thumbnailType;
            }
        }

        /// <summary>
        /// Null when there is no thumbnail or the string does not parse; RelativeOrAbsolute accepts
        /// both relative and absolute forms.
        /// </summary>
        public Uri ThumbnailUri
        {
            get
            {
                Uri source = null;
                if (!string.IsNullOrWhiteSpace(Thumbnail))
                {
                    Uri.TryCreate(Thumbnail, UriKind.RelativeOrAbsolute, out source);
                }
                return source;
            }
        }

        [JsonProperty(PropertyName = "type")]
        public int Type { get; set; }

        public DateTime UpdatedTime
        {
            get
            {
                return !string.IsNullOrEmpty(EpochUpdatedTime) ? DateHelper.ConvertToDate(EpochUpdatedTime) : DateTime.MinValue;
            }
            set
            {
                EpochUpdatedTime = value == DateTime.MinValue ? string.Empty : DateHelper.ConvertToUnixTime(value);
            }
        }

        /// <summary>
        /// With no author this gives an empty relative Uri, not null.
        /// </summary>
        public Uri UserThumbnailUri
        {
            get
            {
                if (Author == null)
                {
                    return new Uri(string.Empty, UriKind.Relative);
                }

                return Author.UserThumbnailUri;
            }
        }

        [JsonProperty(PropertyName = "with_tags")]
        public List<string> WithTags { get; set; }

        public string YouLikeCountLabel
        {
            get { return CountExtensions.YouLikeCountLabel(LikeCount, Likes != null && Likes.UserLikes); }
        }

        [JsonProperty(PropertyName = "share_info")]
        public ShareInfo ShareInfo { get; set; }

        /// <summary>
        /// Event and group walls sort by last update time; every other feed type sorts by creation
        /// time. OrderByDateTime applies the same rule to the parsed dates.
        /// </summary>
        public string OrderByEpoch
        {
            get
            {
                return (!FeedIsEventOrGroupWall) ? EpochCreatedTime : EpochUpdatedTime;
            }
        }

        public DateTime OrderByDateTime
        {
            get
            {
                return (!FeedIsEventOrGroupWall) ? CreatedTime : UpdatedTime;
            }
        }

        /// <summary>
        /// This and the next three getters return what ProcessRichText last built, or null before
        /// its first run.
        /// </summary>
        public string AuthorName
        {
            get
            {
                return authorName;
            }
        }

        public string PostText
        {
            get
            {
                return postText;
            }
        }

        public RichText PostRichText
        {
            get
            {
                return richText;
            }
        }

        public RichText AuthorRichText
        {
            get
            {
                return authorRichText;
            }
        }

        private bool FeedIsEventOrGroupWall
        {
            get
            {
                return FeedType == FeedType.EventWall || FeedType == FeedType.GroupWall;
            }
        }

        /// <summary>
        /// True when the attachment has a name, caption or description, or a property with both a
        /// name and a text. The name uses IsNullOrEmpty, so a whitespace-only name counts as a
        /// detail, unlike caption and description.
        /// </summary>
        public bool HasAttachmentDetails()
        {
            if (Attachment == null)
            {
                return false;
            }

            return !(string.IsNullOrEmpty(Attachment.Name) && string.IsNullOrWhiteSpace(Attachment.Caption) && string.IsNullOrWhiteSpace(Attachment.Description)) || (!string.IsNullOrWhiteSpace(Attachment.PropertyName) && !string.IsNullOrEmpty(Attachment.PropertyText));
        }

        /// <summary>
        /// Reads fields in exactly the order Write emits them. Adding, removing or reordering a
        /// field must change both methods together, or cached data will be read into the wrong
        /// members. Id, the photo cache and the thumbnail fields are not stored.
        /// </summary>
        void IBinarySerializable.Read(BinaryReader reader)
        {
            ActorId = reader.ReadString();
            Attachment = reader.ReadGeneric<PostAttachment>();
            Attribution = reader.ReadString();
            Comments = reader.ReadGeneric<Comments>();
            EpochCreatedTime = reader.ReadString();
            Author = reader.ReadGeneric<User>();
            Icon = reader.ReadString();
            Likes = reader.ReadGeneric<Facebook.Models.Likes>();
            Message = reader.ReadString();
            PostId = reader.ReadString();
            Source = reader.ReadString();
            TargetId = reader.ReadString();
            TaggedIds = reader.ReadList();
            TargetName = reader.ReadString();
            TargetType = reader.ReadString();
            EpochUpdatedTime = reader.ReadString();
            ShowTarget = reader.ReadBoolean();
            FeedType = (FeedType)reader.ReadInt32();
            FeedUserId = reader.ReadString();
            Privacy = reader.ReadGeneric<PrivacySetting>();
            Description = reader.ReadString();
            TaggedUsers = reader.ReadList<User>();
            PlaceId = reader.ReadString();
            Place = reader.ReadGeneric<Place>();
            DisplayMessageHtml = reader.ReadString();
            DisplayMessage = reader.ReadString();
            MessageTags = reader.ReadGeneric<Tags>();
            DescriptionTags = reader.ReadGeneric<Tags>();
            WithTags = reader.ReadList();
            Type = reader.ReadInt32();
            PhotoImages = reader.ReadList<PhotoSource>();
            ParentPostId = reader.ReadString();
            RelatedPosts = reader.ReadList<Post>();
            ShowMediaAttachments = reader.ReadBoolean();
            Permalink = reader.ReadString();
            ShareInfo = reader.ReadGeneric<Facebook.Models.ShareInfo>();

            // The author line and post text are not cached, so they are rebuilt from the fields
            // just read. The album and check-in steps read Attachment members directly, so they
            // expect an attachment to be present.
            ProcessRichText();
        }

        /// <summary>
        /// Mirrors Read field for field. Strings go through WriteSafeString and nested objects
        /// through the generic Write, matching ReadString and ReadGeneric on the way back.
        /// </summary>
        void IBinarySerializable.Write(BinaryWriter writer)
        {
            writer.WriteSafeString(ActorId);
            writer.Write(Attachment);
            writer.WriteSafeString(Attribution);
            writer.Write(Comments);
            writer.WriteSafeString(EpochCreatedTime);
            writer.Write(Author);
            writer.WriteSafeString(Icon);
            writer.Write(Likes);
            writer.WriteSafeString(Message);
            writer.WriteSafeString(PostId);
            writer.WriteSafeString(Source);
            writer.WriteSafeString(TargetId);
            writer.WriteList(TaggedIds);
            writer.WriteSafeString(TargetName);
            writer.WriteSafeString(TargetType);
            writer.WriteSafeString(EpochUpdatedTime);
            writer.Write(ShowTarget);
            writer.Write((int)FeedType);
            writer.WriteSafeString(FeedUserId);
            writer.Write(Privacy);
            writer.WriteSafeString(Description);
            writer.WriteList(TaggedUsers);
            writer.WriteSafeString(PlaceId);
            writer.Write(Place);
            writer.WriteSafeString(DisplayMessageHtml);
            writer.WriteSafeString(DisplayMessage);
            writer.Write(MessageTags);
            writer.Write(DescriptionTags);
            writer.WriteList(WithTags);
            writer.Write(Type);
            writer.WriteList(PhotoImages);
            writer.WriteSafeString(ParentPostId);
            writer.WriteList(RelatedPosts);
            writer.Write(ShowMediaAttachments);
            writer.WriteSafeString(Permalink);
            writer.Write(ShareInfo);
        }

        /// <summary>
        /// Raises PropertyChanged for any named property; none of the setters here raise it
        /// themselves.
        /// </summary>
        public void PublishChange(string property)
        {
            OnPropertyChanged(property);
        }

        public override string ToString()
        {
            return string.Format("PermLink {0} Id:{1} PostId:{2} - {3}", Permalink, Id, PostId, DisplayMessage);
        }

        #region RICHTEXT Processing Methods
        /// <summary>
        /// The author line is built first because FixPostTextForAlbum reads AuthorName to skip an
        /// album already named there, so authorName must be set before the post step.
        /// </summary>
        public void ProcessRichText()
        {
            ProcessAuthorRichText();

            ProcessPostRichText();
        }

        private void ProcessAuthorRichText()
        {
            // User authors get the helper's user HTML built from the whole Author. Any other
            // author type gets a page link from its id and name and skips the rewrites below.
            string texto = FromType == "user" ? PostHelper.GetUserHtml(Author) : PostHelper.GetPageHtml(FromId, FromName);

            // The order matters. The description step may replace the whole line, the album step
            // then links the album name inside it, the target is appended, and the place or
            // check-in suffix comes last, after the target.
            if (FromType == "user")
            {
                texto = FixAuthorNameForDescription(texto);
                texto = FixAuthorNameForAlbum(texto);
                texto += GetTargetNameHtml();
                texto = FixAuthorNameForPostType(texto);
            }

            authorName = texto;
            authorRichText = new RichText(texto, StringLibrary.LabelSeeMoreText, true, 500);
        }

        /// <summary>
        /// The types in the first group keep the line unchanged. Photo, cover, profile picture and
        /// status posts get a place suffix, and check-ins get a check-in suffix. Any other type
        /// picks between these from IsCheckin and IsOnlyAPlace.
        /// </summary>
        private string FixAuthorNameForPostType(string author)
        {
            switch (PostType)
            {
                case PostType.ApplicationStory:
                case PostType.AppOrGamesStory:
                case PostType.LikesAPhotoOrLink:
                case PostType.LikesALink:
                case PostType.LikesALink1:
                case PostType.Likes:
                case PostType.VideoPosted:
                case PostType.LinkPosted:
                case PostType.NoteCreated:
                    break;
                case PostType.PhotosPosted:
                case PostType.UpdatedCoverPhoto:
                case PostType.TaggedPhoto:
                case PostType.UpdatedProfilePicture:
                case PostType.StatusUpdate:
                    author = FixAuthorNameForPlace(author);
                    break;
                case PostType.CheckIn:
                    author = FixAuthorNameForCheckIn(author);
                    break;
                default:
                    if (IsCheckin)
                    {
                        author = FixAuthorNameForCheckIn(author);
                    }
                    else if (IsOnlyAPlace)
                    {
                        author = FixAuthorNameForPlace(author);
                    }
                    break;
            }

            return author;
        }

        /// <summary>
        /// When there is a description, the author line becomes that description with its tags
        /// turned into links. If the author is not tagged in it, the plain author name inside the
        /// text is swapped for the author HTML. If the author is tagged, the tag links already
        /// cover the author.
        /// </summary>
        private string FixAuthorNameForDescription(string author)
        {
            if (!string.IsNullOrWhiteSpace(Description))
            {
                string temp = PostHelper.GetTaggedText(Description, DescriptionTags, TaggedUsers, Author, "");

                // With-tags and the place are linked only when there is no prebuilt HTML message.
                if (string.IsNullOrEmpty(DisplayMessageHtml))
                {
                    string streamWithTagsText;
                    string streamWithTags = PostHelper.GetWithUsersHtmlText(WithTags, TaggedUsers, out streamWithTagsText);

                    if (!string.IsNullOrEmpty(streamWithTagsText) && temp.Contains(streamWithTagsText))
                    {
                        // If the plain with-tag text already appears, it is swapped for its linked
                        // form, and every em dash followed by a space is removed from the text;
                        // otherwise the linked with-tags are appended.
                        temp = temp.Replace(streamWithTagsText, streamWithTags).Replace(HttpUtility.HtmlDecode("&#8212;") + " ", string.Empty);
                    }
                    else
                    {
                        temp += streamWithTags;
                    }

                    if (Place != null)
                    {
                        // A place name already in the text is linked wherever it occurs. Otherwise
                        // the helper adds the place, and it is told whether there were no
                        // with-tags.
                        temp = temp.Contains(Place.Name) ? temp.Replace(Place.Name, PostHelper.GetPlaceHtml(Place)) : PostHelper.GetDescriptionWithPlace(temp, Place, WithTags == null || !WithTags.Any());
                    }
                }

                if (!TaggedIds.Contains(FromId) && DescriptionTags != null && !DescriptionTags.Tag.Any((t) => t.Id == FromId && t.Type == FromType))
                {
                    author = temp.Replace(FromName, author);
                }
                else
                {
                    author = temp;
                }
            }

            return author;
        }

        /// <summary>
        /// Replaces every occurrence of the album name in the author line with a link to the album
        /// href. This applies only to an album-type attachment that has both a name and an href.
        /// </summary>
        private string FixAuthorNameForAlbum(string author)
        {
            if (Attachment.ObjectType == "album" && !string.IsNullOrEmpty(Attachment.Name) && !string.IsNullOrEmpty(Attachment.HRef))
            {
                string albumUrl = PostHelper.GetLinkHtml(Attachment.HRef, Attachment.Name);

                if (author.Contains(Attachment.Name))
                {
                    author = author.Replace(Attachment.Name, albumUrl);
                }
            }

            return author;
        }

        /// <summary>
        /// Appends the at-location label and a page link for the place, but only for a place
        /// without a check-in and without photos, and only if the place name is not already in the
        /// line. For example, "Ann" with place Cafe becomes "Ann", the label, then the link to
        /// Cafe.
        /// </summary>
        private string FixAuthorNameForPlace(string author)
        {
            if (IsOnlyAPlace && !Photos.Any() && !author.Contains(Place.Name))
            {
                string temp = string.Empty;

                if (!string.IsNullOrEmpty(Place.Id))
                {
                    temp = PostHelper.GetPageHtml(Place.Id, Place.Name);
                }

                if (!string.IsNullOrEmpty(temp))
                {
                    author = string.Format("{0} {1} {2}", author, StringLibrary.LabelPostAuthorAtLocationVerb, temp);
                }
            }

            return author;
        }

        /// <summary>
        /// Builds from the author line passed in, which holds the text built earlier in this
        /// chain.
        /// </summary>
        private string FixAuthorNameForCheckIn(string author)
        {
            if (IsCheckin && !Photos.Any())
            {
                if (!author.Contains(Attachment.Name))
                {
                    string temp = string.Empty;

                    // Without a page id, a positive numeric target id builds place HTML. With a
                    // page id, a page link is used. With neither, temp stays empty and the line is
                    // kept.
                    if (string.IsNullOrEmpty(Attachment.Checkin.PageId) && Attachment.Checkin.TargetID > 0)
                    {
                        temp = PostHelper.GetPlaceHtml(new Place { Id = Attachment.Checkin.TargetID.ToString(CultureInfo.InvariantCulture), Name = Attachment.Name });
                    }
                    else if (!string.IsNullOrEmpty(Attachment.Checkin.PageId))
                    {
                        temp = PostHelper.GetPageHtml(Attachment.Checkin.PageId, Attachment.Name);
                    }

                    if (!string.IsNullOrEmpty(temp))
                    {
                        author = string.Format("{0} {1} {2}", author, StringLibrary.LabelPostAuthorAtLocationVerb, temp);
                    }
                }
            }
            else if (IsCheckin && Photos.Any())
            {
                // With photos, the place name is linked through the check-in target id, unless the
                // author text already contains it.
                if (!author.Contains(Place.Name))
                {
                    author = string.Format("{0} {1} {2}", author, StringLibrary.LabelPostAuthorAtLocationVerb, PostHelper.GetPageHtml(Attachment.Checkin.TargetID.ToString(CultureInfo.InvariantCulture), Place.Name));
                }
            }

            return author;
        }

        /// <summary>
        /// Returns a separator entity followed by a link whose href is TargetUri and whose text is
        /// TargetName, or nothing when ShowTarget is off.
        /// </summary>
        private string GetTargetNameHtml()
        {
            if (!ShowTarget)
            {
                return string.Empty;
            }

            return string.Format(" &#9656; <a href=\"{0}\">{1}</a>", TargetUri, TargetName);
        }

        /// <summary>
        /// Starts from the prebuilt HTML message, so a post without one gets a body only from the
        /// check-in or album steps. Tag names are fixed before newlines are converted, and a null
        /// text skips the conversion.
        /// </summary>
        private void ProcessPostRichText()
        {
            string texto = DisplayMessageHtml;

            texto = FixPostTextForMessageTags(texto);

            if (texto != null)
            {
                // Turns each bare line feed into the platform newline, "\r\n" on Windows.
                texto = texto.Replace("\n", Environment.NewLine);
            }

            texto = FixPostTextForCheckIn(texto);
            texto = FixPostTextForAlbum(texto);
            postText = texto;
            richText = new RichText(texto, StringLibrary.LabelSeeMoreText, true, 500);
        }

        /// <summary>
        /// Fills only an empty body. The first occurrence of the place name in the caption is
        /// replaced with a page link. For example, caption "Ann at Cafe" with name "Cafe" gives
        /// index 7, so four characters are removed and the link is inserted at 7.
        /// </summary>
        private string FixPostTextForCheckIn(string post)
        {
            if (string.IsNullOrWhiteSpace(post) && IsCheckin && Attachment != null && !string.IsNullOrWhiteSpace(Attachment.Caption) && !string.IsNullOrWhiteSpace(Attachment.Name) && !string.IsNullOrWhiteSpace(Attachment.Checkin.PageId))
            {
                int indexOfName = Attachment.Caption.IndexOf(Attachment.Name, StringComparison.Ordinal);
                if (indexOfName != -1)
                {
                    // The page id fills both path segments and the placeId query value.
                    string nameLink = string.Format("<a href=\"/pages/{0}/{0}?placeId={0}\">{1}</a>", Attachment.Checkin.PageId, Attachment.Name);
                    string copyCaption = Attachment.Caption.Remove(indexOfName, Attachment.Name.Length);
                    copyCaption = copyCaption.Insert(indexOfName, nameLink);
                    post = copyCaption;
                }
            }
            return post;
        }

        /// <summary>
        /// For each tag, finds the first profile link for its id and replaces that link's inner
        /// text with the tag name, keeping the anchor tags. For id 42 the opening tag is 29
        /// characters, so in "&lt;a href="/profile.php?id=42"&gt;old&lt;/a&gt;" indexTag becomes 29
        /// and "&lt;/a&gt;" is found at 32. "old" is then removed and the name is inserted at 29.
        /// </summary>
        private string FixPostTextForMessageTags(string post)
        {
            if (post != null && MessageTags != null && MessageTags.Tag != null && MessageTags.Tag.Any())
            {
                foreach (Tag tag in MessageTags.Tag)
                {
                    string urlTag = string.Format("<a href=\"/profile.php?id={0}\">", tag.Id);

                    int indexTag = post.IndexOf(urlTag, StringComparison.Ordinal);
                    if (indexTag != -1)
                    {
                        indexTag += urlTag.Length;

                        int indexEnd = post.IndexOf("</a>", indexTag, StringComparison.Ordinal);
                        post = post.Remove(indexTag, indexEnd - indexTag);
                        post = post.Insert(indexTag, tag.Name);
                    }
                }
            }

            return post;
        }

        /// <summary>
        /// Adds an album link unless the author line already contains the album name. Fewer than
        /// nine photos also add a count label: 3 photos with body "Hi" give "Hi &amp;#8212;
        /// &lt;album link&gt; (label for 3)", while 9 or more give only the link. An empty body
        /// gets the link alone, with the same count rule.
        /// </summary>
        private string FixPostTextForAlbum(string post)
        {
            if (Attachment.ObjectType == "album" && !string.IsNullOrEmpty(Attachment.Name) && !string.IsNullOrEmpty(Attachment.HRef))
            {
                string albumUrl = PostHelper.GetLinkHtml(Attachment.HRef, Attachment.Name);

                if (!AuthorName.Contains(Attachment.Name))
                {
                    if (string.IsNullOrEmpty(post))
                    {
                        if (Photos.Count < 9)
                        {
                            post = string.Format("{0} ({1})", albumUrl, string.Format(StringLibrary.PhotosCount, Photos.Count));
                        }
                        else
                        {
                            post = albumUrl;
                        }
                    }
                    else
                    {
                        if (Photos.Count < 9)
                        {
                            post = string.Format("{0} &#8212; {1} ({2})", post, albumUrl, string.Format(StringLibrary.PhotosCount, Photos.Count));
                        }
                        else
                        {
                            post = string.Format("{0} &#8212; {1}", post, albumUrl);
                        }
                    }
                }
            }

            return post;
        }

        /// <summary>
        /// Takes image, link and type from the first media item only. With no attachment or media
        /// list, the fields keep their default values, yet the flag below is still set, so they are
        /// never recomputed.
        /// </summary>
        private void LoadThumbnail()
        {
            if (!loadedThumbnail)
            {
                if (Attachment != null && Attachment.Media != null)
                {
                    var firstMedia = Attachment.Media.FirstOrDefault();
                    if (firstMedia != null)
                    {
                        thumbnail = firstMedia.Src;
                        thumbnailLink = firstMedia.HRef;

                        // Only video and swf items supply a separate source: the video Src or the
                        // swf preview image. Types are matched exactly in lower case, and any
                        // other value becomes Other.
                        switch (firstMedia.Type)
                        {
                            case "video":
                                thumbnailType = ThumbnailType.Video;
                                thumbnailSource = firstMedia.Video.Src;
                                break;
                            case "swf":
                                thumbnailType = ThumbnailType.Swf;
                                thumbnailSource = firstMedia.Swf.PreviewImage;
                                break;
                            case "link":
                                thumbnailType = ThumbnailType.Link;
                                break;
                            case "photo":
                                thumbnailType = ThumbnailType.Photo;
                                break;
                            default:
                                thumbnailType = ThumbnailType.Other;
                                break;
                        }
                    }
                    else
                    {
                        thumbnailType = ThumbnailType.Other;
                    }
                }
            }
            loadedThumbnail = true;
        }
        #endregion

        /// <summary>
        /// The null test cannot fail while the no-op handler from the declaration stays attached.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
