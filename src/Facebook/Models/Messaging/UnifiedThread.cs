/*
 * Models one messaging conversation loaded from JSON or from the binary cache. The read-state and
 * archive properties raise PropertyChanged from their setters, while the other columns are plain
 * properties. Timestamp keeps the raw string; EpochTimestamp parses it and LastUpdate turns it
 * into a date. IsTwoPersonConversation and CanLeave are derived from the recipient and
 * subscription fields, and MessageHelper fills participant names and pictures afterward.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using Facebook.Extensions;
using Facebook.Helpers;
using Newtonsoft.Json;

namespace Facebook.Models.Messaging
{
    /// <summary>
    /// One conversation of the messaging folders, as the unified_thread FQL table returns it.
    /// The read and archive flags change after the user acts on the thread, so their setters
    /// notify bound views.
    /// </summary>
    [JsonObject]
    public class UnifiedThread : IBinarySerializable, INotifyPropertyChanged
    {
        private bool containsUnread;
        private bool isArchived;
        private int unreadCount;

        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty(PropertyName = "thread_id")]
        public string ThreadId { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "can_reply")]
        public bool CanReply { get; set; }

        [JsonProperty(PropertyName = "is_subscribed")]
        public bool IsSubscribed { get; set; }

        [JsonProperty(PropertyName = "unread")]
        public bool ContainsUnread
        {
            get
            {
                return containsUnread;
            }
            // This setter notifies even when the value does not change. JSON and binary loading
            // also go through it, so each load raises the event.
            set
            {
                containsUnread = value;
                OnPropertyChanged("ContainsUnread");
            }
        }

        [JsonProperty(PropertyName = "archived")]
        public bool IsArchived
        {
            get
            {
                return isArchived;
            }
            set
            {
                isArchived = value;
                OnPropertyChanged("IsArchived");
            }
        }

        [JsonProperty(PropertyName = "num_unread")]
        public int UnreadCount
        {
            get
            {
                return unreadCount;
            }
            set
            {
                unreadCount = value;
                OnPropertyChanged("UnreadCount");
            }
        }

        [JsonProperty(PropertyName = "senders")]
        public List<ParticipantUser> Senders { get; set; }

        [JsonProperty(PropertyName = "participants")]
        public List<ParticipantUser> Subscribers { get; set; }

        [JsonProperty(PropertyName = "object_participants")]
        public List<ParticipantObject> ObjectParticipants { get; set; }

        /// <summary>
        /// The other person's id in a one-to-one conversation; empty for a group conversation.
        /// </summary>
        [JsonProperty(PropertyName = "single_recipient")]
        public string SingleRecipientId { get; set; }

        /// <summary>
        /// Time of the last update, in milliseconds since 1970, as the table gives it.
        /// </summary>
        [JsonProperty(PropertyName = "timestamp")]
        public string Timestamp { get; set; }

        /// <summary>
        /// The thread's timestamp in milliseconds, the unit the newer-than event queries take.
        /// </summary>
        public ulong EpochTimestamp
        {
            // ulong.Parse throws when Timestamp is null, empty, negative or not a whole number, so
            // this property and LastUpdate need a loaded thread.
            get
            {
                return ulong.Parse(Timestamp);
            }
        }

        public DateTime LastUpdate
        {
            get
            {
                // Integer division drops the milliseconds before the conversion, so a Timestamp of
                // "1234567" becomes the seconds string "1234". The invariant culture keeps the
                // digits free of culture-specific formatting.
                return DateHelper.ConvertToDate((EpochTimestamp / 1000).ToString(CultureInfo.InvariantCulture));
            }
        }

        public bool IsTwoPersonConversation
        {
            get
            {
                // Any non-empty recipient id marks a one-to-one conversation; null and empty both
                // mean a group.
                return !string.IsNullOrEmpty(SingleRecipientId);
            }
        }

        /// <summary>
        /// Only a group conversation the user is still subscribed to can be left.
        /// </summary>
        public bool CanLeave
        {
            get
            {
                // A two-person conversation can never be left, whatever IsSubscribed says.
                return !IsTwoPersonConversation && IsSubscribed;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a call through null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region IBinarySerializable Members

        /// <summary>
        /// Implemented explicitly, so it is reachable only through IBinarySerializable. Read must
        /// consume the fields in exactly this order and with the same types, or every later field
        /// is misread.
        /// </summary>
        void IBinarySerializable.Write(BinaryWriter writer)
        {
            writer.WriteSafeString(ThreadId);
            writer.WriteSafeString(Title);
            writer.Write(CanReply);
            writer.Write(IsSubscribed);
            writer.Write(ContainsUnread);
            writer.Write(IsArchived);
            writer.Write(UnreadCount);
            writer.WriteList(Senders);
            writer.WriteList(Subscribers);
            writer.WriteList(ObjectParticipants);
            writer.WriteSafeString(SingleRecipientId);
            writer.WriteSafeString(Timestamp);
        }

        /// <summary>
        /// Mirrors Write field for field. Assigning through the notifying setters raises three
        /// PropertyChanged events for each thread read.
        /// </summary>
        void IBinarySerializable.Read(BinaryReader reader)
        {
            ThreadId = reader.ReadString();
            Title = reader.ReadString();
            CanReply = reader.ReadBoolean();
            IsSubscribed = reader.ReadBoolean();
            ContainsUnread = reader.ReadBoolean();
            IsArchived = reader.ReadBoolean();
            UnreadCount = reader.ReadInt32();
            Senders = reader.ReadList<ParticipantUser>();
            Subscribers = reader.ReadList<ParticipantUser>();
            ObjectParticipants = reader.ReadList<ParticipantObject>();
            SingleRecipientId = reader.ReadString();
            Timestamp = reader.ReadString();
        }
        #endregion
    }
}
