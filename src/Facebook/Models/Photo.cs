/*
 * Holds one photo that Json.NET fills from either Graph-style or FQL-style field names, and stores
 * it in a binary cache. Several FQL properties are pass-throughs onto the Graph-style ones:
 * caption onto Name, object_id onto PhotoId, src_big onto Source, owner onto From, and
 * created/modified onto the time strings. Read-only properties derive thumbnail URIs, an aspect
 * ratio, formatted dates and a flat tag list from those raw fields. Read must consume values in
 * exactly the order Write produces them, because the stream carries no field names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Utils;
using Newtonsoft.Json;

namespace Facebook.Models
{
    /// <summary>
    /// Class representing Facebook's photo.
    /// This class is also used in for Fql queries with photos.
    /// </summary>
    [JsonObject]
    public class Photo : IBinarySerializable
    {
        /// <summary>
        /// Backing store for Tags; it stays null until Tags is first read, or until binary Read
        /// assigns it directly.
        /// </summary>
        private List<Tag> tags;

        public Uri AlbumPhotoThumbnailUri
        {
            get
            {
                Uri result;
                // FqlSrc is preferred when it parses as an absolute URI; otherwise this falls back
                // to the small thumbnail, which may itself be null.
                if (!string.IsNullOrEmpty(FqlSrc) && Uri.TryCreate(FqlSrc, UriKind.Absolute, out result))
                {
                    return result;
                }
                return PhotoThumbnailSmallUri;
            }
        }

        public decimal AspectRatio
        {
            get
            {
                // Uses the big-source dimensions, e.g. 960 by 640 gives 1.5. Zero or negative
                // sides return 0 rather than dividing by zero.
                if (FqlSrcWidth > 0 && FqlSrcHeight > 0)
                {
                    return decimal.Divide(FqlSrcWidth, FqlSrcHeight);
                }
                return 0;
            }
        }

        [JsonProperty(PropertyName = "can_delete")]
        public bool CanDelete { get; set; }

        [JsonProperty(PropertyName = "can_tag")]
        public bool CanTag { get; set; }

        /// <summary>
        /// Both "caption" and "name" in the JSON end up in Name, so whichever Json.NET sets last
        /// wins.
        /// </summary>
        [JsonProperty(PropertyName = "caption")]
        public string Caption
        {
            get { return Name; }
            set { Name = value; }
        }

        [JsonProperty("caption_tags")]
        public Dictionary<string, List<Tag>> TagsDictionary { get; set; }

        /// <summary>
        /// Flattens TagsDictionary by keeping only the first tag of each non-empty entry, e.g.
        /// {"0":[a,b],"5":[c]} gives [a,c]. The result is cached on the first read, so later
        /// changes to TagsDictionary do not show up here.
        /// </summary>
        public List<Tag> Tags
        {
            get
            {
                if (tags == null)
                {
                    tags = new List<Tag>();
                    if (TagsDictionary != null && TagsDictionary.Count > 0)
                        foreach (var item in TagsDictionary)
                        {
                            if (item.Value != null && item.Value.Count > 0)
                                tags.Add(item.Value[0]);
                        }
                }
                return tags;
            }
        }

        [JsonProperty(PropertyName = "comment_info")]
        public CommentInfo CommentInfo { get; set; }

        [JsonProperty(PropertyName = "comments")]
        public Comments Comments { get; set; }

        [JsonProperty(PropertyName = "created_time")]
        public string CreatedTime { get; set; }

        public string CreatedTimeFormatted
        {
            // Parses the stored string through DateHelper and reformats it, e.g. "05 Mar 2013
            // 14:07".
            get { return DateHelper.ConvertToDateTime(CreatedTime).ToString("dd MMM yyyy HH:mm"); }
        }

        [JsonProperty(PropertyName = "aid")]
        public string FqlAid { get; set; }

        public string FqlAlbumName { get; set; }

        [JsonProperty(PropertyName = "created")]
        public string FqlCreatedTime
        {
            get { return CreatedTime; }
            // FQL times are normalised to the round-trip "O" format before they are stored, so
            // CreatedTime holds one string form whichever source filled it.
            set { CreatedTime = DateHelper.ConvertToDateTime(value).ToString("O"); }
        }

        [JsonProperty(PropertyName = "modified")]
        public string FqlModifiedTime
        {
            get { return ModifiedTime; }
            set { ModifiedTime = DateHelper.ConvertToDateTime(value).ToString("O"); }
        }

        [JsonProperty(PropertyName = "object_id")]
        public string FqlObjectId
        {
            get { return PhotoId; }
            set { PhotoId = value; }
        }

        [JsonProperty(PropertyName = "owner")]
        public string FqlOwner
        {
            // The getter needs From to be set, or it throws NullReferenceException. The setter
            // replaces From with a new Item that carries only the Id.
            get { return From.Id; }
            set { From = new Item { Id = value }; }
        }

        [JsonProperty(PropertyName = "pid")]
        public string FqlPid { get; set; }

        [JsonProperty(PropertyName = "src")]
        public string FqlSrc { get; set; }

        [JsonProperty(PropertyName = "src_big")]
        public string FqlSrcBig
        {
            get { return Source; }
            set { Source = value; }
        }

        [JsonProperty(PropertyName = "src_big_height")]
        public int FqlSrcHeight { get; set; }

        [JsonProperty(PropertyName = "src_small")]
        public string FqlSrcSmall { get; set; }

        [JsonProperty(PropertyName = "src_big_width")]
        public int FqlSrcWidth { get; set; }

        [JsonProperty(PropertyName = "from")]
        public Item From { get; set; }

        [JsonProperty(PropertyName = "height")]
        public int Height { get; set; }

        [JsonProperty(PropertyName = "icon")]
        public string Icon { get; set; }

        [JsonProperty(PropertyName = "index")]
        public long Index { get; set; }

        [JsonProperty(PropertyName = "like_info")]
        public LikeInfo LikeInfo { get; set; }

        [JsonProperty(PropertyName = "link")]
        public string Link { get; set; }

        [JsonProperty(PropertyName = "modified_time")]
        public string ModifiedTime { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string PhotoId { get; set; }

        public Uri PhotoThumbnailSmallUri
        {
            get
            {
                Uri result;
                if (!string.IsNullOrEmpty(FqlSrcSmall) && Uri.TryCreate(FqlSrcSmall, UriKind.Absolute, out result))
                {
                    return result;
                }
                return null;
            }
        }

        public Uri PhotoThumbnailUri
        {
            get { return PhotoThumbnailUriLarge; }
        }

        public Uri PhotoThumbnailUriLarge
        {
            get
            {
                Uri result;
                // FqlSrcBig reads Source, so this URI comes from the "source" or "src_big" JSON
                // value, whichever was set last.
                if (!string.IsNullOrEmpty(FqlSrcBig) && Uri.TryCreate(FqlSrcBig, UriKind.Absolute, out result))
                {
                    return result;
                }
                return null;
            }
        }

        public string RelativeCreatedTime
        {
            get { return CreatedTime.RelativeDateTime(); }
        }

        [JsonProperty(PropertyName = "source")]
        public string Source { get; set; }

        [JsonProperty(PropertyName = "width")]
        public int Width { get; set; }

        /// <summary>
        /// The field order must match Write exactly; adding or moving a field here without the same
        /// change there misaligns every value read after it.
        /// </summary>
        void IBinarySerializable.Read(BinaryReader reader)
        {
            CreatedTime = reader.ReadString();
            From = reader.ReadGeneric<Item>();
            FqlAid = reader.ReadString();
            FqlAlbumName = reader.ReadString();
            FqlPid = reader.ReadString();
            FqlSrcHeight = reader.ReadInt32();
            FqlSrcWidth = reader.ReadInt32();
            Height = reader.ReadInt32();
            Icon = reader.ReadString();
            Index = reader.ReadInt64();
            Link = reader.ReadString();
            ModifiedTime = reader.ReadString();
            Name = reader.ReadString();
            PhotoId = reader.ReadString();
            FqlSrcSmall = reader.ReadString();
            Source = reader.ReadString();
            Width = reader.ReadInt32();
            // Source and FqlSrcBig are the same storage, so the stream holds that value twice and
            // this second read simply overwrites it with the same string.
            FqlSrcBig = reader.ReadString();
            CommentInfo = reader.ReadGeneric<CommentInfo>();
            LikeInfo = reader.ReadGeneric<LikeInfo>();
            CanTag = reader.ReadBoolean();
            // Assigns the field directly, so the cached list is restored without rebuilding it
            // from TagsDictionary, which is not stored.
            tags = reader.ReadList<Tag>();
        }

        void IBinarySerializable.Write(BinaryWriter writer)
        {
            writer.WriteSafeString(CreatedTime);
            writer.Write(From);
            writer.WriteSafeString(FqlAid);
            writer.WriteSafeString(FqlAlbumName);
            writer.WriteSafeString(FqlPid);
            writer.Write(FqlSrcHeight);
            writer.Write(FqlSrcWidth);
            writer.Write(Height);
            writer.WriteSafeString(Icon);
            writer.Write(Index);
            writer.WriteSafeString(Link);
            writer.WriteSafeString(ModifiedTime);
            writer.WriteSafeString(Name);
            writer.WriteSafeString(PhotoId);
            writer.WriteSafeString(FqlSrcSmall);
            writer.WriteSafeString(Source);
            writer.Write(Width);
            writer.WriteSafeString(FqlSrcBig);
            writer.Write(CommentInfo);
            writer.Write(LikeInfo);
            writer.Write(CanTag);
            // Goes through the Tags property rather than the field, so a list that has not been
            // built yet is built from TagsDictionary before it is written.
            writer.WriteList(Tags);
        }
    }
}
