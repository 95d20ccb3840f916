/*
 * Models a like summary that is read from JSON and saved through a binary reader and writer.
 * Equals compares two summaries by their sets of liker user ids when both have their like lists
 * loaded, and by count otherwise. Read and Write must keep the same field order for the binary
 * form to round-trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class Likes : IBinarySerializable
    {
        [JsonProperty(PropertyName = "can_like")]
        public bool CanLike { get; set; }

        [JsonProperty(PropertyName = "count")]
        public int Count { get; set; }

        [JsonProperty(PropertyName = "href")]
        public string Href { get; set; }

        /// <summary>
        /// Equals reads LikeList on both sides when this flag is true on both, so the flag must not
        /// be true while LikeList is null.
        /// </summary>
        public bool IsLikeListInitialized { get; set; }

        public List<Like> LikeList { get; set; }
        
        [JsonProperty(PropertyName = "user_likes")]
        public bool UserLikes { get; set; }

        public override bool Equals(object obj)
        {
            var likes = obj as Likes;
            if (likes == null)
            {
                return false;
            }

            // Order and duplicates are ignored: lists with user ids [1,2] and [2,1] are equal,
            // while [1,2] against [1,2,3] is not, because 3 is new. If only one side is
            // initialized, the comparison falls back to Count.
            if(likes.IsLikeListInitialized && IsLikeListInitialized)
            {
                var newLikes = likes.LikeList.Select(newObj => new { newObj, oldLikes = LikeList.Select(oldObj => oldObj.UserId) })
                                                         .Where(a => !a.oldLikes.Contains(a.newObj.UserId))
                                                         .Select(a => a.newObj);
                if(newLikes.Count() > 0 || LikeList.Any(oldObj => !likes.LikeList.Select(newObj => newObj.UserId).Contains(oldObj.UserId)))
                {
                    return false;
                }
            }
            else if (likes.Count != Count)
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// Reads in exactly the order Write emits: Href, Count, UserLikes, CanLike, LikeList, then
        /// the flag.
        /// </summary>
        public void Read(System.IO.BinaryReader reader)
        {
            Href = reader.ReadString();
            Count = reader.ReadInt32();
            UserLikes = reader.ReadBoolean();
            CanLike = reader.ReadBoolean();
            LikeList = reader.ReadList<Like>();
            IsLikeListInitialized = reader.ReadBoolean();
        }

        public void Write(System.IO.BinaryWriter writer)
        {
            writer.WriteSafeString(Href);
            writer.Write(Count);
            writer.Write(UserLikes);
            writer.Write(CanLike);            
            writer.WriteList(LikeList);
            writer.Write(IsLikeListInitialized);
        }
    }
}
