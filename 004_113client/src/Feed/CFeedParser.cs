/*
 * Reads a feed from a URL or file path and returns it through the ref parameters, reporting
 * whether it parsed. The reader skips whitespace, comments and processing instructions and rejects
 * DTDs. Atom 1.0 and RSS 2.0 formatters each test the root element, and the accepting one reads
 * the whole feed.
 */
using System.ServiceModel.Syndication;
using System.Xml;

namespace obraNia.Feed
{
    public static class FeedParser
    {
        public static bool Parse(string url, ref SyndicationFeed feed, ref FeedType type)
        {
            // - Check an MediaType

            type = FeedType.Unknown;
            // An empty or null URL returns false with type Unknown, and feed is left untouched.
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            // - Check Feed Reader Settings

            XmlReaderSettings settings = new XmlReaderSettings();

            settings.IgnoreWhitespace           = true;
            settings.CheckCharacters            = true;
            settings.CloseInput                 = true;
            settings.IgnoreComments             = true;
            settings.IgnoreProcessingInstructions = true;
            settings.ProhibitDtd                = true;

            // The reader fetches the URL itself; network or XML errors are not caught here and
            // reach the caller.
            using (XmlReader xmlReader = XmlReader.Create(url, settings))
            {
                SyndicationFeedFormatter formatter = null;

                // - Determine Feed Type

                Atom10FeedFormatter atomFormatter = new Atom10FeedFormatter();
                Rss20FeedFormatter rssFormatter = new Rss20FeedFormatter();

                // - Forward XmlReader to Content

                if (xmlReader.ReadState == ReadState.Initial)
                {
                    xmlReader.MoveToContent();
                }

                // - Determine the real XmlFeed Type

                if (atomFormatter.CanRead(xmlReader))
                {
                    formatter = atomFormatter;
                    type = FeedType.Atom;
                }

                // Both checks look at the same root element, so if both formatters accept it, RSS
                // wins because it is tested second.
                if (rssFormatter.CanRead(xmlReader))
                {
                    formatter = rssFormatter;
                    type = FeedType.RSS;
                }

                // - Check formatter was initialized

                if (formatter == null)
                {
                    // No formatter recognised the root element; feed stays unchanged.
                    type = FeedType.Unparseable;
                    return false;
                }

                // - Actual done all here work

                formatter.ReadFrom(xmlReader);
                feed = formatter.Feed;

                return true;
            }
        }
    }
}
