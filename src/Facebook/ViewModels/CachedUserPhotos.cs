/*
 * Stores a user's albums and tagged photos in a binary stream, writing the two lists one after the
 * other and reading them back in the same sequence.
 */
using Facebook.Models;
using System.Collections.Generic;
using System.IO;
using Facebook.Extensions;

namespace Facebook.ViewModels
{
    public class CachedUserPhotos : IBinarySerializable
    {
        public string UserId { get; set; }
        public List<Album> Albums { get; set; }
        public List<UserTaggedPhoto> Photos { get; set; }

        public void Read(System.IO.BinaryReader reader)
        {
            // Albums must be read first because Write emits them first; reading in another order
            // would parse photo data as albums. UserId is not stored in the stream.
            this.Albums = BinarySerializerExtensions.ReadList<Album>(reader);
            this.Photos = BinarySerializerExtensions.ReadList<UserTaggedPhoto>(reader);
        }

        public void Write(System.IO.BinaryWriter writer)
        {
            BinarySerializerExtensions.WriteList<Album>(writer, this.Albums);
            BinarySerializerExtensions.WriteList<UserTaggedPhoto>(writer, this.Photos);
        }
    }
}
