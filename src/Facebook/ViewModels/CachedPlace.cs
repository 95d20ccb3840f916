/*
 * Pairs a Place with a list of User objects; holds data only.
 */
using Facebook.Models;
using System.Collections.Generic;

namespace Facebook.ViewModels
{
    public class CachedPlace
    {
        public Place Place { get; set; }
        public List<User> UsersHereNow { get; set; }
    }
}
