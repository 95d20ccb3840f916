/*
 * Gives instances property access to one string library shared by all of them.
 */
namespace Facebook.Localization
{
    public class LocalizedStrings
    {
        /// <summary>
        /// Static, so every instance returns this same object.
        /// </summary>
        private static readonly StringLibrary stringLibrary = new StringLibrary();

        public LocalizedStrings()
        {
        }

        public StringLibrary StringLibrary { get { return stringLibrary; } }
    }
}
