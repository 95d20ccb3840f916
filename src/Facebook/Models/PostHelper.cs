/*
 * Builds plain and HTML display text for posts. It turns user and page tags into links, appends
 * "with" users and a place, and fills a Post from separately fetched users, places and photo
 * sources. FillOutPost is the entry point. It must attach TaggedUsers and Place before computing
 * the display messages, because both message builders read them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Facebook.Localization;
using Facebook.Utils;

namespace Facebook.Models
{
    public class PostHelper
    {
        /// <summary>
        /// Leaves the description unchanged when there is no place or the description is blank.
        /// Otherwise it appends the separator and a place link, optionally after a dash, and ends
        /// with a period.
        /// </summary>
        public static string GetDescriptionWithPlace(string postDescription, Place place, bool displayDash = true)
        {
            if (place == null || String.IsNullOrWhiteSpace(postDescription))
                return postDescription;
            string placeHtml = GetPlaceHtml(place);
            string descriptionFormat = displayDash ? "{0} - {1} {2}." : "{0} {1} {2}.";
            return String.Format(CultureInfo.CurrentUICulture, descriptionFormat, postDescription, StringLibrary.AtPlaceSeparator, placeHtml);
        }

        public static string GetLinkHtml(string linkUrl, string linkName)
        {
            return string.Format("<a href=\"{0}\">{1}</a>", HtmlEncode(linkUrl), HtmlEncode(linkName));
        }

        /// <summary>
        /// The page id is HTML-encoded, but the name is URI-escaped, so a space in the name shows
        /// as %20 in the link text.
        /// </summary>
        public static string GetPageHtml(string pageId, string pageName)
        {
            return string.Format("<a href=\"/pages/{0}/{0}?placeId={0}\">{1}</a>", HtmlEncode(pageId),
                Uri.EscapeDataString(pageName));
        }

        public static string GetPlaceHtml(Place place)
        {
            return string.Format("<a href=\"/places/{0}/{0}?placeId={0}\">{1}</a>", HtmlEncode(place.Id),
                HtmlEncode(place.Name));
        }

        /// <summary>
        /// Converts message text into HTML with tag links. Tags run from the highest offset down,
        /// so cutting the text from its end never moves the offsets still to come. Example: text
        /// "Hi Ann!" with a user tag "Ann" at offset 3, length 3 becomes "Hi " plus the Ann link
        /// plus "!".
        /// </summary>
        public static string GetTaggedText(string text, Tags tags, List<User> taggedUsers,
            User author = null, string taggedTextType = "")
        {
            string tagText;
            string html = string.Empty;

            if (tags != null && tags.Tag.Count > 0)
            {
                var orderedTags = tags.Tag.OrderByDescending(t => t.Offset);

                foreach (Tag tag in orderedTags)
                {
                    if (!String.IsNullOrEmpty(tag.Type))
                    {
                        // Searches backward for the tag name, ending no later than the tag's own
                        // end (clamped to the text), to correct offsets that drift from the real
                        // position. The corrected offset is written back onto the Tag object.
                        int finalOffset = text.LastIndexOf(tag.Name,
                                                           Math.Min(tag.Offset + tag.Length - 1, text.Length - 1),
                                                           StringComparison.CurrentCulture);
                        if (finalOffset >= 0)
                        {
                            tag.Offset = finalOffset;
                            tagText = tag.Name;
                            bool isTagValid = false;
                            // Comment tags link straight from the tag's id and name. Other user
                            // tags must match a tagged user or the author. Page tags always link,
                            // and any other type stays plain text.
                            switch (tag.Type.ToLower())
                            {
                                case "user":
                                    if (taggedTextType == "comment")
                                    {
                                        isTagValid = ConvertTaggedText(tag, out tagText);
                                    }
                                    else
                                    {
                                        isTagValid = ConvertTaggedText(taggedUsers, tag, author, out tagText);
                                    }
                                    break;
                                case "page":
                                    tagText = GetPageHtml(tag.Id, tag.Name);
                                    isTagValid = true;
                                    break;
                            }

                            if (isTagValid)
                            {
                                // Prepends the link and the encoded text after the tag to what was
                                // built so far. The text is then cut back to what precedes the tag
                                // for the next, earlier tag.
                                html = tagText + HtmlEncode(text.Substring(tag.Offset + tag.Length)) + html;
                                text = text.Substring(0, tag.Offset);
                            }
                        }
                    }
                }
                text = HtmlEncode(text) + html;
            }
            else if (author != null)
            {
                string htmlUrl = GetUserHtml(author);
                // With no tags, every occurrence of the encoded author name in the encoded text
                // becomes the author's profile link.
                text = HtmlEncode(text).Replace(HtmlEncode(author.Name), htmlUrl);
            }
            else
            {
                text = HtmlEncode(text);
            }
            return text;
        }

        private static string HtmlEncode(string value)
        {
            return System.Net.WebUtility.HtmlEncode(value);
        }

        public static string GetUserHtml(User user)
        {
            // A null user yields null, which the ConvertTaggedText overloads use as "no link
            // made".
            if (user == null)
            {
                return null;
            }
            return string.Format("<a href=\"/profile.php?id={0}\">{1}</a>", HtmlEncode(user.UserId),
                HtmlEncode(user.Name));
        }

        /// <summary>
        /// Builds the "with" users phrase as HTML and, through nonHtmlText, as plain text. Ids with
        /// no matching user are skipped. With delimiter "," and users Ann and Bob, the list "Ann,
        /// Bob, " is trimmed to "Ann, Bob" and then prefixed. If nothing matches, both outputs are
        /// empty.
        /// </summary>
        public static string GetWithUsersHtmlText(List<string> withTags, List<User> taggedUsers, out string nonHtmlText)
        {
            nonHtmlText = string.Empty;
            if (withTags == null || taggedUsers == null)
            {
                return string.Empty;
            }
            string result = string.Empty;
            string outputWithPrefix = HttpUtility.HtmlDecode(StringLibrary.WithUsersSeparator);
            User taggedUser;
            foreach (string userId in withTags)
            {
                taggedUser = taggedUsers.FirstOrDefault(u => u.UserId == userId);
                if (taggedUser != null)
                {
                    nonHtmlText += string.Format("{0}{1} ", taggedUser.Name,
                                                 StringLibrary.WithUsersDelimiter);
                    result += string.Format("{0}{1} ", GetUserHtml(taggedUser), StringLibrary.WithUsersDelimiter);
                }
            }
            if (!string.IsNullOrEmpty(result))
            {
                // The plain version drops an em dash and its trailing space from the separator.
                // TrimEnd removes any trailing characters found in the delimiter, not the
                // delimiter as a whole.
                nonHtmlText = (outputWithPrefix.Replace(HttpUtility.HtmlDecode("&#8212;") + " ", string.Empty) +
                               nonHtmlText.Trim().TrimEnd(StringLibrary.WithUsersDelimiter.ToCharArray()));
                result = outputWithPrefix + result.Trim().TrimEnd(StringLibrary.WithUsersDelimiter.ToCharArray());
            }
            return result;
        }

        /// <summary>
        /// Attaches looked-up data to the post and then derives its display fields. It returns the
        /// same post instance it was given.
        /// </summary>
        public static Post FillOutPost(
            Post post, User user, User targetUser, List<User> taggedUsers, List<Place> taggedPlaces,
            List<PhotoSource> photoImages, FeedType feedType, string userId, bool showAttachmentAndThumbnail,
            bool showMediaAttachments, bool isSocialAgent)
        {
            if (user != null)
                post.Author = user;
            if (targetUser != null)
            {
                post.TargetId = targetUser.UserId;
                post.TargetName = targetUser.Name;
                post.TargetType = targetUser.Type;
                // The target is shown only when it differs from the feed's own user.
                post.ShowTarget = post.TargetId != userId;
            }
            if (post.TaggedIds.Count > 0 && taggedUsers != null)
            {
                // Keeps only the supplied users whose ids appear in the post's TaggedIds.
                post.TaggedUsers = taggedUsers.Where(t => post.TaggedIds.Contains(t.UserId)).ToList();
            }
            if (!String.IsNullOrEmpty(post.PlaceId))
            {
                // Place becomes null when no supplied place has the post's PlaceId.
                post.Place = taggedPlaces.FirstOrDefault(p => p.Id == post.PlaceId);
            }
            post.FeedType = feedType;
            post.ShowAttachmentAndThumbnail = showAttachmentAndThumbnail;
            post.ShowMediaAttachments = showMediaAttachments;
            post.FeedUserId = userId;
            // These run only after TaggedUsers and Place are set above, since both builders read
            // them.
            post.DisplayMessage = GetDisplayMessage(post);
            post.DisplayMessageHtml = GetDisplayHtmlMessage(post);
            post.Attachment.Name = post.Attachment.Name.TrimText();
            post.Attachment.Caption = post.Attachment.Caption.TrimText();
            post.Attachment.Description = post.Attachment.Description.TrimText();

            // For each post photo in turn, adds its matching sources widest first. When
            // photoImages is null, PhotoImages is left as it was.
            if (photoImages != null)
            {
                post.PhotoImages = new List<PhotoSource>();
                post.Photos.ForEach(p =>
                {
                    post.PhotoImages.AddRange(
                        photoImages.Where(i => i.PhotoId == p.Photo.GraphPhotoId)
                            .OrderByDescending(i => i.Width)
                    );
                });
            }

            post.ProcessRichText();

            return post;
        }

        /// <summary>
        /// The user built here is never null, so GetUserHtml always returns a link and this
        /// overload always reports success.
        /// </summary>
        private static bool ConvertTaggedText(Tag tag, out string tagMessage)
        {
            var taggedUser = new User
            {
                UserId = tag.Id,
                Name = tag.Name
            };

            tagMessage = GetUserHtml(taggedUser);

            return tagMessage != null;
        }

        /// <summary>
        /// Looks the tag's id up among tagged users first. Only if that fails and the id is the
        /// author's does it link the author.
        /// </summary>
        private static bool ConvertTaggedText(List<User> taggedUsers, Tag tag, User author, out string tagMessage)
        {
            bool retVal = false;
            tagMessage = null;
            if (taggedUsers != null)
            {
                tagMessage = GetUserHtml(taggedUsers.FirstOrDefault(u => u.UserId == tag.Id));
                retVal = tagMessage != null;
            }
            if (!retVal && author != null && tag.Id == author.UserId)
            {
                tagMessage = GetUserHtml(author);
            }
            return tagMessage != null;
        }

        /// <summary>
        /// Appends the "with" users and then the separator and place link, but only when the tagged
        /// message text is not empty. No author is passed, so a message without tags is simply
        /// HTML-encoded.
        /// </summary>
        private static string GetDisplayHtmlMessage(Post post)
        {
            string displayMessage = string.Empty;
            if (!String.IsNullOrEmpty(post.Message))
            {
                displayMessage = GetTaggedText(post.Message, post.MessageTags, post.TaggedUsers);
            }
            if (!string.IsNullOrEmpty(displayMessage))
            {
                if (post.WithTags != null && post.WithTags.Count > 0)
                {
                    string nonHtmlText;
                    displayMessage = string.Format("{0} {1}", displayMessage,
                                                    GetWithUsersHtmlText(post.WithTags, post.TaggedUsers, out nonHtmlText));
                }
                if (post.Place != null)
                {
                    displayMessage = string.Format("{0} {2} {1}", displayMessage,
                                                   GetPlaceHtml(post.Place), StringLibrary.AtPlaceSeparator);
                }
            }

            return displayMessage.TrimText();
        }

        /// <summary>
        /// Plain-text counterpart of GetDisplayHtmlMessage. The "with" text is appended directly
        /// because it already begins with its separator, and the place adds " &lt;separator&gt;
        /// &lt;name&gt;".
        /// </summary>
        private static string GetDisplayMessage(Post post)
        {
            string displayMessage = post.Message;
            if (!String.IsNullOrEmpty(displayMessage))
            {
                if (post.WithTags != null && post.WithTags.Count > 0)
                {
                    displayMessage += GetWithUsersText(post.WithTags, post.TaggedUsers);
                }
                if (post.Place != null)
                {
                    displayMessage += String.Format(" {0} {1}", StringLibrary.AtPlaceSeparator, post.Place.Name);
                }
            }
            return displayMessage.TrimText();
        }

        /// <summary>
        /// Same list building as GetWithUsersHtmlText, using names without links and without the
        /// plain-text em dash removal.
        /// </summary>
        private static string GetWithUsersText(List<string> withTags, List<User> taggedUsers)
        {
            string result = string.Empty;
            string outputWithPrefix = HttpUtility.HtmlDecode(StringLibrary.WithUsersSeparator);
            User taggedUser;
            foreach (string userId in withTags)
            {
                taggedUser = taggedUsers.FirstOrDefault(u => u.UserId == userId);
                if (taggedUser != null)
                {
                    result += string.Format("{0}{1} ", taggedUser.Name,
                                            StringLibrary.WithUsersDelimiter);
                }
            }
            if (!string.IsNullOrEmpty(result))
            {
                result = outputWithPrefix + result.Trim().TrimEnd(StringLibrary.WithUsersDelimiter.ToCharArray());
            }
            return result;
        }
    }
}
