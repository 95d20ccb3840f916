/*
 * Holds groups of posts tied to a date range, and privacy settings, both cached through the binary
 * reader and writer extensions. A PostDateRangeGroup posts property notices to the UI dispatcher
 * and recomputes its Visible and CanLoadMore flags on every change to its contents, including
 * while Read refills it. A PrivacySetting maps Value to a small icon, builds request JSON from
 * four fields, compares by Name, and saves nine strings in a fixed order that Read must mirror.
 */
using Facebook.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace Facebook.Models
{
    public class PostDateRangeGroup : LLSObservableCollection<Post>, INotifyPropertyChanged, IBinarySerializable
    {
        private bool canLoadMore;

        private string key;

        private bool visible;

        /// <summary>
        /// The CanLoadMore, Key and Visible setters raise a notice only when the value really
        /// changes, so assigning the same value twice gives one notice.
        /// </summary>
        public bool CanLoadMore
        {
            get
            {
                return this.canLoadMore;
            }
            set
            {
                if (this.canLoadMore != value)
                {
                    this.canLoadMore = value;
                    this.RaisePropertyChanged("CanLoadMore");
                }
            }
        }

        /// <summary>
        /// StartDate and EndDate are plain auto-properties with no change notice; here they are
        /// only carried through Read and Write.
        /// </summary>
        public DateTime EndDate
        {
            get;
            set;
        }

        public bool HasItems
        {
            get
            {
                return base.Count > 0;
            }
        }

        public string Key
        {
            get
            {
                return this.key;
            }
            set
            {
                if (this.key != value)
                {
                    this.key = value;
                    this.RaisePropertyChanged("Key");
                }
            }
        }

        public DateTime StartDate
        {
            get;
            set;
        }

        public bool Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                if (this.visible != value)
                {
                    this.visible = value;
                    this.RaisePropertyChanged("Visible");
                }
            }
        }

        public PostDateRangeGroup()
        {
            // Because both constructors subscribe here, every Add, including those made by Read,
            // runs OnCollectionChanged.
            base.CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnCollectionChanged);
        }

        public PostDateRangeGroup(string groupName)
            : this()
        {
            // Setting the flags to false raises no notice, since both already default to false;
            // only Key raises one, when groupName is not null.
            this.Key = groupName;
            this.CanLoadMore = false;
            this.Visible = false;
        }

        /// <summary>
        /// Fields come back in exactly the order Write stores them, so a change to one method must
        /// be matched in the other.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            this.Key = reader.ReadString();
            this.StartDate = reader.ReadDateTime();
            this.EndDate = reader.ReadDateTime();
            this.CanLoadMore = reader.ReadBoolean();
            this.Visible = reader.ReadBoolean();
            // Each Add fires OnCollectionChanged, so once at least one post is read both flags
            // become true whatever was stored; the stored flags last only when the list is empty.
            foreach (Post post in reader.ReadList<Post>())
            {
                base.Add(post);
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Both flags follow whether the group holds posts: adding the first post sets them
            // true, and removing the last sets them false.
            this.Visible = this.Any<Post>();
            this.CanLoadMore = this.Any<Post>();
        }

        private void RaisePropertyChanged(string propertyName)
        {
            // BeginInvoke queues the notice on the UI thread and returns at once, so setters may
            // run on any thread and listeners see the event later.
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                // The handler is read inside the queued call, so listeners attached after the
                // setter runs but before the dispatch still get the notice.
                var handler = this.PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            });
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(this.Key);
            writer.Write(this.StartDate);
            writer.Write(this.EndDate);
            writer.Write(this.CanLoadMore);
            writer.Write(this.Visible);
            writer.WriteList<Post>(base.Items.ToList<Post>());
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

namespace Facebook.Models
{
    /// <summary>
    /// Category, Icon and IsDefault carry no JsonProperty, so Json.NET uses their member names for
    /// them.
    /// </summary>
    public class PrivacySetting : IBinarySerializable
    {
        [JsonProperty(PropertyName = "allow")]
        public string Allow
        {
            get;
            set;
        }

