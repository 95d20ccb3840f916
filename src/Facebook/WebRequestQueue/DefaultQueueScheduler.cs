/*
 * Holds pending web requests in three first-in, first-out queues, one per priority, and hands them
 * out highest priority first. Every public member except the same-priority shortcut in
 * TryChangePriority works under one lock on syncRoot, so enqueue, dequeue, cancel and priority
 * changes don't interleave. Canceling only flags a request, and flagged entries stay queued until
 * a dequeue or a head purge removes them. A priority change cancels the queued entry and enqueues
 * a fresh copy at the new priority.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace Facebook.WebRequestQueue
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class DefaultQueueScheduler : IQueueScheduler
    {
        /// <summary>
        /// Fixes both the scan order for TryDequeue and the set of valid priorities, because the
        /// constructor creates one queue per entry here.
        /// </summary>
        private static readonly QueuePriority[] QueuePriorities = {QueuePriority.High, QueuePriority.Normal, QueuePriority.Low};

        [SuppressMessage("Microsoft.Performance", "CA1805")]
        private Dictionary<QueuePriority, Queue<QueueRequest>> queues = new Dictionary<QueuePriority, Queue<QueueRequest>>();

        [SuppressMessage("Microsoft.Design", "CA1823", Justification = "Using SyncRoot for locks requires too much of our developers.")]
        private object syncRoot = new object();

        public DefaultQueueScheduler()
        {
            // initialize queues with all queue priorities
            foreach (QueuePriority priority in QueuePriorities)
            {
                this.queues.Add(priority, new Queue<QueueRequest>());
            }
        }

        public bool IsEmpty
        {
            get
            {
                lock (this.syncRoot)
                {
                    // purge canceled requests
                    this.PurgeCanceledItemsFromQueueHeads();

                    // After the purge, any non-empty queue has a live request at its head, so this
                    // count test agrees with whether TryDequeue would find one.
                    bool isEmpty = this.queues.Aggregate(true, (result, keyValuePair) => (result && keyValuePair.Value.Count == 0));
                    return isEmpty;
                }
            }
        }

        public void Enqueue(QueueRequest request)
        {
            lock (this.syncRoot)
            {
                Queue<QueueRequest> queue;
                // Only the three priorities created in the constructor have queues; anything else
                // falls through to the exception after the lock is released.
                if (this.queues.TryGetValue(request.Priority, out queue))
                {
                    queue.Enqueue(request);
                    return;
                }
            }
            throw new InvalidOperationException(
                String.Format(CultureInfo.InvariantCulture, "Invalid queue priority: {0}", request.Priority));
        }

        public bool TryDequeue(out QueueRequest request)
        {
            lock (this.syncRoot)
            {
                request = null;
                QueueRequest tempRequest = null;
                // Scans High, Normal, then Low and discards canceled entries as it goes; with High
                // holding only a canceled A and Normal holding B, A is dropped and B returned.
                for (int j = 0; j < this.queues.Count; j++)
                {
                    Queue<QueueRequest> queue = this.queues[QueuePriorities[j]];
                    while (queue.Count != 0)
                    {
                        tempRequest = queue.Dequeue();
                        if (!tempRequest.IsCanceled)
                        {
                            request = tempRequest;
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public void Cancel(QueueRequest request)
        {
            lock (this.syncRoot)
            {
                // Taken under the lock so the flag can't flip in the middle of a dequeue or
                // priority change; a request already started is also aborted.
                request.Cancel();
            }
        }

        public bool TryChangePriority(ref QueueRequest request, QueuePriority newPriority)
        {
            QueueRequest newRequest = null;
            QueueRequest oldRequest = request;

            // If the original request and the new request are the same priority, then just
            // bail as within the queue itself, there is no real difference.
            if (newPriority == oldRequest.Priority)
            {
                // Returns true without checking whether the request was canceled or already
                // dispatched.
                return true;
            }

            lock (this.syncRoot)
            {
                // if the original request has been submitted for execution or was canceled, there is nothing more to do
                if (oldRequest.IsActive || oldRequest.IsCanceled)
                {
                    return false;
                }

                QueuePriority originalPriority = oldRequest.Priority;
                Queue<QueueRequest> queue;
                if (this.queues.TryGetValue(originalPriority, out queue))
                {
                    // find the request in its current queue
                    QueueRequest foundQueueRequest = queue.FirstOrDefault(req => req == oldRequest);
                    if (foundQueueRequest == null)
                    {
                        return false;
                    }

                    // Clean up the old request and setup a new one
                    oldRequest.Cancel();

                    if (this.queues.TryGetValue(newPriority, out queue))
                    {
                        // This constructor gives the copy DefaultTimeout and isSocialIntegration
                        // false, and it sets Method and ContentType again on the same WebRequest
                        // the old entry held.
                        newRequest = new QueueRequest(
                            oldRequest.Id,
                            oldRequest.Request,
                            newPriority,
                            oldRequest.OnRequestCompleted,
                            oldRequest.Request.Method,
                            oldRequest.Request.ContentType,
                            oldRequest.RequestBody);

                        queue.Enqueue(newRequest);

                        // The caller's reference now points to the copy; the old instance is
                        // canceled, so only the new one can still run.
                        request = newRequest;

                        PurgeCanceledItemsFromQueueHeads();
                        return true;
                    }
                }
            }
            return false;
        }

        private void PurgeCanceledItemsFromQueueHeads()
        {
            foreach (Queue<QueueRequest> queue in this.queues.Values)
            {
                while (queue.Count != 0 && queue.Peek().IsCanceled)
                {
                    queue.Dequeue();
                }
            }
        }
    }
}
