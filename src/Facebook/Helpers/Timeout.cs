using System;
using System.Windows.Threading;

namespace Facebook.Helpers
{
    /// <summary>
    /// This class provides an easy way to set an action to be triggered after a time.
    /// </summary>
    public class Timeout
    {
        /// <summary>
        /// This will be the code to execute on time out.
        /// </summary>
        private readonly Action action;

        /// <summary>
        /// This is the timer object
        /// </summary>
        private readonly DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// Constructor that accepts a timeout value in ticks.
        /// </summary>
        /// <param name="passedAction">Action to execute when timed out</param>
        /// <param name="timeout">Timeout in ticks</param>
        public Timeout(Action passedAction, long timeout)
            : this(passedAction, TimeSpan.FromTicks(timeout))
        {
        }

        /// <summary>
        /// Constructor that accepts a TimeSpan as the timeout value
        /// </summary>
        /// <param name="passedAction">Action to execute when timed out</param>
        /// <param name="timeout">Timeout TimeSpan</param>
        public Timeout(Action passedAction, TimeSpan timeout)
        {
            this.action = passedAction;
            this.timer.Tick += this.OnTimeout;
            this.timer.Interval = timeout;
            this.timer.Start();
        }

        /// <summary>
        /// Cancel the timer
        /// </summary>
        public void Cancel()
        {
            if (this.timer.IsEnabled)
            {
                this.timer.Stop();
                this.timer.Tick -= this.OnTimeout;
            }
        }

        /// <summary>
        /// Stops the timer and triggers the action
        /// </summary>
        public void DoItNow()
        {
            if (this.timer.IsEnabled)
            {
                this.OnTimeout(this, null);
            }
        }

        /// <summary>
        /// Call the action and cancel the timer when the timer ticks
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event object</param>
        private void OnTimeout(object sender, EventArgs e)
        {
            this.action();
            this.timer.Tick -= this.OnTimeout;
            this.timer.Stop();
        }
    }
}
