// Stand-in for the phone's System.Windows.Media types the app uses: the visual tree walk, brushes, colours, fonts,
// transforms, geometry and bitmaps. A bitmap keeps its source and pixels; a BitmapImage really loads its UriSource
// (web, isolated storage or a file under the program's folder) and raises ImageOpened/ImageFailed on the dispatcher;
// SaveJpeg really encodes (SkiaSharp). Rendering an element gives a blank bitmap: nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using SkiaSharp;

namespace System.Windows
{
    public sealed class TextDecorationCollection
    {
    }
}

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            var element = reference as UIElement;
            return element == null ? 0 : element.visualChildren.Count;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((UIElement)reference).visualChildren[childIndex];
        }
    }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }

        /// <summary>A colour by its XAML name or "#AARRGGBB"/"#RRGGBB" text.</summary>
        internal static Color Parse(string text)
        {
            text = text.Trim();
            if (text.StartsWith("#"))
            {
                var hex = text.Substring(1);
                if (hex.Length == 6)
                {
                    hex = "FF" + hex;
                }
                uint argb = Convert.ToUInt32(hex, 16);
                return FromUInt(argb);
            }
            var property = typeof(Colors).GetProperty(text);
            if (property != null)
            {
                return (Color)property.GetValue(null);
            }
            var known = typeof(SKColors).GetField(text);
            // A name found neither in Colors nor among SkiaSharp's named colours gives Black here,
            // where the phone's XAML parser rejects an unknown colour name.
            return known == null ? Black : FromUInt((uint)(SKColor)known.GetValue(null));
        }

        private static Color FromUInt(uint argb)
        {
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }

    public abstract class Brush : DependencyObject
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; private set; }
    }

    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill
    }

    public abstract class GeneralTransform : DependencyObject
    {
        public Point Transform(Point point)
        {
            Point result;
            TryTransform(point, out result);
            return result;
        }

        public virtual bool TryTransform(Point inPoint, out Point outPoint)
        {
            outPoint = inPoint;
            return true;
        }
    }

    public abstract class Transform : GeneralTransform
    {
    }

    public sealed class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }

        public override bool TryTransform(Point inPoint, out Point outPoint)
        {
            outPoint = new Point(inPoint.X + X, inPoint.Y + Y);
            return true;
        }
    }

    /// <summary>
    /// No TryTransform override, so Transform returns the point unchanged whatever TranslateX,
    /// TranslateY and Rotation hold, unlike the phone, which applies them.
    /// </summary>
    public sealed class CompositeTransform : Transform
    {
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }
        public double Rotation { get; set; }
    }

    /// <summary>
    /// The identity TryTransform is kept here as well, so the Children are never combined, unlike
    /// the phone, which applies each child in turn.
    /// </summary>
    [System.Windows.Markup.ContentProperty("Children")]
    public sealed class TransformGroup : Transform
    {
        public TransformGroup()
        {
            Children = new List<Transform>();
        }

        public IList<Transform> Children { get; private set; }
    }

    public abstract class Projection : DependencyObject
    {
    }

    public sealed class PlaneProjection : Projection
    {
        public double RotationY { get; set; }
    }

    /// <summary>Raises Rendering on the dispatcher about 30 times a second while anyone listens (the frame clock).</summary>
    public static class CompositionTarget
    {
        private static EventHandler rendering;
        private static System.Threading.Timer timer;

        public static event EventHandler Rendering
        {
            add
            {
                lock (typeof(CompositionTarget))
                {
                    rendering += value;
                    if (timer == null)
                    {
                        timer = new System.Threading.Timer(_ => Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            var handler = rendering;
                            if (handler != null)
                            {
                                handler(null, EventArgs.Empty);
                            }
                        }), null, 33, 33);
                    }
                }
            }
            remove
            {
                lock (typeof(CompositionTarget))
                {
                    rendering -= value;
                    if (rendering == null && timer != null)
                    {
                        timer.Dispose();
                        timer = null;
                    }
                }
            }
        }
    }

    public abstract class Geometry : DependencyObject
    {
    }

    public sealed class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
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
        BackgroundCreation = 16
    }

    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        /// <summary>Decodes the stream and takes its size.</summary>
        public void SetSource(Stream streamSource)
        {
            // A stream that does not decode leaves the size as it was and reports nothing, where
            // the phone's SetSource throws.
            Decode(streamSource);
        }

        internal bool Decode(Stream streamSource)
        {
            using (var bitmap = SKBitmap.Decode(streamSource))
            {
                if (bitmap == null)
                {
                    return false;
                }
                OnDecoded(bitmap);
                return true;
            }
        }

        protected virtual void OnDecoded(SKBitmap bitmap)
        {
            PixelWidth = bitmap.Width;
            PixelHeight = bitmap.Height;
        }
    }

    /// <summary>Setting UriSource loads the picture in the background and reports the outcome on the dispatcher.</summary>
    public class BitmapImage : BitmapSource
    {
        private static readonly HttpClient Client = new HttpClient();
        private Uri uriSource;

        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource
        {
            get
            {
                return uriSource;
            }
            set
            {
                uriSource = value;
                if (value != null)
                {
                    Load(value);
                }
            }
        }

        /// <summary>
        /// CreateOptions is stored but never read: setting UriSource always starts loading at once,
        /// whereas on the phone DelayCreation holds the download back until the image is needed.
        /// </summary>
        public BitmapCreateOptions CreateOptions { get; set; }

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        private void Load(Uri uri)
        {
            Task.Run(async () =>
            {
                Exception error = null;
                byte[] data = null;
                try
                {
                    data = await Fetch(uri);
                }
                catch (Exception e)
                {
                    error = e;
                }
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (uri != uriSource)
                    {
                        return;
                    }
                    if (error == null && !Decode(new MemoryStream(data)))
                    {
                        error = new InvalidDataException("Not a picture: " + uri);
                    }
                    if (error == null)
                    {
                        if (ImageOpened != null)
                        {
                            ImageOpened(this, new RoutedEventArgs { OriginalSource = this });
                        }
                    }
                    else if (ImageFailed != null)
                    {
                        ImageFailed(this, new ExceptionRoutedEventArgs(error) { OriginalSource = this });
                    }
                });
            });
        }

        private static async Task<byte[]> Fetch(Uri uri)
        {
            if (uri.IsAbsoluteUri && (uri.Scheme == "http" || uri.Scheme == "https"))
            {
                return await Client.GetByteArrayAsync(global::Phone.Stubs.Network.Resolve(uri));
            }
            if (uri.IsAbsoluteUri && uri.Scheme == "isostore")
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var stream = store.OpenFile(uri.AbsolutePath.TrimStart('/'), FileMode.Open, FileAccess.Read))
                using (var copy = new MemoryStream())
                {
                    stream.CopyTo(copy);
                    return copy.ToArray();
                }
            }
            if (uri.IsAbsoluteUri && uri.IsFile)
            {
                return File.ReadAllBytes(uri.LocalPath);
            }
            return File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, uri.OriginalString.TrimStart('/')));
        }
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
            // Only a WriteableBitmap source is copied. A BitmapImage keeps no pixels in this stub,
            // so a bitmap made from one stays all zero, while the phone copies the decoded
            // picture.
            var writeable = source as WriteableBitmap;
            if (writeable != null)
            {
                Array.Copy(writeable.Pixels, Pixels, Pixels.Length);
            }
        }

        /// <summary>A snapshot of the element at its size (at least 1x1): blank, since nothing is drawn.</summary>
        public WriteableBitmap(UIElement element, Transform transform)
            : this(Math.Max(1, (int)element.RenderSize.Width), Math.Max(1, (int)element.RenderSize.Height))
        {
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
                    // SKBitmap.GetPixel gives straight, unpremultiplied ARGB, so a translucent
                    // pixel holds other values than the phone's premultiplied ones; opaque pixels
                    // agree.
                    Pixels[y * bitmap.Width + x] = (int)(uint)bitmap.GetPixel(x, y);
                }
            }
        }

        /// <summary>Draws the element into the bitmap: nothing is drawn, the pixels stay as they are.</summary>
        public void Render(UIElement element, Transform transform)
        {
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
