/*
 * Event arguments that carry one Post to the event's handlers.
 */
using System;
using Facebook.Models;

namespace Facebook.ViewModels
{
    public class StatusUpdatedEventArgs : EventArgs
    {
        public Post Post
        {
            get;
            set;
        }
    }
}
