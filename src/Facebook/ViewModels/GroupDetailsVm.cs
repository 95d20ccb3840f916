/*
 * Shows a group's members and a photo count, taken either from a cache entry per group or from one
 * FQL multiquery. Load either rebuilds Members from the CachedGroupInfo stored under the group's
 * key or, on refresh or a cache miss, runs the multiquery. In that case it fills Members on the UI
 * thread, sets PhotoCount from the tag results and stores a new CachedGroupInfo. LoadMoreMembers
 * pages further members in, using the current member count as the offset. NotifyChanges raises the
 * notifications for the counts and labels, so a change to Members or PhotoCount should be followed
 * by it.
 */
using Facebook.Api;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Facebook.ViewModels
{
    public class GroupDetailsVm : LoadableViewModel
    {
        /// <summary>
        /// Queries ask for 101 rows so that a full page shows there are more than 100; the labels
        /// below treat a count of exactly 101 as 100 plus.
        /// </summary>
        private const int Limit = 101;
        
        private string groupDetailsCacheKey;

        public GroupDetailsVm()
        {
        }

        public string GroupId { get; set; }

        public ObservableCollection<User> Members { get; set; }

        public int MembersCount
        {
            get
            {
                if (this.Members == null)
                {
                    return 0;
                }

                return this.Members.Count;
            }
        }

        public bool HasPhotos
        {
            get { return this.PhotoCount > 0;}
        }

        public int PhotoCount { get; private set; }

        public string MemberCountLabel
        {
            get
            {
                // Example: 101 members formats MembersCountPlus with 100, while 100 or 40 members
                // formats MembersCount with that number.
                if (this.MembersCount != Limit)
                {
                    return string.Format(StringLibrary.MembersCount, this.MembersCount);
                }

                return string.Format(StringLibrary.MembersCountPlus, this.MembersCount - 1);
            }
        }

        public string PhotoCountLabel
        {
            get
            {
                // The same rule applies to photos: exactly 101 reads as 100 plus, any other count
                // is shown as is.
                if (this.PhotoCount != Limit)
                {
                    return string.Format(StringLibrary.PhotosCount, this.PhotoCount);
                }

                return string.Format(StringLibrary.PhotosCountPlus, this.PhotoCount - 1);
            }
        }

        public List<AlphaKeyGroup<User>> GroupedMembers
        {
            get
            {
                if (this.Members == null)
                {
                    return null;
                }

                return new UsersByName().GroupedUsersByName(Members);
            }
        }

        public bool IsMembersGrouped
        {
            get
            {
                // Grouping by name is used only for 16 to 99 members; 15 or fewer, and 100 or
                // more, stay a flat list.
                return
                    (this.Members != null
                     && this.Members.Count > 15
                     && this.Members.Count < 100);
            }
        }

        public System.Collections.IEnumerable MembersList
        {
            get
            {
                // Repeats the condition of IsMembersGrouped, so both must be changed together or
                // the view could get a list type that disagrees with the flag.
                return
                    (this.Members != null
                     && this.Members.Count > 15
                     && this.Members.Count < 100
                         ? (System.Collections.IEnumerable)this.GroupedMembers
                         : (System.Collections.IEnumerable)this.Members);
            }
        }

        public override void Load(bool isRefresh)
        {
            if (IsLoading)
            {
                return;
            }

            groupDetailsCacheKey = string.Format("GroupDetails_{0}", this.GroupId);

            CachedGroupInfo cacheData;
            bool cacheRead = Cache.Current.TryGet<CachedGroupInfo>(this.groupDetailsCacheKey, out cacheData);
            
            if(isRefresh || !cacheRead)
            {
                // Members is replaced with an empty collection before the request, so the view
                // clears at once and AddRange later fills this same instance.
                this.Members = new ObservableCollection<User>();
                Status = StringLibrary.MessageLoading;
                IsLoading = true;
                FacebookData.Current.Multiquery(FqlQueries.GetGroupDetails(this.GroupId, Limit), (results, error) =>
                {
                    IsLoading = false;
                    Status = string.Empty;
                    if (error == null)
                    {
                        try
                        {

                            ExecuteOnUIThread(() =>
                            {
                                // The multiquery results come back in query order: the first holds
                                // member users, the second tag rows whose count becomes
                                // PhotoCount.
                                var users = results[0] as List<User>;
                                var tags = results[1] as List<Tag>;

                                if (users != null)
                                {
                                    this.Members.AddRange(users, null);
                                }
                                // These two are raised here because NotifyChanges does not cover
                                // them.
                                RaisePropertyChanged(() => IsMembersGrouped);
                                RaisePropertyChanged(() => MembersList);

                                if (tags != null)
                                {
                                    this.PhotoCount = tags.Count;                                
                                }

                                NotifyChanges();
                                if (users != null)
                                {
                                    // The cache is written only when users came back, storing a
                                    // copy of the list with the photo count; a failed load leaves
                                    // any older entry in place.
                                    cacheData = new CachedGroupInfo(){ Members = users.ToList(), PhotosCount = this.PhotoCount};
                                    Cache.Current.Set(groupDetailsCacheKey,cacheData);
                                }
                            });
                        }
                        catch (System.Exception ex)
                        {
                            Log.Write("Error while loading group memebers: " + ex);
                            this.DataLoadFailed = true;
                        }
                    }
                    else
                    {
                        Log.Write("Error while loading group memebers: " + error);
                        this.DataLoadFailed = true;
                    }
                });
            }
            else
            {
                // Cached members become a new observable collection, so bindings to the old one
                // only see it through NotifyChanges.
                this.Members = cacheData.Members.ToObservableCollection();
                this.PhotoCount = cacheData.PhotosCount;
                NotifyChanges();
            }
        }

        public override void UnwireEventHandlers() {}

        public void LoadMoreMembers()
        {
            // The offset is the current member count and the page size is Limit, so a call made
            // after 101 members have loaded passes 101 as the offset.
            FacebookData.Current.Query<List<User>>(FqlQueries.GetGroupMembers(this.GroupId, Limit, this.Members.Count), (list, exception) =>
            {
                ExecuteOnUIThread(() =>
                {
                    if (exception == null && list != null)
                    {
                        // Each incoming member is checked against all current ids, so rows that
                        // overlap the previous page are not added twice.
                        var newItems = list.Where(p => !this.Members.Select(oldMember => oldMember.UserId).Contains(p.UserId)).ToList();

                        // Choose those from the latest update that don't already exist in the old set
                        this.Members.AddRange(newItems);
                    }
                    else if (exception != null)
                    {
                        Log.Write(exception.ToString());
                    }
                });
            });
        }

        private void NotifyChanges()
        {
            RaisePropertyChanged(() => Members);
            RaisePropertyChanged(() => MembersCount);
            RaisePropertyChanged(() => MemberCountLabel);
            RaisePropertyChanged(() => PhotoCountLabel);
            RaisePropertyChanged(() => HasPhotos);
        }
    }

    /// <summary>
    /// Binary form of a group's cached details; Read must consume fields in the order Write emits
    /// them: the member list first, then the photo count as an Int32.
    /// </summary>
    public class CachedGroupInfo : IBinarySerializable
    {
        public List<User> Members { get; set; }

        public int PhotosCount { get; set; }

        public void Write(System.IO.BinaryWriter writer)
        {
            writer.WriteList(this.Members);

            writer.Write(this.PhotosCount);
        }

        public void Read(System.IO.BinaryReader reader)
        {
            this.Members = reader.ReadList<User>();
            this.PhotosCount = reader.ReadInt32();
        }
    }
}
