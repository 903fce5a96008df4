/*
 * Holds forecast days, the last sync time and a success flag. SyncTime starts at
 * DateTimeOffset.MinValue, and the constructor's count only sets capacity, so Days starts empty.
 */
using System;
using System.Collections.Generic;

namespace prileto_quad_weatherforecast.Core
{
	public sealed class CWeatherForecast
	{
		public List<DayForecast> Days { get { return days; } }
		public DateTimeOffset SyncTime { get { return syncTime; } internal set { syncTime = value; } }
		public bool RequestOkay { get { return requestOkay; } internal set { requestOkay = value; } }

		private DateTimeOffset syncTime = DateTimeOffset.MinValue;
		private List<DayForecast> days;
		private bool requestOkay;

		public CWeatherForecast(int days)
		{
			this.days = new List<DayForecast>(days);
		}
	}
}
