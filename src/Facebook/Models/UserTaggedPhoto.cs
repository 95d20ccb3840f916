/*
 * Extends Photo with the position of a tag. The position comes from the "xcoord" and "ycoord" JSON
 * fields as percentages of the image size, and is turned into pixels using the FQL source width
 * and height. The binary form stores the inherited photo fields followed by the two coordinates,
 * in one fixed sequence. Read must consume the fields in exactly the order that Write emits them,
 * so any change to one method must be copied to the other.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    public class UserTaggedPhoto : Photo, IBinarySerializable
    {
        /// <summary>
        /// X coordinate of tag
        /// </summary>
        [JsonProperty(PropertyName = "xcoord")]
        public double XCoOrd { get; set; }

        /// <summary>
        /// X coordinate in actual pixels
        /// </summary>
        public double XCoOrdPixel
        {
            // Percent to pixels: XCoOrd 25 with FqlSrcWidth 800 gives 0.25 * 800 = 200; a width of
            // 0 gives 0.
            get { return (this.XCoOrd / 100) * this.FqlSrcWidth; }
        }

        /// <summary>
        /// Y coordinate of tag
        /// </summary>
        [JsonProperty(PropertyName = "ycoord")]
        public double YCoOrd { get; set; }

        /// <summary>
        /// Y coordinate in actual pixels
        /// </summary>
        public double YCoOrdPixel
        {
            // Same scaling on the vertical axis: YCoOrd 50 with FqlSrcHeight 600 gives 300.
            get { return (this.YCoOrd / 100) * this.FqlSrcHeight; }
        }

        /// <summary>
        /// This is an explicit interface implementation, so it can only be called through an
        /// IBinarySerializable reference. Each read matches the write at the same position in
        /// Write, so reordering one side misreads every field after it.
        /// </summary>
        void IBinarySerializable.Read(BinaryReader reader)
        {
            this.CreatedTime = reader.ReadString();
            // From is read with the generic reader that pairs with Write<Item> in Write.
            this.From = reader.ReadGeneric<Item>();
            this.FqlAid = reader.ReadString();
            this.FqlAlbumName = reader.ReadString();
            this.FqlPid = reader.ReadString();
            // The source height comes before the source width, as in Write; both feed the pixel
            // properties.
            this.FqlSrcHeight = reader.ReadInt32();
            this.FqlSrcWidth = reader.ReadInt32();
            this.Height = reader.ReadInt32();
            this.Icon = reader.ReadString();
            this.Index = reader.ReadInt64();
            this.Link = reader.ReadString();
            this.ModifiedTime = reader.ReadString();
            this.Name = reader.ReadString();
            this.PhotoId = reader.ReadString();
            this.FqlSrcSmall = reader.ReadString();
            this.Source = reader.ReadString();
            this.Width = reader.ReadInt32();
            this.FqlSrcBig = reader.ReadString();
            // The tag coordinates come last, after all the inherited photo fields.
            this.XCoOrd = reader.ReadDouble();
            this.YCoOrd = reader.ReadDouble();
        }

        void IBinarySerializable.Write(BinaryWriter writer)
        {
            // Strings are written with WriteSafeString and read back with ReadString.
            writer.WriteSafeString(this.CreatedTime);
            writer.Write<Item>(this.From);
            writer.WriteSafeString(this.FqlAid);
            writer.WriteSafeString(this.FqlAlbumName);
            writer.WriteSafeString(this.FqlPid);
            writer.Write(this.FqlSrcHeight);
            writer.Write(this.FqlSrcWidth);
            writer.Write(this.Height);
            writer.WriteSafeString(this.Icon);
            // Index is written as a 64-bit value, matching ReadInt64.
            writer.Write(this.Index);
            writer.WriteSafeString(this.Link);
            writer.WriteSafeString(this.ModifiedTime);
            writer.WriteSafeString(this.Name);
            writer.WriteSafeString(this.PhotoId);
            writer.WriteSafeString(this.FqlSrcSmall);
            writer.WriteSafeString(this.Source);
            writer.Write(this.Width);
            writer.WriteSafeString(this.FqlSrcBig);
            writer.Write(this.XCoOrd);
            writer.Write(this.YCoOrd);
        }
    }
}
