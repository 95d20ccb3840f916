/*
 * Routed event data that carries the URI of a clicked link to handlers.
 */
using System;
using System.Windows;

namespace Facebook.Common.UI.Controls
{
    public class LinkClickEventArgs : RoutedEventArgs
    {
        public Uri NavigateUri { get; set; }
    }
}
