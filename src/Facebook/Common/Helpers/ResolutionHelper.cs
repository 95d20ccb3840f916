/*
 * Classifies the screen as one of four Resolutions from the host content's height and ScaleFactor,
 * then maps that class to fixed pixel sizes, which the lock-screen code uses for its layout and
 * bitmaps. The tests run in the order WVGA, WXGA, 720p, 1080p, and anything unmatched is treated
 * as WXGA.
 */
using System.Windows;
using Facebook.Utils;

namespace Facebook.Common.Helpers
{
    public static class ResolutionHelper
    {
        public static Resolutions CurrentResolution
        {
            get
            {
                // Order matters: WVGA needs both a height of 800 and scale 100, while the others
                // match on scale alone. For example, scale 150 gives HD720p and so 720 by 1280.
                if (IsWvga)
                {
                    return Resolutions.WVGA;
                }
                else if (IsWxga)
                {
                    return Resolutions.WXGA;
                }
                else if (Is720p)
                {
                    return Resolutions.HD720p;
                }
                else if (Is1080p)
                {
                    return Resolutions.HD1080p;
                }
                // Unmatched scale factors fall back to WXGA, 768 by 1280.
                return Resolutions.WXGA;
            }
        }

        public static int DeviceHeight
        {
            get
            {
                switch (CurrentResolution)
                {
                    case Resolutions.WVGA: return 800;//480x800
                    case Resolutions.WXGA: return 1280;//768x1280
                    case Resolutions.HD720p: return 1280;//720x1280
                    case Resolutions.HD1080p: return 1920;//1080x1920
                }
                return int.MinValue;
            }
        }

        public static int DeviceWidth
        {
            get
            {
                switch (CurrentResolution)
                {
                    case Resolutions.WVGA: return 480;//480x800
                    case Resolutions.WXGA: return 768;//768x1280
                    case Resolutions.HD720p: return 720;//720x1280
                    case Resolutions.HD1080p: return 1080;//1080x1920
                }
                return int.MinValue;
            }
        }
        
        private static bool IsWvga
        {
            //480x800
            get
            {
                return (Application.Current.Host.Content.ActualHeight == 800) && Application.Current.Host.Content.ScaleFactor() == 100;
            }
        }

        private static bool IsWxga
        {
            //768x1280
            get
            {
                // Scale factors are compared with ==, so only the exact values 100, 160, 150 and
                // 225 select a class.
                return (Application.Current.Host.Content.ScaleFactor() == 160);
            }
        }

        private static bool Is720p
        {
            //720x1280
            get
            {
                return (Application.Current.Host.Content.ScaleFactor() == 150);
            }
        }

        private static bool Is1080p
        {
            // 1080x1920
            get
            {
                return (Application.Current.Host.Content.ScaleFactor() == 225);
            }
        }
    }
}
