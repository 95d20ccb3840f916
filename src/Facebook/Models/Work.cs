namespace Facebook.Models
{
    using System.IO;
    using global::Facebook.Extensions;
    using Newtonsoft.Json;

    /// <summary>
    ///  Work experience information
    /// </summary>
    [JsonObject]
    public class Work : IBinarySerializable
    {
        /// <summary>
        /// Gets or sets the company name as written by the user
        /// </summary>
        [JsonProperty(PropertyName = "company_name")]
        public string CompanyName { get; set; }

        /// <summary>
        /// Gets or sets details about this work experience as written by the user
        /// </summary>
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the time that the user ended this job
        /// </summary>
        [JsonProperty(PropertyName = "end_date")]
        public string EndDate { get; set; }

        /// <summary>
        /// Gets or sets the work location as saved by the user
        /// </summary>
        [JsonProperty(PropertyName = "location")]
        public Location Location { get; set; }
 
        /// <summary>
        /// Gets or sets position title as written by the user
        /// </summary>
        [JsonProperty(PropertyName = "position")]
        public string Position { get; set; }

        /// <summary>
        /// Gets or sets the time that the user started this job
        /// </summary>
        [JsonProperty(PropertyName = "start_date")]
        public string StartDate { get; set; }

        /// <summary>
        /// Read work experience from storage
        /// </summary>
        /// <param name="reader">
        /// BinaryReader object to read from.
        /// </param>
        public void Read(BinaryReader reader)
        {
            this.CompanyName = reader.ReadString();
            this.Description = reader.ReadString();
            this.EndDate = reader.ReadString();
            this.Location = reader.ReadGeneric<Location>();
            this.Position = reader.ReadString();
            this.StartDate = reader.ReadString();
        }

        /// <summary>
        /// Write work experience to storage
        /// </summary>
        /// <param name="writer">
        /// BinaryWriter object to write to.
        /// </param>
        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(this.CompanyName);
            writer.WriteSafeString(this.Description);
            writer.WriteSafeString(this.EndDate);
            writer.Write(this.Location);
            writer.WriteSafeString(this.Position);
            writer.WriteSafeString(this.StartDate);
        }
    }
}
