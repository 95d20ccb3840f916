/*
 * Carries weekly opening and closing times as raw strings, one open/close pair per day, read from
 * JSON keys such as mon_1_open. The binary form is fourteen strings in day order from Monday to
 * Sunday, opening before closing, which differs from the alphabetical order in which the
 * properties are declared. Read and Write walk that same sequence, so a new slot must be added at
 * the same position in both.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class Hours: IBinarySerializable
    {
        /// <summary>
        /// Times are kept exactly as received; nothing in this class parses or checks them.
        /// </summary>
        [JsonProperty(PropertyName = "fri_1_close")]
        public string FriClose { get; set; }

        [JsonProperty(PropertyName = "fri_1_open")]
        public string FriOpen { get; set; }

        [JsonProperty(PropertyName = "mon_1_close")]
        public string MonClose { get; set; }

        [JsonProperty(PropertyName = "mon_1_open")]
        public string MonOpen { get; set; }

        [JsonProperty(PropertyName = "sat_1_close")]
        public string SatClose { get; set; }

        [JsonProperty(PropertyName = "sat_1_open")]
        public string SatOpen { get; set; }

        [JsonProperty(PropertyName = "sun_1_close")]
        public string SunClose { get; set; }

        [JsonProperty(PropertyName = "sun_1_open")]
        public string SunOpen { get; set; }

        [JsonProperty(PropertyName = "thu_1_close")]
        public string ThuClose { get; set; }

        [JsonProperty(PropertyName = "thu_1_open")]
        public string ThuOpen { get; set; }

        [JsonProperty(PropertyName = "tue_1_close")]
        public string TueClose { get; set; }

        [JsonProperty(PropertyName = "tue_1_open")]
        public string TueOpen { get; set; }

        [JsonProperty(PropertyName = "wed_1_close")]
        public string WedClose { get; set; }

        [JsonProperty(PropertyName = "wed_1_open")]
        public string WedOpen { get; set; }

        /// <summary>
        /// Day order here, not declaration order, defines the format: the first string in the
        /// stream is MonOpen and the fourteenth is SunClose.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            MonOpen = reader.ReadString();
            MonClose = reader.ReadString();
            TueOpen = reader.ReadString();
            TueClose = reader.ReadString();
            WedOpen = reader.ReadString();
            WedClose = reader.ReadString();
            ThuOpen = reader.ReadString();
            ThuClose = reader.ReadString();
            FriOpen = reader.ReadString();
            FriClose = reader.ReadString();
            SatOpen = reader.ReadString();
            SatClose = reader.ReadString();
            SunOpen = reader.ReadString();
            SunClose = reader.ReadString();
        }

        /// <summary>
        /// Any change to this sequence must be matched in Read, since the stream carries no field
        /// names or count to realign on.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(MonOpen);
            writer.WriteSafeString(MonClose);
            writer.WriteSafeString(TueOpen);
            writer.WriteSafeString(TueClose);
            writer.WriteSafeString(WedOpen);
            writer.WriteSafeString(WedClose);
            writer.WriteSafeString(ThuOpen);
            writer.WriteSafeString(ThuClose);
            writer.WriteSafeString(FriOpen);
            writer.WriteSafeString(FriClose);
            writer.WriteSafeString(SatOpen);
            writer.WriteSafeString(SatClose);
            writer.WriteSafeString(SunOpen);
            writer.WriteSafeString(SunClose);
        }
    }
}
