/*
 * Requests go through a fixed path. QueueRequest gives each one an id, hands it to the scheduler
 * and calls StartWaitingRequests, which pulls requests into free slots and starts Send for each on
 * the thread pool. Send writes any request body, awaits the reply and reads it fully into memory.
 * When a request finishes, Send frees its slot and starts waiting requests before it runs the
 * callback. The only shared state is the activeRequests list, and every read or change of it
 * happens under a lock on that list. Enqueue is called outside that lock and TryDequeue inside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Facebook.Services;

namespace Facebook.WebRequestQueue
{
    /// <summary>
    /// Queues the app's web requests: the scheduler picks the next by priority, at most MaxActiveRequests run at
    /// once, and each one's callback gets a QueueResponse with the (gunzipped) reply, or the WebException when no
    /// reply came. A reply with an error status still carries its body, which the API parsers turn into the
    /// service's own exception.
    /// </summary>
    public class WebRequestService
    {
        private const int MaxActiveRequests = 4;

        private static readonly WebRequestService Instance = new WebRequestService(new DefaultQueueScheduler());

        private readonly IQueueScheduler scheduler;

        private readonly List<ActiveQueueRequest> activeRequests = new List<ActiveQueueRequest>();

        /// <summary>
        /// Only changed through Interlocked.Increment, so concurrent callers get distinct ids and
        /// the first id is 1.
        /// </summary>
        private int lastRequestId;

        public WebRequestService(IQueueScheduler scheduler)
        {
            this.scheduler = scheduler;
        }

        public static WebRequestService Current
        {
            get { return Instance; }
        }

        public int QueueRequest(Uri uri, QueuePriority priority, Action<QueueResponse> callback, bool isSocialIntegration = false)
        {
            // A GET with a null body, so Send skips the request-stream step.
            return this.QueueRequest(uri, priority, "GET", null, null, WebRequestQueue.QueueRequest.DefaultTimeout, callback, isSocialIntegration);
        }

        public int QueueRequest(Uri uri, QueuePriority priority, string method, string contentType, byte[] requestBody, Action<QueueResponse> callback)
        {
            return this.QueueRequest(uri, priority, method, contentType, requestBody, WebRequestQueue.QueueRequest.DefaultTimeout, callback);
        }

        public int QueueRequest(Uri uri, QueuePriority priority, string method, string contentType, byte[] requestBody, int timeout, Action<QueueResponse> callback, bool isSocialIntegration = false)
        {
            var id = Interlocked.Increment(ref this.lastRequestId);
            // The request is enqueued before the start attempt so it can be picked in the same
            // pass; with four requests already running it waits until one of them finishes.
            this.scheduler.Enqueue(new QueueRequest(id, uri, priority, timeout, callback, method, contentType, requestBody, isSocialIntegration));
            this.StartWaitingRequests();
            return id;
        }

        private void StartWaitingRequests()
        {
            lock (this.activeRequests)
            {
                QueueRequest next;
                // The slot count is tested before TryDequeue, so no request is taken off the
                // scheduler when all slots are full.
                while (this.activeRequests.Count < MaxActiveRequests && this.scheduler.TryDequeue(out next))
                {
                    // next is declared outside the loop, so the lambda below captures a
                    // per-iteration copy that a later TryDequeue cannot overwrite.
                    var request = next;
                    var active = new ActiveQueueRequest { QueueRequest = request };
                    this.activeRequests.Add(active);
                    // Sending runs outside the lock; the returned task is not awaited, and Send
                    // handles its own failures.
                    Task.Run(() => this.Send(request, active));
                }
            }
        }

        private async Task Send(QueueRequest request, ActiveQueueRequest active)
        {
            QueueResponse response;
            try
            {
                request.Request.Timeout = request.Timeout;
                if (request.RequestBody != null)
                {
                    // The body is written and its stream disposed before the response is
                    // requested.
                    using (var body = await Task.Factory.FromAsync(request.BeginGetRequestStream, request.EndGetRequestStream, null))
                    {
                        body.Write(request.RequestBody, 0, request.RequestBody.Length);
                    }
                }

                var webResponse = await Task.Factory.FromAsync(request.BeginGetResponse, request.Request.EndGetResponse, null);
                response = new QueueResponse(request.Id, webResponse, ReadBody(webResponse));
            }
            catch (WebException ex)
            {
                // An error status whose reply has a body (ContentLength not 0, which includes -1
                // for an unknown length) is read like a success, so a 400 with a JSON error body
                // reaches the parsers. A timeout or lost connection has no response, so the
                // exception itself is passed on.
                response = ex.Response != null && ex.Response.ContentLength != 0
                               ? new QueueResponse(request.Id, ex.Response, ReadBody(ex.Response))
                               : new QueueResponse(request.Id, ex.Response, ex);
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped so the callback sees a WebException.
                response = new QueueResponse(request.Id, null, new WebException(ex.Message, ex));
            }

            lock (this.activeRequests)
            {
                // The slot is freed before the callback runs, so a slow or throwing callback never
                // blocks queued requests.
                this.activeRequests.Remove(active);
            }
            this.StartWaitingRequests();

            // A cancelled request still holds its slot until its reply arrives; only its callback
            // is skipped.
            if (!request.IsCanceled)
            {
                try
                {
                    request.OnRequestCompleted(response);
                }
                catch (Exception ex)
                {
                    // A throwing callback is logged and swallowed so it cannot fault the
                    // unobserved Send task.
                    Log.Write("Request callback failed: " + ex);
                }
            }
        }

        private static Stream ReadBody(WebResponse response)
        {
            // Disposes the response. The caller gets a MemoryStream rewound to position 0, so the
            // connection is not held while the body is parsed.
            using (response)
            using (var stream = response.GetResponseStream())
            {
                // A missing header becomes an empty string, which falls through to the raw stream;
                // gzip is tested before deflate.
                var encoding = response.Headers[HttpResponseHeader.ContentEncoding] ?? string.Empty;
                var source = encoding.Contains("gzip") ? new GZipStream(stream, CompressionMode.Decompress)
                             : encoding.Contains("deflate") ? new DeflateStream(stream, CompressionMode.Decompress)
                             : stream;
                var buffer = new MemoryStream();
                source.CopyTo(buffer);
                buffer.Position = 0;
                return buffer;
            }
        }
    }
}
