/*
 * Holds a group's details together with an optional list of members, and saves both in one binary
 * stream. Members, Type and SubType have no JSON key, so they are filled in elsewhere or restored
 * by Read. Nested users go through ReadList and WriteList, and the cover goes through ReadGeneric
 * and Write. These must stay in the same position on both sides for a stream to read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Facebook.Extensions;
using Facebook.Helpers;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class Group : IBinarySerializable
    {
        [JsonProperty(PropertyName="pic_cover")]
        public Cover CoverPicture { get; set; }

        [JsonProperty(PropertyName="creator")]
        public string Creator { get; set; }

        [JsonProperty(PropertyName="description")]
        public string Description { get; set; }

        /// <summary>
        /// The display picture is the medium, 34-named icon; IconLarge is not used here.
        /// </summary>
        public string DisplayPic
        {
            get { return this.IconMedium; }
        }

        [JsonProperty(PropertyName="icon68")]
        public string IconLarge { get; set; }

        [JsonProperty(PropertyName="icon34")]
        public string IconMedium { get; set; }

        [JsonProperty(PropertyName="gid")]
        public string Id { get; set; }

        public List<User> Members { get; set; }
        /// <summary>
        /// Kept next to Members so it is clear whether an empty or null member list was loaded or
        /// not yet fetched.
        /// </summary>
        public bool MembersLoaded { get; set; }

        [JsonProperty(PropertyName="name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName="privacy")]
        public string Privacy { get; set; }

        [JsonProperty(PropertyName="recent_news")]
        public string RecentNews { get; set; }

        public string SubType { get; set; }
        public string Type { get; set; }

        [JsonProperty(PropertyName = "update_time")]
        public string UpdatedEpochTime { get; set; }

        /// <summary>
        /// An empty UpdatedEpochTime gives DateTime.MinValue; otherwise it goes through
        /// DateHelper.ConvertToDate, not the ConvertToDateTime that Event uses.
        /// </summary>
        public DateTime UpdatedTime
        {
            get { return string.IsNullOrEmpty(this.UpdatedEpochTime) ? DateTime.MinValue : DateHelper.ConvertToDate(this.UpdatedEpochTime); }
        }

        /// <summary>
        /// The order must match Write exactly, including where the member list and the cover are
        /// nested in the stream.
        /// </summary>
        void IBinarySerializable.Read(BinaryReader reader)
        {
            this.Id = reader.ReadString();
            this.Name = reader.ReadString();
            this.Description = reader.ReadString();
            this.Creator = reader.ReadString();
            this.Type = reader.ReadString();
            this.SubType = reader.ReadString();
            this.MembersLoaded = reader.ReadBoolean();
            // The member list sits in the middle of the stream, so a change to how User is read or
            // written also moves every field after it.
            this.Members = reader.ReadList<User>();
            this.UpdatedEpochTime = reader.ReadString();
            this.IconLarge = reader.ReadString();
            this.IconMedium = reader.ReadString();
            this.Privacy = reader.ReadString();
            // The cover is read as a nested object, unlike Event, which keeps only its address.
            this.CoverPicture = reader.ReadGeneric<Cover>();
            this.RecentNews = reader.ReadString();
        }

        void IBinarySerializable.Write(BinaryWriter writer)
        {
            writer.WriteSafeString(this.Id);
            writer.WriteSafeString(this.Name);
            writer.WriteSafeString(this.Description);
            writer.WriteSafeString(this.Creator);
            writer.WriteSafeString(this.Type);
            writer.WriteSafeString(this.SubType);
            writer.Write(this.MembersLoaded);
            writer.WriteList(this.Members);
            writer.WriteSafeString(this.UpdatedEpochTime);
            writer.WriteSafeString(this.IconLarge);
            writer.WriteSafeString(this.IconMedium);
            writer.WriteSafeString(this.Privacy);
            writer.Write(this.CoverPicture);
            writer.WriteSafeString(this.RecentNews);
        }
    }
}
