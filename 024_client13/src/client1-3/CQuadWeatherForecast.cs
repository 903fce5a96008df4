/*
 * Shows a multi-day weather forecast on a host canvas and lets the user pick a weather station
 * through a configuration popup. run needs the project data first, because it reads server,
 * portalID and interval from it, and show needs run to have created weatherRequest. Forecasts are
 * fetched on a thread-pool thread by RequestWeather and stored in the shared forecast field. The
 * UI dispatcher then renders them, either as an overview of consecutive days or as the parts of
 * one day. A ManualResetEvent lets show and clear wait up to 2.5 seconds for a pending refresh,
 * and a non-repeating timer is restarted after each scheduled fetch.
 */
using dalnetix;
using dalnetix.Core;
using dalnetix.Core.Attribute;
using dalnetix.Core.Extension;
using dalnetix.UI;
using dalnetix.UI.Extension;
using dalnetix.UI.Module;
using prileto_quad_weatherforecast.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;

namespace prileto_quad_weatherforecast
{
	public class CQuadWeatherForecast : IQuadContent
	{
		/// <summary>
		/// Carries three values from UpdateWeatherInfo to RequestWeather on the thread pool: the
		/// dispatcher priority for the redraw, whether to reset the sync event before fetching, and
		/// the day index to show.
		/// </summary>
		private class RequestContext
		{
			private readonly DispatcherPriority priority;
			private readonly bool block;
			private readonly int index;

			internal RequestContext(DispatcherPriority priority, bool block, int index)
			{
				this.priority = priority;
				this.block = block;
				this.index = index;
			}

			public System.Windows.Threading.DispatcherPriority Priority { get { return priority; } }
			internal bool Block { get { return block; } }
			internal int Index { get { return index; } }
		}

		#region Constraints

		private const string pluginPrefix = "1-3_";
		private const string iconFileExtension = ".xaml";
		private const string scale0Format = "N0";
		private const string precipitationAmountUnit = "l/m²"; //unicode U+00b2
		private const string precipitationProbabilityUnit = "%";
		/// <summary>
		/// Milliseconds that show and clear wait on syncEvent before they carry on anyway.
		/// </summary>
		private const int WaitHandleTimeout = 2500;

		/// <summary>
		/// SetLanguageCode falls back to the first entry when neither the translator language nor
		/// the OS language is listed here.
		/// </summary>
		private static readonly string[] validLanguageCodes = { "en", "de", "nl" };

		/// <summary>
		/// string.Equals is ordinal and case-sensitive, so "EN" does not match "en".
		/// </summary>
		private static Predicate<string> CheckLanguageCode(string code)
		{
			return delegate(string item)
			{
				return item.Equals(code);
			};
		}

		#endregion

		#region Static Fields & Accessors

		private static string portalUrl = "http://registration.weather-service.example/wetter";
		/// <summary>
		/// These fields are static, so they are shared by every instance, and the Set* methods fill
		/// each of them only while it is still empty.
		/// </summary>
		private static string countryCode = null;
		private static string countryName = null;
		private static string languageCode = null;
		private static string registrationCode = null;

		/// <summary>
		/// Filled by onDesignData and shared by all instances; while they are null, ShowForecast
		/// skips the background and the frames.
		/// </summary>
		private static CIconVectorData backgroundData = null;
		private static CForecastFrame.Data forecastFrameData = null;

		/// <summary>
		/// Keys are compass points in 22.5-degree steps, and SetWindDiretionAcronyms may overwrite
		/// the values with translated text.
		/// </summary>
		private static Dictionary<float, string> windDirectionAcronyms = new Dictionary<float, string>
		{
			{ 0, "N" }, { 22.5f, "NNE" }, { 45, "NE" }, { 67.5f, "ENE" },
			{ 90, "E" }, { 112.5f, "ESE" }, { 135, "SE" }, { 157.5f, "SSE" },
			{ 180, "S" }, { 202.5f, "SSW" }, { 225, "SW" }, { 247.5f, "WSW" },
			{ 270, "W" }, { 292.5f, "WNW" }, { 315, "NW" }, { 337.5f, "NNW" }
		};

