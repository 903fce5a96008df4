/*
 * Holds one tab's layout attributes and optional title data as read from XML. The values stay
 * strings; CQuadControlTabItem.loadData parses them into numbers.
 */
#pragma warning disable 1591

using System.Xml;
using dalnetix;

namespace prileto_net
{
    internal class CQuadControlTabItemData
    {
        internal string myLeft;
        internal string myTop;
        internal string myWidth;
        internal string myHeight;
        internal string myIcoDownName;
        internal string myIcoTabName;
        internal CTextData myTitelData;

        public CQuadControlTabItemData(XmlReader xml)
        {
            loadXmlData(xml);
        }

        public void loadXmlData(XmlReader xml)
        {
            // Moves past whitespace and declarations to the tab element, so the attributes below
            // are read from that element.
            xml.MoveToContent();

            if (xml.HasAttributes)
            {
                myLeft = xml.GetAttribute("left");
                myTop = xml.GetAttribute("top");
                myWidth = xml.GetAttribute("width");
                myHeight = xml.GetAttribute("height");
                myIcoDownName = xml.GetAttribute("ico_down");
                myIcoTabName = xml.GetAttribute("ico_tab");
            }

            // Reads until its reader ends, so it expects a reader limited to one tab element, such
            // as the subtree CQuadControlTabsData passes. If there are several "txt" elements, the
            // last one wins.
            while (xml.Read())
            {
                switch (xml.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (xml.Name)
                        {
                            case "txt":
                                myTitelData = new CTextData(xml);
                                break;
                        }
                        break;
                }
            }
        }
    }
}
