/*
 * A list of events that also carries a group key and caption text.
 */
using System.Collections.Generic;

namespace Facebook.Models
{
    /// <summary>
    /// Represents a Events sorted in groups
    /// </summary>
    public class EventsInGroup : List<Event>
    {
        /// <summary>
        /// Lets a bound view check for emptiness without reading Count.
        /// </summary>
        public bool HasItems
        {
            get { return (this.Count > 0); }
        }

        public string Key { get; set; }
        public string KeyDescription { get; set; }
        public string KeySubText { get; set; }

        /// <summary>
        /// The category passed in becomes Key; KeyDescription and KeySubText start out null.
        /// </summary>
        public EventsInGroup(string category)
        {
            this.Key = category;
        }
    }
}
