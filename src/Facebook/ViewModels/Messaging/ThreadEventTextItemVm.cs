using System;
using System.Linq;
using System.Text;
using Facebook.Localization;
using Facebook.Models.Messaging;
using Facebook.Services;
using Facebook.Utils;

namespace Facebook.ViewModels.Messaging
{
    /// <summary>
    /// Represents a body of text in a thread event.
    /// </summary>
    public class ThreadEventTextItemVm
    {
        /// <summary>
        /// Backing field for the thread event id.
        /// </summary>
        private readonly string id;

        /// <summary>
        /// backing field for the event text.
        /// </summary>
        private readonly string text;

        /// <summary>
        /// backing field for the thread event.
        /// </summary>
        private readonly IThreadEvent threadEvent;

        /// <summary>
        /// Backing field for the date.
        /// </summary>
        private DateTime when = DateTime.MinValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadEventTextItemVm"/> class from
        /// the specified unified thread action.
        /// </summary>
        /// <param name="threadAction">The unified thread aciton .</param>
        public ThreadEventTextItemVm(UnifiedThreadAction threadAction)
        {
            this.id = null;
            if (threadAction.ActionType == ActionType.Participant_Added_By_Authenticated_User)
            {
                var participants = new StringBuilder();

                foreach (var person in threadAction.Victims)
                {
                    if (participants.Length > 0)
                    {
                        if (person == threadAction.Victims.Last())
                        {
                            participants.Append(StringLibrary.MessagingUserAddedDelimiter);
                        }
                        else
                        {
                            participants.Append(", ");
                        }
                    }
                    participants.Append(person.Name);
                }

                this.text = string.Format(StringLibrary.MessagingAddedToTheConversation, threadAction.PerformingActor.Name, participants);
            }
            else
            {
                this.text = string.Format(StringLibrary.MessagingLeftTheConversation, threadAction.PerformingActor.Name);
            }

            this.threadEvent = threadAction;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadEventTextItemVm"/> class from
        /// the specified unified message.
        /// </summary>
        /// <param name="message">The unified message aciton .</param>
        public ThreadEventTextItemVm(UnifiedMessage message)
        {
            this.id = message.MessageId;
            this.text = string.IsNullOrEmpty(message.Subject) ? message.Body.Trim() : string.Format("{0}\n\n{1}", message.Subject.Trim(), message.Body.Trim());
            this.threadEvent = message;
        }

        /// <summary>
        /// Gets a value indicating whether the actor is the current user.
        /// </summary>
        public bool ActorIsCurrentUser
        {
            get
            {
                return this.threadEvent.ActorId == AppAndUserSettings.AppSettings.CurrentUserId;
            }
        }

        /// <summary>
        /// Gets the epoch millisecond timestamp.
        /// </summary>
        public UInt64 EpochMillisecondTimestamp
        {
            get
            {
                return this.threadEvent.EpochMillisecondTimestamp;
            }
        }

        /// <summary>
        /// Gets the thread event id.
        /// </summary>
        public string Id
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// Gets the relative time when this thread event occurred.
        /// </summary>
        public string RelativeTimeWhen
        {
            get
            {
                return DateExtensions.RelativeDateTime(this.When);
            }
        }

        /// <summary>
        /// Gets the text associated with this thread event.
        /// </summary>
        public string Text
        {
            get
            {
                return this.text;
            }
        }

        /// <summary>
        /// Gets the date when this thread event occurred.
        /// </summary>
        public DateTime When
        {
            get
            {
                if (this.when == DateTime.MinValue)
                {
                    this.when = Facebook.Helpers.DateHelper.ConvertToDate(Convert.ToString(this.threadEvent.EpochTimestamp));
                }

                return this.when;
            }
        }

        /// <summary>
        /// Compares the thread event text item.
        /// </summary>
        /// <param name="threadEventTextItem">The thread event text item.</param>
        /// <returns>
        /// A value indicating whether this thread event text item should appear after the specified one.
        /// </returns>
        public bool NewerThan(ThreadEventTextItemVm threadEventTextItem)
        {
            if (this.EpochMillisecondTimestamp > threadEventTextItem.EpochMillisecondTimestamp)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Compares the thread event text item.
        /// </summary>
        /// <param name="threadEventTextItem">The thread event text item.</param>
        /// <returns>
        /// A value indicating whether this thread event text item should appear before the specified one.
        /// </returns>
        public bool OlderThan(ThreadEventTextItemVm threadEventTextItem)
        {
            if (this.EpochMillisecondTimestamp < threadEventTextItem.EpochMillisecondTimestamp)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
