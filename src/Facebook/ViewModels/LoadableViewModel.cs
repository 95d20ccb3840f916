/*
 * Base for view models that load data: derived classes implement Load, drive IsLoading while work
 * runs, and call NotifyLoadComplete when done, which invokes the OnLoadComplete callback and then
 * marks IsLoaded. Status and StatusFooter hold text whose visibility properties collapse while
 * loading or when the text is null or empty. Assigning ScheduledDataRequest detaches and
 * unschedules the previous request before subscribing to and scheduling the new one, so this
 * class's handler follows the current request.
 */
using System;
using Facebook.Common;
using Facebook.Data;
using Facebook.Data.Scheduling;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Utils;
using System.Windows;

namespace Facebook.ViewModels
{
    public abstract class LoadableViewModel : ViewModelBase
    {
        private bool isLoading;
        public virtual bool IsLoading
        {
            get
            {
                return isLoading;
            }

            set
            {
                // Only a real change updates the field and raises notification; switching to true
                // also clears DataLoadFailed so a new load does not start with an earlier failure
                // still flagged.
                if (value != isLoading)
                {
                    if (value)
                    {
                        this.DataLoadFailed = false;
                    }

                    this.isLoading = value;
                    this.RaisePropertyChanged(() => this.IsLoading);
                }
            }
        }

        private bool isLoaded;
        public bool IsLoaded
        {
            get
            {
                return isLoaded;
            }

            set
            {
                if (value != isLoaded)
                {
                    this.isLoaded = value;
                    this.RaisePropertyChanged("IsLoaded");
                }
            }
        }

        public Action<bool> OnLoadComplete { get; set; }

        private string status;
        public string Status
        {
            get
            {
                return status;
            }

            set
            {
                if (status != value)
                {
                    this.status = value;
                    this.RaisePropertyChanged("Status");
                    // StatusVisibility is computed from status, so it is raised too, letting
                    // bindings re-read it.
                    this.RaisePropertyChanged("StatusVisibility");
                }
            }
        }

        private string statusFooter;
        public string StatusFooter
        {
            get
            {
                return statusFooter;
            }

            set
            {
                if (statusFooter != value)
                {
                    this.statusFooter = value;
                    this.RaisePropertyChanged("StatusFooter");
                    this.RaisePropertyChanged("StatusFooterVisibility");
                }
            }
        }

        public Visibility StatusFooterVisibility
        {
            get
            {
                // Loading wins over text: footer "More" with isLoading true gives Collapsed, and
                // with isLoading false gives Visible; null or empty text always gives Collapsed.
                return this.isLoading || string.IsNullOrEmpty(this.statusFooter) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility StatusVisibility
        {
            get
            {
                return this.isLoading || string.IsNullOrEmpty(this.status) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private ScheduledRequest scheduledDataRequest;
        protected ScheduledRequest ScheduledDataRequest
        {
            get
            {
                return scheduledDataRequest;
            }

            set
            {
                // Reassigning the same instance skips both blocks, so the handler is not attached
                // twice and the request is not rescheduled.
                if (value != scheduledDataRequest)
                {
                    // Stop the old one if one was previously scheduled
                    if (scheduledDataRequest != null)
                    {
                        // Detach before unscheduling so results from the old request no longer
                        // reach this view model.
                        scheduledDataRequest.ResultsReady -= OnScheduledResultsReady;
                        scheduledDataRequest.Unschedule();
                    }

                    // If the new request isn't null, start it and manage it
                    if (value != null)
                    {
                        value.ResultsReady += OnScheduledResultsReady;
                        value.Schedule();
                    }
                }

                scheduledDataRequest = value;
            }
        }

        /// <summary>
        /// How isRefresh changes loading is up to each derived class.
        /// </summary>
        public abstract void Load(bool isRefresh);

        protected void NotifyLoadComplete(bool success)
        {
            // The callback runs before IsLoaded flips, so a handler still sees the previous
            // IsLoaded value; success is passed through unchanged, while IsLoaded becomes true
            // even when success is false.
            if (this.OnLoadComplete != null)
            {
                this.OnLoadComplete(success);
            }
            this.IsLoaded = true;
        }

        /// <summary>
        /// Derived classes can optionally handle the results of a scheduled request by overriding this method
        /// </summary>
        protected virtual void OnScheduledResultsReady(object sender, ScheduledRequestCompleteEventArgs autoRefreshArgs)
        {
        }
    }

}
