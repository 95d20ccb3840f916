/*
 * A tag on a photo or in text, mapped from JSON and stored in binary form. Offset and Length
 * locate the tag in text, while X, Y, Xcoord and Ycoord hold coordinates. The binary layout
 * follows its own fixed order, not the declaration order, and Read and Write must agree on it.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class Tag : IBinarySerializable
    {
        [JsonProperty(PropertyName = "created_time")]
        public string CreatedTime { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "length")]
        public int Length { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "offset")]
        public int Offset { get; set; }

        [JsonProperty(PropertyName = "subject")]
        public string Subject { get; set; }

        [JsonProperty(PropertyName = "text")]
        public string Text { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "x")]
        public double X { get; set; }

        [JsonProperty(PropertyName = "xcoord")]
        public double Xcoord { get; set; }

        [JsonProperty(PropertyName = "y")]
        public double Y { get; set; }

        [JsonProperty(PropertyName = "ycoord")]
        public double Ycoord { get; set; }

        /// <summary>
        /// This is an explicit interface implementation, so Read and Write can only be called
        /// through an IBinarySerializable reference. The order here must match Write field for
        /// field: five strings, four doubles, Type, then Offset and Length.
        /// </summary>
        void IBinarySerializable.Read(BinaryReader reader)
        {
            CreatedTime = reader.ReadString();
            Id = reader.ReadString();
            Name = reader.ReadString();
            Subject = reader.ReadString();
            Text = reader.ReadString();
            // Doubles take a fixed eight bytes each, so the position after them depends only on
            // the strings read before.
            X = reader.ReadDouble();
            Xcoord = reader.ReadDouble();
            Y = reader.ReadDouble();
            Ycoord = reader.ReadDouble();
            Type = reader.ReadString();
            // Offset comes before Length in both methods. Both are Int32, so swapping one side
            // would silently exchange the values rather than fail.
            Offset = reader.ReadInt32();
            Length = reader.ReadInt32();
        }

        void IBinarySerializable.Write(BinaryWriter writer)
        {
            writer.WriteSafeString(CreatedTime);
            writer.WriteSafeString(Id);
            writer.WriteSafeString(Name);
            writer.WriteSafeString(Subject);
            writer.WriteSafeString(Text);
            writer.Write(X);
            writer.Write(Xcoord);
            writer.Write(Y);
            writer.Write(Ycoord);
            writer.WriteSafeString(Type);
            writer.Write(Offset);
            writer.Write(Length);
        }
    }
}
