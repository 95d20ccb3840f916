using System;
using System.Threading;
using Facebook.Services;

namespace Facebook.Data.Scheduling
{
    /// <summary>
    /// This class manages scheduled requests. When a request is created, if Schedule() is called on it, it is 
    /// added to the ScheduledApi and will be executed by this class on an interval. The param passed to this class 
    /// is an implementation of IFacebookData.
    /// </summary>
    internal class ScheduledApi : IScheduledApi, IDisposable
    {
        private static readonly ScheduledApi Instance = new ScheduledApi();

        private readonly Timer requestTimer;
        private readonly TimeSpan timerFrequency = TimeSpan.FromSeconds(15);
        private readonly ApiRequestScheduler scheduler;
        private bool requestInProgress;

        /// <summary>
        /// Use this default constructor.
        /// </summary>
        private ScheduledApi()
            : this(FacebookData.Current) { }

        private ScheduledApi(IFacebookData dataAccess)
        {
            this.scheduler = new ApiRequestScheduler(dataAccess);
            this.requestTimer = new Timer(this.OnTimerTick, null, TimeSpan.FromSeconds(0), this.timerFrequency);
        }

        internal static ScheduledApi Current
        {
            get { return Instance; }
        }

        public bool ScheduleRequest(ScheduledRequest request)
        {
            if (this.scheduler.ScheduledRequests.Contains(request)) return false;
            this.scheduler.ScheduledRequests.Add(request);
            return true;
        }

        public bool UnscheduleRequest(ScheduledRequest scheduledRequest)
        {
            if (this.scheduler.ScheduledRequests.Contains(scheduledRequest))
            {
                this.scheduler.ScheduledRequests.Remove(scheduledRequest);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stop the timer that's executing scheduled requests.
        /// </summary>
        public void Dispose()
        {
            if (this.requestTimer != null)
            {
                try
                {
                    this.requestTimer.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                }
            }
        }

        private async void OnTimerTick(object state)
        {
            if (this.requestInProgress) return;
            this.requestInProgress = true;

            try
            {
                await this.scheduler.ExecuteScheduledRequests();
            }
            catch (Exception ex)
            {
                Log.Write("Error executing scheduled API requests: {0}", ex.ToString());
            }
            finally
            {
                this.requestInProgress = false;
            }
        }
    }
}
