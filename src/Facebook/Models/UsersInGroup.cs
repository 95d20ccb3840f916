/*
 * A list of users labelled by a category Key, for grouped display. HasItems is true once any user
 * is added. KeyDescription and KeySubText stay null until set.
 */
using System.Collections.Generic;

namespace Facebook.Models
{
    public class UsersInGroup : List<User>
    {
        public UsersInGroup(string category)
        {
            Key = category;
        }

        public bool HasItems
        {
            get
            {
                return Count > 0;
            }
        }

        public string Key { get; set; }
        public string KeyDescription { get; set; }
        public string KeySubText { get; set; }
    }
}
