/*
 * Event data that carries one VerticalScrollDirection value, set in the constructor and read-only
 * to receivers afterwards.
 */
using System;

namespace Facebook.Common.UI.Controls
{
    public class VerticalScrollDirectionChangedEventArgs : EventArgs
    {
        public VerticalScrollDirectionChangedEventArgs(VerticalScrollDirection verticalScrollDirection)
        {
            VerticalScrollDirection = verticalScrollDirection;
        }

        public VerticalScrollDirection VerticalScrollDirection { get; private set; }
    }
}
