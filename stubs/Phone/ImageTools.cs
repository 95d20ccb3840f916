// Stand-in for the ImageTools library: an image decoded from a GIF (its first frame) and encoded as a JPEG, both
// through SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace ImageTools
{
    public class Image
    {
        internal SKBitmap Bitmap { get; set; }
    }
}

namespace ImageTools.IO.Gif
{
    public class GifDecoder
    {
        public void Decode(Image image, Stream stream)
        {
            image.Bitmap = SKBitmap.Decode(stream);
            if (image.Bitmap == null)
            {
                throw new InvalidDataException("The stream is not a picture SkiaSharp can read.");
            }
        }
    }
}

namespace ImageTools.IO.Jpeg
{
    public class JpegEncoder
    {
        public void Encode(Image image, Stream stream)
        {
            if (image.Bitmap == null)
            {
                throw new InvalidOperationException("The image has no pixels to encode.");
            }
            using (var data = image.Bitmap.Encode(SKEncodedImageFormat.Jpeg, 90))
            {
                data.SaveTo(stream);
            }
        }
    }
}
