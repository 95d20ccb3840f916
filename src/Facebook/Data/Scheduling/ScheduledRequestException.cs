/*
 * Signals a failed scheduled request as an exception, keeping the server's batch response when one
 * is given so handlers can inspect it.
 */
using Facebook.Api;
using System;

namespace Facebook.Data.Scheduling
{
    public class ScheduledRequestException : Exception
    {
        /// <summary>
        /// Null unless built by the message-and-response constructor; the private setter leaves it
        /// fixed after construction.
        /// </summary>
        public Facebook.Api.GraphApiBatchResponse Response { get; private set; }

        public ScheduledRequestException()
        {

        }

        public ScheduledRequestException(string message) : base(message)
        {

        }

        public ScheduledRequestException(string message, GraphApiBatchResponse response) : base(message)
        {
            this.Response = response;
        }

        public ScheduledRequestException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
