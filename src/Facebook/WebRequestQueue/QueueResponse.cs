/*
 * Carries the outcome of a queued request back to its callback, keyed by the request's id; each
 * constructor fills a different subset and leaves the rest null.
 */
using System.IO;
using System.Net;
using System.Diagnostics.CodeAnalysis;

namespace Facebook.WebRequestQueue
{
    public class QueueResponse
    {
        public QueueResponse(int requestId, WebResponse response, Stream stream)
        {
            this.RequestId = requestId;
            this.Response = response;
            this.ResponseStream = stream;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public QueueResponse(int requestId, WebResponse response, WebException error)
        {
            this.RequestId = requestId;
            this.Response = response;
            this.Error = error;
        }

        /// <summary>
        /// Only RequestId is set; Response, ResponseStream and Error all stay null.
        /// </summary>
        public QueueResponse(int requestId)
        {
            this.RequestId = requestId;
        }

        public int RequestId { get; private set; }
        public WebResponse Response { get; private set; }
        public Stream ResponseStream { get; private set; }
        public WebException Error { get; private set; }
    }
}
