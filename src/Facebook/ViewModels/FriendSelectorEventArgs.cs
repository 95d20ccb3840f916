/*
 * Event arguments carrying a single Point, set at construction and still writable afterward.
 */
using System;
using System.Windows;

namespace Facebook.ViewModels
{
    public class FriendSelectorEventArgs : EventArgs
    {
        public FriendSelectorEventArgs(Point position)
        {
            Position = position;
        }

        public Point Position { get; set; }
    }   
}
