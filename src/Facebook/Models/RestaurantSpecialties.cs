/*
 * Records which meals and drinks a restaurant serves, read from JSON and stored in binary as five
 * booleans.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class RestaurantSpecialties : IBinarySerializable
    {
        [JsonProperty(PropertyName = "breakfast")]
        public bool Breakfast { get; set; }

        [JsonProperty(PropertyName = "coffee")]
        public bool Coffee { get; set; }

        [JsonProperty(PropertyName = "dinner")]
        public bool Dinner { get; set; }

        [JsonProperty(PropertyName = "drinks")]
        public bool Drinks { get; set; }

        [JsonProperty(PropertyName = "lunch")]
        public bool Lunch { get; set; }

        /// <summary>
        /// The binary order here is breakfast, lunch, dinner, coffee, drinks, which differs from
        /// the property order. Read and Write must keep this exact sequence to stay compatible with
        /// stored data.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            Breakfast = reader.ReadBoolean();
            Lunch = reader.ReadBoolean();
            Dinner = reader.ReadBoolean();
            Coffee = reader.ReadBoolean();
            Drinks = reader.ReadBoolean();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Breakfast);
            writer.Write(Lunch);
            writer.Write(Dinner);
            writer.Write(Coffee);
            writer.Write(Drinks);
        }
    }
}
