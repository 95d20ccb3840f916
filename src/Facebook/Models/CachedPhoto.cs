/*
 * Bundle of a photo's comments, likes, tags, like count and whether the user likes it; this class
 * does no serialization itself.
 */
using System.Collections.Generic;

namespace Facebook.Models
{
    public class CachedPhoto
    {
        public List<Comment> Comments { get; set; }

        public List<Like> Likes { get; set; }

        public List<Tag> Tags { get; set; }

        public int LikeCount { get; set; }

        public bool UserLikes { get; set; }
    }
}
