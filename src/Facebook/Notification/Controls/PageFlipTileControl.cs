/*
 * A flip tile control whose base gets the app-relative Pages tile image.
 */
using System;

namespace Facebook.Notification.Controls
{
    public class PageFlipTileControl : GroupFlipTileControl
    {
        public PageFlipTileControl() : base(new Uri("/Assets/Tiles/Pages.png", UriKind.Relative))
        {

        }
    }
}
