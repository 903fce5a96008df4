/*
 * Fills the shared forecast values from the child elements of the reader's current element,
 * matching the service's element names, and ignores text that fails to parse. Any element it does
 * not know passes as a subtree to LoadXMLDataAdditions, so subclasses can read extra fields
 * without breaking the main loop.
 */
using System;
using System.Globalization;
using System.Xml;

namespace prileto_quad_weatherforecast.Core
{
    public abstract class BaseForecast
    {
        public string Symbol { get; private set; }

        /// <summary>
        /// The nullable values stay null when their element is missing or does not parse, and the
        /// view then shows "?".
        /// </summary>
        public float? TempMax { get; private set; }

        public float? TempMin { get; private set; }

        public string WindDirectionName
        {
            get; private set;
        }

        public float? WindSpeed { get; private set; }

        /// <summary>
        /// Not nullable: a missing or unparsable value leaves 0, which the acronym table shows as
        /// north.
        /// </summary>
        public float WindDirection { get; private set; }

        public float? PrecipitationAmount { get; private set; }

        public float? PrecipitationProbability { get; private set; }

        public BaseForecast(XmlReader xml)
        {
            LoadXMLData(xml);
        }

        /// <summary>
        /// A null reader leaves every property at its default; an empty element is skipped.
        /// </summary>
        protected void LoadXMLData(XmlReader xml)
        {
            if (xml != null)
            {
                xml.MoveToContent();
                if (!xml.IsEmptyElement)
                {
                    while (xml.Read())
                    {
                        XmlNodeType type = xml.NodeType;
                        if (type == XmlNodeType.Element)
                        {
                            switch (xml.Name)
                            {
                                // Maximum temperature
                                case "tmax":
                                    float fTMax;
                                    // ReadString takes the element's text. The invariant culture
                                    // makes "12.5" parse the same under any UI culture, and
                                    // NumberStyles.Number allows thousands separators but no
                                    // exponent.
                                    if (Single.TryParse(xml.ReadString(), NumberStyles.Number, CultureInfo.InvariantCulture, out fTMax))
                                    {
                                        TempMax = fTMax;
                                    }
                                    break;

                                case "tmin":
                                    float fTMin;
                                    // NumberStyles.Float, unlike the other fields, accepts an
                                    // exponent but no thousands separators.
                                    if (Single.TryParse(xml.ReadString(), NumberStyles.Float, CultureInfo.InvariantCulture, out fTMin))
                                    {
                                        TempMin = fTMin;
                                    }
                                    break;

                                case "symbol":
                                    Symbol = xml.ReadString();
                                    break;

                                case "windrichtung":
                                    WindDirectionName = xml.ReadString();
                                    break;

                                case "windrose":
                                    float direction;
                                    if (Single.TryParse(xml.ReadString(), NumberStyles.Number, CultureInfo.InvariantCulture, out direction))
                                    {
                                        WindDirection = direction;
                                    }
                                    break;

                                case "windgeschwindigkeit":
                                    float speed;
                                    if (Single.TryParse(xml.ReadString(), NumberStyles.Number, CultureInfo.InvariantCulture, out speed))
                                    {
                                        WindSpeed = speed;
                                    }
                                    break;

                                case "niederschlagsmenge":
                                    float fPrecipitationAmount;
                                    if (Single.TryParse(xml.ReadString(), NumberStyles.Number, CultureInfo.InvariantCulture, out fPrecipitationAmount))
                                    {
                                        PrecipitationAmount = fPrecipitationAmount;
                                    }
                                    break;

                                case "niederschlagswahrscheinlichkeit":
                                    float fPrecipitationProbability;
                                    if (Single.TryParse(xml.ReadString(), NumberStyles.Number, CultureInfo.InvariantCulture, out fPrecipitationProbability))
                                    {
                                        PrecipitationProbability = fPrecipitationProbability;
                                    }
                                    break;

                                default:
                                    // Disposing the subtree reader leaves the outer reader on that
                                    // element's end tag, so the loop goes on with the next
                                    // sibling.
                                    using (XmlReader subtree = xml.ReadSubtree())
                                    {
                                        LoadXMLDataAdditions(subtree);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empty by default; a subclass overrides it to read elements this class does not know.
        /// </summary>
        protected virtual void LoadXMLDataAdditions(XmlReader xml)
        {
        }
    }
}
