/*
 * Represents a span of text recognized as an emoticon. It keeps the emoticon's name and resolves
 * that name to a bundled icon image through a fixed static table. The table is built once and
 * shared by all instances. The name is fixed at construction and looked up only when ImageUri is
 * read.
 */
using System;
using System.Collections.Generic;

namespace Facebook.Models
{
    public class Emoticon : DynamicTextItem
    {
        /// <summary>
        /// Maps each emoticon name to a relative image path under the app's assets. Keys use the
        /// default ordinal, case-sensitive comparison, so Smile does not match smile. A new
        /// emoticon needs an entry here and a matching image file.
        /// </summary>
        private static readonly Dictionary<string, Uri> EmoticonUriMap = new Dictionary<string, Uri>
        {
            {"smile", new Uri("\\Assets\\Icons\\Emoticons\\smile.png", UriKind.Relative)},
            {"frown", new Uri("\\Assets\\Icons\\Emoticons\\frown.png", UriKind.Relative)},
            {"tongue", new Uri("\\Assets\\Icons\\Emoticons\\tounge.png", UriKind.Relative)},
            {"grin", new Uri("\\Assets\\Icons\\Emoticons\\grin.png", UriKind.Relative)},
            {"gasp", new Uri("\\Assets\\Icons\\Emoticons\\gasp.png", UriKind.Relative)},
            {"wink", new Uri("\\Assets\\Icons\\Emoticons\\wink.png", UriKind.Relative)},
            {"glasses", new Uri("\\Assets\\Icons\\Emoticons\\glasses.png", UriKind.Relative)},
            {"sunglasses", new Uri("\\Assets\\Icons\\Emoticons\\sunglasses.png", UriKind.Relative)},
            {"grumpy", new Uri("\\Assets\\Icons\\Emoticons\\grumpy.png", UriKind.Relative)},
            {"unsure", new Uri("\\Assets\\Icons\\Emoticons\\unsure.png", UriKind.Relative)},
            {"cry", new Uri("\\Assets\\Icons\\Emoticons\\cry.png", UriKind.Relative)},
            {"devil", new Uri("\\Assets\\Icons\\Emoticons\\devil.png", UriKind.Relative)},
            {"angel", new Uri("\\Assets\\Icons\\Emoticons\\angel.png", UriKind.Relative)},
            {"kiss", new Uri("\\Assets\\Icons\\Emoticons\\kiss.png", UriKind.Relative)},
            {"heart", new Uri("\\Assets\\Icons\\Emoticons\\heart.png", UriKind.Relative)},
            {"kiki", new Uri("\\Assets\\Icons\\Emoticons\\kiki.png", UriKind.Relative)},
            {"squint", new Uri("\\Assets\\Icons\\Emoticons\\squint.png", UriKind.Relative)},
            {"confused", new Uri("\\Assets\\Icons\\Emoticons\\confused.png", UriKind.Relative)},
            {"confused_rev", new Uri("\\Assets\\Icons\\Emoticons\\confused_rev.png", UriKind.Relative)},
            {"upset", new Uri("\\Assets\\Icons\\Emoticons\\upset.png", UriKind.Relative)},
            {"pacman", new Uri("\\Assets\\Icons\\Emoticons\\pacman.png", UriKind.Relative)},
            {"robot", new Uri("\\Assets\\Icons\\Emoticons\\robot.png", UriKind.Relative)},
            {"colonthree", new Uri("\\Assets\\Icons\\Emoticons\\colonthree.png", UriKind.Relative)},
            {"penguin", new Uri("\\Assets\\Icons\\Emoticons\\penguin.png", UriKind.Relative)},
            {"putnam", new Uri("\\Assets\\Icons\\Emoticons\\putnam.png", UriKind.Relative)},
            {"shark", new Uri("\\Assets\\Icons\\Emoticons\\shark.png", UriKind.Relative)},
            {"poop", new Uri("\\Assets\\Icons\\Emoticons\\poop.png", UriKind.Relative)},
            {"like", new Uri("\\Assets\\Icons\\Emoticons\\like.png", UriKind.Relative)}
        };

        /// <summary>
        /// Set only by the constructor and never changed afterwards; it is the key used for the
        /// table lookup.
        /// </summary>
        private readonly string emoticonName;

        /// <summary>
        /// The name is not checked against the table here, so an unknown name is accepted until
        /// ImageUri is read.
        /// </summary>
        public Emoticon (int startIndex, int length, string text, string emoticonName) : base(startIndex, length, text)
        {
            this.emoticonName = emoticonName;
        }

        public string EmoticonName
        {
            get
            {
                return emoticonName;
            }
        }

        public Uri ImageUri
        {
            get
            {
                // The dictionary indexer throws KeyNotFoundException for a name missing from the
                // table and ArgumentNullException for a null name, so emoticons should be built
                // only from names present in the table.
                return EmoticonUriMap[emoticonName];
            }
        }
    }
}
