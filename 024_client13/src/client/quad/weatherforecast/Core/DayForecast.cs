/*
 * Extends the shared forecast with the day's date, its weekday name and up to four time-of-day
 * forecasts. Its override of LoadXMLDataAdditions receives each element the base parser does not
 * know. It parses datum into the date and builds a TimeOfDayForecast from each tagesabschnitte
 * subtree in the order they appear.
 */
using System;
using System.Globalization;
using System.Xml;

namespace prileto_quad_weatherforecast.Core
{
    public class DayForecast : BaseForecast
    {
        public DateTimeOffset Date => date;

        public string DayName => dayName;

        public TimeOfDayForecast[] Parts => parts;

        public DayForecast(XmlReader xml) : base(xml)
        {
        }

        /// <summary>
        /// Called from the base constructor, which runs after this class's field initializers, so
        /// parts is already allocated here.
        /// </summary>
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
                    case "datum":
                        {
                            string dateStr = xml.ReadString();
                            if (dateStr != null)
                            {
                                try
                                {
                                    // Expects year-month-day with a four-digit year and two-digit
                                    // month and day. The parsed DateTime becomes a DateTimeOffset
                                    // with the local offset, and dddd gives the full weekday name
                                    // in the current culture. A malformed string throws and is
                                    // swallowed, leaving the date at its default and DayName null.
                                    date = DateTime.ParseExact(dateStr, "yyyy-MM-dd", CultureInfo.CurrentCulture);
                                    dayName = Date.ToString("dddd");
                                }
                                catch
                                { }

                            }
                        }
                        break;
                    case "tagesabschnitte":
                        using (XmlReader xmlSub = xml.ReadSubtree())
                        {
                            // Slots fill in document order, with the first section going to index
                            // 0.
                            parts[partNo++] = new TimeOfDayForecast(xmlSub);
                        }
                        break;
                }

            }
        }

        private DateTimeOffset date;
        private string dayName;
        private byte partNo = 0;
        private TimeOfDayForecast[] parts = new TimeOfDayForecast[4];
    }
}
