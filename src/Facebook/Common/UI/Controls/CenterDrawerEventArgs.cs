/*
 * Event data that carries a hide flag, a callback and a suppress flag.
 */
using System;

namespace Facebook.Common.UI.Controls
{
    public class CenterDrawerEventArgs : EventArgs
    {
        public CenterDrawerEventArgs()
        {
            // SuppressEvent starts out true unless the sender clears it.
            this.SuppressEvent = true;
        }
        public bool HideMainContent { get; set; }
        public Action Callback { get; set; }
        public bool SuppressEvent { get; set; }
    }
}
