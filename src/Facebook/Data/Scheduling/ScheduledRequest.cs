using System;
using Facebook.Services;

namespace Facebook.Data.Scheduling
{
    /// <summary>
    /// Represents a request for information from Facebook that needs to be requested on an interval. 
    /// Each request to Facebook will be packed into a BatchRequest and will take advantage of atomicity 
    /// offered by the Batch API.
    /// </summary>
    public class ScheduledRequest
    {
        private readonly ScheduledRequestFrequency frequency;
        private readonly IScheduledApi scheduledApi;

        /// <summary>
        /// Constructs this class. Typically subclasses constructed this.
        /// </summary>
        internal ScheduledRequest(BatchRequest request, ScheduledRequestFrequency frequency)
            : this(frequency)
        {
            this.Request = request;
        }

        internal ScheduledRequest(ScheduledRequestFrequency frequency, IScheduledApi api)
        {
            this.scheduledApi = api;
            this.frequency = frequency;
            SetNextExecutionTime();
        }

        protected ScheduledRequest(ScheduledRequestFrequency frequency)
            : this(frequency, ScheduledApi.Current) { }

        /// <summary>
        /// An event that can be registered for to get the results of the query. 
        /// The data in the response will be properly serialized 
        /// </summary>
        public event EventHandler<ScheduledRequestCompleteEventArgs> ResultsReady;

        public ScheduledRequestFrequency Frequency
        {
            get { return this.frequency; }
        }

        public DateTime NextExecutionTime { get; internal set; }

        /// <summary>
        /// A reference to the BatchRequest object for the request.
        /// </summary>
        public BatchRequest Request { get; protected set; }

        /// <summary>
        /// Raw JSON data or .NET object result of the request, depending on the subclass.
        /// </summary>
        public object LastResponseData { get; private set; }

        /// <summary>
        /// Request Error object received, if any.
        /// </summary>
        public Exception LastResponseError { get; private set; }

        /// <summary>
        /// Schedules a ScheduledRequest object. Scheduled to maintain a cache of Facebook data. 
        /// Be sure to call Unschedule when the class goes out of scope.
        /// </summary>
        public bool Schedule()
        {
            return scheduledApi.ScheduleRequest(this);
        }

        /// <summary>
        /// Unschedule a ScheduledRequest object. Only necessary if Schedule was called on this object.
        /// </summary>
        public bool Unschedule()
        {
            return scheduledApi.UnscheduleRequest(this);
        }

        internal virtual void SetResults(object data, Exception error)
        {
            LastResponseData = data;
            LastResponseError = error;
            SetNextExecutionTime();
            if (ResultsReady != null)
            {
                ResultsReady(this, new ScheduledRequestCompleteEventArgs(data, error));
            }
        }

        private void SetNextExecutionTime()
        {
            this.NextExecutionTime = DateTime.UtcNow.AddSeconds((int)Frequency);
        }
    }
}
