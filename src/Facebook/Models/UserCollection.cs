/*
 * Maps a JSON object whose data array holds the users. Data stays null when that key is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class UserCollection
    {
        [JsonProperty(PropertyName = "data")]
        public List<User> Data { get; set; }
    }
}
