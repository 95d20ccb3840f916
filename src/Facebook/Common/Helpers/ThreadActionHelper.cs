/*
 * Runs queued actions on one background thread once each action's delay has passed. StartAction
 * stamps each action with a due time and adds it to a list shared under lockObject. When the list
 * goes from empty to one item, a thread is started that runs ProcessQueue. That loop runs the
 * earliest due action every 500 ms and exits once the list is empty. CancelAllActions aborts the
 * thread and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Facebook.Common.Helpers
{
    /// <summary>
    /// One shared instance, created the first time Instance is read.
    /// </summary>
    public class ThreadActionHelper
    {
        private static ThreadActionHelper instance;
        public static ThreadActionHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ThreadActionHelper();
                }

                return instance;
            }
        }

        private List<QueuedAction> queuedActions;
        private Thread processingThread;
        private object lockObject = new object();

        /// <summary>
        /// A null action is ignored. Example: if TickCount is 10000 and delay is 2000, StartTime is
        /// 12000, and the action runs on the first check where TickCount is at least 12000, which
        /// can be up to about 500 ms later because of the sleep.
        /// </summary>
        public void StartAction(Action action, int delay = 0)
        {
            if (action == null)
            {
                return;
            }

            // Create the list if it does not exist
            if (queuedActions == null)
            {
                lock (lockObject)
                {
                    if (queuedActions == null)
                    {
                        queuedActions = new List<QueuedAction>();
                    }
                }
            }

            lock (lockObject)
            {
                // Start the action after a delay
                var queuedAction = new QueuedAction
                {
                    Action = action,
                    StartTime = Environment.TickCount + delay
                };

                // Add to the queue, and start the queue processing if it was empty
                queuedActions.Add(queuedAction);
                // Actions added while the list already holds items are picked up by the loop that
                // is already running, which keeps going until the list empties.
                if (queuedActions.Count == 1)
                {
                    StartProcessingQueue();
                }
            }
        }

        /// <summary>
        /// Abort also ends a loop that is asleep. Clearing the list means the next StartAction sees
        /// an empty list and starts a new thread.
        /// </summary>
        public void CancelAllActions()
        {
            if (processingThread != null && processingThread.IsAlive)
            {
                processingThread.Abort();
            }

            processingThread = null;

            lock (lockObject)
            {
                if (queuedActions != null && queuedActions.Count > 0)
                {
                    queuedActions.Clear();
                }
            }
        }

        private void ProcessQueue()
        {
            try
            {
                do
                {
                    // Get any actions whose start time has expired
                    QueuedAction queuedAction;
                    lock (lockObject)
                    {
                        // Sorting by StartTime before filtering picks the earliest due action. If
                        // due times 300 and 100 have both passed, 100 runs first. If nothing is
                        // due yet, the result is null and the loop sleeps.
                        queuedAction = queuedActions
                            .OrderBy(a => a.StartTime)
                            .Where(a => Environment.TickCount >= a.StartTime)
                            .FirstOrDefault();

                        // If an action is found, remove it from the queue and run it
                        if (queuedAction != null)
                        {
                            queuedActions.Remove(queuedAction);
                            // The action runs on the background thread while the lock is held, so
                            // StartAction and the clear in CancelAllActions wait until it returns.
                            queuedAction.Action();
                        }

                        // If there are no more actions left, stop processing the queue. The field is
                        // cleared under the lock, so a StartAction that comes next starts a new thread.
                        if (queuedActions.Count == 0)
                        {
                            processingThread = null;
                            break;
                        }
                    }

                    // Wait before processing the next action
                    Thread.Sleep(TimeSpan.FromMilliseconds(500));
                }
                while (true);
            }
            catch (ThreadAbortException) // If the thread is aborted
            {
                // Do nothing
            }
            finally
            {
                // A finished Thread cannot be started again, so clearing the field lets
                // StartProcessingQueue create a new one. A thread already started in its place stays.
                if (processingThread == Thread.CurrentThread)
                {
                    processingThread = null;
                }
            }
        }

        /// <summary>
        /// Reuses the stored thread only if it has not been started yet.
        /// </summary>
        private void StartProcessingQueue()
        {
            if (processingThread == null)
            {
                processingThread = new Thread(() =>
                {
                    ProcessQueue();
                });
            }

            if (!processingThread.IsAlive)
            {
                processingThread.Start();
            }
        }

        private class QueuedAction
        {
            /// <summary>
            /// Due time in Environment.TickCount milliseconds.
            /// </summary>
            public int StartTime { get; set; }
            public Action Action { get; set; }
        }
    }
}
