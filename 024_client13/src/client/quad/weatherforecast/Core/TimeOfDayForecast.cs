/*
 * Holds one section of a day's forecast, adding to the shared values a section number read from
 * the abschnitt element through the base parser's extension hook.
 */
using System.Xml;

namespace prileto_quad_weatherforecast.Core
{
    public sealed class TimeOfDayForecast : BaseForecast
    {
        public byte ID
        {
            get
            {
                return id;
            }
            internal set
            {
                id = value;
            }
        }
        public TimeOfDayForecast(XmlReader xml) : base(xml) { }

        protected override void LoadXMLDataAdditions(XmlReader xml)
        {
            while (xml.Read())
            {
                XmlNodeType nType = xml.NodeType;
                if (nType != XmlNodeType.Element)
                {
                    continue;
                }
                switch (xml.Name)
                {
                    case "abschnitt":
                        // Parses with the current culture; text that is not a whole number from 0
                        // to 255 leaves id at 0, since TryParse writes 0 on failure.
                        byte.TryParse(xml.ReadString(), out id);
                        break;
                }
            }
        }

        private byte id;
    }
}
