/*
 * Turns integer counts into localized labels. The singular string is used only when the count is
 * exactly 1, and the plural otherwise. One variant phrases like counts around whether the current
 * user is among the likers.
 */
using Facebook.Localization;
namespace Facebook.Utils
{
    public static class CountExtensions
    {
        public static string PhotoCountLabel(this int count)
        {
            return CountLabel(count, StringLibrary.LabelPhoto, StringLibrary.LabelPhotos);
        }

        public static string LikeCountLabel(this int count)
        {
            return CountLabel(count, StringLibrary.LabelLikeCount, StringLibrary.LabelLikesCount);
        }

        public static string CommentCountLabel(this int count)
        {
            return CountLabel(count, StringLibrary.LabelComment, StringLibrary.LabelComments);
        }

        public static string CheckinCountLabel(this int count)
        {
            return CountLabel(count, StringLibrary.LabelOneCheckin, StringLibrary.LabelXCheckins);
        }

        /// <summary>
        /// When youLike is true the count includes the user. A count of 1 means only the user and 2
        /// means the user and one other. Larger counts show the others, so 5 formats 4 into the
        /// template.
        /// </summary>
        public static string YouLikeCountLabel(this int count, bool youLike)
        {
            if (youLike)
            {
                if (count == 1)
                {
                    return StringLibrary.LabelTextLikeYou;
                }
                else if (count == 2)
                {
                    return StringLibrary.LabelTextLikeYouOneOther;
                }
                else
                {
                    // Even though labels are localized we can format the count appropriately for the language here.
                    return string.Format(StringLibrary.LabelTextLikeYouAndOthers, (count - 1).ToString("N0"));
                }
            }
            else
            {
                // Without the user, the result matches LikeCountLabel.
                return CountLabel(count, StringLibrary.LabelLikeCount, StringLibrary.LabelLikesCount);
            }
        }

        public static string CountLabel(this int count, string single, string plural)
        {
            // N0 adds the culture's group separators and drops decimals, so 1500 under en-US gives
            // "1,500" followed by the plural. A count of 0 or a negative count also takes the
            // plural.
            return string.Format("{0:N0} {1}", count,  ((count == 1) ?  single : plural));
        }
    }
}
