/*
 * Maps the tag data of a photo into a flat list of Tag objects, for both binary storage and JSON
 * input. The binary form stores only that list, and Read and Write go through the ReadList and
 * WriteList extensions. The JSON converter accepts an object whose values are tag lists and merges
 * all of them into one list; writing JSON is not supported.
 */
using System;
using System.Collections.Generic;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonConverter(typeof(TagsJsonConverter))]
    public class Tags : IBinarySerializable
    {
        /// <summary>
        /// Collection of tags
        /// </summary>
        public List<Tag> Tag { get; set; }

        public void Read(System.IO.BinaryReader reader)
        {
            // Must stay symmetric with Write, which stores the same list through WriteList.
            this.Tag = reader.ReadList<Tag>();
        }

        public void Write(System.IO.BinaryWriter writer)
        {
            writer.WriteList(this.Tag);
        }
    }

    public class TagsJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Tags);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON array gives null, after the reader moves forward one token.
            if (reader.TokenType == JsonToken.StartArray)
            {
                reader.Read();
                return null;
            }

            if (reader.TokenType == JsonToken.StartObject)
            {
                Tags instance = new Tags();

                instance.Tag = new List<Tag>();

                // Each key maps to its own list of tags, for example {"a":[t1],"b":[t2,t3]}.
                Dictionary<string, List<Tag>> tags = serializer.Deserialize<Dictionary<string, List<Tag>>>(reader);

                // Keys are dropped and the lists are joined in key order, so the example gives
                // [t1,t2,t3].
                foreach (string s in tags.Keys)
                {
                    instance.Tag.AddRange(tags[s]);
                }

                return instance;
            }

            // Any other token, such as null, also gives null.
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Serializing a Tags value to JSON with this converter always throws.
            throw new NotSupportedException();
        }
    }
}
