/*
 * Holds the identifiers for an album page along with whether the album is tagged. Only
 * IsAlbumTagged raises change notification, so bindings to the id properties see only values set
 * before binding.
 */
using Facebook.Data;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using System.Windows;
using Microsoft.Phone.Shell;
using Facebook.Common;

namespace Facebook.ViewModels
{
    public class AlbumViewModel : ViewModelBase
    {
        public AlbumViewModel()
        {
            
        }
        
        public bool IsAlbumTagged
        {
            get { return isAlbumTagged; }
            set
            {
                isAlbumTagged = value;
                RaisePropertyChanged(() => IsAlbumTagged);
            }
        }

        public string AlbumId { get; set; }
        public string UserId { get; set; }
        public string GroupId { get; set; }
        public string PageId { get; set; }
        public string PhotoId { get; set; }

        private bool isAlbumTagged = false;

        /// <summary>
        /// No handlers are wired here, so there is nothing to unwire.
        /// </summary>
        public override void UnwireEventHandlers()
        {
        }
    }
}
