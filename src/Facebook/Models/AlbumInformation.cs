/*
 * Container for an album's photos; the constructor starts it with an empty observable collection
 * so bindings have a list.
 */
using System.Collections.ObjectModel;

namespace Facebook.Models
{
    public class AlbumInformation
    {
        public AlbumInformation()
        {
            this.Photos = new ObservableCollection<Photo>();
        }

        public ObservableCollection<Photo> Photos { get; set; }
    }
}