		internal static string CountryCode
		{
			get { return countryCode; }
		}

		internal static string CountryName
		{
			get { return countryName; }
		}

		internal static string LanguageCode
		{
			get { return languageCode; }
		}

		internal static string RegistrationCode
		{
			get { return registrationCode; }
		}

		internal static string PortalUrl
		{
			get { return portalUrl; }
		}

		#endregion

		#region Static Init

		static CQuadWeatherForecast()
		{
		}

		#endregion

		#region Instance Fields

		private string server = "http://data.weather-service.example/dienste/wetter.xml";
		private string iconSet = "s1";
		private string countryID = "mg-49";
		private string temperatureUnit = "°C";
		private SpeedUnit windSpeedUnit = SpeedUnit.KilometerPerHour;

		/// <summary>
		/// Number of stacked frames; onDesignData replaces it from the slots attribute.
		/// </summary>
		private int forecastDayCount = 3;
		/// <summary>
		/// Minutes between scheduled fetches; run creates no timer when this is zero or negative.
		/// </summary>
		private int interval = 15;

		private string portalID;
		private string country;
		private string cityCode;
		private string station;
		private string stationID;
		private CConfigWeatherForecast popupConfig = null;

		private System.Timers.Timer requestTimer = null;
		private CWeatherForecast forecast = null;
		private CWeatherRequest weatherRequest = null;

		private Canvas display = null;
		private Canvas container = null;
		private CIconVector background = null;
		private CQuadSubControl selector = null;
		private CConfigButton configButton = null;
		private readonly List<CForecastFrame> frames;
		/// <summary>
		/// Kept as a typed Action&lt;int&gt; so Dispatcher.BeginInvoke can call OnRefreshDisplay
		/// with the day index.
		/// </summary>
		private Action<int> refreshDisplayCallback = null;

		/// <summary>
		/// Set when a fetch finishes without a redraw, or when OnRefreshDisplay completes; show and
		/// clear wait on it.
		/// </summary>
		private ManualResetEvent syncEvent = null;
		/// <summary>
		/// Index of the day whose parts are shown in detail; OnNext and OnPrevious move it.
		/// </summary>
		private int position = 0;
		private bool configState = false;
		/// <summary>
		/// Becomes true when user-definition data contains a config element or the setup popup is
		/// confirmed; the timer only runs while it is true.
		/// </summary>
		private bool configured = false;

		#endregion

		#region Construction

		public CQuadWeatherForecast()
		{
			// Capacity uses the default of 3 because design data has not arrived yet; the list
			// still grows if more frames are added later.
			frames = new List<CForecastFrame>(forecastDayCount);
		}

		#endregion

		#region Interface IQuadContent

		/// <summary>
		/// Besides storing id and title, this fills the static country, language and wind-direction
		/// data once per process.
		/// </summary>
		public void init(int id, string title)
		{
			_id = id;
			_title = title;
			refreshDisplayCallback = OnRefreshDisplay;

			SetCountryCode();
			SetCountryName();
			SetLanguageCode();
			SetWindDiretionAcronyms();

			CLog.logInfo(GetType().FullName, GetType().FullName + ".Init: " + title);
		}

		public int _id { get; set; }
		public string _title { get; set; }

		private bool pluginIsVisible
		{
			get
			{
				// background exists only when design data held ico_bg. Without it, RequestWeather
				// never dispatches a redraw and only signals syncEvent.
				return background != null && background.IsVisible;
			}
		}

		public void onBroadcast(string msg, string value)
		{
		}

		public void onAbortAction()
		{
			if (popupConfig != null) // hide qualified configuration popup
				popupConfig.hide();
			CTastatur._item.hide(); // hide virtual keyboard too
		}

		public void onHaltPlugin()
		{
			if (requestTimer != null) requestTimer.Close();
			if (syncEvent != null) syncEvent.Close();
		}

