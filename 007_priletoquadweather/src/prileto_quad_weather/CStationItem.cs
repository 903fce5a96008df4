using System.Windows.Controls;
using System.Xml;

using dalnetix;

namespace prileto_quad_weather {
    // Design of a tile (design.xml, element station_item; its left/top/width/height are the tiles' area, read by the quad):
    // <station_item left top width height>
    //   <ico_bg .../> <ico .../> <txt_caption .../>              tile background, station icon (project icon), caption
    //   <values count="1|2|3"> <txt_title/><txt_value/><txt_unit/> ... one triple per value line </values>
    // </station_item>   positions relative to the tile; a tile with one value shows no title
    public class CStationItemData {
        public CIconVectorData Background;
        public CIconVectorData Icon;
        public CTextData Caption;
        // [count - 1][line]: the texts of the value lines of a tile with count values
        public CTextData[][] Titles = new CTextData[3][];
        public CTextData[][] Values = new CTextData[3][];
        public CTextData[][] Units = new CTextData[3][];

        public CStationItemData(XmlReader _xml) {
            // Every line slot exists for each count from the start. A design that lacks some texts
            // leaves null entries rather than short arrays.
            for (int i = 0; i < 3; i++) {
                Titles[i] = new CTextData[i + 1];
                Values[i] = new CTextData[i + 1];
                Units[i] = new CTextData[i + 1];
            }
            if (_xml.IsEmptyElement) {
                return;
            }
            string _end_name = _xml.Name;
            int _count = 0, _title = 0, _value = 0, _unit = 0;
            while (_xml.Read()) {
                if (_xml.NodeType == XmlNodeType.EndElement && _xml.Name == _end_name) {
                    break;
                }
                if (_xml.NodeType == XmlNodeType.Element) {
                    switch (_xml.Name) {
                        case "ico_bg":
                            Background = new CIconVectorData(_xml);
                            break;
                        case "ico":
                            Icon = new CIconVectorData(_xml);
                            break;
                        case "txt_caption":
                            Caption = new CTextData(_xml);
                            break;
                        case "values":
                            // An invalid or missing count becomes 0, and the lines that follow are
                            // then dropped. The line counters restart with each values element.
                            int.TryParse(_xml.GetAttribute("count"), out _count);
                            _title = _value = _unit = 0;
                            break;
                        case "txt_title":
                            setLine(Titles, _count, _title++, _xml);
                            break;
                        case "txt_value":
                            setLine(Values, _count, _value++, _xml);
                            break;
                        case "txt_unit":
                            setLine(Units, _count, _unit++, _xml);
                            break;
                    }
                }
            }
        }

        private static void setLine(CTextData[][] _lines, int _count, int _line, XmlReader _xml) {
            // Lines past count, and any count outside 1..3, are ignored.
            if (_count >= 1 && _count <= 3 && _line < _count) {
                _lines[_count - 1][_line] = new CTextData(_xml);
            }
        }
    }

    // A tile of one station item: caption, icon and its value lines (title, value, unit).
    public class CStationItem : Canvas {
        private CStationItemData myData;
        private CIconVector myBackground;
        private CIconVector myIcon;
        private CText myCaption;
        protected CText[] myTitles;
        protected CText[] myValues;
        protected CText[] myUnits;

        /// <summary>
        /// _count sizes the text arrays, and run reads it back from myValues.Length.
        /// </summary>
        protected CStationItem(CStationItemData _data, int _count) {
            myData = _data;
            myTitles = new CText[_count];
            myValues = new CText[_count];
            myUnits = new CText[_count];
        }

        public void run() {
            myBackground = CIconVector.create(myData.Background, this);
            myIcon = CIconVector.create(myData.Icon, this);
            myCaption = CText.create(myData.Caption, this);
            int _count = myValues.Length;
            for (int i = 0; i < _count; i++) {
                // Only tiles with two or more values get titles, so myTitles keeps null entries on
                // a single-value tile.
                if (_count > 1) {
                    myTitles[i] = CText.create(myData.Titles[_count - 1][i], this);
                }
                // [_count - 1] picks the layout written for a tile with this many values.
                myValues[i] = CText.create(myData.Values[_count - 1][i], this);
                myUnits[i] = CText.create(myData.Units[_count - 1][i], this);
            }
        }

        public void clear() {
            if (myBackground != null) {
                myBackground.clear();
            }
            if (myIcon != null) {
                myIcon.clear();
            }
            if (myCaption != null) {
                myCaption.clear();
            }
            foreach (CText[] _texts in new CText[][] { myTitles, myValues, myUnits }) {
                foreach (CText _text in _texts) {
                    if (_text != null) {
                        _text.clear();
                    }
                }
            }
        }

        public string HeaderCaption {
            set { setText(myCaption, value); }
        }

        public string HeaderIcon {
            set {
                // A null or empty value keeps the icon from the design.
                if (myIcon != null && !string.IsNullOrEmpty(value)) {
                    myIcon._icon = value;
                }
            }
        }

        public string Unit1 {
            set { setText(myUnits[0], value); }
        }

        public string Value1 {
            set { setText(myValues[0], value); }
        }

        /// <summary>
        /// A text that was never created ignores the value, so setters do nothing for texts missing
        /// from the design.
        /// </summary>
        protected static void setText(CText _text, string _value) {
            if (_text != null) {
                _text._text = _value;
            }
        }
    }

    // tile with one value
    public class CStationItem1 : CStationItem {
        public CStationItem1(CStationItemData _data) : this(_data, (int)CQuadWeatherConst.TYPE.BASIC) {
        }

        /// <summary>
        /// This protected constructor lets subclasses pass a larger count down the chain to
        /// CStationItem.
        /// </summary>
        protected CStationItem1(CStationItemData _data, int _count) : base(_data, _count) {
        }

        public CText myValue1 {
            get { return myValues[0]; }
        }
    }

    // tile with two values
    public class CStationItem2 : CStationItem1 {
        public CStationItem2(CStationItemData _data) : this(_data, (int)CQuadWeatherConst.TYPE.EXTEND_2) {
        }

        protected CStationItem2(CStationItemData _data, int _count) : base(_data, _count) {
        }

        public string Title1 {
            set { setText(myTitles[0], value); }
        }

        public string Title2 {
            set { setText(myTitles[1], value); }
        }

        public string Unit2 {
            set { setText(myUnits[1], value); }
        }

        public string Value2 {
            set { setText(myValues[1], value); }
        }

        public CText myValue2 {
            get { return myValues[1]; }
        }
    }

    // tile with three values
    public class CStationItem3 : CStationItem2 {
        /// <summary>
        /// This calls CStationItem2's protected constructor with 3, so all arrays hold three slots.
        /// </summary>
        public CStationItem3(CStationItemData _data) : base(_data, (int)CQuadWeatherConst.TYPE.EXTEND_3) {
        }

        public string Title3 {
            set { setText(myTitles[2], value); }
        }

        public string Unit3 {
            set { setText(myUnits[2], value); }
        }

        public string Value3 {
            set { setText(myValues[2], value); }
        }

        public CText myValue3 {
            get { return myValues[2]; }
        }
    }
}
