/*
 * Stores tiles as object ids with a last-seen time, written and read back as JSON through
 * Json.NET.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Facebook.Models.PushNotifications
{
    public class StaleTilesRoot
    {
        public StaleTilesRoot()
        {
            // Json.NET uses this constructor, so JSON lacking a StaleTiles key still yields an
            // empty list.
            StaleTiles = new List<StaleTileInformation>();
        }

        public List<StaleTileInformation> StaleTiles { get; set; }

        public static StaleTilesRoot Deserialize(string contents)
        {
            // Blank text returns an empty root and never reaches Json.NET.
            if (string.IsNullOrWhiteSpace(contents))
            {
                return new StaleTilesRoot();
            }

            return JsonConvert.DeserializeObject<StaleTilesRoot>(contents);
        }

        public static string Serialize(StaleTilesRoot staleTileInformationToSave)
        {
            return JsonConvert.SerializeObject(staleTileInformationToSave);
        }

    }

    public class StaleTileInformation
    {
        public long ObjectId { get; set; }

        public DateTime LastSeen { get; set; }
    }
}
