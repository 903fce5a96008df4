using System.Collections.Generic;

namespace prileto_quad_weatherforecast.Core
{
    /// <summary>
    /// CWeatherRequest clears and refills this list on every GetCountries call. RequestOkay stays
    /// false unless the reply parsed without an "error" element.
    /// </summary>
    public sealed class CWeatherCountries : List<CCountry>
    {
        private bool requestOkay;

        /// <summary>
        /// C'tor default ( default requestOkay=false )
        /// </summary>
        public CWeatherCountries() : this(4) { }

        /// <summary>
        /// capacity initialised c'tor
        /// </summary>
        /// <param name="capacity"></param>
        public CWeatherCountries(int capacity) :
        base(capacity) { }

        /// <summary>
        /// validity get and internal set
        /// </summary>
        public bool RequestOkay
        {
            get { return this.requestOkay; }
            internal set { this.requestOkay = value; }
        }
    }
}
