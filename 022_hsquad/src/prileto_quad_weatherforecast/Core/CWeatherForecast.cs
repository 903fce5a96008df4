/*
 * Holds the result of a forecast request: a list of day forecasts, the time the service reports as
 * its last update, and whether the request succeeded. The request code fills the list and sets the
 * other two values through their internal setters.
 */
using System;
using System.Collections.Generic;

namespace prileto_quad_weatherforecast.Core
{
    public sealed class CWeatherForecast
    {
        /// <summary>
        /// MinValue marks that no reply has yet supplied a last-update time.
        /// </summary>
        private DateTimeOffset syncTime = DateTimeOffset.MinValue;
        private List<DayForecast> days;
        private bool requestOkay;

        public CWeatherForecast(int days) :
        base()
        {
            this.days = new List<DayForecast>(days);
        }

        public List<DayForecast> Days
        {
            get { return this.days; }
        }

        /// <summary>
        /// valid value for DateTimeOffset after loading request response
        /// </summary>
        public DateTimeOffset SyncTime
        {
            get { return this.syncTime; }
            internal set { this.syncTime = value; }
        }

        public bool RequestOkay
        {
            get { return this.requestOkay; }
            internal set { this.requestOkay = value; }
        }
    }
}
