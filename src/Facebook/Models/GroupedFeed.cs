/*
 * Keeps posts in newest-first date buckets. GenerateTimelineGroups builds the buckets once, newest
 * first. AddPosts then walks posts and buckets in step, and AddOrReplace keeps each bucket sorted
 * by CreatedTime. GetGroupForDate and PostBelongsToGroup decide which bucket a post falls in,
 * matching buckets by Key. Read and Write store the buckets as one list. Change notices reach
 * listeners through the dispatcher.
 */
using Facebook.Extensions;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.ComponentModel;

namespace Facebook.Models
{
    public class GroupedFeed : LLSObservableCollection<PostDateRangeGroup>, INotifyPropertyChanged, IBinarySerializable
    {
        PropertyChangedEventHandler __propertyChanged;

        /// <summary>
        /// Creates no buckets, so GroupsExpired returns true until Read or AddPosts with buckets
        /// fills it.
        /// </summary>
        public GroupedFeed()
        {
            
        }

        public GroupedFeed(IEnumerable<Post> data, DateTime startDate, DateTime endDate)
        {
            var groups = GenerateTimelineGroups(startDate, endDate);

            groups.ForEach(this.Add);

            if (data != null && data.Any())
            {
                var posts = data.OrderByDescending(p => p.CreatedTime);

                AddPosts(posts);
            }

            // The first group will have the "latest" posts, so clear its header
            var firstPostList = this.FirstOrDefault(g => g.Any()) ?? this[0];
            // GenerateTimelineGroups always returns at least one month bucket, so this[0] exists
            // when every bucket is empty.
            firstPostList.Key = string.Empty;
        }

