/*
 * Turns feed text into single-line plain text using precompiled regular expressions. Carriage
 * returns are removed and other line and tab breaks become spaces. At Standard level HTML entities
 * are then decoded and tags stripped; at Rigorous level a paired tag is removed together with its
 * content. Runs of spaces are collapsed and the ends trimmed. The TextSyndicationContent overloads
 * pass the content's Text through, returning null for null content.
 */
using System.ServiceModel.Syndication;
using System.Text.RegularExpressions;
using System.Web;

namespace obraNia.Feed.Extension
{
    public static class FeedExtensions
    {
        #region patterns

        #region Constants

        /// <summary>
        /// Carriage returns are deleted rather than turned into spaces, so "\r\n" yields one space
        /// after the next pattern runs.
        /// </summary>
        private const string carriageReturnPattern  = @"[\r\u000D]+";
        private const string controlsPattern        = @"[\n\t\u2028\u0009]+";
        /// <summary>
        /// Matches one opening or closing tag with its attributes, but not the text between tags.
        /// </summary>
        private const string tagsPattern            = @"<[/]?\w+[^>]*?>";
        /// <summary>
        /// The backreference \1 requires a closing tag with the same name, so
        /// "&lt;b&gt;Hi&lt;/b&gt;" is removed whole. If no closing tag follows, as in
        /// "&lt;br/&gt;", the optional group fails and only the tag itself goes. IgnoreCase makes
        /// "&lt;B&gt;…&lt;/b&gt;" match too.
        /// </summary>
        private const string tagsContentPattern     = @"<[/]?(\w+)\s*\w*[^>]*?>(.*?</\1>)?"; // (tag (.content) /tag) escape result
        /// <summary>
        /// Only plain spaces are collapsed; tabs and newlines have already become spaces by this
        /// point.
        /// </summary>
        private const string spacesPattern          = @"[ ]{2,}";

        #endregion

        // compile regex expression only once and reuse it
        static readonly Regex carriageReturnRegex   = new Regex(carriageReturnPattern, RegexOptions.Compiled);
        static readonly Regex controlsRegex         = new Regex(controlsPattern,       RegexOptions.Compiled);
        static readonly Regex tagsRegex             = new Regex(tagsPattern,           RegexOptions.Compiled | RegexOptions.IgnoreCase);
        static readonly Regex tagsContentRegex      = new Regex(tagsContentPattern,    RegexOptions.Compiled | RegexOptions.IgnoreCase);
        static readonly Regex spacesRegex           = new Regex(spacesPattern,         RegexOptions.Compiled);

        #endregion

        /// <summary>
        /// _0 has the same value as Minor.
        /// </summary>
        public enum ConsolidationLevel : byte
        {
            Minor       = 0,
            Standard    = 1,
            Rigorous    = 2,
            _0          = Minor,
        }

        /// <summary>
        /// For example, "&lt;b&gt;Hi&lt;/b&gt;  there\r\n" at Standard becomes "Hi there". At
        /// Rigorous the whole "&lt;b&gt;Hi&lt;/b&gt;" element is removed, leaving "there". Null or
        /// empty text is returned unchanged.
        /// </summary>
        public static string PlainText(this string text, ConsolidationLevel level)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // Remove Control-Characters
            text = carriageReturnRegex.Replace(text, string.Empty);
            text = controlsRegex      .Replace(text, " ");

            // Minor stops after the control-character step. Decoding comes before tag removal, so
            // encoded tags such as "&lt;b&gt;" are turned into real tags and then stripped too.
            if (level > ConsolidationLevel.Minor)
            {
                // Decode Hypertext String
                text = HttpUtility.HtmlDecode(text);

                // Remove Tags and (inside Content)
                text = level == ConsolidationLevel.Rigorous ? tagsContentRegex.Replace(text, string.Empty)
                                                            : tagsRegex       .Replace(text, string.Empty);
            }

            // Runs after tag removal, so gaps left by removed tags are collapsed as well.
            text = spacesRegex.Replace(text,  " ");
            text = text.Trim();

            return text;
        }

        /// <summary>
        /// Standard is the default level: entities are decoded and tags removed, but text between
        /// tags is kept.
        /// </summary>
        public static string PlainText(this string text)
        {
            return PlainText(text, ConsolidationLevel.Standard);
        }

        /// <summary>
        /// Returns null for null content instead of throwing.
        /// </summary>
        public static string PlainText(this TextSyndicationContent content, ConsolidationLevel level)
        {
            if (content == null)
            {
                return null;
            }

            return PlainText(content.Text, level);
        }

        public static string PlainText(this TextSyndicationContent content)
        {
            return PlainText(content, ConsolidationLevel.Standard);
        }
    }
}
