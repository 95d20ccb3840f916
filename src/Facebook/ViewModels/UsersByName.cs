/*
 * Builds alphabetical groups of users for display. Each overload sorts its input by Name, then
 * passes the sorted list to AlphaKeyGroup.CreateGroups with the current UI culture and the NameKey
 * and Name selectors. The second overload first turns Graph API friends into User objects, so both
 * paths return the same group type.
 */
using Facebook.Helpers;
using Facebook.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Facebook.ViewModels
{
    public class UsersByName : List<UsersInGroup>
    {
        public List<AlphaKeyGroup<User>> GroupedUsersByName(IEnumerable<User> users)
        {
            // CreateGroups receives a list already ordered by Name.
            IList<User> sortedList = users.OrderBy(g => g.Name).ToList();
            var sortedGroups = AlphaKeyGroup<User>.CreateGroups(sortedList,
                  Thread.CurrentThread.CurrentUICulture,
                  (User s) => { return s.NameKey; },
                  (User s) => { return s.Name; },
                  true);
            return sortedGroups;
        }

        public List<AlphaKeyGroup<User>> GroupedUsersByName(IEnumerable<GraphApiFriend> users)
        {
            // Friends are sorted before they are converted. Each new User gets only the id, name
            // and thumbnail, so its other fields keep their defaults.
            IList<User> sortedList = users.OrderBy(g => g.Name).Select(user => new User
            {
                UserId = user.Id,
                Name = user.Name,
                PictureSquare = user.UserThumbnailUri
            })
            .ToList();
            var sortedGroups = AlphaKeyGroup<User>.CreateGroups(sortedList,
                  Thread.CurrentThread.CurrentUICulture,
                  (User s) => { return s.NameKey; },
                  (User s) => { return s.Name; },
                  true);
            return sortedGroups;
        }
    }
}
