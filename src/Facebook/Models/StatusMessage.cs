/*
 * Maps a status message from JSON and saves it to binary and restores it through Read and Write,
 * which must keep the same field order. Time is read from JSON only and is never part of the
 * binary form.
 */
using System.IO;
using Facebook.Extensions;
using Facebook.Localization;
using Facebook.Models.Tiles;
using Facebook.Utils;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class StatusMessage : IBinarySerializable
    {
        [JsonProperty(PropertyName = "from")]
        public Item From { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        /// <summary>
        /// An empty or null Message always gives the no-status label, whatever the times hold.
        /// Otherwise UpdatedTime is used whenever it is not null, even if it is an empty string,
        /// and Time is the fallback.
        /// </summary>
        public string RelativeUpdatedTime
        {
            get
            {
                if (string.IsNullOrEmpty(Message))
                {
                    return StringLibrary.LabelNoRecentStatus;
                }
                if (UpdatedTime != null)
                {
                    return UpdatedTime.RelativeDateTime();
                }
                return Time.RelativeDateTime();
            }
        }

        [JsonProperty(PropertyName = "status_id")]
        public string StatusId { get; set; }

        [JsonProperty(PropertyName = "time")]
        public string Time { get; set; }

        [JsonProperty(PropertyName = "updated_time")]
        public string UpdatedTime { get; set; }

        /// <summary>
        /// Fields are read in exactly the order Write emits them: From, Id, Message, StatusId,
        /// UpdatedTime. Reordering either method shifts every later value.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            From = reader.ReadGeneric<Item>();
            Id = reader.ReadString();
            Message = reader.ReadString();
            StatusId = reader.ReadString();
            UpdatedTime = reader.ReadString();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(From);
            writer.WriteSafeString(Id);
            writer.WriteSafeString(Message);
            writer.WriteSafeString(StatusId);
            writer.WriteSafeString(UpdatedTime);
        }
    }
}
