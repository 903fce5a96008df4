/*
 * Holds one subscribed feed. Its settings are read from and written to a channel XML element, and
 * CheckReload fetches it through FeedParser once the refresh interval has elapsed. After a fetch
 * whose first item id differs from the previous one, the owning plugin is notified synchronously
 * on the main canvas's dispatcher, and read markers older than the last fetched item are pruned.
 * GetItems turns the fetched items into list rows and marks those whose id or title hash is in
 * ReadItems with the read icon. Copy duplicates only the stored settings, not the fetched feed or
 * the read markers.
 */
using obraNia.Feed;
using obraNia.Feed.Extension;
using dalnetix;
using dalnetix.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel.Syndication;
using System.Windows.Threading;
using System.Xml;

namespace obraNia
{
    public sealed class Channel : IDeepCloneable<Channel>, IDeepCloneable
    {
        private const int itemsCapacity = 20;

        internal static string DefaultIcon;
        internal static string FailureIcon;
        internal static string ReadIcon;

        private int id;
        private string title;
        private string url;
        private string icon;
        private SyndicationFeed feed;
        private Collection<SyndicationItem> feedItems;

        private Feed.FeedType type;
        private CQuadFeedReader plugin;
        private Action onDataChange;

        /// <summary>
        /// Minutes between fetches; 0 means the feed is fetched only while none is loaded.
        /// </summary>
        private int interval = 15;
        /// <summary>
        /// MinValue makes the first CheckReload always due.
        /// </summary>
        private DateTime nextFetch = DateTime.MinValue;

        public string Url { get { return url; } set { url = value; } }
        public int ID { get { return id; } set { id = value; } }
        /// <summary>
        /// Falls back to the feed's own title when none is configured; StoreConfigurationData
        /// writes the configured field, so the fallback is not saved.
        /// </summary>
        public string Title { get { return string.IsNullOrEmpty(title) ? feed != null ? feed.Title.Text : null : title; } set { title = value; } }
        public int Interval { get { return interval; } set { interval = value; } }
        public SyndicationFeed Feed { get { return feed; } }
        public string Icon { get { return icon; } set { icon = value; } }

        public Dictionary<int, DateTimeOffset> ReadItems { get; private set; }

        public Channel(CQuadFeedReader plugin)
        {
            this.plugin = plugin;
            this.onDataChange = OnDataChanged;
            this.ReadItems = new Dictionary<int, DateTimeOffset>(itemsCapacity);
        }

        public void LoadConfigurationData(XmlReader xml)
        {
            int.TryParse(xml.GetAttribute("id"), out id);
            // TryParse writes 0 on failure, so a missing or bad interval attribute turns refresh
            // off rather than keeping the default 15.
            int.TryParse(xml.GetAttribute("interval"), out interval);
            url = xml.GetAttribute("url");
            title = xml.GetAttribute("title");
            icon = xml.GetAttribute("icon");
        }

        public void StoreConfigurationData(XmlWriter xml)
        {
            xml.WriteStartElement("channel");
                xml.WriteAttributeString("id", id.ToString());
                xml.WriteAttributeString("interval", interval.ToString());
                xml.WriteAttributeString("url", url);
                xml.WriteAttributeString("title", title);
                xml.WriteAttributeString("icon", icon);
            xml.WriteEndElement();
        }

        public void CheckReload()
        {
            // Example: with interval 0, a loaded feed is not fetched again, while a failed load
            // leaves feed null and nextFetch at the current time, so the next call retries.
            if (nextFetch <= DateTime.Now && (interval > 0 || feed == null)) // interval 0 = "off": loaded once
                if (!string.IsNullOrEmpty(Url))
                    CheckReload(false);
        }

