/*
 * Finds three kinds of spans in post text: bare web addresses, HTML anchors and text emoticons.
 * Each result carries the index and length of the match in the input, so callers can style or
 * replace those spans. The three regexes are built once as static fields and shared by all calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Facebook.Localization;
using Facebook.Services;

namespace Facebook.Models
{
	public static class TextPatternMatcher
	{
		public const string DefaultUriPattern = @"(((http:\/\/|https:\/\/|www\.))([\w\-_]+)+([\w\-\.,@?^=%&amp;:/~\+#]*[\w\-\@?^=%&amp;/~\+#])?)";
		/// <summary>
		/// Group 1 is the href value, which must not start with '#' and must have at least one
		/// character. Group 2 is the anchor text, taken lazily up to the first closing tag.
		/// Matching is case-sensitive.
		/// </summary>
		public const string DefaultHrefPattern = @"<a [^>]*href=\""([^#][^""]*)\""[^>]*>(.*?)<\/a>";

		/// <summary>
		/// Every emoticon must have whitespace on both sides. The whole alternation is optional, so
		/// the regex also matches the empty string at every position where no emoticon stands.
		/// </summary>
		private const string EmoticonPattern =
@"((?<=\s)((?'smile'[\:\=]-?[\)\]])|(?'frown'[\:\=]-?[\(\[])|(?'tongue'[\:\=]-?[Pp])|(?'grin'[\:\=]-?D)|(?'gasp'\:-?[oO])|(?'wink'\;-?\))|(?'glasses'[8B]-?\))|(?'sunglasses'[B8]-?\|)|(?'grumpy'\>\:-?\()|(?'unsure'[\:\=]-?[/\\])|(?'cry'\:\'\()|(?'devil'3\:-?\))|(?'angel'O\:-?\))|(?'kiss'\:-?\*)|(?'heart'\<3)|(?'heart'&lt;3)|(?'heart'\\xe2\\x99\\xa5)|(?'kiki'\^_\^)|(?'squint'-_-)|(?'confused'o\.O)|(?'confused_rev'O\.o)|(?'upset'\>\:-?[oO])|(?'upset'\>_\<)|(?'upset'\>\.\<)|(?'pacman'\:v)|(?'robot':\|\])|(?'colonthree'\:3)|(?'penguin'\<\(\""\))|(?'jdoe'\:jdoe\:)|(?'shark'\(\^\^\^\))|(?'like'\(y\))|(?'like'\:like\:)|(?'like'\(Y\))|(?'poop'\:poop\:))(?=\s))?";

		/// <summary>
		/// With ExplicitCapture, unnamed parentheses do not capture, so every group after group 0
		/// is a named emoticon group. Repeated names such as heart share one group number.
		/// </summary>
		private static readonly Regex EmoticonRegex = new Regex(EmoticonPattern, RegexOptions.ExplicitCapture);
		private static readonly Regex HrefLocator = new Regex(DefaultHrefPattern);
		private static readonly Regex UriLocator = new Regex(DefaultUriPattern, RegexOptions.IgnoreCase);
		public static List<Link> GetUriMatches(string textToMatch)
		{
			var links = new List<Link>();
			if (string.IsNullOrEmpty(textToMatch))
			{
				return links;
			}
			foreach (Match match in UriLocator.Matches(textToMatch))
			{
				if (match.Success)
				{
					try
					{
						var uri = new Uri(PrependMissingProtocol(match.Groups[1].Value), UriKind.Absolute);
						links.Add(new Link(match.Index, match.Length, match.Value, uri));
					}
					catch (UriFormatException x)
					{
						Log.Write(string.Format(CultureInfo.InvariantCulture, "Invalid URI: {0}.", x));
					}
				}
			}
			return links;
		}

		/// <summary>
		/// The href is HTML-decoded before Uri.TryCreate, and relative addresses are accepted.
		/// Anchors with empty text are skipped. The anchor text is unescaped when possible and kept
		/// raw if unescaping throws.
		/// </summary>
		public static List<Link> GetHrefMatches(string text)
		{
			List<Link> links = null;
			var matches = HrefLocator.Matches(text);
			if (matches == null || matches.Count == 0)
			{
				return new List<Link>();
			}
			foreach (Match match in matches)
			{
				var uriString = match.Groups[1].Value;
				var link = match.Groups[2].Value;
				Uri uri = null;
				if (Uri.TryCreate(HttpUtility.HtmlDecode(uriString), UriKind.RelativeOrAbsolute, out uri))
				{
					if (links == null)
					{
						links = new List<Link>();
					}
					if (!string.IsNullOrEmpty(link))
					{
						try
						{
							links.Add(new Link(match.Index, match.Length, Uri.UnescapeDataString(link), uri));
						}
						catch (UriFormatException)
						{
							links.Add(new Link(match.Index, match.Length, link, uri));
						}
					}
				}
			}
			return links;
		}

		public static IEnumerable<Emoticon> FindEmoticons(string text)
		{
			var emoticons = new List<Emoticon>();
			if (string.IsNullOrWhiteSpace(text))
			{
				return emoticons;
			}
			//anything with emoticons need at least one of those characters, saves many regex executions
			if (text.IndexOfAny(new[] { ':', '=', ')', '|', '3', '\\', '_', '>' }) == -1 &&
				!text.Contains("o.O") &&
				!text.Contains("O.o"))
			{
				return emoticons;
			}
			//pad text by 1 to allow emoticon to match without surrounding text
			text = string.Format(@" {0} ", text);

			var matches = EmoticonRegex.Matches(text);
			if (matches == null || matches.Count == 0)
			{
				return emoticons;
			}
			// Because the pattern is optional and the padded string ends in whitespace, the last
			// match is the empty match at the end of the string.
			for (int i = 0; i < matches.Count - 1; i++) // exclude the last pad
			{
				var match = matches[i];
				// Group 0 is skipped. Empty matches have no successful named group and add
				// nothing.
				for (int j = 1; j < match.Groups.Count; j++)
				{
					var group = match.Groups[j];
					if (@group.Success)
					{
						// The group name, such as smile, becomes the emoticon type. Example: "hi
						// :)" is padded to " hi :) ", smile matches at index 4 with length 2, and
						// it is reported at index 3 of the original.
						var emoticonType = EmoticonRegex.GroupNameFromNumber(j);
						bool atEndOfText = false;
						if (@group.Index + @group.Length > text.Length - 1)
						{
							atEndOfText = true;
						}
						// subtract sizeof pad for emoticon position
						emoticons.Add(new Emoticon(@group.Index - 1,
							@group.Length - (atEndOfText ? 1 : 0),
							@group.Value.Substring(0, @group.Length - (atEndOfText ? 1 : 0)),
							emoticonType));
					}
				}
			}
			return emoticons;
		}

		private static string PrependMissingProtocol(string url)
		{
			// If starts with "www", prepend http protocol
			if (url.StartsWith("www", StringComparison.InvariantCultureIgnoreCase))
			{
				url = url.Insert(0, "http://");
			}
			return url;
		}
	}
}
