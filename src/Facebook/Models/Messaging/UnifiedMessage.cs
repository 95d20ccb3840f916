/*
 * Models one message in a thread, received as JSON and cached in binary form, and exposes it as a
 * thread event. The sender is either a user or an object, and Sender returns whichever is present.
 * The attachment and share maps are flattened into cached lists on first access. The binary form
 * stores those lists rather than the maps, so a message read back has its lists filled while
 * ShareMap and AttachmentMap stay unset. Timestamps arrive as millisecond strings and are parsed
 * on every access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Facebook.Extensions;
using Facebook.Helpers;
using Newtonsoft.Json;

namespace Facebook.Models.Messaging
{
    [JsonObject]
    public class UnifiedMessage : IBinarySerializable, IThreadEvent
    {
        [JsonProperty(PropertyName = "message_id")]
        public string MessageId { get; set; }

        [JsonProperty(PropertyName = "thread_id")]
        public string ThreadId { get; set; }

        [JsonProperty(PropertyName = "subject")]
        public string Subject { get; set; }

        [JsonProperty(PropertyName = "body")]
        public string Body { get; set; }

        [JsonProperty(PropertyName = "unread")]
        public bool Unread { get; set; }

        [JsonProperty(PropertyName = "sender")] // If the sender was a user, this will be populated
        public ParticipantUser UserSender { get; set; }

        [JsonProperty(PropertyName = "object_sender")] // If the sender was a normalized object (Page, group, event...), this will be populated
        public ParticipantObject ObjectSender { get; set; }

        [JsonProperty(PropertyName = "shares")]
        public List<string> Shares { get; set; }

        [JsonProperty(PropertyName = "share_map")]
        public Dictionary<string, PostAttachment> ShareMap { get; set; }

        [JsonProperty(PropertyName = "attachments")]
        public List<string> Attachments { get; set; }

        [JsonProperty(PropertyName = "attachment_map")]
        public Dictionary<string, UnifiedMessageAttachment> AttachmentMap { get; set; }

        //A shortcut field that can be used instead of AttachmentMap
        private List<UnifiedMessageAttachment> attachedImages;

        //A shortcut field that can be used rather than the ShareMap
        private List<PostAttachment> sharedItems;

        #region Unserialized 

        public List<UnifiedMessageAttachment> AttachedImages
        {
            get
            {
                // Built once from the map values whose IsImage is true. Later changes to
                // AttachmentMap are not picked up, and a missing or empty map gives an empty list
                // rather than null.
                if (attachedImages == null)
                {
                    attachedImages = new List<UnifiedMessageAttachment>();
                    if (AttachmentMap != null && AttachmentMap.Count > 0)
                    {
                        foreach (var key in AttachmentMap.Keys)
                        {
                            if (AttachmentMap[key].IsImage)
                            {
                                attachedImages.Add(AttachmentMap[key]);
                            }
                        }
                    }
                }
                return attachedImages;
            }
        }

        public List<PostAttachment> SharedItems
        {
            get
            {
                // Copies every ShareMap value, in key enumeration order, on first access and
                // caches the result. The list never reflects later changes to ShareMap.
                if (sharedItems == null)
                {
                    sharedItems = new List<PostAttachment>();

                    if (ShareMap != null && ShareMap.Count > 0)
                    {
                        foreach (string key in ShareMap.Keys)
                        {
                           sharedItems.Add(ShareMap[key]);
                        }
                    }
                 }
                return sharedItems;
            }
        }

        /// <summary>
        /// returns the sender as a protocol type
        /// </summary>
        public IParticipant Sender
        {
            get
            {
                // A user sender takes precedence. If both senders are null, Sender is null and
                // ActorId throws when it dereferences it.
                if (UserSender != null)
                {
                    return UserSender;
                }
                return ObjectSender;
            }
        }
 
        [JsonProperty(PropertyName = "timestamp")]
        public string Timestamp { get; set; }
        
        #endregion

        #region IThreadEvent Implementation

        /// <summary>
        /// Name and AuthorThumbnailUri are not written to the binary form.
        /// </summary>
        public string Name { get; set; }

        public Uri AuthorThumbnailUri { get; set; }

        /// <summary>
        /// Passes the seconds value rendered as a decimal string, so this shares EpochTimestamp's
        /// parsing failures.
        /// </summary>
        public DateTime TimeCreated
        {
            get
            {
                return DateHelper.ConvertToDate(EpochTimestamp.ToString());
            }
        }

        /// <summary>
        /// Truncates milliseconds to whole seconds: "1300000000123" gives 1300000000. A null or
        /// non-numeric Timestamp makes ulong.Parse throw.
        /// </summary>
        public ulong EpochTimestamp
        {
            get 
            { 
                return ulong.Parse(Timestamp) / 1000;
            }
        }

        public string ActorId
        {
            get
            {
                return Sender.Id;
            }
        }

        public ulong EpochMillisecondTimestamp
        {
            get
            {
                return ulong.Parse(Timestamp);
            }
        }
        #endregion

        #region IBinarySerializable Members

        void IBinarySerializable.Write(BinaryWriter writer)
        {
            writer.WriteSafeString(MessageId);
            writer.WriteSafeString(ThreadId);
            writer.WriteSafeString(Subject);
            writer.WriteSafeString(Body);
            writer.Write(Unread);
            writer.Write(UserSender);
            writer.Write(ObjectSender);
            writer.WriteSafeString(Timestamp);
            writer.WriteList(Shares);
            // Writing the derived lists forces them to be built from the maps if they are not
            // already cached. Read must restore them in this same order.
            writer.WriteList(SharedItems);
            writer.WriteList(Attachments);
            writer.WriteList(AttachedImages);
        }

        void IBinarySerializable.Read(BinaryReader reader)
        {
            MessageId = reader.ReadString();
            ThreadId = reader.ReadString();
            Subject = reader.ReadString();
            Body = reader.ReadString();
            Unread = reader.ReadBoolean();
            UserSender = reader.ReadGeneric<ParticipantUser>();
            ObjectSender = reader.ReadGeneric<ParticipantObject>();
            Timestamp = reader.ReadString();
            Shares = reader.ReadList();
            // Restores the cached lists directly, so the getters return them instead of rebuilding
            // from the maps, which are not stored.
            sharedItems = reader.ReadList<PostAttachment>();
            Attachments = reader.ReadList();
            attachedImages = reader.ReadList<UnifiedMessageAttachment>();
        }
        #endregion
    }
}
