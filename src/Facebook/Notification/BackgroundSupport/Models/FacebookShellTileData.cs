/*
 * Holds the images, titles, back-side text and badge count for one live tile as plain settable
 * properties with no checks.
 */
using Microsoft.Phone.Shell;
using System;

namespace Facebook.Notification.BackgroundSupport.Models
{
    public class FacebookShellTileData 
    {
        public Uri WideBackBackgroundImage { get; set; }
        public Uri BackgroundImage { get; set; }
        public Uri WideBackgroundImage { get; set; }
        public Uri BackBackgroundImage { get; set; }
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
        public string WideBackContent { get; set; }
        public string Title { get; set; }
        public Uri SmallBackgroundImage { get; set; }
        private int? count;
        /// <summary>
        /// Reading Count never yields null: a stored null comes back as 0, and any other value
        /// comes back unchanged.
        /// </summary>
        public int? Count 
        { 
            get 
            {
                if (this.count.HasValue)
                    return count.Value;
                return 0;
            }
            set
            {
                count = value;
            }
        }
    }
}
