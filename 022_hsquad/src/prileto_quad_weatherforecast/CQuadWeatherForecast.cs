/*
 * Runs a weather forecast widget. The host feeds it style data (onDesignData), project settings
 * (onProjectData) and the saved station choice (onUserDefData). After that, run builds the request
 * worker and a one-shot timer, and show builds the frames and, once configured, queues a request.
 * Each request runs on the thread pool, replaces the shared forecast object and sends a refresh
 * back through the main canvas dispatcher. The refresh draws either one frame per day (overview)
 * or the parts of one day (details), with selector.Action2Active telling the two views apart. The
 * setup popup stores the chosen station as user data and starts new requests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Xml;
using System.Windows.Controls;
using System.Windows.Threading;

using dalnetix;
using dalnetix.Core;
using dalnetix.Core.Extension;

using dalnetix.UI;
using dalnetix.UI.Extension;
using dalnetix.UI.Module;
using Selsatia.Common.L10N;
using Selsatia.Common.Core.Extension;
using System.Xml.Serialization;

namespace prileto_quad_weatherforecast
{
    /// <summary>
    /// Client side implementation of the weatherforecast plugin
    /// </summary>
    public class CQuadWeatherForecast : ILocalizableQuadContent
    {
        /*
         * Properties
         */
        #region Properties

        private string server = serverDefault; // Address of the weather service

        /// <summary>
        /// Replaced by the iconSet attribute in onProjectData, which sets null when the attribute
        /// is missing; GetIcon joins it into each icon file name.
        /// </summary>
        private string iconSet = "s1"; // Icon set

        private string portalID; // HomeServer portal ID

        private string country; // Selected country
        /// <summary>
        /// Default until onUserDefData or onSetupOk replaces it; handed to the setup popup when it
        /// opens.
        /// </summary>
        private string countryID = "mg-49"; // Selected country id

        private string cityCode; // Selected city

        private string station; // Selected station
        private string stationID; // Selected station id

        private CConfigWeatherForecast popupConfig; // Config popup

        /// <summary>
        /// Only "°F" makes GetNumericValue convert; any other text, including null from a missing
        /// project attribute, shows the raw value with that text as the unit.
        /// </summary>
        private string temperatureUnit = "°C"; // Temperature unit

        private SpeedUnit windSpeedUnit = SpeedUnit.KilometerPerHour; // Wind speed unit

        /// <summary>
        /// Created in run only when interval is above zero, and never repeats by itself:
        /// OnRequestTimer, show, onSetupOk and onSetupAbort restart it.
        /// </summary>
        private System.Timers.Timer requestTimer; // Timer for weather requests

        /// <summary>
        /// Replaced as a whole by each thread-pool request, while the view methods read it on the
        /// dispatcher thread; until the first response it is the empty object built in run.
        /// </summary>
        private Core.CWeatherForecast forecast; // Data container
        private Core.CWeatherRequest weatherRequest; // Request worker

        private Canvas display; // Main plugin container

        private Canvas container; // Forecast container

        private CIconVector background; // Background

        private CQuadSubControl selector; // Navigation Buttons

        private CConfigButton configButton; // Config button

        private List<CForecastFrame> frames; // Area for forecast data

        /// <summary>
        /// Set from the slots attribute in onDesignData; it fixes both how many frames Initialize
        /// builds and how many days RequestWeather asks for.
        /// </summary>
        private int forecastDayCount = 3; // Should number of frames equal to forecasted days

        /// <summary>
        /// Kept as a typed delegate so Dispatcher.BeginInvoke can pass the saved index to
        /// OnRefresh.
        /// </summary>
        private Action<int> refreshAction; // view update delegate

        public string _title { get; set; }
        public int _id { get; set; }
        #endregion

        /*
         * Attributes
         */
        #region Attributes

        private const string pluginPrefix = "1-3_";
        private const string serverDefault = "http://weather.example/dienste/wetter.xml";
        private const string portalUrlDefault = "http://portal.example";

        private const string iconFileExtension = ".xaml";

        private const string scale0Format = "N0"; // Format string for integer numbers

        private const string precipitationAmountUnit = "l/m²";
        private const string precipitationProbabilityUnit = "%";

        /// <summary>
        /// SetL10NCodes falls back to the first entry when the culture's language is not in this
        /// list.
        /// </summary>
        private static readonly string[] validLanguageCodes = new string[] { "en", "de", "nl" };

        private static string portalUrl = portalUrlDefault;
        /// <summary>
        /// Minutes; run multiplies by 60000, so 15 gives a 900000 ms timer, and zero or less
        /// creates no timer at all.
        /// </summary>
        private int interval = 15; // Minutes to request an update

        /// <summary>
        /// These static values are shared by every instance and rewritten on each culture change by
        /// SetL10NCodes; registrationCode is rewritten by run.
        /// </summary>
        private static string countryCode;
        private static string countryName;
        private static string languageCode;

        private static string registrationCode; // Registration id

        /// <summary>
        /// Set only by onSetConfigState; ShowConfigButton also creates the button when this is
        /// false, as long as the widget is unconfigured.
        /// </summary>
        private bool configState; // true if setup button is visible, false if not

        /// <summary>
        /// Becomes true when user data holds a config element or the setup popup is confirmed;
        /// before that show never requests data and always shows the config button.
        /// </summary>
        private bool configured = false; // Indicates that the widget is configured

        private static CIconVectorData backgroundData; // Background icon description
        private static CForecastFrame.Data forecastFrameData; // Forecast data description

        /// <summary>
        /// Keys are compass degrees in 22.5 steps, and GetLiteralValue needs an exact key match;
        /// SetWindDiretionAcronyms overwrites the values with translated text in key order.
        /// </summary>
        private static Dictionary<float, string> windDirectionAcronyms = new Dictionary<float, string>
        {
            { 0, "N" }, { 22.5f, "NNE" }, { 45, "NE" }, { 67.5f, "ENE" },
            { 90, "E" }, { 112.5f, "ESE" }, { 135, "SE" }, { 157.5f, "SSE" },
            { 180, "S" }, { 202.5f, "SSW" }, { 225, "SW" }, { 247.5f, "WSW" },
            { 270, "W" }, { 292.5f, "WNW" }, { 315, "NW" }, { 337.5f, "NNW"}
        };

        #endregion

        public CQuadWeatherForecast()
        {
            // Only sets the starting capacity; the frames are added in Initialize, after design
            // data may have changed forecastDayCount.
            frames = new List<CForecastFrame>(forecastDayCount);
        }

        /*
         * Functions
         */
        #region Functions

        internal static string CountryCode { get { return countryCode; } }
        internal static string CountryName { get { return countryName; } }
        internal static string LanguageCode { get { return languageCode; } }
        internal static string RegistrationCode { get { return registrationCode; } }
        internal static string PortalUrl { get { return portalUrl; } }

        /// <summary>
        /// Binds the refresh delegate and sets localization before any request can complete,
        /// because RequestWeather relies on refreshAction and languageCode.
        /// </summary>
        public void init(int id, string title)
        {
            _id = id;
            _title = title;

            refreshAction = OnRefresh;

            SetL10NConfiguration(CultureInfo.CurrentCulture);
        }

        public void onBroadcast(string msg, string value)
        {
        }

        /// <summary>
        /// Closes the setup popup and the shared on-screen keyboard without saving anything and
        /// without restarting the timer.
        /// </summary>
        public void onAbortAction()
        {
            if (popupConfig != null)
            {
                popupConfig.hide();
            }
            CTastatur._item.hide();
        }

        /// <summary>
        /// Detaches the handler before closing the timer so a late tick cannot run OnRequestTimer
        /// and restart it.
        /// </summary>
        public void onHaltPlugin()
        {
            if (requestTimer != null)
            {
                requestTimer.Stop();
                requestTimer.Elapsed -= OnRequestTimer;
                requestTimer.Close();
            }
        }

        /// <summary>
        /// The button is shown only when config mode is on and the background is visible; in every
        /// other case it is removed.
        /// </summary>
        public void onSetConfigState(bool state)
        {
            configState = state;

            if (state && pluginIsVisible)
            {
                ShowConfigButton();
            }
            else
            {
                HideConfigButton();
            }
        }

        /// <summary>
        /// Only the child elements of the root are read. ico_bg and forecast_frame fill static
        /// descriptions that Initialize uses later. For example, slots="5" builds five frames,
        /// while a missing or non-numeric slots value gives 3.
        /// </summary>
        public void onDesignData(byte[] data)
        {
            // Load the widget style

            using (XmlReader xml = XmlReader.Create(new MemoryStream(data)))
            {
                xml.MoveToContent();

                // An empty root element leaves the earlier style data as it was.
                if (!xml.IsEmptyElement)
                {
                    while (xml.Read())
                    {
                        XmlNodeType type = xml.NodeType;
                        if (type == XmlNodeType.Element)
                        {
                            switch (xml.Name)
                            {
                                case "ico_bg":
                                    // Background icon
                                    backgroundData = new CIconVectorData(xml);
                                    break;
                                case "forecast_frame":
                                    // Number of forecasted days
                                    if (!Int32.TryParse(xml.GetAttribute("slots"), out forecastDayCount))
                                    {
                                        // TryParse writes 0 on failure, so the default has to be
                                        // set again here.
                                        forecastDayCount = 3;
                                    }

                                    // Forecast frame data
                                    forecastFrameData = new CForecastFrame.Data(xml);
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the root element's attributes. If server or portalUrl is missing, the earlier
        /// value stays. portalID, interval, temperatureUnit, windSpeedUnit and iconSet are always
        /// reassigned: a missing interval becomes 15, a missing speed unit becomes km/h, and the
        /// rest become null.
        /// </summary>
        public void onProjectData(byte[] data)
        {
            if (data != null && data.Length > 0)
            {
                using (XmlReader xml = XmlReader.Create(new MemoryStream(data)))
                {
                    xml.MoveToContent();

                    // Address of the weather service 
                    string _server = xml.GetAttribute("server");
                    // portalUrl is static, so a value read here is seen by every instance through
                    // PortalUrl.
                    if (_server != null)
                    {
                        server = _server;
                    }

                    string _portalUrl = xml.GetAttribute("portalUrl");
                    if (_portalUrl != null)
                    {
                        portalUrl = _portalUrl;
                    }

                    // HomeServer portal id
                    portalID = xml.GetAttribute("portalID");

                    // Interval
                    if (!Int32.TryParse(xml.GetAttribute("interval"), out interval))
                    {
                        // Default value
                        interval = 15;
                    }

                    // Temperature unit
                    temperatureUnit = xml.GetAttribute("temperatureUnit");
                    // Speed unit
                    windSpeedUnit = ConvertToSpeedUnit(xml.GetAttribute("windSpeedUnit"));

                    // Icon set
                    iconSet = xml.GetAttribute("iconSet");
                }

                // Logged even when the portalUrl attribute was missing, in which case the earlier
                // or default value is printed.
                CLog.logInfo(GetType().FullName, "HomeServer Portal: " + portalUrl);
            }
        }

        /// <summary>
        /// Each config element overwrites all five station fields and marks the widget configured,
        /// so when there are several the last one wins. Parse errors are logged and leave whatever
        /// fields were already read.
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
                                XmlNodeType type = xml.NodeType;
                                if (type == XmlNodeType.Element)
                                {
                                    switch (xml.Name)
                                    {
                                        case "config":
                                            // Country
                                            country = xml.GetAttribute("country");

                                            // Country ID
                                            countryID = xml.GetAttribute("country_id");

                                            // City code
                                            cityCode = xml.GetAttribute("city_code");

                                            // Station
                                            station = xml.GetAttribute("station");
                                            // Station id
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
            catch (Exception exception)
            {
                CLog.logError(GetType().FullName, exception);
            }
        }

        /// <summary>
        /// Writes the same project/config layout that onUserDefData reads and uploads it under this
        /// widget's id, so the choice returns on the next load.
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

                        // Country
                        xml.WriteAttributeString("country", country);

                        // Country ID
                        xml.WriteAttributeString("country_id", countryID);

                        // City code
                        xml.WriteAttributeString("city_code", cityCode);

                        // Station
                        xml.WriteAttributeString("station", station);

                        // Station ID
                        xml.WriteAttributeString("station_id", stationID);

                        xml.WriteEndElement();

                        xml.WriteEndElement();
                        xml.WriteEndDocument();

                        xml.Flush();
                    }

                    // Called after the writer's using block, so the writer has been disposed and
                    // the stream holds the whole document before it is copied.
                    CQuadEnvironment._item.uploadUserDef(_id, stream.ToArray());
                }
            }
            catch (Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        /// <summary>
        /// The registration code is the SHA-256 hex of portalID followed by the system id; a null
        /// portalID adds nothing to the string. The timer is only created here, and show starts it.
        /// </summary>
        public void run(Canvas display)
        {
            this.display = display;

            // Generate id to register client for prioritized access
            string systemId = CQuadEnvironment._item.systemId;
            registrationCode = (portalID + systemId).ComputeHashAsHexString<SHA256Managed>();

            weatherRequest = new Core.CWeatherRequest(server, systemId);
            forecast = new Core.CWeatherForecast(0);

            // Start interval timer
            if (interval > 0)
            {
                requestTimer = new System.Timers.Timer(60000 * interval);
                // Each tick fires once; OnRequestTimer starts the next wait only after it has
                // queued the request, so a new wait begins only once the last one has finished.
                requestTimer.AutoReset = false;
                requestTimer.Elapsed += OnRequestTimer;
            }
        }

        /// <summary>
        /// Disables the display while building the view. It then sends the first request if
        /// configured and draws the overview at once from the current forecast; the request's
        /// result redraws it later through OnRefresh.
        /// </summary>
        public void show(int pos)
        {
            try
            {
                this.display.Disable();

                Initialize();

                if (configured)
                {
                    UpdateWeatherInfo();

                    if (requestTimer != null)
                    {
                        requestTimer.Start();
                    }
                }
                // Runs even when unconfigured, so the frames show the empty forecast (cleared
                // fields) instead of staying blank.
                ShowOverview(0);

                this.display.Enable();

                // When unconfigured the button appears even outside config mode, so the user can
                // always reach the setup.
                if (!configured || configState)
                {
                    ShowConfigButton();
                }
            }
            catch (Exception exception)
            {
                CLog.logError(GetType().FullName, exception);
            }
        }

        /// <summary>
        /// Undoes show: empties the popup, pauses requests, takes down the frames and removes the
        /// button.
        /// </summary>
        public void clear()
        {
            if (popupConfig != null)
            {
                popupConfig.clear();
            }

            if (requestTimer != null)
            {
                requestTimer.Stop(); // the next show() starts it again; onHaltPlugin closes it
            }

            ClearForecast();
            HideConfigButton();
        }

        /// <summary>
        /// Builds the popup, background, selector and one frame per forecast day. Without design
        /// data for the background or the frames, those parts are simply left out. Any error logs
        /// and calls clear so a half-built view is removed.
        /// </summary>
        private void Initialize()
        {
            try
            {
                // Build popup setup container
                popupConfig = new CConfigWeatherForecast(languageCode);
                // The popup uses the same request worker as the widget, so station lookups there
                // go through the same server.
                popupConfig.run(weatherRequest);

                // Background
                if (backgroundData != null)
                {
                    background = new CIconVector(backgroundData);
                    background.run(display);
                }

                // Selector
                selector = new CQuadSubControl();
                display.Children.Add(selector);
                selector.run(OnPrevious, OnNext, null, OnList);
                // Starts in overview mode; Action2Active later serves as the "detail view shown"
                // flag that OnRefresh, OnClick and UpdateWeatherInfo read.
                selector.NavigationActive = false;
                selector.Action2Active = false;

                if (forecastFrameData != null)
                {
                    //
                    // Calculate vertical positions
                    //
                    container = new Canvas();
                    container.Left(0);
                    container.Top(forecastFrameData.Top);
                    container.Width = forecastFrameData.Width;
                    // Frames are stacked, so the height grows with the day count, e.g. a frame
                    // height of 80 and 3 days give 240.
                    container.Height = forecastFrameData.Height * forecastDayCount;
                    display.Children.Add(container);

                    double cellHeight = forecastFrameData.Height;

                    //
                    // Add forecast areas for number of forecast days
                    //
                    for (int i = 0; i < forecastDayCount; i++)
                    {
                        CForecastFrame item = new CForecastFrame(forecastFrameData, i);
                        item.SetValue(Canvas.TopProperty, i * cellHeight); // the container stands at the frame's top already

                        // list of frames
                        frames.Add(item);

                        // add to container
                        container.Children.Add(item);
                        // The frame reports its own index i to OnClick, which then uses it as the
                        // day index.
                        item.run(OnClick);
                    }
                }
            }
            catch (Exception exception)
            {
                CLog.logError(GetType().FullName, exception);
                clear();
            }
        }

        /// <summary>
        /// Frames are removed from the container before the container leaves the display. Clearing
        /// the list lets the next Initialize start fresh instead of adding a second set.
        /// </summary>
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

                // Forecast frames
                foreach (CForecastFrame item in frames)
                {
                    item.clear();
                    container.Children.Remove(item);
                }

                if (container != null)
                {
                    display.Children.Remove(container);
                    container = null;
                }

                frames.Clear();
            }
            catch (Exception exception)
            {
                CLog.logError(GetType().FullName, exception);
            }
        }

        /// <summary>
        /// A visible button is removed first so two are never shown, and a new one is then made
        /// only if the widget is unconfigured or in config mode.
        /// </summary>
        private void ShowConfigButton()
        {
            if (configButton != null && configButton.IsVisible)
            {
                HideConfigButton();
            }

            if (!configured || configState)
            {
                configButton = CConfigButton.Create(display, onBtnConfigClick, "#" + pluginPrefix + "configuration");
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
        /// Runs on a timer thread. The refresh uses Background priority so it does not push ahead
        /// of user input, and the finally block restarts the one-shot timer even after an error.
        /// </summary>
        private void OnRequestTimer(object sender, ElapsedEventArgs args)
        {
            try
            {
                UpdateWeatherInfo(DispatcherPriority.Background);
            }
            catch (Exception exception)
            {
                CLog.logError(GetType().FullName, exception);
            }
            finally
            {
                if (requestTimer != null)
                {
                    requestTimer.Start();
                }
            }
        }

        /// <summary>
        /// The saved index is position when the detail view is open, or 0 otherwise, so the refresh
        /// redraws the view the user is looking at.
        /// </summary>
        private void UpdateWeatherInfo(DispatcherPriority priority = DispatcherPriority.Normal)
        {
            // Wrap context
            RequestContext context = new RequestContext(priority, ((selector != null) && selector.Action2Active) ? position : 0);

            ThreadPool.QueueUserWorkItem(RequestWeather, context);
        }

        #region Weatherforecast

        /// <summary>
        /// Runs on a pool thread, and GetForecast blocks here rather than on the UI thread. Only
        /// the forecast field is replaced from this thread; the drawing is sent to the dispatcher,
        /// and only while the background is visible.
        /// </summary>
        private void RequestWeather(object context)
        {
            if (weatherRequest != null)
            {
                RequestContext _context = context as RequestContext;
                if (_context != null)
                {
                    // Request weather info
                    forecast = weatherRequest.GetForecast(languageCode, stationID, forecastDayCount, registrationCode);

                    // Refresh view if we are visible
                    if (pluginIsVisible)
                    {
                        // BeginInvoke returns at once, so this pool thread does not wait for the
                        // redraw.
                        CQuadEnvironment._item.mainCanvas.Dispatcher.BeginInvoke(refreshAction, _context.Priority, _context.Index);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the view by the selector's mode flag at the time the refresh runs, not when the
        /// request was queued.
        /// </summary>
        private void OnRefresh(int index)
        {
            if (!selector.Action2Active)
            {
                ShowOverview(index);
            }
            else
            {
                ShowDetails(index);
            }
        }

        /// <summary>
        /// Frame i shows Days[index + i], e.g. index 0 with 3 frames shows days 0 to 2. The header
        /// holds the station and the sync time, or translated failure text when the request failed.
        /// With no days, every frame is cleared. If a day index is past the list, that frame's
        /// error is logged and the frame keeps its old text. The finally block always returns the
        /// selector to overview mode.
        /// </summary>
        private void ShowOverview(int index)
        {
            try
            {
                string syncTime = forecast.RequestOkay ? forecast.SyncTime.ToString("g") : CTranslate.translate("#connection_failed");

                int location = index;
                foreach (CForecastFrame item in frames)
                {
                    item.Disable();
                    try
                    {
                        if (forecast.Days.Count > 0)
                        {
                            Core.DayForecast day = forecast.Days[location];
                            LoadForecastData(item, day, String.Concat(station, "  ", "[", syncTime, "]"), day.Date.ToString("dddd"), day.Date.ToString("d"));

                        }
                        else
                        {
                            ClearForecastData(item);
                        }
                    }
                    catch (Exception exception)
                    {
                        CLog.logError(GetType().FullName, exception);
                    }
                    finally
                    {
                        // Frames respond to clicks only in the overview; ShowDetails sets this to
                        // false.
                        item.Active = true;
                        item.Enable();
                    }
                    location++;
                }
            }
            finally
            {
                selector.NavigationActive = false;
                selector.Action2Active = false;
            }
        }

        /// <summary>
        /// Fills frames with parts of one day, starting at part 1. For example, with 3 frames,
        /// frame 0 shows Parts[1] (morning), frame 1 Parts[2] and frame 2 Parts[3]. An index past
        /// the day list clears every frame. The arrows are enabled from position, not index, so
        /// callers set position first.
        /// </summary>
        private void ShowDetails(int index)
        {

            try
            {
                Core.DayForecast day = (index < forecast.Days.Count) ? forecast.Days[index] : null;

                int location = 1; // Skip day 0
                foreach (CForecastFrame item in frames)
                {
                    item.Disable();
                    try
                    {
                        if (day != null)
                        {
                            Core.TimeOfDayForecast part = day.Parts[location];

                            LoadForecastData(item, part, String.Concat(station, "  ", "[", day.Date.ToString("dddd"), ", ", day.Date.ToString("d"), "]"), TimeOfDayAsString(location), null);
                        }
                        else
                        {
                            ClearForecastData(item);
                        }
                    }
                    catch (Exception exception)
                    {
                        CLog.logError(GetType().FullName, exception);
                    }
                    finally
                    {
                        item.Active = false;
                        item.Enable();
                    }
                    location++;
                }

            }
            finally
            {
                selector.NavigationActive = true;
                selector.Action2Active = true;
                selector._leftActive = (position > 0);
                // Bounded by the frame count, not the day count: with 3 frames, position 2
                // disables the right arrow.
                selector._rightActive = (position < frames.Count - 1);
            }
        }

        /// <summary>
        /// Every frame writes the same header into the single selector label, so the last frame's
        /// write stands. All values go through the unit and acronym helpers, which use "?" for
        /// missing data.
        /// </summary>
        private void LoadForecastData(CForecastFrame frame, Core.BaseForecast forecast, string header, string name, string date)
        {
            if (selector != null)
            {
                selector._text = header;
            }

            frame.ForecastWeekday._text = name;
            frame.ForecastDate._text = date;
            frame.TempMax._text = GetNumericValue(forecast.TempMax, temperatureUnit);
            frame.TempMin._text = GetNumericValue(forecast.TempMin, temperatureUnit);

            frame.WindSpeedValue._text = GetNumericValue(forecast.WindSpeed, windSpeedUnit);
            // Rotates the arrow by the raw degree value; the text uses the acronym table and shows
            // "?" when the degrees are not an exact 22.5 step.
            frame.WindDirectionIcon.Rotate(forecast.WindDirection);
            frame.WindDirectionValue._text = GetLiteralValue(forecast.WindDirection, "?");

            frame.PrecipitationAmountValue._text = GetNumericValue(forecast.PrecipitationAmount, precipitationAmountUnit);
            frame.PrecipitationProbabilityValue._text = GetNumericValue(forecast.PrecipitationProbability, precipitationProbabilityUnit);

            // With set "s1" and symbol "x" the name becomes "1-3_s1_x.xaml".
            frame.ForecastIcon._icon = GetIcon(iconSet, forecast.Symbol);
        }

        /// <summary>
        /// The wind arrow keeps its last rotation, since only the text fields and the icon are
        /// reset.
        /// </summary>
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

        /// <summary>
        /// The default label shares the km/h branch, so null or any unknown text gives km/h.
        /// </summary>
        private static SpeedUnit ConvertToSpeedUnit(string acronym)
        {
            switch (acronym)
            {
                case "m/s": return SpeedUnit.MeterPerSecond;
                case "Bft": return SpeedUnit.Beaufort;
                default:
                case "km/h": return SpeedUnit.KilometerPerHour;
                case "kn": return SpeedUnit.Knots;
                case "mph": return SpeedUnit.Miles;
            }
        }

        private static string GetIcon(string set, string id)
        {
            return pluginPrefix + set + "_" + id + iconFileExtension;
        }

        /// <summary>
        /// Works only on exact key matches: 45 gives "NE", while 50 or 44.9 gives the substitute.
        /// An empty translated entry also gives the substitute.
        /// </summary>
        private static string GetLiteralValue(float value, string substitute)
        {
            string item;
            windDirectionAcronyms.TryGetValue(value, out item);
            return string.IsNullOrEmpty(item) ? substitute : item;
        }

        private static string GetNumericValue(float? value, string unit)
        {
            return GetNumericValue(value, scale0Format, unit, "?");
        }

        /// <summary>
        /// Only "°F" converts, treating the value as Celsius. A null value passes on as null with
        /// the substitute to the format extension, and every other unit prints the value unchanged.
        /// </summary>
        private static string GetNumericValue(float? value, string format, string unit, string substitute)
        {
            string result = null;
            switch (unit)
            {
                case "°F":
                    float? fahrenheit = (value == null) ? null : ((float)value).ToFahrenheit();
                    result = fahrenheit.ToString(format, substitute, unit);
                    break;
                case "°C":
                default:
                    result = value.ToString(format, substitute, unit);
                    break;
            }

            return result;
        }

        private static string GetNumericValue(float? value, SpeedUnit unit)
        {
            return GetNumericValue(value, scale0Format, unit, "?");
        }

        /// <summary>
        /// The unit label comes from the SIUnit attribute on the enum. The conversions treat the
        /// source value as km/h, which is why the km/h and default case prints it unchanged.
        /// </summary>
        private static string GetNumericValue(float? value, string format, SpeedUnit unit, string substitute)
        {
            string _unit = unit.AsString<dalnetix.Core.Attribute.SIUnit>();
            string result = null;
            float? converted;
            switch (unit)
            {
                case SpeedUnit.MeterPerSecond:
                    converted = (value == null) ? null : ((float)value).ToMeterPerSecond();
                    result = converted.ToString(format, substitute, _unit);
                    break;
                case SpeedUnit.Beaufort:
                    converted = (value == null) ? null : ((float)value).ToBeaufort(SpeedUnit.KilometerPerHour);
                    result = converted.ToString(format, substitute, _unit);
                    break;
                case SpeedUnit.Knots:
                    converted = (value == null) ? null : ((float)value).ToKnots();
                    result = converted.ToString(format, substitute, _unit);
                    break;
                case SpeedUnit.Miles:
                    converted = (value == null) ? null : ((float)value).ToMiles();
                    result = converted.ToString(format, substitute, _unit);
                    break;
                case SpeedUnit.KilometerPerHour:
                default:
                    result = value.ToString(format, substitute, _unit);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Ids 1 to 4 map to morning, afternoon, evening and night; any other id, 0 included, falls
        /// to morning through the shared default.
        /// </summary>
        private static string TimeOfDayAsString(int id)
        {
            string result = null;
            switch (id)
            {
                default:
                case 1:
                    // Morning
                    result = CTranslate.translate("#morning");
                    break;
                case 2:
                    // Afternoon
                    result = CTranslate.translate("#afternoon");
                    break;
                case 3:
                    // Evening
                    result = CTranslate.translate("#evening");
                    break;
                case 4:
                    // Night
                    result = CTranslate.translate("#night");
                    break;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Runs localization again and redraws the current view so dates and labels follow the new
        /// culture; before Initialize has built the selector, only the codes change.
        /// </summary>
        public void OnCultureChanged(CultureEventArgs args)
        {
            SetL10NConfiguration(args.Culture);
            if (selector != null)
            {
                if (selector.Action2Active)
                {
                    ShowDetails(position);
                }
                else
                {
                    ShowOverview(0);
                }
            }
        }
        void SetL10NConfiguration(CultureInfo culture)
        {
            SetL10NCodes(culture);
            SetWindDiretionAcronyms();
        }
        void SetL10NCodes(CultureInfo culture)
        {
            // A null or invariant culture has no region, so LCID 1033 is used instead to build the
            // RegionInfo.
            RegionInfo cultureInfo = new RegionInfo(culture != null && culture.LCID != CultureInfo.InvariantCulture.LCID ? culture.LCID : 1033);
            countryCode = cultureInfo.TwoLetterISORegionName;
            countryName = cultureInfo.NativeName;
            // Without a culture the translator's current language is used.
            languageCode = culture != null ? culture.TwoLetterISOLanguageName : CTranslate.LanguageCode;

            // A language outside the list falls back to the first code and the English country
            // name, e.g. fr-FR gives "en" with the region's English name.
            if (Array.Exists(validLanguageCodes, l => l.Equals(languageCode)) == false)
            {
                countryName = cultureInfo.EnglishName;
                languageCode = validLanguageCodes[0];
            }

            if (popupConfig != null)
            {
                popupConfig.Localize(languageCode);
            }
        }
        /// <summary>
        /// Takes a translated, comma-separated list (an ASCII or full-width comma), removes all
        /// whitespace and writes the entries to keys 0, 22.5, 45 and so on, in order. A shorter
        /// list leaves the remaining keys unchanged, and entries past the sixteenth create keys
        /// from 360 upward.
        /// </summary>
        static void SetWindDiretionAcronyms()
        {
            string wind_direction_acronyms = CTranslate.translate("#" + pluginPrefix + "windDirectionAcronyms");
            if (!string.IsNullOrEmpty(wind_direction_acronyms))
            {
                char[] seperator = new char[] { ',', '，' };
                wind_direction_acronyms = Regex.Replace(wind_direction_acronyms, @"\s+", String.Empty);
                string[] directionAcronyms = wind_direction_acronyms.Split(seperator);
                if (directionAcronyms != null)
                {
                    float key = 0;
                    for (int i = 0; i < directionAcronyms.Length; i++)
                    {
                        windDirectionAcronyms[key] = directionAcronyms[i];
                        key += 22.5f;
                    }
                }
            }
        }

        #region Events

        /// <summary>
        /// Pauses requests while the popup is open and loads the current station choice into it;
        /// the shared keyboard is re-localized before it is shown.
        /// </summary>
        private void onBtnConfigClick()
        {
            // Disable request timer
            if (requestTimer != null)
            {
                requestTimer.Stop();
            }


            popupConfig.Country = this.country;
            popupConfig.CountryID = this.countryID;
            popupConfig.CityCode = this.cityCode;
            popupConfig.Station = this.station;
            popupConfig.StationID = this.stationID;
            CTastatur._item.Localize();
            CTastatur._item.show();

            popupConfig.OkayAction = onSetupOk;
            popupConfig.AbortAction = onSetupAbort;
            popupConfig.show();
        }

        /// <summary>
        /// Stores the popup's choice, resets the detail position, saves the user data, then
        /// requests at once and restarts the timer.
        /// </summary>
        private void onSetupOk()
        {
            popupConfig.hide();
            CTastatur._item.hide();

            if(!configured)
            {
                // The button stays, just disabled, the first time setup is confirmed.
                configButton.Disable();
            }

            this.country = popupConfig.Country;
            this.countryID = popupConfig.CountryID;
            this.cityCode = popupConfig.CityCode;
            this.station = popupConfig.Station;
            this.stationID = popupConfig.StationID;
            this.configured = true;

            this.position = 0;

            writeUserDefData();

            UpdateWeatherInfo();

            CLog.logInfo(GetType().FullName, String.Format("Weather Forecast: Selected StationID [{0}].", stationID));

            if (requestTimer != null)
            {
                requestTimer.Start();
            }
        }

        /// <summary>
        /// The timer restarts only for a configured widget, since an unconfigured one has no
        /// station to ask for.
        /// </summary>
        private void onSetupAbort()
        {
            // Restart Timer
            if (configured)
            {
                if (requestTimer != null)
                {
                    requestTimer.Start();
                }
            }

            popupConfig.hide();
            CTastatur._item.hide();
        }

        /// <summary>
        /// Index of the day in the detail view; OnClick, OnNext and OnPrevious change it, and
        /// ShowDetails and UpdateWeatherInfo read it.
        /// </summary>
        int position = 0;

        /// <summary>
        /// Opens details only from the overview and only after a successful request; an index past
        /// the day list changes position but draws nothing.
        /// </summary>
        private void OnClick(int index)
        {
            if (!selector.Action2Active && forecast.RequestOkay)
            {
                // Expand or collaps requested frame
                position = index;
                if (index < this.forecast.Days.Count)
                {
                    ShowDetails(index);
                }
            }
        }

        private void OnList()
        {
            ShowOverview(0);
        }

        /// <summary>
        /// Moves one day on, up to the last frame; ShowDetails clears the frames if that day is not
        /// in the list.
        /// </summary>
        private void OnNext()
        {
            if (position < frames.Count - 1)
            {
                ShowDetails(++position);
            }
        }

        private void OnPrevious()
        {
            if (position > 0)
            {
                ShowDetails(--position);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Depends on the background icon, so without ico_bg design data refreshes are never
        /// dispatched and onSetConfigState never shows the button.
        /// </summary>
        private bool pluginIsVisible { get { return background != null && background.IsVisible; } }

        /// <summary>
        /// Unchanging bundle that carries the dispatch priority and view index through
        /// QueueUserWorkItem's single object argument.
        /// </summary>
        private class RequestContext
        {
            internal RequestContext(DispatcherPriority priority, int index)
            {
                this.priority = priority;
                this.index = index;
            }

            private DispatcherPriority priority;
            public DispatcherPriority Priority { get { return priority; } }

            private int index;
            internal int Index { get { return index; } }
        }
    }
}
