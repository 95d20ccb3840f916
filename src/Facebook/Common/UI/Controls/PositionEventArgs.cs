/*
 * Event data that carries one Drawer.Position value to handlers.
 */
using System;

namespace Facebook.Common.UI.Controls
{
    public class PositionEventArgs : EventArgs
    {
        public Drawer.Position Position { get; set; }
    }
}
