/*
 * Wraps a WebRequest with the id, priority, timeout, completion callback and body that the queue
 * needs, and tracks whether it has been canceled or started. The constructors all funnel into the
 * nine-argument one, which sets the method and content type on the WebRequest. Cancel and the
 * Begin methods share the IsActive and IsCanceled flags, so a cancel on a started request aborts
 * it, and a WebException that follows that abort comes back from BeginGetResponse as null instead
 * of being thrown.
 */
using System;
using System.IO;
using System.Net;
using System.Diagnostics.CodeAnalysis;
using Facebook.Services;

namespace Facebook.WebRequestQueue
{
    public class QueueRequest
    {
        /// <summary>
        /// Used by every constructor that takes no timeout, including the copy made when the
        /// scheduler changes a priority.
        /// </summary>
        public static readonly int DefaultTimeout = 30000;

        public QueueRequest(int id, WebRequest request, QueuePriority priority, Action<QueueResponse> callback, string method, string contentType, byte[] requestBody)
            : this(id, request, priority, DefaultTimeout, callback, method, contentType, requestBody, false)
        {
            // nop
        }
         public QueueRequest(int id, Uri uri, QueuePriority priority, Action<QueueResponse> callback, string method, string contentType, byte[] requestBody)
            : this(id, WebRequest.Create(uri), priority, DefaultTimeout, callback, method, contentType, requestBody, false)
        {
            // nop
        }
        public QueueRequest(int id, Uri uri, QueuePriority priority, int timeout, Action<QueueResponse> callback, string method, string contentType, byte[] requestBody)
            : this(id, WebRequest.Create(uri), priority, timeout, callback, method, contentType, requestBody, false)
        {
            // nop
        }
        public QueueRequest(int id, Uri uri, QueuePriority priority, int timeout, Action<QueueResponse> callback, string method, string contentType, byte[] requestBody, bool isSocialIntegration)
            : this(id, WebRequest.Create(uri), priority, timeout, callback, method, contentType, requestBody, isSocialIntegration)
        {
            // nop
        }
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public QueueRequest(int id, WebRequest request, QueuePriority priority, int timeout, Action<QueueResponse> callback, string method, string contentType, byte[] requestBody, bool isSocialIntegration)
        {
            this.IsCanceled = false;
            this.IsActive = false;

            this.Id = id;
            this.Request = request;
            this.Priority = priority;
            this.Timeout = timeout;
            this.OnRequestCompleted = callback;
            // request must not be null, because this line dereferences it.
            this.Request.Method = method;
            this.Request.ContentType = contentType;
            // The body is only stored; nothing in this class writes it to the request stream.
            this.RequestBody = requestBody;

            //This can cause issues with social integration.
            if (!isSocialIntegration)
            {
                // Requests that are not HTTP get no Accept-Encoding header.
                HttpWebRequest httpRequest = Request as HttpWebRequest;
                if (httpRequest != null)
                {
                    httpRequest.Headers["Accept-Encoding"] = "gzip, deflate";
                }
            }
        }

        #region Public Members

        public QueuePriority Priority { get; private set; }
        public int Id { get; private set; }
        public WebRequest Request { get; private set; }
        public Action<QueueResponse> OnRequestCompleted { get; private set; }
        public int Timeout { get; private set; }
        public bool IsCanceled { get; private set; }
        /// <summary>
        /// Once a Begin method sets this, no member of the class clears it.
        /// </summary>
        public bool IsActive { get; private set; }
        public byte[] RequestBody { get; private set; }
        #endregion

        #region Internal Helpers

        internal void Cancel()
        {
            // Calling Cancel more than once has no further effect.
            if (!this.IsCanceled)
            {
                this.IsCanceled = true;
                // if the request is underway, we'll abort it
                if (this.IsActive && this.Request != null)
                {
                    // A request not yet started is only flagged, and the scheduler drops it when
                    // dequeuing.
                    this.Request.Abort();
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods"), SuppressMessage("Microsoft.Security", "CA2102:CatchNonClsCompliantExceptionsInGeneralHandlers"), SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Facebook.UnobservedTaskExceptionHandling uses the passed in variable.")]
        internal IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
        {
            try
            {
                // Set before the call so a Cancel running at the same time sees the request as
                // active and aborts it.
                this.IsActive = true;
                IAsyncResult result = Request.BeginGetResponse(callback, state);
                return result;
            }
            catch (WebException)
            {
                // if this throws, see if we canceled the request
                if (this.IsCanceled)
                {
                    // A WebException after cancellation is taken as the result of the abort, so
                    // callers must read a null result as canceled.
                    return null;
                }
                throw;
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Facebook.UnobservedTaskExceptionHandling uses the passed in variable.")]
        internal IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state)
        {
            // Unlike BeginGetResponse, any exception here reaches the caller.
            this.IsActive = true;
            IAsyncResult result = Request.BeginGetRequestStream(callback, state);
            return result;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        internal Stream EndGetRequestStream(IAsyncResult result)
        {
            try
            {
                return Request.EndGetRequestStream(result);
            }
            catch (Exception ex)
            {
                // Any failure is logged and turned into a null stream, so callers must check for
                // null before writing the body.
                Log.Write("Problem with ending request stream " + ex.ToString());
            }
            return null;
        }

        #endregion
    }
}
