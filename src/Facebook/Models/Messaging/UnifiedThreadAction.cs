/*
 * Models a membership change in a message thread, where an actor adds users or leaves, and exposes
 * it as a thread event. The numeric Type decides the kind. Text formats a localized sentence from
 * the actor and the affected users and caches it on first read. The timestamp string is parsed
 * into seconds or milliseconds on each access. Binary Read and Write share one field order and do
 * not store the text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Newtonsoft.Json;

namespace Facebook.Models.Messaging
{
    [JsonObject]
    public class UnifiedThreadAction : IBinarySerializable, IThreadEvent
    {
        [JsonProperty(PropertyName = "actor")]
        public ParticipantUser PerformingActor { get; set; }

        /// <summary>
        /// Returns an enum ActionType based on the integer that was assigned.
        /// 1 = sub
        /// anything else = unsub
        /// </summary>
        public ActionType ActionType
        {
            get
            {
                if (Type == 1)
                {
                    return ActionType.Subscribe;
                }
                return ActionType.Unsubscribe;
            }
        }

        private string actionText;
        /// <summary>
        /// A separate flag marks the cache as filled, so Text is computed only once. Later changes
        /// to Type, Victims or PerformingActor do not alter it.
        /// </summary>
        private bool actionTextInitialized;
        public string Text
        {
            get
            {
                //Avoid having to rebuild this every time this needs to be rendered
                if (!actionTextInitialized)
                {
                    actionText = GetActionText();
                    actionTextInitialized = true;
                }
                return actionText;
            }
        }

        [JsonProperty(PropertyName = "thread_id")]
        public string ThreadId { get; set; }

        //Time that this action occurred
        public DateTime TimeCreated
        {
            get
            {
                // Passes the whole-seconds value as a string, so a null or non-numeric Timestamp
                // makes the parse throw.
                return DateHelper.ConvertToDate(Convert.ToString(this.EpochTimestamp));
            }
        }

        [JsonProperty(PropertyName = "timestamp")]
        public string Timestamp { get; set; }

        [JsonProperty(PropertyName = "type")]
        public int Type { get; set; }

        [JsonProperty(PropertyName = "users")]
        public List<ParticipantUser> Victims { get; set; }

        #region IBinarySerializable Members

        void IBinarySerializable.Read(BinaryReader reader)
        {
            Timestamp = reader.ReadString();
            ThreadId = reader.ReadString();
            Type = reader.ReadInt32();
            PerformingActor = reader.ReadGeneric<ParticipantUser>();
            Victims = reader.ReadList<ParticipantUser>();
        }

        void IBinarySerializable.Write(BinaryWriter writer)
        {
            writer.WriteSafeString(Timestamp);
            writer.WriteSafeString(ThreadId);
            writer.Write(Type);
            writer.Write(PerformingActor);
            writer.WriteList(Victims);
        }
        #endregion

        #region Private Methods
        private string GetActionText()
        {
            string returnValue = string.Empty;
            if (ActionType == ActionType.Subscribe)
            {
                System.Text.StringBuilder victimNames = new System.Text.StringBuilder();

                // Names are joined with ", " except the last, which is preceded by the localized
                // added delimiter. Victims A, B and C give "A, B", then the delimiter, then "C". A
                // single victim is appended with no separator. Victims must not be null here.
                foreach (var victim in Victims)
                {
                    if (victimNames.Length > 0)
                    {
                        victimNames.Append(victim == Victims.Last() ? StringLibrary.MessagingUserAddedDelimiter : ", ");
                    }
                    victimNames.Append(victim.Name);
                }
                returnValue = string.Format(StringLibrary.MessagingAddedToTheConversation, PerformingActor.Name, victimNames);
            }
            else
            {
                // Every Type other than 1 formats the left-the-conversation text, using only the
                // actor's name.
                returnValue = string.Format(StringLibrary.MessagingLeftTheConversation, PerformingActor.Name);
            }
            return returnValue;
        }
        #endregion

        #region IThreadEvent Implementation
        public string ActorId
        {
            get
            {
                // Throws if PerformingActor is null, as GetActionText also does.
                return PerformingActor.Id;
            }
        }

        public ulong EpochMillisecondTimestamp
        {
            get
            {
                return ulong.Parse(Timestamp);
            }
        }

        public ulong EpochTimestamp
        {
            get
            {
                // Integer division truncates: "1300000000999" gives 1300000000 seconds.
                return ulong.Parse(Timestamp) / 1000;
            }
        }
        #endregion
    }
}
