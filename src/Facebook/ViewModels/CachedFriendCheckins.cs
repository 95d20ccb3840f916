/*
 * Holds a user's friends' check-ins in three lists: elsewhere, nearby and all, with no logic of
 * its own.
 */
using System.Collections.Generic;
using Facebook.Models;

namespace Facebook.ViewModels
{
    public class CachedFriendCheckins
    {
        public List<Checkin> ElsewhereCheckins { get; set; }

        public List<Checkin> NearbyCheckins { get; set; }

        public List<Checkin> AllCheckins { get; set; } 
    }
}
