/*
 * Holds lock-screen settings: album choice, the albums, generated local image paths, the current
 * index, a full-screen flag and a queue of photo web addresses. The object is saved and restored
 * through the binary Read and Write pair, which must handle fields in the same order. Setting
 * AlbumType to the all-albums value also marks every album in Albums as selected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Extensions;

namespace Facebook.Models
{
    public class LockScreen : IBinarySerializable
    {
        private LockScreenAlbumType albumType;

        /// <summary>
        /// Starts every collection empty rather than null, so Write can enumerate them and the
        /// album setter can loop over Albums. Full-screen display is on by default.
        /// </summary>
        public LockScreen()
        {
            Albums = new List<LockScreenAlbum>();
            GeneratedImageLocalPaths = new List<string>();
            IsFullScreenImage = true;
            PhotosWebUris = new Queue<Uri>();
        }

        public LockScreenAlbumType AlbumType
        {
            get { return albumType; }
            // Only the all-albums value changes the albums. Setting any other value leaves each
            // album's Selected flag as it was, so it never clears a selection.
            set
            {
                albumType = value;
                if (value == LockScreenAlbumType.LockScreenAllAlbums)
                {
                    foreach (LockScreenAlbum a in Albums)
                    {
                        a.Selected = true;
                    }
                }
            }
        }

        public List<LockScreenAlbum> Albums { get; set; }

        public int CurrentLockScreenIndex { get; set; }

        public List<string> GeneratedImageLocalPaths { get; set; }

        public bool IsFullScreenImage { get; set; }

        public Queue<Uri> PhotosWebUris { get; set; }

        /// <summary>
        /// Fields are read in exactly the order Write emits them: type, albums, full-screen flag,
        /// paths, index, addresses. Each stored address is rebuilt with new Uri, which throws if a
        /// saved string is not an absolute URI.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            AlbumType = (LockScreenAlbumType) reader.ReadInt32();
            Albums = reader.ReadList<LockScreenAlbum>();
            IsFullScreenImage = reader.ReadBoolean();
            GeneratedImageLocalPaths = reader.ReadList();
            CurrentLockScreenIndex = reader.ReadInt32();
            PhotosWebUris =
                new Queue<Uri>(
                    reader.ReadList().Select(u => new Uri(u)));
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write((int) AlbumType);
            writer.WriteList(Albums);
            writer.Write(IsFullScreenImage);
            writer.WriteList(GeneratedImageLocalPaths);
            writer.Write(CurrentLockScreenIndex);
            // Uris are stored as their string form and queued again in their original order on
            // Read.
            writer.WriteList(PhotosWebUris.Select(u => u.ToString()).ToList());
        }
    }
}
