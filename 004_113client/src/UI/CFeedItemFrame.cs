/*
 * Shows one syndication item at a time in a text-list frame, with its title, summary text, an
 * optional picture and an action bar. Design data is parsed once into a static Data object that
 * all instances share, and that object may also be handed to CTextFrame. After run has wired the
 * action bar and the callbacks, Show stores the channel and the item list. View then picks the
 * item at Position, prepares its image, text, link and full content, and records the item in the
 * channel's read list. Image and link lookup use static predicate delegates over the item's links
 * and element extensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Cache;
using System.ServiceModel.Syndication;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;
using obraNia.Feed.Extension;
using dalnetix;
using dalnetix.CSC._05_systemTypes;
using dalnetix.UI.Frame;
using dalnetix.UI.Panel;

namespace obraNia.UI
{
    /// <summary>
    /// Represetns the news feed view.
    /// </summary>
    public sealed class CFeedItemFrame : CTextListFrame<SyndicationItem>
    {
        /// <summary>
        /// Predefined data for this instance.
        /// </summary>
        static private Data data = null;



        /// <summary>
        /// Set only through the Document setter. Because that setter uses an as-cast, a view of any
        /// other CFlowDocumentView type leaves this null.
        /// </summary>
        private CFlowDocumentImageView document = null;
        private Channel channel = null;
        /// <summary>
        /// Article link chosen by PrepareLink. It is updated only on a native client, so otherwise
        /// it keeps its earlier value, which starts as null.
        /// </summary>
        private Uri uri = null;
        /// <summary>
        /// Full text content of the current item, or null when the item has none or its content
        /// type is not "text". OnContent shows it in place of the summary.
        /// </summary>
        private string content = null;



        /// <summary>
        /// Aggregates the data for this instance.
        /// </summary>
        new private class Data : CTextFrame.Data
        {

            public Data(XmlReader xml) : base(xml)
            {
            }



            #region Parsing

            /// <summary>
            /// Custom data parsing method.
            /// </summary>
            /// <param name="xml">XML reader.</param>
            protected override void LoadDataAdditions(XmlReader xml)
            {
                // Reads the remaining nodes and skips every node that is not an element. A
                // "document" element feeds the document data, a "bar" element feeds the action bar
                // data, and any other element goes to the base parser.
                while (xml.Read())
                {
                    switch (xml.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (xml.Name)
                            {
                                case "document":
                                    // ReadSubtree gives a reader that covers only the current
                                    // element, so each nested parser consumes exactly that
                                    // element.
                                    using (XmlReader subXML = xml.ReadSubtree())
                                    {
                                        DocumentData = new CFlowDocumentImageView.Data(subXML);
                                    }
                                    break;
                                case "bar":
                                    using (XmlReader subXML = xml.ReadSubtree())
                                    {
                                        ActionBarData = new CActionBar<CCustomClickArea, CCustomClickArea.Data>.Data(subXML);
                                    }
                                    break;
                                default:
                                    using (XmlReader subXML = xml.ReadSubtree())
                                    {
                                        base.LoadDataAdditions(subXML);
                                    }
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            #endregion
        }



        /// <summary>
        /// New instance.
        /// </summary>
        public CFeedItemFrame() : base()
        {
        }

        #region Propertyes

        /// <inheritdoc />
        public override string Header
        {
            get
            {
                // Null when there is no item or the item has no title, so callers must allow for a
                // missing header.
                return Item != null && Item.Title != null ? Item.Title.Text : null;
            }
        }

        /// <inheritdoc />
        public override string Content
        {
            get
            {
                return Item != null && Item.Summary != null ? Item.Summary.PlainText() : null;
            }
        }

        /// <inheritdoc />
        override protected CFlowDocumentView Document
        {
            get
            {
                return document;
            }
            set
            {
                document = value as CFlowDocumentImageView;
            }
        }



        private bool IsNative
        {
            get
            {
                return CQuadEnvironment._item.ClientType == clientType._SYSTEM;
            }
        }

        private bool HasLink
        {
            get
            {
                return uri != null;
            }
        }

        private bool HasImage
        {
            get
            {
                // Dereferences document, so it is valid only after CreateDocument has assigned an
                // image view.
                return document.Image.Source != null;
            }
        }

        private bool HasContent
        {
            get
            {
                return !string.IsNullOrEmpty(content);
            }
        }

        #endregion



        #region Loadings

        static private readonly Func<SyndicationLink, bool> messageLinkFunction = delegate (SyndicationLink link)
        {
            // When a relationship type is given, only "alternate" or "via" is accepted. When there
            // is none, any link with a Uri is accepted. For example, rel "self" is rejected, while
            // a link with no rel and a set Uri is accepted.
            return link.RelationshipType != null ? link.RelationshipType.Equals("alternate") || link.RelationshipType.Equals("via") : link.Uri != null;
        };

        static private readonly Func<SyndicationLink, bool> imageLinkFunction = delegate (SyndicationLink link)
        {
            // Accepts only enclosure links whose media type starts with "image/". For example,
            // "image/jpeg" matches and "audio/mpeg" does not.
            return link.RelationshipType != null && link.MediaType != null && link.RelationshipType.Equals("enclosure") && link.MediaType.StartsWith("image/");
        };

        static private readonly Func<SyndicationElementExtension, bool> imageExtensionFunction = delegate (SyndicationElementExtension element)
        {
            // Compares only the outer name "thumbnail", so a thumbnail element in any namespace
            // matches.
            return element.OuterName.Equals("thumbnail");
        };

        /// <summary>
        /// Loads the design data.
        /// </summary>
        /// <param name="xml">XML reader.</param>
        static public void LoadDesignData(XmlReader xml)
        {
            // Only the first call parses; later calls ignore their reader. The base frame's data
            // is filled only if it is still empty.
            if (data == null)
            {
                data = new Data(xml);
            }
            if (CTextFrame.data == null)
            {
                CTextFrame.data = data;
            }
        }

        /// <summary>
        /// Executes after the instance is created.
        /// </summary>
        /// <param name="onList">On "List" button handler.</param>
        new public void run(CQuadSubControl.DelegateOnClick onList)
        {
            base.run(onList, OnContent, OnLink);

            // Slot 2 is later enabled by PrepareContent according to HasContent, and slot 3 by
            // PrepareLink according to HasLink. Both take their icon and text from the shared
            // design data.
            ActionBar[1].Text = string.Empty;

            ActionBar[2].Icon = data.ActionBarData[2].IconData._icon;
            ActionBar[2].Text = data.ActionBarData[2].TextData._text;

            ActionBar[3].Icon = data.ActionBarData[3].IconData._icon;
            ActionBar[3].Text = data.ActionBarData[3].TextData._text;
            // On a non-native client the link slot stays disabled and without text, because
            // PrepareLink changes it only when IsNative is true.
            if (!IsNative)
            {
                ActionBar[3].Active = false;
                ActionBar[3].Text = null;
            }
        }

        /// <summary>
        /// Shows the frame.
        /// </summary>
        /// <param name="channel">Parent channel.</param>
        /// <param name="items">List of articles.</param>
        /// <param name="position">Position of the current article.</param>
        public void Show(Channel channel, List<SyndicationItem> items, int position)
        {
            // The channel must be stored before Show, because View ends in MarkAsRead, which
            // writes into channel.ReadItems.
            this.channel = channel;
            Show(items, position);
        }

        /// <inheritdoc />
        public override void Show(List<SyndicationItem> items, int position)
        {
            base.Show(items, position);

            View();
        }

        /// <inheritdoc />
        override protected void CreateDocument()
        {
            Document = new CFlowDocumentImageView(data.DocumentData as CFlowDocumentImageView.Data, this);
        }

        /// <inheritdoc />
        override protected void View()
        {
            base.View();

            // Position comes from base.Show. Item is reassigned here so that every Prepare step
            // reads the newly selected article.
            Item = Items[Position];
            

            Selector._text = Item.Title.PlainText(FeedExtensions.ConsolidationLevel._0);
            PrepareImage();
            PrepareText(Item.Summary.PlainText());
            PrepareLink();
            PrepareContent();

            MarkAsRead();
        }

        private void MarkAsRead()
        {
            // The key is the hash of Id when Id is non-empty; otherwise it is the hash of the
            // title text, or of an empty string when there is no title. Items with equal keys
            // share one entry, which holds the publish date.
            int code = !string.IsNullOrEmpty(Item.Id) ? Item.Id.GetHashCode() : (Item.Title != null ? Item.Title.Text : string.Empty).GetHashCode();
            channel.ReadItems[code] = Item.PublishDate;
        }

        private void PrepareContent()
        {
            if (Item != null && Item.Content != null)
            {
                // Only content of type "text" is kept. Html, xhtml or other types are logged and
                // treated as absent, which disables slot 2.
                if (Item.Content.Type.Equals("text"))
                {
                    content = (Item.Content as TextSyndicationContent).Text;
                }
                else
                {
                    content = null;
                    CLog.logInfo(GetType().Name, Item.Content.ToString());
                }
            }
            else
            {
                content = null;
            }
            ActionBar[2].Active = HasContent;
        }

        private void PrepareImage()
        {
            if (Item != null)
            {
                // reset
                document.Image.Source = null;
                // Clears the previous item's picture and figure first. The figure is inserted
                // again only when a new source is found.
                Document.Paragraph.Inlines.Remove(document.Figure);

                // parse and load
                if (Item.Links != null)
                {
                    // 1.
                    SyndicationLink link = Item.Links.FirstOrDefault(imageLinkFunction);
                    if (link != null)
                    {
                        document.Image.Source = LoadImage(link.Uri);
                    }
                    // 2.
                    else if (Item.ElementExtensions != null)
                    {
                        SyndicationElementExtension extension = Item.ElementExtensions.FirstOrDefault(imageExtensionFunction);
                        if (extension != null)
                        {
                            XAttribute attribute = extension.GetObject<XElement>().Attribute("url");
                            if (attribute != null)
                            {
                                // The "url" attribute must hold an absolute URI, because the
                                // Uri(string) constructor throws UriFormatException on a relative
                                // one.
                                document.Image.Source = LoadImage(new Uri(attribute.Value));
                            }
                        }
                    }

                    // show the figure
                    if (document.Image.Source != null)
                    {
                        // The figure goes in front of the body inline, so the picture appears
                        // before the text.
                        Document.Paragraph.Inlines.InsertBefore(Document.Body, document.Figure);
                    }
                }
            }
        }

        private void PrepareLink()
        {
            if (IsNative)
            {
                if (Item != null && Item.Links != null)
                {
                    SyndicationLink link = Item.Links.FirstOrDefault(messageLinkFunction);
                    // Takes the first link accepted by messageLinkFunction, or null when none
                    // matches, which disables slot 3.
                    uri = link != null ? link.Uri : null;
                }
                else
                {
                    uri = null;
                }
                ActionBar[3].Active = HasLink;
            }
        }



        /// <summary>
        /// Uses a cached copy of an image when one exists and otherwise requests it. The policy is
        /// shared by all loads.
        /// </summary>
        static private readonly RequestCachePolicy imageCachePolicy = new RequestCachePolicy(RequestCacheLevel.CacheIfAvailable);

        BitmapImage LoadImage(Uri uri)
        {
            BitmapImage image = new BitmapImage();
            // Source, cache policy and decode width must be set between BeginInit and EndInit, and
            // loading starts at EndInit.
            image.BeginInit();
            image.UriSource = uri;
            image.UriCachePolicy = imageCachePolicy;
            // Decodes only up to the image control's maximum width. For example, with MaxWidth
            // 320.0 the bitmap is decoded 320 pixels wide, and its height is scaled to keep the
            // aspect ratio.
            image.DecodePixelWidth = (int)document.Image.MaxWidth;
            image.EndInit();
            return image;
        }

        #endregion



        #region Callbacks

        private void OnContent(Point point)
        {
            // The click point is ignored. The full content is shown when present; otherwise the
            // summary is shown again.
            if (HasContent)
            {
                PrepareText(content);
                return;
            }
            PrepareText(Item.Summary.PlainText());
        }

        private void OnLink(Point point)
        {
            if (HasLink)
            {
                // Opens the browser panel on the stored link and does nothing when PrepareLink
                // found none.
                CPanelBrowser._item.showBrowser(uri, true);
            }
        }



        private void ToggleButtonState(bool state)
        {
            // Sets the selector's second action and both arrows to the same state together.
            Selector.Action2Active = state;
            Selector._rightActive = state;
            Selector._leftActive = state;
        }

        #endregion
    }
}
