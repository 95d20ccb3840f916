/*
 * Check-in entry with a place, time, message, optional photo and tagged friends, kept only in
 * binary form through Read and Write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Facebook.Extensions;

namespace Facebook.Models
{
    public class CheckinEntry : IBinarySerializable
    {
        public string CheckinId { get; set; }

        public DateTime CheckinTime { get; set; }

        public string Message { get; set; }

        public Photo Photo { get; set; }

        public string PlaceId { get; set; }

        public List<User> TaggedFriends { get; set; }

        /// <summary>
        /// Declared before Write but follows the same order: PlaceId, CheckinTime, CheckinId,
        /// TaggedFriends, Message, Photo.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            PlaceId = reader.ReadString();
            CheckinTime = reader.ReadDateTime();
            CheckinId = reader.ReadString();
            // Tagged friends are User objects read through the generic list overload, unlike
            // Checkin's list of id strings.
            TaggedFriends = reader.ReadList<User>();
            Message = reader.ReadString();
            Photo = reader.ReadGeneric<Photo>();
        }

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(PlaceId);
            writer.Write(CheckinTime);
            writer.WriteSafeString(CheckinId);
            writer.WriteList(TaggedFriends);
            writer.WriteSafeString(Message);
            writer.Write(Photo);
        }
    }
}
