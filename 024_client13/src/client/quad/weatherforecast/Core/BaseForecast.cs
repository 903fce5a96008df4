/*
 * Parses the common weather values of a forecast element from XML into mostly nullable properties.
 * LoadXMLData moves to the element and reads its content, converting known child elements with the
 * invariant culture. A property keeps its default when its element is missing or its text does not
 * parse. Every other element is handed, as its own subtree, to LoadXMLDataAdditions, the hook
 * subclasses override to pick up their extra fields. The constructor runs this parse, so overrides
 * execute before the subclass constructor body.
 */
using System.Globalization;
using System.Xml;

namespace prileto_quad_weatherforecast.Core
{
    public abstract class BaseForecast
    {
        public string Symbol { get; private set; }
        public float? TempMax { get; private set; }
        public float? TempMin { get; private set; }

        public string WindDirectionName { get; private set; }

        public float? WindSpeed { get; private set; }
        /// <summary>
        /// Not nullable: stays 0 when windrose is absent or unparsable, while the other numeric
        /// values stay null.
        /// </summary>
        public float WindDirection { get; private set; }
        public float? PrecipitationAmount { get; private set; }
        public float? PrecipitationProbability { get; private set; }

        public BaseForecast(XmlReader xml)
        {
            LoadXMLData(xml);
        }

        protected void LoadXMLData(XmlReader xml)
        {
            if (xml == null)
            {
                return;
            }
            // Skips a declaration or whitespace so the reader stands on the forecast element
            // itself; an empty element has no children to read.
            xml.MoveToContent();
            if (xml.IsEmptyElement)
            {
                return;
            }
            // Known elements are read with ReadString, which consumes their text. After the
            // subtree of an unknown element is disposed, the outer reader sits on that element's
            // end tag, so nothing nested inside it is matched here.
            while (xml.Read())
            {
                XmlNodeType nType = xml.NodeType;
                if (nType == XmlNodeType.Element)
                {
                    switch (xml.Name)
                    {
                        case "tmax":
                            {
                                // NumberStyles.Number accepts a sign, a decimal point and
                                // thousands separators but no exponent, so text like 2.5e1 fails
                                // and leaves TempMax null; the tmin case below uses Float, which
                                // accepts an exponent but no thousands separators.
                                if (float.TryParse(xml.ReadString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var value))
                                {
                                    TempMax = value;
                                }
                            }
                            break;
                        case "tmin":
                            {
                                if (float.TryParse(xml.ReadString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                                {
                                    TempMin = value;
                                }
                            }
                            break;
                        case "symbol":
                            Symbol = xml.ReadString();
                            break;
                        case "windrichtung":
                            WindDirectionName = xml.ReadString();
                            break;
                        case "windrose":
                            {

                                if (float.TryParse(xml.ReadString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var value))
                                {
                                    WindDirection = value;
                                }
                            }
                            break;
                        case "windgeschwindigkeit":
                            {
                                if (float.TryParse(xml.ReadString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var value))
                                {
                                    WindSpeed = value;
                                }
                            }
                            break;
                        case "niederschlagsmenge":
                            {
                                if (float.TryParse(xml.ReadString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var value))
                                {
                                    PrecipitationAmount = value;
                                }
                            }
                            break;
                        case "niederschlagswahrscheinlichkeit":
                            {
                                if (float.TryParse(xml.ReadString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var value))
                                {
                                    PrecipitationProbability = value;
                                }
                            }
                            break;
                        default:
                            // The subtree reader starts before the element, so an override's first
                            // Read lands on the element itself and can match its name.
                            using (XmlReader xmlSub = xml.ReadSubtree())
                            {
                                LoadXMLDataAdditions(xmlSub);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing here, so unknown elements are skipped unless a subclass handles them.
        /// </summary>
        protected virtual void LoadXMLDataAdditions(XmlReader xml)
        {
        }
    }
}
