using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Models;

namespace Facebook.Data.Helpers
{
    /// <summary>
    /// A static class containing useful methods for FQL queries.
    /// </summary>
    public static class FeedHelper
    {
        /// <summary>
        /// Joins the query results from the provided FQL queries.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <param name="feedType">Type of the feed.</param>
        /// <param name="userId">The user id.</param>
        /// <param name="showAttachmentAndThumbnail">if set to true, show attachment and thumbnail.</param>
        /// <param name="isSocialAgent">if set to <c>true</c> is social agent.</param>
        /// <returns>A complete list of posts returned from an RPC query.</returns>
        public static List<Post> JoinQueryResults(this List<object> results, FeedType feedType, string userId,
            bool showAttachmentAndThumbnail, bool isSocialAgent)
        {
            var posts = (List<Post>)results[0];
            var actors = (List<User>)results[1];
            var targetUsers = (List<User>)results[2];
            var taggedUsersResult = (List<User>)results[3];
            var taggedPlacesResult = (List<Place>)results[4];
            var photoImages = (List<PhotoSource>)results[5];

            var posts2 = (from m in posts
                          join u in actors on m.ActorId equals u.UserId into joinedUsers
                          join t in targetUsers on m.TargetId equals t.UserId into joinedTargetUsers
                          from joinedUser in joinedUsers.DefaultIfEmpty()
                          from joinedTargetUser in joinedTargetUsers.DefaultIfEmpty()
                          select PostHelper.FillOutPost(m, joinedUser, joinedTargetUser, taggedUsersResult,
                              taggedPlacesResult, photoImages, feedType, userId, showAttachmentAndThumbnail, false, isSocialAgent)
                        ).Where(x => !string.IsNullOrEmpty(x.FromId) && x.Attachment.ObjectType != "question" && x.IsValid).ToList();
            return posts2;
        }
    }
}
