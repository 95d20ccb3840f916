/*
 * Json.NET models for a Graph API response that lists recent posts, each with its author, text,
 * timestamps and nested comments. The one parsing method, GraphApiLatestPostRoot.Deserialize,
 * fills the other classes as nested objects read from the response's "data" array.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Models.PushNotifications
{
    [JsonObject]
    public class GraphApiFrom
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

    }

    [JsonObject]
    public class GraphApiComment
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("from")]
        public GraphApiFrom From { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("created_time")]
        public string CreatedTime { get; set; }
    }

    [JsonObject]
    public class GraphApiComments
    {
        [JsonProperty("Data")]
        public List<GraphApiComment> Data {  get; set; }

        [JsonProperty("count")]
        public int Count
        {
            get; set;
        }
    }

    [JsonObject]
    public class GraphApiLatestPost
    {
        [JsonProperty("from")]
        public GraphApiFrom From { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("object_id")]
        public string ObjectId { get; set; }

        /// <summary>
        /// Times stay as the raw JSON strings and are never parsed into dates here, so any
        /// comparing or ordering is up to callers.
        /// </summary>
        [JsonProperty("created_time")]
        public string CreatedTime { get; set; }

        [JsonProperty("updated_time")]
        public string UpdatedTime { get; set; }

        [JsonProperty("comments")]
        public GraphApiComments Comments { get; set; }
    }

    [JsonObject]
    public class GraphApiLatestPostRoot
    {
        [JsonProperty("data")]
        public List<GraphApiLatestPost> LatestPosts { get; set; }

        public static GraphApiLatestPostRoot Deserialize(string post)
        {
            // Json.NET errors on malformed text are not caught here and reach the caller, while
            // JSON keys with no matching property are ignored.
            return JsonConvert.DeserializeObject<GraphApiLatestPostRoot>(post);
        }
    }
}
