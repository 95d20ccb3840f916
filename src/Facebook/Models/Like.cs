/*
 * Records that one user liked one object or post, and saves it with a nested Item and an optional
 * thumbnail address.
 */
using System;
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    public class Like : IBinarySerializable
    {
        /// <summary>
        /// From has no JSON key, so it comes from elsewhere or from Read.
        /// </summary>
        public Item From { get; set; }

        [JsonProperty(PropertyName = "object_id")]
        public string ObjectId { get; set; }

        [JsonProperty(PropertyName = "object_type")]
        public string ObjectType { get; set; }

        [JsonProperty(PropertyName = "post_id")]
        public string PostId { get; set; }

        [JsonProperty(PropertyName = "user_id")]
        public string UserId { get; set; }

        public Uri UserThumbnailUri { get; set; }

        /// <summary>
        /// The nested Item is read through ReadGeneric and the thumbnail through ReadUri, in the
        /// same positions Write uses.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            this.ObjectId = reader.ReadString();
            this.PostId = reader.ReadString();
            this.UserId = reader.ReadString();
            this.ObjectType = reader.ReadString();
            this.From = reader.ReadGeneric<Item>();
            this.UserThumbnailUri = reader.ReadUri();
        }

        /// <summary>
        /// The Item and the Uri are written through overloads of Write, and these must match
        /// ReadGeneric and ReadUri on the reading side.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(this.ObjectId);
            writer.WriteSafeString(this.PostId);
            writer.WriteSafeString(this.UserId);
            writer.WriteSafeString(this.ObjectType);
            writer.Write(this.From);
            writer.Write(this.UserThumbnailUri);
        }
    }
}
