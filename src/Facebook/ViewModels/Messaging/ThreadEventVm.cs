/*
 * Wraps one conversation event, either a thread action or a message, as a bindable item and lets
 * items from the same sender be folded together. The constructor copies sender, time and text from
 * whichever event type it gets and opens the matching panel. The Visibility and layout properties
 * are computed on each read from those values. A caller asks AcceptsThreadEvent first and only
 * then calls MergeInThreadEvent, which moves the other item's text entries into FirstText and
 * SecondThirdEtceteraText in ascending timestamp order. FirstText and LastText together mark the
 * time span that the next acceptance test compares against.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Facebook.Helpers;
using Facebook.Models;
using Facebook.Models.Messaging;
using Facebook.Utils;

namespace Facebook.ViewModels.Messaging
{
    public class ThreadEventVm : ViewModelBase
    {
        /// <summary>
        /// Earliest text entry of this item; MergeInThreadEvent can replace it with an earlier one.
        /// </summary>
        private ThreadEventTextItemVm firstText;
        /// <summary>
        /// Text entries after FirstText in ascending timestamp order; the field is readonly so
        /// bindings keep the same collection, and merging changes its contents in place.
        /// </summary>
        private readonly ObservableCollection<ThreadEventTextItemVm> secondThirdEtceteraText = new ObservableCollection<ThreadEventTextItemVm>();
        /// <summary>
        /// Both panels start collapsed and the constructor opens at most one of them, so an event
        /// of any other type shows neither.
        /// </summary>
        private Visibility actionPanelVisibility = Visibility.Collapsed;
        private Visibility messagePanelVisibility = Visibility.Collapsed;

        public ThreadEventVm(IThreadEvent threadEvent, bool grouped)
        {
            // Thread actions carry a performing actor rather than a sender, and their text goes
            // straight to Message; ActorShortName and MessageId stay unset on this path.
            if (threadEvent is UnifiedThreadAction)
            {
                var action = threadEvent as UnifiedThreadAction;
                FirstText = new ThreadEventTextItemVm(action);
                ActorId = action.PerformingActor.Id;
                ActorName = action.PerformingActor.Name;
                ActorThumbnail = action.PerformingActor.ThumbnailUri;
                // The numeric timestamp is handed to DateHelper.ConvertToDate as text; When then
                // feeds RelativeTimeWhen.
                When = DateHelper.ConvertToDate(Convert.ToString(action.EpochTimestamp));
                Message = action.Text;
                ActionPanelVisibility = Visibility.Visible;
            }
            else if (threadEvent is UnifiedMessage)
            {
                var action = threadEvent as UnifiedMessage;
                FirstText = new ThreadEventTextItemVm(action);
                ActorName = action.Sender.Name;
                ActorShortName = action.Sender.Name;
                ActorThumbnail = action.Sender.ThumbnailUri;
                When = DateHelper.ConvertToDate(Convert.ToString(action.EpochTimestamp));
                ActorId = action.Sender.Id;
                MessageId = action.MessageId;
                // A subject, when present, is placed above the body with an empty line between,
                // both trimmed; for example subject "Hi " and body " there" give Hi, an empty
                // line, then there.
                Message = string.IsNullOrEmpty(action.Subject)
                                   ? action.Body.Trim()
                                   : string.Format("{0}\n\n{1}", action.Subject.Trim(), action.Body.Trim());
                SharedItems = action.SharedItems;
                AttachedImages = action.AttachedImages;
                MessagePanelVisibility = Visibility.Visible;
            }

              // Set after both branches so every event type keeps its source; ActionText and
              // EpochMillisecondTimestamp read it.
              ThreadEvent = threadEvent;
            Grouped = grouped;
        }

        public Visibility ActionPanelVisibility
        {
            get
            {
                return actionPanelVisibility;
            }

            private set
            {
                actionPanelVisibility = value; RaisePropertyChanged(() => ActionPanelVisibility);
            }
        }

        public Visibility MessagePanelVisibility
        {
            get
            {
                return messagePanelVisibility;
            }

            private set
            {
                messagePanelVisibility = value; RaisePropertyChanged(() => MessagePanelVisibility);
            }
        }

        /// <summary>
        /// Grouped is set only in the constructor, so this value and its inverse below never change
        /// and raise no notification.
        /// </summary>
        public Visibility GroupedVisibility
        {
            get
            {
                return Grouped ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility GroupedInverseVisibility
        {
            get
            {
                return Grouped ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility ActorIsCurrentUserVisibility
        {
            get
            {
                return ActorIsCurrentUser ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility ActorIsCurrentUserInverseVisibility
        {
            get
            {
                return ActorIsCurrentUser ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility AttachedImagesVisibility
        {
            get
            {
                return AttachedImages != null ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility MessageVisibility
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Message) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string ActionText
        {
            get
            {
                var action = ThreadEvent as UnifiedThreadAction;
                return action == null ? string.Empty : action.Text;
            }
        }

        public string ActorId { get; set; }

        /// <summary>
        /// Plain string comparison of the signed-in user's id with the actor id; it drives the
        /// right or left alignment and the two current-user visibilities.
        /// </summary>
        public bool ActorIsCurrentUser
        {
            get
            {
                return LoggedInUserId == ActorId;
            }
        }

        public string ActorName { get; set; }

        public string ActorShortName { get; set; }

        public Uri ActorThumbnail { get; set; }

        public ulong EpochMillisecondTimestamp
        {
            get
            {
                return ThreadEvent.EpochMillisecondTimestamp;
            }
        }

        public ThreadEventTextItemVm FirstText
        {
            get
            {
                return firstText;
            }

            set
            {
                // Change notification fires only when a different instance is assigned.
                if (value != firstText)
                {
                    firstText = value;
                    RaisePropertyChanged("FirstText");
                }
            }
        }

        public bool Grouped { get; private set; }

        public HorizontalAlignment HorizontalLayoutByUser
        {
            get
            {
                return ActorIsCurrentUser ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            }

            set
            {
            }
        }

        public event EventHandler HeightChanged;

        /// <summary>
        /// The latest entry: the tail of the collection, or FirstText while the collection is
        /// empty.
        /// </summary>
        public ThreadEventTextItemVm LastText
        {
            get
            {
                return SecondThirdEtceteraText.Count == 0 ? FirstText : SecondThirdEtceteraText.Last();
            }
        }

        public string Message { get; private set; }

        public string MessageId { get; set; }

        public bool RecalculateHeightOnOrientationChange
        {
            get
            {
                return true;
            }
        }

        public string RelativeTimeWhen
        {
            get
            {
                return When.RelativeDateTime();
            }
        }

        public Visibility SecondThirdEtceteraSectionVisibility
        {
            get
            {
                return SecondThirdEtceteraText.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public ObservableCollection<ThreadEventTextItemVm> SecondThirdEtceteraText
        {
            get
            {
                return secondThirdEtceteraText;
            }
        }

        public List<PostAttachment> SharedItems { get; set; }

        public Visibility SharedItemsVisibility
        {
            get
            {
                return (SharedItems != null && SharedItems.Any()) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public List<UnifiedMessageAttachment> AttachedImages { get; set; }

        public IThreadEvent ThreadEvent { get; set; }

        public DateTime When { get; set; }

        public bool AcceptsThreadEvent(ThreadEventVm threadEventModel)
        {
            // Two items can merge only when both are messages from the same actor whose time spans
            // overlap or lie within five minutes of each other.
            if (threadEventModel.ThreadEvent is UnifiedThreadAction || ThreadEvent is UnifiedThreadAction)
            {
                return false;
            }

            if (ActorId == threadEventModel.ActorId)
            {
                // 300 * 1000 milliseconds, which is five minutes.
                ulong NearTimeBoundary = 300 * 1000;
              // Each subtraction runs only after the comparison proves it positive, so the
              // unsigned difference cannot wrap. For example, our LastText at 1,000,000 and the
              // other's FirstText at 1,250,000 give a gap of 250,000, which is accepted; at
              // 1,400,000 the gap is 400,000 and it is refused.
              if (threadEventModel.FirstText.EpochMillisecondTimestamp > LastText.EpochMillisecondTimestamp)
                {
                    if (threadEventModel.FirstText.EpochMillisecondTimestamp - LastText.EpochMillisecondTimestamp <= NearTimeBoundary)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (threadEventModel.LastText.EpochMillisecondTimestamp < FirstText.EpochMillisecondTimestamp)
                {
                    if (FirstText.EpochMillisecondTimestamp - threadEventModel.LastText.EpochMillisecondTimestamp <= NearTimeBoundary)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
				else
				{
					// Neither item lies wholly before the other, so their spans overlap and they
					// are accepted whatever the distance.
					return true;
				}
            }

            return false;
        }

        //This method tells whether the item in questions ( ThreadEventVm) was merged or not 
        public bool MergeInThreadEvent(ThreadEventVm threadEventTobeMerged)
        {
            bool wasMerged = false;
            // The same rule is checked again here, so an item that is not accepted raises
            // ArgumentException instead of being merged.
            if (!AcceptsThreadEvent(threadEventTobeMerged))
            {
                throw new ArgumentException("threadEventTobeMerged cannot be a merged. Call AcceptsThreadEvent before calling MergeInThreadEvent");
            }

            // The incoming item's entries in their own order: its FirstText, then its later ones.
            var NonMergedItems = new List<ThreadEventTextItemVm>();
            NonMergedItems.Add(threadEventTobeMerged.FirstText);
            NonMergedItems.AddRange(threadEventTobeMerged.SecondThirdEtceteraText);

            foreach (var vm in NonMergedItems)
            {
                // An entry with the same Id as our FirstText is skipped; duplicates of later
                // entries are filtered further down.
                if (vm.Id != FirstText.Id)
                {
                    // An entry no later than our first becomes the new first, and the old first
                    // moves to the front of the collection.
                    if (vm.EpochMillisecondTimestamp <= FirstText.EpochMillisecondTimestamp)
                    {
                        SecondThirdEtceteraText.Insert(0, FirstText);
                        FirstText = vm;
                        wasMerged = true;
                        continue;
                    }

                    if (SecondThirdEtceteraText.Count == 0)
                    {
                        SecondThirdEtceteraText.Add(vm);
                        wasMerged = true;
                        continue;
                    }

                    ThreadEventTextItemVm uniqueItemTobeMerged = vm;
                    bool isAlreadyPresent = SecondThirdEtceteraText.Any(text => text.Id == uniqueItemTobeMerged.Id);

                    if (!isAlreadyPresent)
                    {
                        if (vm.EpochMillisecondTimestamp <= SecondThirdEtceteraText.First().EpochMillisecondTimestamp)
                        {
                            SecondThirdEtceteraText.Insert(0, vm);
                            wasMerged = true;
                        }
                        else
                        {
                            int index = SecondThirdEtceteraText.Count;
                            // Walks back from the end past entries that are later, so an equal
                            // timestamp goes after the existing one. For example, timestamps 10,
                            // 20 and 40 with a new 30: index goes from 3 to 2 and stops at 20,
                            // giving 10, 20, 30, 40.
                            while (index > 0 && SecondThirdEtceteraText[index - 1].EpochMillisecondTimestamp > vm.EpochMillisecondTimestamp)
                            {
                                index--;
                            }

                            SecondThirdEtceteraText.Insert(index, vm);
                            wasMerged = true;
                        }
                    }
                }
            }
            // The collection already raised its own change event on each insert; this also
            // announces the property, and the return value tells the caller whether anything moved
            // in.
            if(wasMerged)
            {
                RaisePropertyChanged("SecondThirdEtceteraText");
                return true;
            }

            return false;
        }

        protected virtual void OnHeightChanged(EventArgs e)
        {
            // Copied to a local so the null check and the call use the same delegate even if a
            // handler is removed in between.
            var ticker = HeightChanged;

            if (ticker != null)
            {
                ticker(this, e);
            }
        }

        public override void UnwireEventHandlers()
        {

        }
    }
}