        public void CheckReload(bool force)
        {
            try
            {
                if (!string.IsNullOrEmpty(Url))
                {
                    // force only raises the dispatcher priority of the notification; this overload
                    // does not check nextFetch.
                    DispatcherPriority priority = force ? DispatcherPriority.Normal : DispatcherPriority.Background;
                    // The newest id is read before Load replaces feedItems, so it can be compared
                    // with the refreshed first item.
                    string lastID = feedItems != null && feedItems.Count > 0 ? feedItems[0].Id : null;
                    if (Load())
                    {
                        try
                        {
                            if (feedItems != null)
                                if (feedItems.Count > 0)
                                    // only signal changed data on new items
                                    if (lastID == null || lastID != feedItems[0].Id)
                                    {
                                        CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(priority, onDataChange);
                                        // Treats the last item as the oldest; read markers dated
                                        // before its publish date are removed.
                                        CleanupReadItems(feedItems[feedItems.Count - 1].PublishDate);
                                    }
                        }
                        catch (Exception ex)
                        {
                            CLog.logError(GetType().FullName, ex);
                        }
                        finally
                        {
                            // Runs only when Load returned true; a false result without an
                            // exception leaves nextFetch unchanged.
                            nextFetch = DateTime.Now + new TimeSpan(0, interval, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        public bool Load()
        {
            // Clearing first means a failed parse leaves Feed null, while feedItems keeps the
            // previous items.
            feed = null; // clean up current feed
            bool result = false;

            try
            {
                result = FeedParser.Parse(Url, ref feed, ref type);
                if (result)
                    feedItems = feed.Items as Collection<SyndicationItem>;
            }
            catch (SystemException ex)
            {
                // Only these I/O, network, URI and XML errors are logged and postponed by one
                // interval; any other SystemException is rethrown to CheckReload's outer catch,
                // and exceptions not derived from SystemException are not caught here.
                if (ex is System.IO.IOException ||
                    ex is NotSupportedException ||
                    ex is UriFormatException ||
                    ex is System.Net.WebException ||
                    ex is XmlException)
                {
                    CLog.logError(GetType().FullName, Url, ex);
                    nextFetch = DateTime.Now + new TimeSpan(0, interval, 0);
                    return false;
                }
                else
                    throw;
            }

            return result;
        }

        public List<CListeDataItem> GetItems()
        {
            List<CListeDataItem> result = new List<CListeDataItem>(itemsCapacity);
            if (feed != null && feed.Items != null)
                foreach (SyndicationItem item in feed.Items)
                {
                    CListeDataItem cItem = new CListeDataItem();
                    cItem.myText1 = item.PublishDate.DateTime.ToString();
                    cItem.myText2 = item.Title.PlainText();

                    // The key is the hash of the item id, or of the title text when the id is
                    // empty; ReadItems entries must be keyed the same way to match.
                    int ident = !string.IsNullOrEmpty(item.Id) ? item.Id.GetHashCode() : (item.Title != null ? item.Title.Text : string.Empty).GetHashCode();
                    cItem.myIcon = ReadItems.ContainsKey(ident) ? ReadIcon : icon;
                    result.Add(cItem);
                }
            return result;
        }

        public List<SyndicationItem> GetFeedItems()
        {
            // Needs a successful Load first, since the list is built from feedItems.
            return new List<SyndicationItem>(feedItems);
        }

        public SyndicationItem GetItem(int index)
        {
            if (feedItems != null)
                if (index >= 0 && index < feedItems.Count)
                    return feedItems[index];

            return null;
        }

        private void OnDataChanged()
        {
            if (plugin != null)
                plugin.OnDataChanged(1, id);
        }

        private void CleanupReadItems(DateTimeOffset lastPublishDate)
        {
            // Iterates over a snapshot so entries can be removed from the dictionary during the
            // loop.
            foreach (KeyValuePair<int, DateTimeOffset> pair in new List<KeyValuePair<int, DateTimeOffset>>(ReadItems))
                if (pair.Value < lastPublishDate)
                    ReadItems.Remove(pair.Key);
        }

        /// <summary>
        /// Copies the settings and the plugin only; the new channel has no feed, an empty ReadItems
        /// and nextFetch at MinValue, so its first CheckReload fetches.
        /// </summary>
        public Channel Copy()
        {
            return new Channel(plugin)
            {
                id = this.id,
                interval = this.interval,
                url = string.Copy(this.url),
                title = string.Copy(this.title),
                icon = string.Copy(this.icon)
            };
        }

        object IDeepCloneable.Copy()
        {
            return Copy();
        }
    }
}
