// Stand-in for the phone's System.Windows.Media types the app uses: the visual tree walk and bitmaps.
// A bitmap keeps its source and pixels; SaveJpeg really encodes (SkiaSharp). Nothing is drawn on a screen.
using System;
using System.IO;
using System.Windows;
using SkiaSharp;

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            var element = reference as FrameworkElement;
            return element == null ? 0 : element.VisualChildren.Count;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((FrameworkElement)reference).VisualChildren[childIndex];
        }
    }

    public abstract class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    [Flags]
    public enum BitmapCreateOptions
    {
        None = 0,
        DelayCreation = 2,
        IgnoreImageCache = 8,
        BackgroundCreation = 16
    }

    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        /// <summary>Decodes the stream and takes its size.</summary>
        public void SetSource(Stream streamSource)
        {
            using (var bitmap = SKBitmap.Decode(streamSource))
            {
                if (bitmap != null)
                {
                    OnDecoded(bitmap);
                }
            }
        }

        protected virtual void OnDecoded(SKBitmap bitmap)
        {
            PixelWidth = bitmap.Width;
            PixelHeight = bitmap.Height;
        }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
        public BitmapCreateOptions CreateOptions { get; set; }
        public int DecodePixelWidth { get; set; }
        public int DecodePixelHeight { get; set; }
    }

    /// <summary>A bitmap with its pixels as premultiplied ARGB ints, as on the phone.</summary>
    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        public WriteableBitmap(BitmapSource source) : this(source.PixelWidth, source.PixelHeight)
        {
            var writeable = source as WriteableBitmap;
            if (writeable != null)
            {
                Array.Copy(writeable.Pixels, Pixels, Pixels.Length);
            }
        }

        public int[] Pixels { get; private set; }

        protected override void OnDecoded(SKBitmap bitmap)
        {
            base.OnDecoded(bitmap);
            Pixels = new int[bitmap.Width * bitmap.Height];
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    Pixels[y * bitmap.Width + x] = (int)(uint)bitmap.GetPixel(x, y);
                }
            }
        }

        public void Invalidate()
        {
        }

        /// <summary>Encodes the bitmap as a JPEG of the given size and quality into the stream.</summary>
        public void SaveJpeg(Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using (var skia = ToSkia(targetWidth, targetHeight))
            using (var image = SKImage.FromBitmap(skia))
            using (var data = image.Encode(SKEncodedImageFormat.Jpeg, quality))
            {
                data.SaveTo(targetStream);
            }
        }

        internal SKBitmap ToSkia(int width, int height)
        {
            var source = new SKBitmap(PixelWidth, PixelHeight);
            for (int y = 0; y < PixelHeight; y++)
            {
                for (int x = 0; x < PixelWidth; x++)
                {
                    source.SetPixel(x, y, new SKColor((uint)Pixels[y * PixelWidth + x]));
                }
            }
            if (width == PixelWidth && height == PixelHeight)
            {
                return source;
            }
            var scaled = source.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear));
            source.Dispose();
            return scaled;
        }
    }
}
