using System.Xml;

using dalnetix;

namespace prileto_quad_weather {
    // One value of a station item, from project data <value title dpt format unit/> (config plug-in 1-2).
    // The quad registers onDPTChanged for the tag DPT; the value is formatted per format and shown in myDisplayText.
    public class CStationItemValue {
        private int myDPT;
        private string myTitle;
        private string myFormat;
        private string myUnit;
        private string myDPTValue = string.Empty;
        // held as object: the value must load where PresentationFramework is missing (tests under Mono)
        private object myText;

        /// <summary>
        /// dpt is required. int.Parse throws when it is missing or not a number, and then the
        /// station item fails to load.
        /// </summary>
        public CStationItemValue(XmlReader _xml) {
            myDPT = int.Parse(_xml.GetAttribute("dpt"));
            myTitle = _xml.GetAttribute("title") ?? string.Empty;
            myFormat = _xml.GetAttribute("format") ?? string.Empty;
            myUnit = _xml.GetAttribute("unit") ?? string.Empty;
        }

        public int DPT {
            get { return myDPT; }
        }

        public string Title {
            get { return myTitle; }
        }

        public string Unit {
            get { return myUnit; }
        }

        public string DPTValue {
            get { return myDPTValue; }
        }

        // the value text of the tile now shown for this value (null while none)
        public CText myDisplayText {
            get { return (CText)myText; }
            set { myText = value; }
        }

        // host callback of the tag (CQuadEnvironment.DelegateOnTagChanged)
        public void onDPTChanged(int _tagId, double _num, string _text) {
            // The text is kept even while no value text is attached, so that Synchronize can show
            // the latest value once one is attached.
            myDPTValue = format(_num, _text);
            if (myText != null) {
                Synchronize();
            }
        }

        public void Synchronize() {
            if (myText != null) {
                myDisplayText._text = myDPTValue;
            }
        }

        /// <summary>
        /// Any other format is a .NET numeric format string in the current culture, e.g. "0.0"
        /// turns 21.46 into "21.5". An empty format gives the general form.
        /// </summary>
        private string format(double _num, string _text) {
            switch (myFormat) {
                case CQuadWeatherConst.FORMAT_BOOLEAN:
                    return _num != 0 ? CQuadWeatherConst.KEY_ON : CQuadWeatherConst.KEY_OFF;
                case CQuadWeatherConst.FORMAT_TEXT:
                    return _text ?? string.Empty;
                default:
                    return _num.ToString(myFormat);
            }
        }
    }
}
