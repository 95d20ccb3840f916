/*
 * Holds a phone number from JSON and stores it in binary as three strings. Read takes them back in
 * the order written: country code, number, type.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class Phone : IBinarySerializable
    {
        [JsonProperty(PropertyName = "country_code")]
        public string CountryCode { get; set; }

        [JsonProperty(PropertyName = "number")]
        public string Number { get; set; }

        [JsonProperty(PropertyName = "phone_type")]
        public string PhoneType { get; set; }

        public override string ToString()
        {
            // Prefixes a plus and separates the parts with a space; country code "44" and number
            // "1234" give "+44 1234".
            return string.Format("+{0} {1}", CountryCode, Number);
        }

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(CountryCode);
            writer.WriteSafeString(Number);
            writer.WriteSafeString(PhoneType);
        }

        public void Read(BinaryReader reader)
        {
            CountryCode = reader.ReadString();
            Number = reader.ReadString();
            PhoneType = reader.ReadString();
        }
    }
}
