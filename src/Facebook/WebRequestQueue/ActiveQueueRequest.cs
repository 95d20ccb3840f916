/*
 * Groups a queued request with the state kept while it runs: whether its errors are suppressed,
 * when it is expected to end, and a wait handle to signal; it holds data only and has no behavior
 * of its own.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Facebook.WebRequestQueue
{
    internal class ActiveQueueRequest
    {
        [SuppressMessage("Microsoft.Design", "CA1044:PropertiesShouldNotBeWriteOnly", Justification = "Don't need it.")]
        public QueueRequest QueueRequest { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1044:PropertiesShouldNotBeWriteOnly", Justification = "Don't need it.")]
        public bool SuppressErrors { get; set; }

        /// <summary>
        /// Stays DateTime.MinValue until a caller assigns it.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily"), SuppressMessage("Microsoft.Design", "CA1044:PropertiesShouldNotBeWriteOnly", Justification = "Don't need it.")]
        public DateTime ExpectedEndTime { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1044:PropertiesShouldNotBeWriteOnly", Justification = "Don't need it.")]
        public EventWaitHandle ItemCompletedHandle { get; set; }
    }
}
