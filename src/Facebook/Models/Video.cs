namespace Facebook.Models
{
    using System.IO;
    using global::Facebook.Extensions;
    using Newtonsoft.Json;

    /// <summary>
    ///  Video post information
    /// </summary>
    [JsonObject]
    public class Video : IBinarySerializable
    {
        /// <summary>
        /// Gets or sets the date and time the video was created    
        /// </summary>
        [JsonProperty(PropertyName = "created_time")]
        public string CreatedTime { get; set; }

        /// <summary>
        /// Gets or sets the video description   
        /// </summary>
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the item information of the person or page from age  
        /// </summary>
        [JsonProperty(PropertyName = "from")]
        public Item From { get; set; }

        /// <summary>
        /// Gets or sets the video length   
        /// </summary>
        [JsonProperty(PropertyName = "length")]
        public long Length { get; set; }

        /// <summary>
        /// Gets or sets the video linked url   
        /// </summary>
        [JsonProperty(PropertyName = "display_url")]
        public string Link { get; set; }

        /// <summary>
        /// Gets or sets the video message       
        /// </summary>
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the id of the video owner  
        /// This is from a custom repsonse with fields and videos and because the from item is not associated with each video
        /// I am manually assigning it into custom object
        /// </summary>
        public string Owner
        {
            get { return this.From != null ? this.From.Id : null; }
            set { this.From = new Item { Id = value }; }
        }

        /// <summary>
        /// Gets or sets a link to the actual video file  
        /// The player may not be able to play this depending on the type of file (mp4 etc)
        /// In this instance we direct it to the webbrowser to playing.
        /// </summary>
        [JsonProperty(PropertyName = "source_url")]
        public string Src { get; set; }

        /// <summary>
        /// Gets or sets the type of the source file - This will be flash or mp4 etc file extensions
        /// </summary>
        [JsonProperty(PropertyName = "source_type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the date and time the video was last updated    
        /// </summary>
        [JsonProperty(PropertyName = "updated_time")]
        public string UpdatedTime { get; set; }

        /// <summary>
        /// Gets or sets the id of the video  This is different from the post id which can be used to properly retrieve the video source.   
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string VideoId { get; set; }

        #region IBinarySerializable

        /// <summary>
        /// Reads data from isolated storage
        /// </summary>
        /// <param name="reader">Object to read data from</param>
        void IBinarySerializable.Read(BinaryReader reader)
        {
            this.CreatedTime = reader.ReadString();
            this.Description = reader.ReadString();
            this.From = reader.ReadGeneric<Item>();
            this.Length = reader.ReadInt64();
            this.Link = reader.ReadString();
            this.Message = reader.ReadString();
            this.Src = reader.ReadString();
            this.Type = reader.ReadString();
            this.UpdatedTime = reader.ReadString();
            this.VideoId = reader.ReadString();
        }

        /// <summary>
        /// Writes data to isolated storage
        /// </summary>
        /// <param name="writer">Object to write data to</param>
        void IBinarySerializable.Write(BinaryWriter writer)
        {
            writer.WriteSafeString(this.CreatedTime);
            writer.WriteSafeString(this.Description);
            writer.Write(this.From);
            writer.Write(this.Length);
            writer.WriteSafeString(this.Link);
            writer.WriteSafeString(this.Message);
            writer.WriteSafeString(this.Src);
            writer.WriteSafeString(this.Type);
            writer.WriteSafeString(this.UpdatedTime);
            writer.WriteSafeString(this.VideoId);
        }

        #endregion
    }
}
