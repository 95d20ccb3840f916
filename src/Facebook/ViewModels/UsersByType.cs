/*
 * Builds a two-group list of users for display under localized labels, with favourites first and
 * then others. Both filled constructors put favourites in one group and online non-favourite
 * users, sorted by name, in the second. GetFavourites later finds the first group again by its
 * label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Utils;

namespace Facebook.ViewModels
{
    public class UsersByType : List<UsersInGroup>
    {
        public UsersByType()
        { }

        public UsersByType(IEnumerable<User> users, IEnumerable<Favourite> favouriteUsers)
        {
            var favourites = new UsersInGroup(StringLibrary.PeopleHubFavoritesLabel);
            var others = new UsersInGroup(StringLibrary.PeopleHubOthersLabel);

            var favouriteBlocks = favouriteUsers.ToArray();
            var cachedUsers = users.ToArray();

            // The inner join keeps only users that have a matching favourite entry, sorted by that
            // entry's Order. A favourite with no matching user is dropped.
            var ordered = cachedUsers.Join(favouriteBlocks, u => u.UserId, f => f.Id, (u, f) => new { u, f })
                                     .OrderBy(a => a.f.Order)
                                     .Select(a => a.u);

            favourites.AddRange(ordered.ToList());

            var otherUsers = UsersExcludingFavourites(favouriteBlocks.Select(f => f.Id), cachedUsers);
            others.AddRange(otherUsers);

            Add(favourites);
            Add(others);
        }

        // With User objects, so status / last active is updated.
        public UsersByType(IEnumerable<User> users, IEnumerable<User> favouriteUsers)
        {
            var favourites = new UsersInGroup(StringLibrary.PeopleHubFavoritesLabel);
            var others = new UsersInGroup(StringLibrary.PeopleHubOthersLabel);

            var favouriteBlocks = favouriteUsers.ToArray();
            var cachedUsers = users.ToArray();

            // The favourite User objects passed in are changed in place when AddRange enumerates
            // this. Each gets presence and last-active from the matching user, or "offline" and
            // its own LastActive if none matches. SingleOrDefault throws if two users share a
            // UserId.
            var actualUsers = favouriteUsers.Select(f =>
            {
                var user = users.SingleOrDefault(u => u.UserId == f.UserId);
                f.OnlinePresence = user != null ? user.OnlinePresence : "offline";
                f.LastActive = user != null ? user.LastActive : f.LastActive;
                return f;
            });
            
            favourites.AddRange(actualUsers);

            var otherUsers = UsersExcludingFavourites(favouriteBlocks.Select(f => f.UserId), cachedUsers);
            others.AddRange(otherUsers);

            Add(favourites);
            Add(others);
        }

        public IEnumerable<User> GetFavourites()
        {
            // Single throws unless exactly one group has this label, so calling this on an
            // instance from the parameterless constructor fails.
            var users = this.Single(g => g.Key == StringLibrary.PeopleHubFavoritesLabel);
            return users;
        }

        private static List<User> UsersExcludingFavourites(IEnumerable<string> favouriteUserIds, User[] users)
        {
            // For each user, the favourite id sequence is enumerated again by Contains.
            var others =
                users.Where(u => !favouriteUserIds.Contains(u.UserId) && u.IsOnline)
                     .OrderBy(u => u.Name)
                     .ToList();

            return others;
        }
    }
}
