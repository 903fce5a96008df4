/*
 * Reads one part of a day's forecast and takes its number from the abschnitt element; the base
 * class receives the same reader.
 */
using System.Xml;

using System.Diagnostics.CodeAnalysis;

namespace prileto_quad_weatherforecast.Core
{
    public sealed class TimeOfDayForecast : BaseForecast
    {
        public TimeOfDayForecast(XmlReader xml)
            : base(xml) { }


        public byte ID
        {
            get { return this.id; }
            internal set { this.id = value; }
        }
        private byte id;

        protected override void LoadXMLDataAdditions(XmlReader xml)
        {
            while (xml.Read())
            {
                if (xml.NodeType != XmlNodeType.Element)
                    continue;

                switch (xml.Name)
                {
                    case "abschnitt":
                        // byte.TryParse sets id to 0 when the text is not a whole number from 0 to
                        // 255.
                        byte.TryParse(xml.ReadString(), out this.id);
                        break;
                }
            }
        }
    }
}
