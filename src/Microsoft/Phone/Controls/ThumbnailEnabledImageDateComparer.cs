/*
 * Orders images by capture date, earliest first, for sorting image collections.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Controls
{
    class ThumbnailEnabledImageDateComparer : IComparer<IThumbnailEnabledImage>
    {
        public int Compare(IThumbnailEnabledImage x, IThumbnailEnabledImage y)
        {
            // A null image makes the property access throw.
            return x.DateTaken.CompareTo(y.DateTaken);
        }
    }
}