        public string Category
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "deny")]
        public string Deny
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "description")]
        public string Description
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "friends")]
        public string Friends
        {
            get;
            set;
        }

        public string Icon
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "networks")]
        public string Networks
        {
            get;
            set;
        }

        /// <summary>
        /// IsDefault is not part of the binary cache, and Read leaves it untouched.
        /// </summary>
        public bool IsDefault
        {
            get;
            set;
        }

        public Uri SmallIcon
        {
            get
            {
                // A null or unlisted Value, e.g. lower-case "self", gives an empty relative Uri
                // rather than null, since the switch is case-sensitive.
                string str = this.Value;
                if (str == null)
                {
                    return new Uri(string.Empty, UriKind.Relative);
                }
                switch (str)
                {
                    case "EVERYONE":
                        {
                            return new Uri("/Facebook;component/Assets/Icons/Privacy/PrivacyEveryoneSmall.png", UriKind.Relative);
                        }
                    case "ALL_FRIENDS":
                    case "FRIENDS_OF_FRIENDS":
                    case "FRIENDS":
                        {
                            return new Uri("/Facebook;component/Assets/Icons/Privacy/PrivacyFriendsSmall.png", UriKind.Relative);
                        }
                    case "NETWORKS_FRIENDS":
                    case "CUSTOM":
                        {
                            return new Uri("/Facebook;component/Assets/Icons/Privacy/PrivacySettingsSmall.png", UriKind.Relative);
                        }
                    case "SELF":
                        {
                            return new Uri("/Facebook;component/Assets/Icons/Privacy/PrivacyOnlyMeSmall.png", UriKind.Relative);
                        }
                }
                return new Uri(string.Empty, UriKind.Relative);
            }
        }

        [JsonProperty(PropertyName="value")]
        public string Value
        {
            get;
            set;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as PrivacySetting);
        }

        public bool Equals(PrivacySetting privacySetting)
        {
            if (privacySetting == null)
            {
                return false;
            }
            // Equality is by Name alone, ignoring case under the current culture, so "Friends"
            // equals "FRIENDS" even if their Values differ.
            return string.Compare(this.Name, privacySetting.Name, StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        public override int GetHashCode()
        {
            return this.Name == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.Name);
        }

        public string GetJsonString()
        {
            // Only the non-empty fields among value, friends, allow and deny are sent; e.g. Value
            // "SELF" with the rest empty yields {"value":"SELF"}.
            Dictionary<string, object> strs = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(this.Value))
            {
                strs.Add("value", this.Value);
            }
            if (!string.IsNullOrEmpty(this.Friends))
            {
                strs.Add("friends", this.Friends);
            }
            if (!string.IsNullOrEmpty(this.Allow))
            {
                strs.Add("allow", this.Allow);
            }
            if (!string.IsNullOrEmpty(this.Deny))
            {
                strs.Add("deny", this.Deny);
            }
            return JsonConvert.SerializeObject(strs);
        }

        /// <summary>
        /// These are explicit interface members, reachable only through an IBinarySerializable
        /// reference; the nine strings are read in the same order Write stores them.
        /// </summary>
        void Facebook.Extensions.IBinarySerializable.Read(BinaryReader reader)
        {
            this.Name = reader.ReadString();
            this.Value = reader.ReadString();
            this.Description = reader.ReadString();
            this.Allow = reader.ReadString();
            this.Deny = reader.ReadString();
            this.Networks = reader.ReadString();
            this.Friends = reader.ReadString();
            this.Category = reader.ReadString();
            this.Icon = reader.ReadString();
        }

        /// <summary>
        /// WriteSafeString is used for every field, one for one with the ReadString calls in Read.
        /// </summary>
        void Facebook.Extensions.IBinarySerializable.Write(BinaryWriter writer)
        {
            writer.WriteSafeString(this.Name);
            writer.WriteSafeString(this.Value);
            writer.WriteSafeString(this.Description);
            writer.WriteSafeString(this.Allow);
            writer.WriteSafeString(this.Deny);
            writer.WriteSafeString(this.Networks);
            writer.WriteSafeString(this.Friends);
            writer.WriteSafeString(this.Category);
            writer.WriteSafeString(this.Icon);
        }

        public override string ToString()
        {
            // Showing the object as text gives Description, not Name.
            return this.Description;
        }
    }
}
