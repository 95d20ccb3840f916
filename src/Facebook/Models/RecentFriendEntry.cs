/*
 * Pairs a user id with the time it was last used and caches the pair as a string and then a date.
 */
using System;
using System.IO;
using Facebook.Extensions;

namespace Facebook.Models
{
    public class RecentFriendEntry : IBinarySerializable
    {
        public DateTime LastUsed { get; set; }

        public string UserId { get; set; }

        public void Read(BinaryReader reader)
        {
            // Read takes the fields in the order Write puts them, id first and then time.
            UserId = reader.ReadString();
            LastUsed = reader.ReadDateTime();
        }

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(UserId);
            writer.Write(LastUsed);
        }
    }
}
