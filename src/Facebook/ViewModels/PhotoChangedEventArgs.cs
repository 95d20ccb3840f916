/*
 * Event arguments carrying one settable flag, WholeAlbumLoaded.
 */
using System;

namespace Facebook.ViewModels
{
    public class PhotoChangedEventArgs : EventArgs
    {
        public bool WholeAlbumLoaded
        {
            get;
            set;
        }
    }
}
