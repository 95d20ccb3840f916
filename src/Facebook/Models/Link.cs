/*
 * Marks a span of text as a link with a target URI and an optional target name.
 */
using System;
using System.ComponentModel;

namespace Facebook.Models
{
    public class Link : DynamicTextItem
    {
        public Link(int startIndex, int length, string text, Uri navigateUri) : base(startIndex, length, text)
        {
            StartIndex = startIndex;
            Length = length;
            Text = text;
            NavigateUri = navigateUri;
        }

        /// <summary>
        /// Lets NavigateUri be assigned from a string through type conversion.
        /// </summary>
        [TypeConverter(typeof(UriTypeConverter))]
        public Uri NavigateUri { get; set; }

        public string TargetName { get; set; }
    }
}
