using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Syndication;
using System.Xml;
using System.Xml.Linq;
using obraNia.Feed;
using obraNia.Feed.Extension;
using Xunit;

namespace QuadClient.Tests.FeedReader
{
    // The feed reader quad (004): the sample channels as config plug-in 1-13 writes them, loaded and parsed through
    // FeedParser as Channel.Load does, from the sample feeds (samples/web) served over HTTP on 127.0.0.1.
    // CQuadFeedReader, CFeedItemFrame and Channel (a field of type CQuadFeedReader) are WPF: Mono cannot load them.
    public class FeedReaderTests : IDisposable
    {
        /// <summary>
        /// The listener is bound to a free loopback port chosen per test instance, so tests running
        /// side by side do not clash.
        /// </summary>
        readonly HttpListener server = new HttpListener();
        readonly string web;

        public FeedReaderTests()
        {
            // HttpListener only accepts prefixes that end in '/'. The same string is also the base
            // that request urls and channel urls are built on.
            web = "http://127.0.0.1:" + Repo.FreePort() + "/";
            server.Prefixes.Add(web);
            server.Start();
            // Only one request is accepted at a time. Serve re-arms the listener for the next one.
            server.BeginGetContext(Serve, null);
        }

        // a static file server over samples/web
        void Serve(IAsyncResult result)
        {
            HttpListenerContext context;
            // The listener is re-armed before the file is served, so a later request is not held
            // up by this one. After Dispose closes the listener, EndGetContext throws. The catch
            // then ends the loop without re-arming.
            try { context = server.EndGetContext(result); server.BeginGetContext(Serve, null); }
            catch (Exception) { return; }
            // AbsolutePath always starts with '/', so it joins straight onto the samples folder.
            string file = Repo.Sample("web") + context.Request.Url.AbsolutePath;
            if (File.Exists(file))
            {
                byte[] data = File.ReadAllBytes(file);
                context.Response.OutputStream.Write(data, 0, data.Length);
            }
            else context.Response.StatusCode = 404;
            // Close sends the response in both cases; a 404 goes out with an empty body.
            context.Response.Close();
        }

        public void Dispose()
        {
            server.Close();
        }

        // the url of the n-th <channel> of the sample project data (config plug-in 1-13), pointed at this server
        string ChannelUrl(int n)
        {
            XElement project = XElement.Load(Repo.Sample("quadconfig/plugins/1-13_505.xml"));
            // The config stores channel urls against port 8000, and only that prefix is rewritten.
            // Links inside the served feeds keep port 8000, which is why the item assertions below
            // expect it.
            return project.Elements("channel").ElementAt(n).Attribute("url").Value.Replace("http://127.0.0.1:8000/", web);
        }

        // Channel.Load: FeedParser.Parse(Url, ref feed, ref type)
        static SyndicationFeed Load(string url, FeedType expected)
        {
            // Parse fills both ref arguments, so their starting values only matter if it returns
            // early.
            SyndicationFeed feed = null;
            FeedType type = FeedType.Unknown;
            Assert.True(FeedParser.Parse(url, ref feed, ref type));
            Assert.Equal(expected, type);
            return feed;
        }

        [Fact]
        public void LoadsTheRssChannelWithItsArticlesAndImages()
        {
            SyndicationFeed rss = Load(ChannelUrl(0), FeedType.RSS);
            Assert.Equal("Haus-Nachrichten", rss.Title.Text);

            // what the article list and the article frame show: plain title and summary, enclosed image or media thumbnail, link
            List<SyndicationItem> items = rss.Items.ToList();
            // PlainText decodes entities, so the feed's escaped ampersand compares as "&".
            Assert.Equal(new[] { "Einfahrt: Bewegung erkannt", "Wartung & Update" }, items.Select(i => i.Title.PlainText()));
            Assert.Equal("Das System wurde aktualisiert.", items[1].Summary.PlainText());
            // Single fails unless the item has exactly one enclosure link.
            SyndicationLink image = items[0].Links.Single(l => l.RelationshipType == "enclosure");
            Assert.Equal(new Uri("http://127.0.0.1:8000/cam1.jpg"), image.Uri);
            Assert.StartsWith("image/", image.MediaType);
            // The thumbnail is matched by local name only; its namespace is not checked.
            SyndicationElementExtension thumbnail = items[1].ElementExtensions.Single(e => e.OuterName == "thumbnail");
            Assert.Equal("http://127.0.0.1:8000/cam1.jpg", thumbnail.GetObject<XElement>().Attribute("url").Value);
            Assert.Equal(new Uri("http://127.0.0.1:8000/index.html"), items[0].Links.Single(l => l.RelationshipType == "alternate").Uri);
        }

        [Fact]
        public void LoadsTheAtomChannelWithItsTextContentAndImage()
        {
            SyndicationItem entry = Load(ChannelUrl(1), FeedType.Atom).Items.Single();
            Assert.Equal("Gewitterwarnung", entry.Title.Text);
            Assert.Equal("text", entry.Content.Type);
            // The summary must be a prefix of the text content. Note that StartsWith takes the
            // expected prefix first.
            Assert.StartsWith(entry.Summary.Text, ((TextSyndicationContent)entry.Content).Text);
            Assert.Equal("image/jpeg", entry.Links.Single(l => l.RelationshipType == "enclosure").MediaType);
        }

        [Fact]
        public void AnUnreadableChannelFailsAsTheChannelExpects()
        {
            SyndicationFeed feed = null;
            FeedType type = FeedType.Unknown;
            // A 404 is not reported as false: the WebException leaves Parse, so feed and type keep
            // their starting values for the next call.
            Assert.Throws<WebException>(() => FeedParser.Parse(web + "missing.xml", ref feed, ref type));   // Channel.Load catches it
            // An HTML page is readable but not a feed: Parse returns false, marks it Unparseable
            // and leaves feed null.
            Assert.False(FeedParser.Parse(web + "index.html", ref feed, ref type));
            Assert.Equal(FeedType.Unparseable, type);
            Assert.Null(feed);
        }

        /// <summary>
        /// Level _0 keeps tags and entities and only collapses repeated spaces. Standard also
        /// decodes entities, strips tags and turns newline plus tab into one space. Rigorous drops
        /// a tag together with its content and collapses the spaces left behind.
        /// </summary>
        [Theory]
        [InlineData(FeedExtensions.ConsolidationLevel._0, "<b>A &amp;</b>  B", "<b>A &amp;</b> B")]
        [InlineData(FeedExtensions.ConsolidationLevel.Standard, "<b>A &amp;</b>\n\tB", "A & B")]
        [InlineData(FeedExtensions.ConsolidationLevel.Rigorous, "A <i>x</i> B", "A B")]
        [InlineData(FeedExtensions.ConsolidationLevel.Rigorous, "A <i>x</i> B <i>y</i> C", "A B C")]
        public void PlainTextDecodesAndStripsPerLevel(FeedExtensions.ConsolidationLevel level, string text, string plain)
        {
            Assert.Equal(plain, text.PlainText(level));
        }
    }
}
