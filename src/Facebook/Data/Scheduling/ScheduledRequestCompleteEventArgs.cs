using System;

namespace Facebook.Data.Scheduling
{
    public class ScheduledRequestCompleteEventArgs : EventArgs
    {
        public ScheduledRequestCompleteEventArgs(object data, Exception error)
        {
            this.Data = data;
            this.Error = error;
        }

        /// <summary>
        /// Raw JSON data or .NET object result of the request, depending on the subclass.
        /// </summary>
        public object Data { get; private set; }

        /// <summary>
        /// Request Error object received, if any.
        /// </summary>
        public Exception Error { get; private set; }
    }
}
