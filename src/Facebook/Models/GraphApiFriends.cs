/*
 * Holds the friends list from the JSON data array, and stores or restores it as a single list
 * through the WriteList and ReadList binary extensions.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Facebook.Extensions;
using System.IO;

namespace Facebook.Models
{
    public class GraphApiFriends : IBinarySerializable
    {
        /// <summary>
        /// List of users.
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public List<GraphApiFriend> Friends { get; set; }

        #region IBinarySerializable Members

        public void Write(BinaryWriter writer)
        {
            writer.WriteList(Friends);
        }

        public void Read(BinaryReader reader)
        {
            Friends = reader.ReadList<GraphApiFriend>();
        }

        #endregion
    }
}
