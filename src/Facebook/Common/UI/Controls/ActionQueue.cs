/*
 * Runs queued actions on the UI thread, one per rendered frame, through
 * CompositionTarget.Rendering. Start, Stop, Enqueue and Clear each set a flag whose setter calls
 * UpdateTimer. UpdateTimer attaches the per-frame handler only while the queue is both started and
 * marked as holding items, and detaches it otherwise. The action queue is shared between callers
 * and the frame handler under one lock.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Phone.Shell;


namespace Facebook.Common.UI.Controls
{
    public class ActionQueue
    {
        /// <summary>
        /// Pending actions in FIFO order; Enqueue, Clear and the per-frame dequeue each take
        /// syncObject before touching it.
        /// </summary>
        private Queue<Action> actions = new Queue<Action>();
        private Dispatcher dispatcher;
        /// <summary>
        /// Tracks whether PerFrameCallback is currently attached, so UpdateTimer adds or removes
        /// the handler only on a real change and never subscribes it twice.
        /// </summary>
        private bool IsTicking { get; set; }
        private object syncObject = new object();

        public ActionQueue(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        private bool isStarted;

        private bool IsStarted
        {
            get
            {
                return isStarted;
            }

            set
            {
                isStarted = value;
                UpdateTimer();
            }
        }

        private bool hasQueuedItems;

        private bool HasQueuedItems
        {
            get
            {
                return hasQueuedItems;
            }

            set
            {
                hasQueuedItems = value;
                UpdateTimer();
            }

        }

        public void Enqueue(Action action)
        {
            lock (syncObject)
            {
                this.actions.Enqueue(action);
                this.HasQueuedItems = true;
                
            }
        }

        public void Start()
        {
            this.IsStarted = true;
        }

        public void Stop()
        {
            this.IsStarted = false;
        }

        public void Clear()
        {
            lock (syncObject)
            {
                this.actions.Clear();
                this.HasQueuedItems = false;
            }
        }

        private void UpdateTimer()
        {
            // For example, after Enqueue on a stopped queue newValue is false and nothing is
            // attached; a later Start makes it true and attaches the handler.
            bool newValue = this.IsStarted && this.HasQueuedItems;
            if (newValue != this.IsTicking)
            {
                if (newValue)
                {
                    CompositionTarget.Rendering += PerFrameCallback;
                }
                else
                {
                    CompositionTarget.Rendering -= PerFrameCallback;
                }
                this.IsTicking = newValue;
            }
        }

        /// <summary>
        /// Dequeues at most one action per Rendering event and runs it while holding the lock, so a
        /// long queue drains over many frames.
        /// </summary>
        private void PerFrameCallback(object sender, EventArgs e)
        {
            if (this.actions.Count > 0)
            {
                lock (syncObject)
                {
                    Action action = actions.Dequeue();
                    action();
                }
            }
        }
    }
}
