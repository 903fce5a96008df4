/*
 * Holds the layout data for the device detail area, read from the design XML. The constructor does
 * all the work, so the reader must already stand on the parent element when an instance is
 * created. It scans the children by name and hands each known element to its framework data class,
 * which reads its own attributes. A property whose element never appears stays null, and element
 * names the switch does not list are passed over while reading continues.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Xml;

using dalnetix;

namespace prileto_quad_miele
{
    using Selsatia.QuadClient.Framework.UI;
    using dalnetix.UI.Cell;

    internal sealed class CDeviceDetailData
    {
        // These components are owning, and maintenance
        // Framework icon and text components rendering and lifecycle.
        internal CIconVectorData IconData { get; private set; }
        internal CIconVectorData BubbleData { get; private set; }

        internal CTextData CaptionData { get; private set; }
        internal CTextData RoomData { get; private set; }
        internal CTextData NotificationData { get; private set; }
        internal CLine.Data LineData { get; private set; }
        internal CButtonData IconAction1Data { get; private set; }
        internal CButtonData IconAction2Data { get; private set; }

        internal CDeviceDetailData(XmlReader xml)
        {
            LoadXMLData(xml);
        }

        // Read in document (items window) sub-canvas attributes for this plugin's design layout.
        private void LoadXMLData(XmlReader xml)
        {
            // A self-closing parent has no children and no end tag, so reading on would run past
            // it into sibling content.
            if (!xml.IsEmptyElement)
            {
                // The loop stops at the end tag with this remembered name; a nested element with
                // the same name would end the scan at its own closing tag.
                var node = xml.Name;

                while (xml.Read())
                {
                    switch (xml.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (xml.Name)
                            {
                                case "ico_device":
                                    // Each data constructor gets the reader on its start element,
                                    // and this loop continues from wherever that constructor
                                    // leaves it. If an element name repeats, the later one
                                    // replaces the earlier value.
                                    IconData = new CIconVectorData(xml);
                                    break;
                                case "ico_bubble":
                                    BubbleData = new CIconVectorData(xml);
                                    break;
                                case "txt_caption":
                                    CaptionData = new CTextData(xml);
                                    break;
                                case "txt_room":
                                    RoomData = new CTextData(xml);
                                    break;
                                case "txt_notification":
                                    NotificationData = new CTextData(xml);
                                    break;
                                case "line":
                                    LineData = new CLine.Data(xml);
                                    break;
                                case "ico_action1":
                                    IconAction1Data = new CButtonData(xml);
                                    break;
                                case "ico_action2":
                                    IconAction2Data = new CButtonData(xml);
                                    break;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // Returning leaves the reader on the parent's end tag, so the caller's
                            // next Read moves on to the following sibling.
                            if (xml.Name == node) { return; }
                            break;
                    }
                }
            }
        }
    }
}