		public void onSetConfigState(bool state)
		{
			configState = state;
			// The button is dropped when config mode ends or the plugin is hidden;
			// ShowConfigButton adds its own check on configured.
			if (state && pluginIsVisible)
				ShowConfigButton();
			else
				HideConfigButton();
		}

		public void onDesignData(byte[] data)
		{
			// Only child elements are inspected. An unparsable or missing slots attribute falls
			// back to 3 frames, while slots="5" gives 5.
			using (XmlReader xml = XmlReader.Create(new MemoryStream(data)))
			{
				xml.MoveToContent();
				if (!xml.IsEmptyElement)
				{
					while (xml.Read())
					{
						if (xml.NodeType == XmlNodeType.Element)
						{
							switch (xml.Name)
							{
								case "ico_bg": backgroundData = new CIconVectorData(xml); break;
								case "forecast_frame":
									if (!int.TryParse(xml.GetAttribute("slots"), out forecastDayCount))
										forecastDayCount = 3;
									forecastFrameData = new CForecastFrame.Data(xml);
									break;
							}
						}
					}
				}
			}
		}

		public void onProjectData(byte[] data)
		{
			// Missing server or portalUrl attributes keep the previous values, but portalID,
			// temperatureUnit and iconSet are overwritten with whatever GetAttribute returns.
			// portalUrl is static, so a change reaches every instance.
			if (data != null && data.Length > 0)
			{
				using (XmlReader xml = XmlReader.Create(new MemoryStream(data)))
				{
					xml.MoveToContent();
					string serverUri = xml.GetAttribute("server");
					if (serverUri != null)
						server = serverUri;
					string portalUri = xml.GetAttribute("portalUrl");
					if (portalUri != null)
						portalUrl = portalUri;
					portalID = xml.GetAttribute("portalID");
					// A missing or non-numeric interval falls back to 15 minutes, while "0" leaves
					// run without a timer.
					if (!int.TryParse(xml.GetAttribute("interval"), out interval))
						interval = 15;
					temperatureUnit = xml.GetAttribute("temperatureUnit");
					windSpeedUnit = ConvertToSpeedUnit(xml.GetAttribute("windSpeedUnit"));
					iconSet = xml.GetAttribute("iconSet");
				}
			}
		}

