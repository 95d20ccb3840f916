/*
 * Builds one filled-out post fixture. The stream row is deserialized into a Post, the users,
 * places and photo sizes are deserialized from inline JSON, and all of them go to
 * PostHelper.FillOutPost, which resolves the row's actor, tags, place and photo. Every helper
 * deserializes anew on each call, so no two callers share objects.
 */
using System.Collections.Generic;
using Facebook.Models;
using Newtonsoft.Json;

namespace Facebook.Tests
{
    /// <summary>Rows as the feed multiquery returns them: a stream row with its actor, tagged friend, place and photo sizes.</summary>
    internal static class FeedRows
    {
        /// <summary>
        /// The ids link this row to the other fixtures: actor and source 100 and tag 200 match
        /// Users, place 300 matches Places, and photo fbid 7 matches the first two PhotoSizes rows.
        /// The attachment name carries padding spaces, and the message holds a URL and an emoticon.
        /// </summary>
        public const string StreamRow = @"{
            ""post_id"": ""100_7"", ""actor_id"": ""100"", ""source_id"": ""100"", ""type"": 247, ""created_time"": ""1765000000"",
            ""message"": ""Lunch with Bob http://example.com/menu :)"", ""tagged_ids"": [""200""], ""with_tags"": [""200""], ""place"": ""300"",
            ""attachment"": { ""name"": ""  Mobile Uploads  "", ""media"": [ { ""type"": ""photo"", ""src"": ""http://img/7_s.jpg"", ""photo"": { ""fbid"": ""7"" } } ] },
            ""comments"": { ""count"": 2 }, ""likes"": { ""count"": 3 } }";

        public static List<User> Users()
        {
            return JsonConvert.DeserializeObject<List<User>>(@"[ { ""id"": ""100"", ""name"": ""Ann Lee"", ""type"": ""user"" }, { ""id"": ""200"", ""name"": ""Bob Ray"", ""type"": ""user"" } ]");
        }

        public static List<Place> Places()
        {
            return JsonConvert.DeserializeObject<List<Place>>(@"[ { ""page_id"": ""300"", ""name"": ""Cafe Blue"", ""latitude"": 47.6, ""longitude"": -122.3 } ]");
        }

        public static List<PhotoSource> PhotoSizes()
        {
            // Photo 7 has two sizes, while photo 8 matches nothing in the stream row.
            return JsonConvert.DeserializeObject<List<PhotoSource>>(
                @"[ { ""photo_id"": ""7"", ""src"": ""http://img/7_s.jpg"", ""width"": 130, ""height"": 97 }, { ""photo_id"": ""7"", ""src"": ""http://img/7_n.jpg"", ""width"": 720, ""height"": 540 }, { ""photo_id"": ""8"", ""src"": ""http://img/8.jpg"", ""width"": 720, ""height"": 540 } ]");
        }

        public static Post FilledPost(string streamRow = StreamRow)
        {
            var users = Users();
            var post = JsonConvert.DeserializeObject<Post>(streamRow);
            // The actor (users[0], id 100) is passed on its own as well as inside the full list.
            // Callers can pass another streamRow to build a variant post against the same users,
            // places and photo sizes.
            return PostHelper.FillOutPost(post, users[0], null, users, Places(), PhotoSizes(), FeedType.NewsFeed, "100", true, false, false);
        }
    }
}
