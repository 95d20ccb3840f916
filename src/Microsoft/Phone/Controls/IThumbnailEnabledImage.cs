/*
 * Describes an image with an id, capture date, and low- and high-resolution addresses.
 */
using System;

namespace Microsoft.Phone.Controls
{
    public interface IThumbnailEnabledImage
    {
        string Id { get; }

        Uri LowResUri { get; }

        Uri HiResUri { get; }

        DateTime DateTaken { get; }

        Uri GetThumbnailImage();

        Uri GetImage();
    }
}
