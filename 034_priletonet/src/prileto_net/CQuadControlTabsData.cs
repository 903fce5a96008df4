/*
 * Holds the tab strip's layout attributes and the list of parsed tab entries read from XML. Each
 * "tab" element becomes one CQuadControlTabItemData, in document order.
 */
#pragma warning disable 1591

using System.Collections.Generic;
using System.Xml;

namespace prileto_net
{
    internal class CQuadControlTabsData
    {
        internal string myLeft;
        internal string myTop;
        internal string myWidth;
        internal string myHeight;
        internal string myIcoTabEmptyName;
        internal List<CQuadControlTabItemData> myTabDataList;

        public CQuadControlTabsData(XmlReader xml)
        {
            myTabDataList = new List<CQuadControlTabItemData>();
            loadXmlData(xml);
        }

        void loadXmlData(XmlReader xml)
        {
            // Positions the reader on the strip element so its own attributes are read before the
            // loop moves on.
            xml.MoveToContent();

            if (xml.HasAttributes)
            {
                myLeft = xml.GetAttribute("left");
                myTop = xml.GetAttribute("top");
                myWidth = xml.GetAttribute("width");
                myHeight = xml.GetAttribute("height");
                myIcoTabEmptyName = xml.GetAttribute("ico_tab_empty");
            }

            // Reads to the end of the reader, so "tab" elements at any depth below the strip are
            // collected.
            while (xml.Read())
            {
                switch (xml.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (xml.Name)
                        {
                            case "tab":
                                // ReadSubtree limits each tab's parser to that element, because
                                // CQuadControlTabItemData reads until its reader ends. Disposing
                                // the subtree leaves this reader on the tab's end tag, so the loop
                                // continues with the next node.
                                using (XmlReader subtree = xml.ReadSubtree())
                                {
                                    CQuadControlTabItemData _tabItem = new CQuadControlTabItemData(subtree);
                                    myTabDataList.Add(_tabItem);
                                }
                                break;
                        }
                        break;
                }
            }
        }
    }
}
