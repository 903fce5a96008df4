/*
 * Keeps a list of feed channels and a list of selectable icons, and exposes them to the host
 * configuration framework through the IPlugin members. Init reads the icons from the plugin's
 * setup XML. LoadFromArray parses stored channel XML and links each channel to an icon by file
 * name, so Init has to run first for those links to be made. The list, edit, move and delete
 * members all work on the same channels list, whose order is also the order SaveToArray writes
 * back. Validate checks that every stored URL can be parsed.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using de.welvavia.config_framework;
using CERRORLEVEL = de.welvavia.config_framework.EPluginErrorMsgType;

namespace hs_config_feedReader
{
    /// <summary>
    /// Configure the Feed-Reader
    /// </summary>
    public class CConfigFeedReader : IPlugin
    {
        /// <summary>
        /// The interval choices are built once and shared by all instances. The order 0, 5, 15, 30,
        /// 60 is the order offered in the refresh list in OnSelectChild.
        /// </summary>
        static CConfigFeedReader()
        {
            intervals = new List<CComboInterval>(5);
            intervals.Add(new CComboInterval(0));
            intervals.Add(new CComboInterval(5));
            intervals.Add(new CComboInterval(15));
            intervals.Add(new CComboInterval(30));
            intervals.Add(new CComboInterval(60));
        }

        #region IPlugin Member

        /// <summary>
        /// Collects every icon element below the root, using its caption and filename attributes; a
        /// missing attribute gives null. The icons list is never cleared, so a second call appends
        /// duplicates. Errors are logged and not rethrown, and icons read before the failure stay
        /// in the list.
        /// </summary>
        public void Init(string defaultLang, XmlReader xml, CPluginImageManager pim)
        {
            try
            {
                xml.MoveToContent();

                // skip an empty root element
                if (xml.IsEmptyElement == false)
                {
                    while (xml.Read())
                    {
                        if (xml.NodeType == XmlNodeType.Element)
                        {
                            switch (xml.Name)
                            {
                                case "icon":
                                    {
                                        CIcon icon = new CIcon();

                                        icon.Caption = xml.GetAttribute("caption");
                                        icon.FileName = xml.GetAttribute("filename");

                                        icons.Add(icon);
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CQConfig.FW.LogError("Init: " + e.Message);
            }

        }

        /// <summary>
        /// Null data leaves the list unchanged. Parsed channels are appended to any existing ones.
        /// After parsing, the static ID counter is raised past the highest loaded ID; loaded IDs 3
        /// and 7 leave it at 8, so channels made later by CreateChild get IDs that do not repeat
        /// loaded ones.
        /// </summary>
        public void LoadFromArray(byte[] data)
        {
            if (data != null)
            {
                try
                {
                    using (XmlReader r = XmlReader.Create(new MemoryStream(data)))
                    {
                        r.MoveToContent();

                        if (r.IsEmptyElement == false)
                        {
                            //
                            // parse the xml data
                            //
                            while (r.Read())
                            {
                                switch (r.NodeType)
                                {
                                    case XmlNodeType.Element:
                                        {
                                            switch (r.Name)
                                            {
                                                case "channel":
                                                    {
                                                        CChannel channel = new CChannel();

                                                        int value;
                                                        // TryParse yields 0 for a missing or non-numeric id.
                                                        // That value replaces the ID the constructor drew
                                                        // from the counter, so such a channel gets ID 0.
                                                        int.TryParse(r.GetAttribute("id"), out value);
                                                        channel.ID = value;

                                                        int refreshTime;
                                                        // A missing or non-numeric interval also becomes 0,
                                                        // which is shown with the translated text for key
                                                        // "#1-13_interval_off".
                                                        int.TryParse(r.GetAttribute("interval"), out refreshTime);
                                                        channel.Interval = new CComboInterval(refreshTime);

                                                        channel.Url = r.GetAttribute("url");
                                                        channel.Caption = r.GetAttribute("title");
                                                        string iconFilename = r.GetAttribute("icon");
                                                        // The loop has no break, so if several icons share
                                                        // the file name the last one wins. With no match,
                                                        // Icon stays null.
                                                        foreach (CIcon icon in icons)
                                                        {
                                                            if (icon.FileName == iconFilename)
                                                            {
                                                                channel.Icon = icon;
                                                            }
                                                        }

                                                        channels.Add(channel);
                                                        break;
                                                    }
                                            }
                                            break;
                                        }
                                }
                            }
                        }

                        //
                        // update internal variables
                        //
                        foreach (CChannel channel in channels)
                        {
                            // set a unique ID for our new list elements
                            if (CChannel.IDCounter <= channel.ID)
                                CChannel.IDCounter = channel.ID + 1;
                        }
                    }
                }
                catch (Exception e)
                {
                    // The counter adjustment sits inside the try, so on an error it is skipped,
                    // while channels parsed before the error remain in the list.
                    CQConfig.FW.LogError("LoadFromArray: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Writes the format LoadFromArray reads: a project root with one channel element per
        /// channel, in list order. Each element carries id, interval, url, title and icon
        /// attributes. On any failure, data is null.
        /// </summary>
        public void SaveToArray(out byte[] data)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (XmlWriter xmlw = XmlWriter.Create(ms))
                    {
                        xmlw.WriteStartDocument();
                        // write root element
                        xmlw.WriteStartElement("project");
                        foreach (CChannel channel in channels)
                        {
                            xmlw.WriteStartElement("channel");
                            xmlw.WriteAttributeString("id", channel.ID.ToString());
                            // Writes the minutes number, which LoadFromArray parses back through
                            // CComboInterval(int).
                            xmlw.WriteAttributeString("interval", channel.Interval.GetInterval());
                            xmlw.WriteAttributeString("url", channel.Url);
                            xmlw.WriteAttributeString("title", channel.Caption);
                            // A channel without an icon is saved with an empty icon attribute.
                            xmlw.WriteAttributeString("icon", channel.Icon != null ? channel.Icon.FileName : string.Empty);
                            xmlw.WriteEndElement();
                        }
                        // close root element
                        xmlw.WriteEndElement();
                        xmlw.WriteEndDocument();
                        xmlw.Flush();
                    }
                    // Taken after the writer's using block, so the writer has been closed and
                    // everything is in the stream.
                    data = ms.ToArray();
                }
            }
            catch (Exception e)
            {
                CQConfig.FW.LogError("SaveToArray: " + e.Message);
                // data is an out parameter and must be assigned on the failure path as well.
                data = null;
            }
        }

        /// <summary>
        /// Our plugin has no link to other plugins, just leave the list empty
        /// </summary>
        /// <param name="links"></param>
        public void GetLinks(ref List<CPluginLink> links)
        {

        }

        /// <summary>
        /// Return all Feeds
        /// </summary>
        /// <returns></returns>
        public CPluginListItems GetChilds()
        {
            // our feeds
            CPluginListItems plis = new CPluginListItems();
            // don't set our list in alpabetical order
            plis.Sort = false;

            // Each item is keyed by the channel ID and tagged with the channel object itself.
            // OnSelectChild, DeleteChild and the move methods read that tag back.
            foreach (CChannel channel in channels)
            {
                plis.Items.Add(new CPluginListItem(channel.ID, channel));
            }

            return plis;
        }

        /// <summary>
        /// Prepare a Feed for editing
        /// </summary>
        /// <param name="child"></param>
        /// <param name="cfg"></param>
        public void OnSelectChild(CPluginListItem child, CGridFields cfg)
        {
            // If the tag is not a CChannel, only the help topic is set and no fields are added.
            CChannel channel = child.Tag as CChannel;

            cfg.HelpTopic = "/html/lines.html";

            if (channel != null)
            {
                // Field ids 0 to 3 follow display order, and the last argument of each field
                // matches a property name on CChannel.
                CGridFieldStandard caption = new CGridFieldStandard(0, CQConfig.FW.Translate("#1-13_name"), CQConfig.FW.Translate("#1-13_name_comment"), channel, "Caption");
                cfg.Fields.Add(caption);
                CGridFieldStandard url = new CGridFieldStandard(1, CQConfig.FW.Translate("#1-13_url"), CQConfig.FW.Translate("#1-13_url_comment"), channel, "Url");
                cfg.Fields.Add(url);
                // The icon choices are the icons read by Init, passed as an array built from the
                // list.
                CGridFieldList icon = new CGridFieldList(2, CQConfig.FW.Translate("#1-13_icon"), CQConfig.FW.Translate("#1-13_icon_comment"), icons.ToArray(), channel, "Icon");
                cfg.Fields.Add(icon);
                CGridFieldList refresh = new CGridFieldList(3, CQConfig.FW.Translate("#1-13_interval"), CQConfig.FW.Translate("#1-13_interval_comment"), intervals.ToArray(), channel, "Interval");
                cfg.Fields.Add(refresh);
            }
        }

        /// <summary>
        /// Create a new Feed
        /// </summary>
        /// <returns></returns>
        public CPluginListItem CreateChild()
        {
            // The new channel takes the next ID from the static counter, which LoadFromArray has
            // already pushed above the loaded IDs.
            CChannel channel = new CChannel();

            channels.Add(channel);

            return new CPluginListItem(channel.ID, channel);
        }

        public bool DeleteChild(CPluginListItem child)
        {
            if (child != null && child.Tag != null)
            {
                CChannel channel = child.Tag as CChannel;
                // Removes by reference, since CChannel does not override Equals. A tag that is not
                // a CChannel becomes null, and the result is false.
                return channels.Remove(channel);
            }

            return false;
        }

        public CGridFields OnSelectNode()
        {
            // This parameterless overload returns an empty field set.
            CGridFields _output = new CGridFields();

            return _output;
        }

        public void OnItemChanged(CHsBase item, ItemChangedTypes type)
        {
           
        }

        /// <summary>
        /// Every channel is checked instead of stopping at the first failure. Each URL the Uri
        /// constructor rejects, including a null or relative one, adds one error item.
        /// </summary>
        public bool Validate(ref List<CPluginErrorItem> items)
        {
            bool errorFree = true;
            foreach (CChannel channel in channels)
            {
                try
                {
                    // The Uri object is built only to see whether the constructor throws.
                    Uri uri = new Uri(channel.Url);
                }
                catch
                {
                    errorFree = false;
                    items.Add(new CPluginErrorItem(CERRORLEVEL.Error, CQConfig.FW.Translate("#1-13_feed_wrong_url")));
                }
            }

            return errorFree;
        }

        public void Free()
        {
         
        }

        /// <summary>
        /// Moves the channel one place toward the front; the first channel stays put. For example,
        /// the channel at index 2 is removed and reinserted at index 1, swapping with its
        /// neighbour.
        /// </summary>
        public void MoveChildUp(CPluginListItem child)
        {
            CChannel channel = child.Tag as CChannel;

            if (channels.Contains(channel))
            {
                int pos = channels.IndexOf(channel);

                if (pos > 0)
                {
                    channels.Remove(channel);
                    channels.Insert(pos-1, channel);
                }
            }
        }

        public void MoveChildDown(CPluginListItem child)
        {
            CChannel channel = child.Tag as CChannel;

            if (channels.Contains(channel))
            {
                int pos = channels.IndexOf(channel);

                // The last channel stays put. After Remove the list is one shorter, so inserting
                // at pos + 1 places it after its former next neighbour; index 1 of 3 ends at index
                // 2.
                if (pos+1 < channels.Count)
                {
                    channels.Remove(channel);
                    channels.Insert(pos + 1, channel);
                }
            }
        }

        /// <summary>
        /// Sets the help topic shown when the plugin's own node is selected.
        /// </summary>
        public void OnSelectNode(CGridFields fields)
        {
            fields.HelpTopic = "/html/index.html";
        }

        /// <summary>
        /// Called by the framework when our grid has been changed
        /// </summary>
        public void OnGridChanged()
        {

        }

        public bool CanAddChilds()
        {
            // Allows at most 50 channels.
            return channels.Count < 50;
        }

        public bool CanDeleteChilds()
        {
            return channels.Count > 0;
        }

        public bool CanMoveChilds()
        {
            return channels.Count > 1;
        }

        /// <summary>
        /// Drag and drop is not supported, so every drop target is refused.
        /// </summary>
        public bool CanDrop(DragDropDestination destination, CHsBase item, int fieldID)
        {
            return false;
        }

        public void DropOverGrid(CHsBase item, int fieldID)
        {
          
        }

        public CPluginListItem DropOverList(CHsBase item)
        {
            return null;
        }
        #endregion
        /// <summary>
        /// Shared by all instances and filled by the static constructor.
        /// </summary>
        private static List<CComboInterval> intervals;
        /// <summary>
        /// Its order is the display order and the saved order.
        /// </summary>
        private List<CChannel> channels = new List<CChannel>(5);
        /// <summary>
        /// Filled only by Init, and searched by file name in LoadFromArray.
        /// </summary>
        private List<CIcon> icons = new List<CIcon>();
    }
}
