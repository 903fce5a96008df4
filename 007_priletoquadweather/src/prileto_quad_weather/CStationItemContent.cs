using System;
using System.Collections.Generic;
using System.Xml;

namespace prileto_quad_weather {
    // One station item of the project data (config plug-in 1-2):
    // <station_item caption icon="x.xaml"><value title dpt format unit/>{1..3}</station_item>
    public class CStationItemContent {
        public List<CStationItemValue> myValueList;
        private string myCaption;
        private string myIcon;

        /// <summary>
        /// Reads a station_item from a reader on its start tag and leaves the reader on the
        /// matching end tag, or on the element itself when it is empty. Children other than value
        /// are skipped.
        /// </summary>
        public CStationItemContent(XmlReader _xml) {
            myValueList = new List<CStationItemValue>();
            myCaption = _xml.GetAttribute("caption") ?? string.Empty;
            myIcon = _xml.GetAttribute("icon");
            if (!_xml.IsEmptyElement) {
                string _end_name = _xml.Name;
                while (_xml.Read()) {
                    if (_xml.NodeType == XmlNodeType.EndElement && _xml.Name == _end_name) {
                        break;
                    }
                    if (_xml.NodeType == XmlNodeType.Element && _xml.Name == "value") {
                        myValueList.Add(new CStationItemValue(_xml));
                    }
                }
            }
            // a tile shows one to three values
            if (ContentType < (int)CQuadWeatherConst.TYPE.BASIC || ContentType > (int)CQuadWeatherConst.TYPE.EXTEND_3) {
                throw new FormatException("station_item '" + myCaption + "': " + myValueList.Count + " values");
            }
        }

        /// <summary>
        /// The number of values is the tile type, so the TYPE codes from BASIC to EXTEND_3 are
        /// compared with the count directly.
        /// </summary>
        public int ContentType {
            get { return myValueList.Count; }
        }

        public string Caption {
            get { return myCaption; }
        }

        public string Icon {
            get { return myIcon; }
        }

        // shows the current values in the value texts of the tile
        public void Synchronize() {
            foreach (CStationItemValue _value in myValueList) {
                _value.Synchronize();
            }
        }
    }
}
