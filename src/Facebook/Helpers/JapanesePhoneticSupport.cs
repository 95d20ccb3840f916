/*
 * Maps a name's first character to a grouping character: a hiragana code point is shifted by the
 * fixed distance between the hiragana and katakana blocks, and any other character is lowercased
 * invariantly. An empty string throws at the first index.
 */
using System;

namespace Facebook.Helpers
{
    public static class JapanesePhoneticSupport
    {
        private const int KatakanaStartCode = 0x30A0;
        private const int HiraganaStartCode = 0x3040;
        private const int HiraganaEndCode = 0x309F;

        public static char GetGroupChar(string name)
        {
            char curListChar = name[0];

            //Converts a leading hiragana to the matching katakana,
            //otherwise returns the lowercased first character.
            int curCharAsInt = (int)curListChar;

            if (curCharAsInt >= HiraganaStartCode &&
                curCharAsInt <= HiraganaEndCode)
            {
                // For example, 0x3042 plus 0x30A0 minus 0x3040 gives 0x30A2.
                char curCharAsKatakana = (char)(curCharAsInt + KatakanaStartCode - HiraganaStartCode);
                return curCharAsKatakana;
            }
            else
            {
                return Char.ToLowerInvariant(curListChar);
            }
        }
    }
}
