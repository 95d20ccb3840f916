/*
 * Describes one education entry mapped from JSON keys and serialized to a binary stream, with the
 * concentrations list written first and then four strings.
 */
using System.Collections.Generic;
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class Education : IBinarySerializable
    {

        [JsonProperty(PropertyName = "concentrations")]
        public List<string> Concentrations { get; set; }


        [JsonProperty(PropertyName = "degree")]
        public string Degree { get; set; }


        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }


        [JsonProperty(PropertyName = "school_type")]
        public string SchoolType { get; set; }


        [JsonProperty(PropertyName = "year")]
        public string Year { get; set; }

        /// <summary>
        /// Must mirror Write: the list first, then Degree, Name, SchoolType and Year; reordering
        /// any one line misreads every field after it.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            Concentrations = reader.ReadList();
            Degree = reader.ReadString();
            Name = reader.ReadString();
            SchoolType = reader.ReadString();
            Year = reader.ReadString();
        }

        public void Write(BinaryWriter writer)
        {
            // The list goes through the WriteList extension rather than WriteSafeString, and Read
            // uses the matching ReadList.
            writer.WriteList(Concentrations);
            writer.WriteSafeString(Degree);
            writer.WriteSafeString(Name);
            writer.WriteSafeString(SchoolType);
            writer.WriteSafeString(Year);
        }
    }
}