        public new event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = __propertyChanged;
                PropertyChangedEventHandler previousHandler;
                // Lock-free add: this combines the handler with the current list and publishes it
                // only if no other thread changed the field in between, otherwise it retries with
                // the newer list.
                do
                {
                    previousHandler = handler;
                    var newHandler = (PropertyChangedEventHandler)Delegate.Combine(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref __propertyChanged, newHandler, previousHandler);
                }
                while (handler != previousHandler);
            }
            remove
            {
                PropertyChangedEventHandler handler = __propertyChanged;
                PropertyChangedEventHandler previousHandler;
                do
                {
                    previousHandler = handler;
                    var newHandler = (PropertyChangedEventHandler)Delegate.Remove(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref __propertyChanged, newHandler, previousHandler);
                }
                while (handler != previousHandler);
            }
        }

        // Posts need to be in descending order
        public void AddPosts(IEnumerable<Post> data, PostDateRangeGroup group)
        {
            foreach (var post in data)
            {
                var expectedGroup = PostBelongsToGroup(post, group);

                if (expectedGroup)
                {
                    AddOrReplace(post, group);
                }

                // Ends up reflecting only the last post: true if it fell inside this bucket, false
                // if the list ran past it.
                group.CanLoadMore = expectedGroup;
            }

            // Counting enumerates the data a second time. When the data is empty, CanLoadMore is
            // left as it was.
            if (data.Count() == 1)
            {
                group.CanLoadMore = false;
            }
        }

        public void AddPosts(IEnumerable<Post> data)
        {
            if (data == null || !data.Any())
            {
                return;
            }

            var posts = data.Where(p => GetGroupForDate(p.CreatedTime) != null).OrderByDescending(p => p.CreatedTime);
            if (!posts.Any())
            {
                return;
            }

            var i = 0;
            PostDateRangeGroup firstGroup = this[i];

            foreach (var post in posts)
            {
                // Posts are newest first and buckets are newest first, so the index only moves
                // forward. Each bucket skipped this way has no more posts in this batch, so its
                // CanLoadMore is cleared.
                while (!PostBelongsToGroup(post, firstGroup))
                {
                    firstGroup.CanLoadMore = false;
                    firstGroup = this[++i];
                }

                AddOrReplace(post, firstGroup);
            }

            // With a single post, the bucket that received it is marked as having nothing more to
            // load.
            if (posts.Count() == 1)
            {
                firstGroup.CanLoadMore = false;
            }

            RaisePropertyChanged("GroupedFeed");
        }

        public IEnumerable<PostDateRangeGroup> GetGroupsAfterDate(DateTime date)
        {
            var group = GetGroupForDate(date);
            if (group == null)
            {
                return new List<PostDateRangeGroup>();
            }

            int nextIndex = this.IndexOf(group);

            var groups = new List<PostDateRangeGroup>();
            // The pre-increment skips the matched bucket itself, so only older buckets are
            // returned.
            for (int i = ++nextIndex; i < this.Count; i++)
            {
                groups.Add(this[i]);
            }

            return groups;
        }

        public void Read(BinaryReader reader)
        {
            // Appends to any buckets already present and does not clear them first.
            var items = reader.ReadList<PostDateRangeGroup>();

            foreach (var item in items)
            {
                Add(item);
            }
        }

        public void RemovePost(string postId)
        {
            PostDateRangeGroup groupWithPost = this.FirstOrDefault(g => g.Any(p => p.PostId == postId));
            if (groupWithPost != null)
            {
                // Only the first post with this id in the first bucket holding it is removed. An
                // unknown id does nothing.
                var postToDelete = groupWithPost.First(p => p.PostId == postId);

                groupWithPost.Remove(postToDelete);
            }
        }

        public void Write(BinaryWriter writer)
        {
            writer.WriteList(Items.ToList());
        }

        public Post GetLatestPost()
        {
            var firstGroup = this.FirstOrDefault(g => g.Count > 0);

            if (firstGroup != null)
            {
                // Buckets and the posts within them are kept newest first, so this is the newest
                // post overall.
                return firstGroup.FirstOrDefault();
            }

            return null;
        }

        public bool GroupsExpired()
        {
            if (!this.Any())
            {
                return true;
            }

            // this[0] is the newest month bucket. For example, when the May bucket ends on June 1,
            // the feed counts as expired from June 1 onward.
            return this[0].EndDate < DateTime.Now;
        }

        private static List<PostDateRangeGroup> GenerateTimelineGroups(DateTime startDate, DateTime endDate)
        {
            var groupList = new List<PostDateRangeGroup>();
            var startMonth = startDate.Month;
            var startYear = startDate.Year;

            int i = 0;
            // startYear never changes, so the loop stops at January. For example, startDate in
            // February yields only February and January, and no rest-of-year bucket.
            while (startMonth > 0 && i < 3)
            {
                var currentDate = startDate.AddMonths(-i);
                // The label comes from startDate stepped back i months. The startMonth > 0 guard
                // keeps it in the same year as the bucket's dates.
                var currentGroup = new PostDateRangeGroup(currentDate.ToString("MMMM yyyy"));
                currentGroup.StartDate = new DateTime(startYear, startMonth, 1);
                currentGroup.EndDate = currentGroup.StartDate.AddMonths(1);

                groupList.Add(currentGroup);
                startMonth--; // Since we always start at the beginning of the month, we can just decrement by 1
                i++;
            }

            // For example, with startDate in May this adds a bucket from January 1 to March 1,
            // ending where the oldest month bucket begins.
            if (startMonth > 0)
            {
                var currentGroup = new PostDateRangeGroup(startYear.ToString());
                currentGroup.StartDate = new DateTime(startYear, 1, 1);
                currentGroup.EndDate = groupList.Last().StartDate;

                groupList.Add(currentGroup);
            }

            startYear--; // we already created a group for 'startYear'

            // Adds one full-year bucket per year down to endDate's year, inclusive.
            for (; startYear >= endDate.Year; startYear--)
            {
                var currentGroup = new PostDateRangeGroup(startYear.ToString());
                currentGroup.StartDate = new DateTime(startYear, 1, 1);
                currentGroup.EndDate = currentGroup.StartDate.AddYears(1);
                groupList.Add(currentGroup);
            }

            return groupList;
        }

        // Posts need to be in descending order
        private void AddOrReplace(Post post, PostDateRangeGroup group)
        {
            if (group != null)
            {
                Post foundPost = group.FirstOrDefault(item => item.PostId == post.PostId);
                if (foundPost != null)
                {
                    // Replaces the post in place, keeping its old position even if CreatedTime
                    // changed.
                    group[group.IndexOf(foundPost)] = post;
                    return;
                }

                // Finds the first older post and inserts at its index, so the new post lands just
                // ahead of it. Posts with equal times stay ahead of the new one.
                Post insertAfterPost = group.FirstOrDefault(item => item.CreatedTime < post.CreatedTime);
                if (insertAfterPost != null)
                {
                    int insertAfterIndex = group.IndexOf(insertAfterPost);
                    group.Insert(insertAfterIndex, post);
                }
                else
                {
                    group.Add(post);
                }
            }
        }

        private PostDateRangeGroup GetGroupForDate(DateTime postDate)
        {
            // Both ends are inclusive and the list is newest first. A time exactly on a boundary,
            // such as April 1 at midnight, therefore matches the newer April bucket rather than
            // March.
            var groupForPost = this.FirstOrDefault(g => g.StartDate <= postDate && g.EndDate >= postDate);

            // A post later than the newest bucket's end still lands in the first bucket. Dates
            // earlier than every bucket, or inside a gap between buckets, give null.
            if (groupForPost == null && this.Any() && postDate >= this[0].StartDate) // Post dates aren't always reliable, put them first
            {
                return this[0];
            }

            return groupForPost;
        }

        private bool PostBelongsToGroup(Post post, PostDateRangeGroup group)
        {
            var g = GetGroupForDate(post.CreatedTime);

            if (g == null)
            {
                return false;
            }

            // Buckets are compared by Key text rather than by reference.
            return string.Equals(g.Key, group.Key, StringComparison.Ordinal);
        }

        private void RaisePropertyChanged(string propertyName)
        {
            // Raises the event later on the UI thread. The handler field is read when the queued
            // call runs, not when it is queued.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (__propertyChanged != null)
                    {
                        __propertyChanged(this, new PropertyChangedEventArgs(propertyName));
                    }
                });
        }
    }
}
