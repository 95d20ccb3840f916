/*
 * Two event-argument types: one carries a status string, the other carries a photo collection
 * together with its album.
 */
using System;
using System.Collections.ObjectModel;
using Facebook.Models;

namespace Facebook.Services.ServiceEventArgs
{
    public class StatusEventArgs : EventArgs
    {
        public string Status { get; set; }
    }

    public class PhotoUpdatedEventArgs : EventArgs
    {
        public ObservableCollection<Photo> Photos { get; set; }

        public Album PhotoAlbum { get; set; }
    }
}
