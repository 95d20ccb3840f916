/*
 * Holds a picture to post, with its thumbnail and full-size streams, a posted flag and a returned
 * id. Bytes reads the whole Picture stream into an array.
 */
using System.IO;
using System.Text;

namespace Facebook.Models
{
    public class PostPicture
    {
        public string Id { get; set; }

        public Stream Thumbnail { get; set; }

        public Stream Picture { get; set; }

        /// <summary>
        /// Rewinds Picture and reads its full length, so afterwards the stream is left at its end.
        /// The reader leaves the stream open, so Picture stays usable. The length must fit in an
        /// int, and the result is null when there is no Picture.
        /// </summary>
        public byte[] Bytes
        {
            get
            {
                byte[] retVal = null;
                if (Picture != null)
                {
                    Picture.Position = 0;
                    using (var reader = new BinaryReader(Picture, Encoding.UTF8, true))
                    {
                        retVal = reader.ReadBytes((int) Picture.Length);
                    }
                }
                return retVal;
            }
        }

        public bool Posted { get; set; }

        public string FbId { get; set; }
    }
}
