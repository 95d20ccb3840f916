/*
 * Plain container pairing an album with its photos and a user id; it has no behavior.
 */
using System.Collections.Generic;
using Facebook.Models;

namespace Facebook.ViewModels
{
    public class CachedAlbum
    {
        public string UserId { set; get; }
        public Album Album { set; get; }
        public List<Photo> Photos { set; get; }

    }
}