		/// <summary>
		/// If several config elements appear, the last one wins. configured is set even when
		/// attributes are missing, and parse errors are logged, not rethrown.
		/// </summary>
		public void onUserDefData(byte[] data)
		{
			try
			{
				if (data != null && data.Length > 0)
				{
					using (XmlReader xml = XmlReader.Create(new MemoryStream(data)))
					{
						xml.MoveToContent();
						if (!xml.IsEmptyElement)
						{
							while (xml.Read())
							{
								if (xml.NodeType == XmlNodeType.Element)
								{
									switch (xml.Name)
									{
										case "config":
											country = xml.GetAttribute("country");
											countryID = xml.GetAttribute("country_id");
											cityCode = xml.GetAttribute("city_code");
											station = xml.GetAttribute("station");
											stationID = xml.GetAttribute("station_id");
											configured = true;
											break;
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				CLog.logError(GetType().FullName, ex);
			}
		}

		/// <summary>
		/// Writes the same project/config layout that onUserDefData reads back, so the chosen
		/// station persists for the next start.
		/// </summary>
		private void writeUserDefData()
		{
			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					using (XmlWriter xml = XmlWriter.Create(stream))
					{
						xml.WriteStartDocument();
						xml.WriteStartElement("project");

						xml.WriteStartElement("config");
						xml.WriteAttributeString("country", country);
						xml.WriteAttributeString("country_id", countryID);
						xml.WriteAttributeString("city_code", cityCode);
						xml.WriteAttributeString("station", station);
						xml.WriteAttributeString("station_id", stationID);
						xml.WriteEndElement();

						xml.WriteEndElement();
						xml.WriteEndDocument();
						xml.Flush();
					}
					// ToArray runs after the XmlWriter is disposed, so the buffer holds the
					// complete document; the default writer settings leave the MemoryStream open
					// for this call.
					CQuadEnvironment._item.uploadUserDef(_id, stream.ToArray());
				}
			}
			catch (Exception ex)
			{
				CLog.logError(GetType().FullName, ex);
			}
		}

		public void run(Canvas display)
		{
			this.display = display;
			
			string systemId = CQuadEnvironment._item.systemId;

			string systemUid = portalID + systemId;
			// A null portalID concatenates as an empty string, so the hash then depends on
			// systemId alone.
			registrationCode = systemUid.ComputeHashAsHexString<SHA256Managed>();

			weatherRequest = new CWeatherRequest(server, systemId);

			if (interval > 0)
			{
				// The interval is in minutes, so 15 gives 900000 ms. AutoReset is off, and
				// OnRequestTimer restarts the timer itself after queuing each fetch.
				requestTimer = new System.Timers.Timer(60000 * interval);
				requestTimer.AutoReset = false;
				requestTimer.Elapsed += OnRequestTimer;
			}
		}

		public void show(int pos)
		{
			// Reset makes the WaitOne below block until the queued fetch signals or the timeout
			// passes.
			if (syncEvent == null)
				syncEvent = new ManualResetEvent(false);
			else
				syncEvent.Reset();
			popupConfig = new CConfigWeatherForecast(languageCode);

			try
			{
				popupConfig.run(weatherRequest);
				// background is only built later by ShowForecast, so this fetch normally finds the
				// plugin invisible and just signals. ShowForecast then draws the stored forecast
				// through ShowOverview(0). A fetch slower than the timeout finds the frames built
				// and redraws through the dispatcher instead.
				UpdateWeatherInfo(DispatcherPriority.Normal, false);

				if (requestTimer != null && configured)
					requestTimer.Start();

				syncEvent.WaitOne(WaitHandleTimeout);
				ShowForecast();

				if (!configured || configState)
					ShowConfigButton();
			}
			catch (Exception ex)
			{
				CLog.logError(GetType().FullName, ex);
			}
		}

		public void clear()
		{
			try
			{
				// Waits for a pending redraw so frames are not torn down while OnRefreshDisplay
				// fills them.
				syncEvent.WaitOne(WaitHandleTimeout);

				if (popupConfig != null)
				{
					popupConfig.clear();
					popupConfig = null;
				}

				if (requestTimer != null)
					requestTimer.Stop();

				ClearForecast();
				HideConfigButton();
			}
			finally
			{
				// the event stays open until the plugin is halted
			}
		}

		#endregion

		#region Forecast Actions

		private void ShowForecast()
		{
			try
			{
				if (backgroundData != null)
				{
					background = new CIconVector(backgroundData);
					background.run(display);
				}

				selector = new CQuadSubControl();
				// The selector is added before the container, so the frames are layered above it.
				display.Children.Add(selector);
				// The callbacks are OnPrevious, OnNext, no second action, then OnList. Both flags
				// false mean overview mode, and Action2Active doubles as the details-mode flag
				// read elsewhere.
				selector.run(OnPrevious, OnNext, null, OnList);
				selector.NavigationActive = false;
				selector.Action2Active = false;
				
				if (forecastFrameData != null)
				{
					container = new Canvas();
					container.Left(0);
					container.Top(forecastFrameData.Top);
					container.Width = forecastFrameData.Width;
					// Frames are stacked inside the container at i * Height. With Height 80 and 3
					// days they sit at 0, 80 and 160 in a 240-high container.
					container.Height = forecastFrameData.Height * forecastDayCount;
					display.Children.Add(container);

					double top = forecastFrameData.Top;
					double height = forecastFrameData.Height;
					for (var i = 0; i < forecastDayCount; i++)
					{
						var frame = new CForecastFrame(forecastFrameData, i);
						frame.SetValue(Canvas.TopProperty, i * height);
						frames.Add(frame);
						container.Children.Add(frame);
						frame.run(OnClick);
					}

					ShowOverview(0);
				}
			}
			catch (Exception ex)
			{
				CLog.logError(GetType().FullName, ex);
				// clear waits on syncEvent, which by now is already set or times out, then removes
				// whatever was built.
				clear();
			}
		}

		private void ClearForecast()
		{
			try
			{
				if (background != null)
				{
					background.clear();
					background = null;
				}
				if (selector != null)
				{
					selector.clear();
					display.Children.Remove(selector);
					selector = null;
				}

				// Frames are removed from the container before the container leaves the display.
				// Clearing the list matters because ShowForecast appends frames on every show.
				foreach (CForecastFrame frame in frames)
				{
					frame.clear();
					container.Children.Remove(frame);
				}
				if (container != null)
				{
					display.Children.Remove(container);
					container = null;
				}
				frames.Clear();

			}
			catch (Exception ex)
			{
				CLog.logError(GetType().FullName, ex);
			}
		}

		private void ShowConfigButton()
		{
			// A visible existing button is cleared first, so a second one is not stacked on top of
			// it.
			if (configButton != null && configButton.IsVisible)
				HideConfigButton();

			// The button appears for first-time setup, or in config mode to change the station.
			if (!configured || configState)
			{
				configButton = CConfigButton.Create(display, onBtnConfigClick, "#1-3_configuration");
			}

		}

		private void HideConfigButton()
		{
			if (configButton != null)
			{
				configButton.Clear();
				configButton = null;
			}
		}

		/// <summary>
		/// System.Timers raises Elapsed on a thread-pool thread. The finally block restarts the
		/// timer even when queuing fails.
		/// </summary>
		private void OnRequestTimer(object sender, ElapsedEventArgs args)
		{
			try
			{
				// Background priority lets a scheduled redraw yield to user input on the
				// dispatcher.
				UpdateWeatherInfo(DispatcherPriority.Background, false);
			}
			catch (Exception ex)
			{
				CLog.logError(GetType().FullName, ex);
			}
			finally
			{
				if (requestTimer != null) requestTimer.Start();
			}
		}

		private void UpdateWeatherInfo(DispatcherPriority priority, bool block)
		{
			// In details mode the current position is kept, so a refresh redraws the same day's
			// parts; otherwise the overview restarts at day 0.
			ThreadPool.QueueUserWorkItem(RequestWeather, new RequestContext(priority, block, (selector != null && selector.Action2Active)? position : 0));
		}

		private void RequestWeather(object context)
		{
			if (weatherRequest != null)
			{
				RequestContext requestContext = context as RequestContext;

				if (requestContext != null)
				{
					try
					{
						// Only the setup-confirm path blocks; resetting here makes later waits in
						// show or clear wait for this refresh.
						if (requestContext.Block)
							syncEvent.Reset();

						// forecast is replaced from this worker thread and later read on the UI
						// thread by the Show methods.
						forecast = weatherRequest.GetForecast(languageCode, stationID, forecastDayCount, registrationCode);
						
						if (pluginIsVisible)
							CQuadEnvironment._item.mainCanvas.Dispatcher.BeginInvoke(refreshDisplayCallback, requestContext.Priority, requestContext.Index);
						else
							syncEvent.Set();
					}
					catch
					{
						// Any failure still signals, so waiters are released instead of running
						// into the timeout.
						syncEvent.Set();
					}
				}
			}
		}

		private void OnRefreshDisplay(int index)
		{
			try
			{
				// A zero timeout only polls the event and does not block the dispatcher; the
				// result is unused.
				syncEvent.WaitOne(0);
				
				if (selector.Action2Active == false) ShowOverview(index);
				else ShowDetails(index);
			}
			finally
			{
				// Signals in finally, so a throwing redraw still releases waiters.
				syncEvent.Set();
			}
		}

		private void ShowOverview(int index)
		{
			try
			{
				// "g" is the current culture's short date and time. When no successful request
				// exists, the header shows the translated connection-failure text instead.
				string syncTime = (forecast != null && forecast.RequestOkay)? forecast.SyncTime.ToString("g") : CTranslate.translate("#connection_failed");

				// Frame k shows day index + k, so index 0 with 3 frames shows days 0, 1 and 2.
				int i = index;
				foreach (CForecastFrame frame in frames)
				{
					frame.Disable();

					DayForecast day;
					try
					{
						if (forecast != null && forecast.Days.Count > 0)
						{
							day = forecast.Days[i];
							LoadForecastData(frame, day, station + "  "
								+ "[" + syncTime + "]",
								day.DayName, day.Date.ToString("d"));
						}
						else
						{
							ClearForecastData(frame);
						}
					}
					catch (Exception ex)
					{
						CLog.logError(GetType().FullName, ex);
					}
					finally
					{
						// Runs even when loading failed, so each frame is re-enabled and i still
						// advances to the next day.
						frame.Active = true;
						frame.Enable();
						i++;
					}
				}
			}
			finally
			{
				// Always returns to overview mode: arrows off and Action2Active false.
				selector.NavigationActive = false;
				selector.Action2Active = false;
			}
		}

		private void ShowDetails(int index)
		{
			try
			{
				// An index past the last day makes every frame show placeholders.
				DayForecast day = (index < forecast.Days.Count) ? forecast.Days[index] : null;

				// j starts at 1, so Parts[0] is not shown; 3 frames show parts 1 to 3, labelled
				// morning, afternoon and evening.
				int j = 1;
				TimeOfDayForecast part;
				foreach (CForecastFrame frame in frames)
				{
					frame.Disable();

					try
					{
						if (day != null)
						{
							part = day.Parts[j];
							LoadForecastData(frame, part, station + "  "
								+ "[" + day.DayName + ", " + day.Date.ToString("d") + "]",
								TimeOfDayAsString(j), null);
						}
						else
						{
							ClearForecastData(frame);
						}
					}
					catch (Exception ex)
					{
						CLog.logError(GetType().FullName, ex);
					}
					finally
					{
						frame.Active = false;
						frame.Enable();
						j++;
					}
				}
			}
			finally
			{
				selector.NavigationActive = true;
				selector.Action2Active = true;
				selector._leftActive = position > 0;
				// Arrow bounds use the frame count: with 3 frames, position 0 disables left and
				// position 2 disables right.
				selector._rightActive = position < frames.Count - 1;
			}
		}

		/// <summary>
		/// The parameter forecast shadows the field, so this reads either a day or a part of a day.
		/// The header goes to the selector shared by all frames.
		/// </summary>
		private void LoadForecastData(CForecastFrame frame, prileto_quad_weatherforecast.Core.BaseForecast forecast, string header, string name, string date)
		{
			if (selector != null)
				selector._text = header;
			frame.ForecastWeekday._text = name;
			frame.ForecastDate._text = date;
			frame.TempMax._text = GetNumericValue(forecast.TempMax, temperatureUnit);
			frame.TempMin._text = GetNumericValue(forecast.TempMin, temperatureUnit);
			frame.WindSpeedValue._text = GetNumericValue(forecast.WindSpeed, windSpeedUnit);
			// The wind direction both rotates the icon and picks the acronym text from the compass
			// table.
			frame.WindDirectionIcon.Rotate(forecast.WindDirection);
			frame.WindDirectionValue._text = GetLiteralValue(forecast.WindDirection, "?");
			frame.PrecipitationAmountValue._text = GetNumericValue(forecast.PrecipitationAmount, precipitationAmountUnit);
			frame.PrecipitationProbabilityValue._text = GetNumericValue(forecast.PrecipitationProbability, "%");
			frame.ForecastIcon._icon = GetIcon(iconSet, forecast.Symbol);

		}

		private void ClearForecastData(CForecastFrame frame)
		{
			frame.ForecastWeekday._text = "-";
			frame.ForecastDate._text = "-";
			frame.TempMax._text = "?";
			frame.TempMin._text = "?";
			frame.ForecastIcon._icon = null;
			frame.WindDirectionValue._text = "?";
			frame.WindSpeedValue._text = "?";
			frame.PrecipitationAmountValue._text = "?";
			frame.PrecipitationProbabilityValue._text = "?";
		}

		#endregion

		#region Config Actions

		private void onBtnConfigClick()
		{
			// The timer stops so no scheduled fetch redraws while the popup is open. popupConfig
			// is created by show, so this relies on show having run.
			if (requestTimer != null) requestTimer.Stop();

			popupConfig.Country = country;
			popupConfig.CountryID = countryID;
			popupConfig.CityCode = cityCode;
			popupConfig.Station = station;
			popupConfig.StationID = stationID;

			CTastatur._item.show(); // show virtual keyboard
			popupConfig.OkayAction = onSetupOk;
			popupConfig.AbortAction = onSetupAbort;
			popupConfig.show();
		}

		private void onSetupOk()
		{
			popupConfig.hide(); // hide qualified configuration popup
			CTastatur._item.hide(); // hide virtual keyboard too

			// On first-time setup the button was only there for configuration, so it is disabled
			// once a station is chosen.
			if (!configured)
				configButton.Disable();

			country = popupConfig.Country;
			countryID = popupConfig.CountryID;
			cityCode = popupConfig.CityCode;
			station = popupConfig.Station;
			stationID = popupConfig.StationID;
			configured = true;
			// The detail position is reset because the new station's days replace the old ones.
			position = 0;

			writeUserDefData();
			// block is true, so show or clear arriving meanwhile wait for this fetch's redraw.
			UpdateWeatherInfo(DispatcherPriority.Normal, true);

			if (requestTimer != null) requestTimer.Start();
		}

		private void onSetupAbort()
		{
			// The timer resumes only when a station was already configured, matching the condition
			// in show.
			if (requestTimer != null && configured) requestTimer.Start();

			popupConfig.hide(); // hide qualified configuration popup
			CTastatur._item.hide(); // hide virtual keyboard too
		}

		#endregion

		#region Navigation Actions

		private void OnClick(int index)
		{
			// Clicks only act in overview mode. position takes the index even when it exceeds the
			// day count and no detail is shown.
			if (selector.Action2Active == false)
			{
				position = index;
				if (index < forecast.Days.Count)
					ShowDetails(index);
			}
		}

		private void OnList()
		{
			ShowOverview(0);
		}

		private void OnNext()
		{
			// position moves only inside 0 to frames.Count - 1, matching the arrow states set by
			// ShowDetails.
			if (position < frames.Count - 1)
				ShowDetails(++position);
		}

		private void OnPrevious()
		{
			if (position > 0)
				ShowDetails(--position);
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Matching is case-sensitive, and unknown or null acronyms such as "MPH" fall back to
		/// km/h.
		/// </summary>
		private static SpeedUnit ConvertToSpeedUnit(string acronym)
		{
			switch (acronym)
			{
				case "m/s": return SpeedUnit.MeterPerSecond;
				case "km/h": return SpeedUnit.KilometerPerHour;
				case "Bft": return SpeedUnit.BeaufortScale;
				case "kn": return SpeedUnit.Knot;
				case "mph": return SpeedUnit.UsMilePerHours;
				default: return SpeedUnit.KilometerPerHour;
			}
		}
		
		private static string GetIcon(string set, string id)
		{
			// Set "s1" with symbol "3" yields "1-3_s1_3.xaml".
			string icon = pluginPrefix + set + "_" + id + iconFileExtension;

			return icon;
		}

		private static string GetLiteralValue(float value, string substitute)
		{
			// The substitute appears only when the table holds an empty entry, for example the
			// trailing empty piece left by a translation ending in a comma.
			string text = windDirectionAcronyms[value];
			
			if (string.IsNullOrEmpty(text))
				return substitute;
			else
				return text;
		}

		private static string GetNumericValue(float? value, string unit)
		{
			return GetNumericValue(value, scale0Format, unit, "?");
		}

		private static string GetNumericValue(float? value, string format, string unit, string substitute)
		{
			string text = null;
			switch (unit)
			{
				// Values are taken as Celsius; only "°F" converts them, and any other unit string
				// passes the value through unchanged.
				case "°C":
					text = value.ToString(format, substitute, unit); // °C
					break;
				case "°F":
					text = ((value != null)? (value.Value).ToFahrenheit() : (float?)null).ToString(format, substitute, unit); // °F
					break;
				default:
					text = value.ToString(format, substitute, unit);
					break;
			}

			return text;
		}

		private static string GetNumericValue(float? value, SpeedUnit unit)
		{
			return GetNumericValue(value, scale0Format, unit, "?");
		}

		private static string GetNumericValue(float? value, string format, SpeedUnit unit, string substitute)
		{
			// The label text comes from the unit itself, while the value is taken as km/h: the
			// Beaufort case converts from KilometerPerHour and the default case converts nothing.
			string text = unit.AsString<SIUnit>();
			string numeric = null;

			switch (unit)
			{
				case SpeedUnit.MeterPerSecond:
					numeric = ((value != null) ? (value.Value).ToMeterPerSecond() : (float?)null).ToString(format, substitute, text); // m/s
					break;
				case SpeedUnit.BeaufortScale:
					numeric = ((value != null) ? ((float)(value.Value).ToBeaufort(SpeedUnit.KilometerPerHour)) : (float?)null).ToString(format, substitute, text); // Bft
					break;
				case SpeedUnit.Knot:
					numeric = ((value != null) ? (value.Value).ToKnots() : (float?)null).ToString(format, substitute, text); // kn
					break;
				case SpeedUnit.UsMilePerHours:
					numeric = ((value != null) ? (value.Value).ToMiles() : (float?)null).ToString(format, substitute, text); // mph
					break;
				default:
					numeric = value.ToString(format, substitute, text); // km/h
					break;
			}

			return numeric;
		}

		private static string TimeOfDayAsString(int id)
		{
			string text = null;

			switch (id)
			{
				case 1: text = CTranslate.translate("#morning"); break;
				case 2: text = CTranslate.translate("#afternoon"); break;
				case 3: text = CTranslate.translate("#evening"); break;
				case 4: text = CTranslate.translate("#night"); break;
				// Ids outside 1 to 4 also read "morning", so a fifth detail frame would be
				// labelled that way.
				default: text = CTranslate.translate("#morning"); break;
			}

			return text;
		}
		
		private static void SetCountryCode()
		{
			if (String.IsNullOrEmpty(countryCode))
				countryCode = RegionInfo.CurrentRegion.TwoLetterISORegionName;
		}

		private static void SetCountryName()
		{
			if (String.IsNullOrEmpty(countryName))
				countryName = RegionInfo.CurrentRegion.NativeName;
		}

		/// <summary>
		/// Language order: the translator's language, then the OS culture, then "en". For example,
		/// translator "fr" with OS "de" gives "de", and "fr" with "fr" gives "en".
		/// </summary>
		private static void SetLanguageCode()
		{
			if (String.IsNullOrEmpty(languageCode))
			{
				languageCode = CTranslate._langCode;

				if (!Array.Exists(validLanguageCodes, CheckLanguageCode(languageCode)))
				{
					languageCode = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

					if (!Array.Exists(validLanguageCodes, CheckLanguageCode(languageCode)))
						languageCode = validLanguageCodes[0];
				}
			}
		}

		private static void SetWindDiretionAcronyms()
		{
			// Entries may be split by ASCII or fullwidth commas, and whitespace is stripped first.
			// Entry i goes to i * 22.5 degrees, so "A, B, C" sets 0, 22.5 and 45 and leaves the
			// rest unchanged. More than 16 entries add keys from 360 upward.
			string entry = CTranslate.translate("#1-3_windDirectionAcronyms");

			if (!string.IsNullOrEmpty(entry))
			{
				char[] delimiters = { ',', '，' };

				// Strip all whitespaces from entry
				entry = Regex.Replace(entry, @"\s+", string.Empty);

				string[] values = entry.Split(delimiters);
				if (values != null)
				{
					float direction = 0.0f;
					// Order specifies characters of compass rose in ascending order
					for (int i = 0; i < values.Length; i++)
					{
						windDirectionAcronyms[direction] = values[i];
						direction += 22.5f;
					}
				}
			}
		}

		#endregion
	}
}
