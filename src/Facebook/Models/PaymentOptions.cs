/*
 * Holds accepted payment flags from JSON and round-trips them as five single-byte booleans through
 * BinaryReader and BinaryWriter.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class PaymentOptions: IBinarySerializable
    {
        [JsonProperty(PropertyName = "amex")]
        public bool Amex { get; set; }

        /// <summary>
        /// CashOnly is stored independently of the card flags; nothing here keeps the two
        /// consistent.
        /// </summary>
        [JsonProperty(PropertyName = "cash_only")]
        public bool CashOnly { get; set; }

        [JsonProperty(PropertyName = "discover")]
        public bool Discover { get; set; }

        [JsonProperty(PropertyName = "mastercard")]
        public bool Mastercard { get; set; }

        [JsonProperty(PropertyName = "visa")]
        public bool Visa { get; set; }

        /// <summary>
        /// Reads CashOnly first, then Visa, Amex, Mastercard and Discover, matching Write; swapping
        /// two lines in only one method silently exchanges those flags instead of failing.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            CashOnly = reader.ReadBoolean();
            Visa = reader.ReadBoolean();
            Amex = reader.ReadBoolean();
            Mastercard = reader.ReadBoolean();
            Discover = reader.ReadBoolean();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CashOnly);
            writer.Write(Visa);
            writer.Write(Amex);
            writer.Write(Mastercard);
            writer.Write(Discover);
        }
    }
}
