/*
 * Wraps a dictionary that maps string keys to integer notification counts.
 */
using System.Collections.Generic;

namespace Facebook.Notification.Models
{
    public class NotificationCountSummary
    {
        public Dictionary<string, int> Summary { get; set; }
    }
}
