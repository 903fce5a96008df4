/*
 * A country list plus a flag saying whether the request that filled it succeeded; without an
 * argument it starts with capacity four.
 */
using System.Collections.Generic;

namespace prileto_quad_weatherforecast.Core
{
	public sealed class CWeatherCountries : List<CCountry>
	{
		public bool RequestOkay { get { return requestOkay; } internal set { requestOkay = value; } }
		
		private bool requestOkay;

		public CWeatherCountries() : this(4)
		{
		}

		public CWeatherCountries(int capacity) : base(capacity)
		{
		}
	}
}
