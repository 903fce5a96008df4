using System;
using System.Linq;
using System.Xml;
using dalnetix;

// this class defines the data for a slider, it will be read by XML-data
namespace prileto_quad_energy
{
    /// <summary>
    /// Layout definition for one slider, read from a single XML element: a background icon, green,
    /// yellow and red foreground icons, and the value text with its unit. A field stays null when
    /// its element is absent.
    /// </summary>
    internal class CSliderData
    {
        internal CIconVectorData myBackgroundIconData;                // shared definition of the background icon
        internal CIconVectorData myForegroundGreenIconData;           // shared definition of the foreground icon
        internal CIconVectorData myForegroundYellowIconData;           // shared definition of the foreground icon
        internal CIconVectorData myForegroundRedIconData;           // shared definition of the foreground icon
        internal CTextData myTextValueData;                           // shared definition of the textblock in the slider
        internal string myUnit;                                     // holds the default unit to display

        internal CSliderData(XmlReader _xml)
        {
            loadXMLData(_xml);      // read settings from XML
        }

        /// <summary>
        /// Reads child elements up to the end tag carrying the outer element's name. Other names
        /// are ignored, a repeated name overwrites the earlier value, and an empty element reads
        /// nothing.
        /// </summary>
        private void loadXMLData(XmlReader _xml)
        {
            if (!_xml.IsEmptyElement)
            {
                String myName = _xml.Name;
                while (_xml.Read())
                {
                    if (_xml.NodeType == XmlNodeType.EndElement)
                    {
                        if (_xml.Name == myName) break;
                    }
                    else if (_xml.NodeType == XmlNodeType.Element)
                    {
                        switch (_xml.Name)
                        {
                            case "ico_background":
                                myBackgroundIconData = new CIconVectorData(_xml);              // a shared vector definition
                                break;
                            case "ico_foreground_green":
                                myForegroundGreenIconData = new CIconVectorData(_xml);            // a shared vector definition
                                break;
                            case "ico_foreground_yellow":
                                myForegroundYellowIconData = new CIconVectorData(_xml);            // a shared vector definition
                                break;
                            case "ico_foreground_red":
                                myForegroundRedIconData = new CIconVectorData(_xml);            // a shared vector definition
                                break;
                            case "text_value":
                                // The unit is read before the reader is handed to CTextData, while
                                // it still sits on text_value. GetAttribute returns null when the
                                // attribute is missing.
                                myUnit = _xml.GetAttribute("unit");
                                myTextValueData = new CTextData(_xml);
                                break;
                        }
                    }
                }
            }
        }
    }
}
