/*
 * Holds the layout data for the single-device item view, read from the item element of the design
 * XML. That data covers the background icon, the navigator, the scroll bar and a nested device
 * detail block. It is built with the reader on that element, dispatches each child by name to its
 * data class, and leaves the reader on the closing tag. A missing child leaves its property null,
 * and the item view checks each one before creating that part.
 */
using System.Xml;

using dalnetix;

namespace prileto_quad_miele
{
    using Selsatia.QuadClient.Framework.UI;
    using dalnetix.UI;

    internal sealed class CItemData
    {
        // Device detail
        internal CDeviceDetailData DeviceDetailData { get; private set; }

        // Background images
        internal CIconVectorData BackgroundData { get; private set; }

        // Item navigator
        internal CNavigatorData NavigatorData { get; private set; }

        // Scroll syncer
        internal CPanelScrollData ScrollBarData { get; private set; }

        internal CItemData(XmlReader xml)
        {
            LoadXMLData(xml);
        }

        // Read in document (overview window) sub-canvas attributes for this plugin's design layout.
        private void LoadXMLData(XmlReader xml)
        {
            // A self-closing item element yields no end tag, so the scan is skipped and all four
            // properties stay null.
            if (!xml.IsEmptyElement)
            {
                var node = xml.Name;

                while (xml.Read())
                {
                    switch (xml.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (xml.Name)
                            {
                                // Background image.
                                case @"ico_bg":
                                    BackgroundData = new CIconVectorData(xml);
                                    break;

                                // Device navigator.
                                case @"navigator":
                                    NavigatorData = new CNavigatorData(xml);
                                    break;

                                // Device navigator scroll bar.
                                case @"scroll":
                                    ScrollBarData = new CPanelScrollData(xml);
                                    break;

                                // Devie detailed info.
                                case @"detail":
                                    // The detail block runs its own loop, which returns on the
                                    // detail end tag, so children such as ico_device never reach
                                    // this switch.
                                    DeviceDetailData = new CDeviceDetailData(xml);
                                    break;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // Only the end tag carrying the remembered name stops the scan;
                            // closing tags of the children just let it continue.
                            if (xml.Name == node) { return; }
                            break;
                    }
                }
            }
        }
    }
}
