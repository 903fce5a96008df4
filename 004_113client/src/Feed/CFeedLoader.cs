using System.ServiceModel.Syndication;
using obraNia.UI;
using dalnetix;

namespace obraNia.Feed
{
    /// <summary>
    /// Feed resproducing types.
    /// </summary>
    public enum FeedType : byte
    {
        /// <summary>
        /// Not determined, unsupported.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Represents that the feed type is probably supported but cannot be parsed due to some possible XML errors inside.
        /// </summary>
        Unparseable = 1,
        /// <summary>
        /// Complaint the Atom 1.0 https://en.wikipedia.org/wiki/Atom_(Web_standard)
        /// </summary>
        Atom = 0x0A,
        /// <summary>
        /// Complaint the RSS 2.1 http://en.wikipedia.org/wiki/RSS_(file_format)
        /// </summary>
        RSS = 0x14,
    }
}
