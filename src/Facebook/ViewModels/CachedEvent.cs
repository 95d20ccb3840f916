/*
 * Pairs an Event with four user lists, named for reply states: no reply, maybe, attending and
 * declined.
 */
using Facebook.Models;
using System.Collections.Generic;

namespace Facebook.ViewModels
{
    public class CachedEvent
    {
        public Event Event { get; set; }
        public List<User> NoReply { get; set; }
        public List<User> Maybe { get; set; }
        public List<User> Attending { get; set; }
        public List<User> Declined { get; set; }
    }
}
