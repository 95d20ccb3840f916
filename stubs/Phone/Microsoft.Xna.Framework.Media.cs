// Stand-in for the XNA media library's picture: a picture file on disk, its thumbnail the picture's bytes.
using System.IO;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Picture
    {
        private readonly string path;

        internal Picture(string path)
        {
            this.path = path;
        }

        public bool IsDisposed { get; private set; }

        public Stream GetThumbnail()
        {
            return File.OpenRead(path);
        }
    }
}
