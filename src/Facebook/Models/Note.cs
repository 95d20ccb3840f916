/*
 * Holds one note as six string columns, filled from JSON by Newtonsoft and stored in binary form
 * for the cache. Read and Write handle the same six fields in the same order, and dates stay as
 * the strings the query returns.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    /// <summary>
    /// A note of the signed-in user, one row of the note queries; the notes list is cached.
    /// </summary>
    [JsonObject]
    public class Note : IBinarySerializable
    {
        [JsonProperty(PropertyName = "content")]
        public string Content { get; set; }

        [JsonProperty(PropertyName = "created_time")]
        public string CreatedTime { get; set; }

        [JsonProperty(PropertyName = "note_id")]
        public string NoteId { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "updated_time")]
        public string UpdatedTime { get; set; }

        [JsonProperty(PropertyName = "uid")]
        public string UserId { get; set; }

        /// <summary>
        /// Any field added here must also be added to Write at the same position, or cached notes
        /// are read back shifted.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            Content = reader.ReadString();
            CreatedTime = reader.ReadString();
            NoteId = reader.ReadString();
            Title = reader.ReadString();
            UpdatedTime = reader.ReadString();
            UserId = reader.ReadString();
        }

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(Content);
            writer.WriteSafeString(CreatedTime);
            writer.WriteSafeString(NoteId);
            writer.WriteSafeString(Title);
            writer.WriteSafeString(UpdatedTime);
            writer.WriteSafeString(UserId);
        }
    }
}
