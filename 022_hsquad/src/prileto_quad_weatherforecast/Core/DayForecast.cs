/*
 * Reads the forecast for one day from a day element. The base class receives the reader, and this
 * class's override takes the datum element as the date. It turns each tagesabschnitte subtree into
 * a time-of-day forecast in the next free slot of a four-slot array.
 */
using System;
using System.Xml;

using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace prileto_quad_weatherforecast.Core
{
    public class DayForecast : BaseForecast
    {
        private DateTimeOffset date;
        private byte partNo;

        public DayForecast(XmlReader xml)
            : base(xml) { }

        public DateTimeOffset Date
        {
            get { return this.date; }
        }

        public TimeOfDayForecast[] Parts
        {
            get { return this.parts; }
        }


        /// <summary>
        /// Instance field initializers run before the base constructor, so the array already exists
        /// if base construction calls the override. It holds at most four parts, and unused slots
        /// stay null.
        /// </summary>
        private TimeOfDayForecast[] parts = new TimeOfDayForecast[4];

        protected override void LoadXMLDataAdditions(System.Xml.XmlReader xml)
        {
            while (xml.Read())
            {
                if( xml.NodeType != XmlNodeType.Element ) continue;

                switch (xml.Name)
                {
                    case "datum":
                        string datetime = xml.ReadString();

                        if (datetime != null)
                        {
                            try
                            {
                                // The date is parsed in the invariant culture with the exact
                                // year-month-day pattern, and the DateTime converts implicitly to
                                // a DateTimeOffset using the local offset.
                                date = DateTime.ParseExact(datetime, "yyyy-MM-dd", CultureInfo.InvariantCulture );
                            }
                            catch
                            {
                                /// keep empty on error
                            }
                        }

                        break;

                    case "tagesabschnitte":

                        using (XmlReader reader = xml.ReadSubtree())
                        {
                            // partNo counts the parts read so far, so a fifth tagesabschnitte
                            // element would index past the array and throw.
                            this.parts[this.partNo++] = new TimeOfDayForecast(reader);
                        }
                        break;
                }
            }
        }
    }
}
