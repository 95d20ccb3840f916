/*
 * Holds a contact's id, name, phones, email, city and zip mapped from JSON keys. A derived
 * property reports whether any phone or email exists, and the seven strings are written and read
 * in one fixed order.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
	// ReSharper disable InconsistentNaming
	[JsonObject]
	public class ContactInfo : IBinarySerializable
	{
		[JsonProperty(PropertyName = "cell")]
		public string CellPhone { get; set; }

		[JsonProperty(PropertyName = "city")]
		public string City { get; set; }

        /// <summary>
        /// Yields a single space when Email, HomePhone or CellPhone is non-empty, and null when all
        /// three are null or empty; City, Zip and Name do not count, so a contact with only Zip set
        /// gives null.
        /// </summary>
        public string ContactVisibility
        {
            get { return !string.IsNullOrEmpty(Email) || !string.IsNullOrEmpty(HomePhone) || !string.IsNullOrEmpty(CellPhone) ? " " : null; }
        }

		[JsonProperty(PropertyName = "email")]
		public string Email { get; set; }

		[JsonProperty(PropertyName = "phone")]
		public string HomePhone { get; set; }

		[JsonProperty(PropertyName = "uid")]
		public string Id { get; set; }

		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }

		[JsonProperty(PropertyName = "zip")]
		public string Zip { get; set; }

		#region IBinarySerializable Members

        /// <summary>
        /// Reads the seven strings in the exact order Write emits them; changing one side alone
        /// misaligns every later field.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            CellPhone = reader.ReadString();
            City = reader.ReadString();
            Email = reader.ReadString();
            HomePhone = reader.ReadString();
            Id = reader.ReadString();
            Name = reader.ReadString();
            Zip = reader.ReadString();
        }

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(CellPhone);
            writer.WriteSafeString(City);
            writer.WriteSafeString(Email);
            writer.WriteSafeString(HomePhone);
            writer.WriteSafeString(Id);
            writer.WriteSafeString(Name);
            writer.WriteSafeString(Zip);
        }

	    #endregion
	}
	// ReSharper restore InconsistentNaming
}
