/*
 * Sends form-encoded POST queries to a weather service URL and parses the XML reply into country,
 * station or forecast collections. Each public Get method resets its collection, builds a query
 * string from the client id, hash, language and search values, and calls Request. Request posts
 * that string, streams the response through an XmlReader and routes each element by name into the
 * collections kept as fields. An "error" element or a caught exception makes Request return false,
 * which is stored as RequestOkay on the returned object. Error elements also fill ResponseMessage.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using dalnetix;
using dalnetix.Core.Attribute;

namespace prileto_quad_weatherforecast.Core
{
    /// <summary>
    /// The three result objects are created once and reused, so an object returned by one call is
    /// cleared and refilled by the next call of the same kind.
    /// </summary>
    public sealed class CWeatherRequest
    {
        /// <summary>
        /// Request only checks this value for "ort" elements; other element names are handled the
        /// same way for every type.
        /// </summary>
        private enum RequestType : byte
        {
            Country,
            Station,
            Forecast
        }

        /// <summary>
        /// Holds the number and text of the last error element, built in LogError.
        /// </summary>
        internal sealed class ResponseData
        {
            public ResponseData(int id, string message)
            {
                ID = id;
                Message = message;
            }

            public int ID { get; internal set; }
            public string Message { get; internal set; }
        }

        /// <summary>
        /// The Get methods take the search method as a plain string and send it unchanged as
        /// searchmethod.
        /// </summary>
        public enum SearchMethod : byte
        {
            // a) genaue Suche:
            [Label("")]
            None = 0,

            [Label("exact")]
            Exact,

            // b) vorwärtsgerichtete Suche:
            [Label("begins")]
            Beginning,

            // c) alternative Suche:
            [Label("alt")]
            Alternative,

            // d) Typo-Suche:
            [Label("typo")]
            Typo
        }

        /// <summary>
        /// Milliseconds, assigned to WebRequest.Timeout for the request.
        /// </summary>
        private const int defaultTimeout = 60000; // 60 seconds

        private CWeatherCountries countries;
        private CWeatherStations stations;
        private CWeatherForecast forecast;

        private ResponseData responseMessage;
        private string service;
        private string homeserverID;

        #region Client Version 1.1.2.2

        public CWeatherRequest(string service, string homeserverID)
        {
            this.service = service;
            this.homeserverID = homeserverID;

            // Each call reuses these instances instead of creating new ones.
            countries = new CWeatherCountries(4);
            stations = new CWeatherStations(8);
            forecast = new CWeatherForecast(3);
        }

        /// <summary>
        /// Is null after any request whose reply had no error element, because Request resets it
        /// first.
        /// </summary>
        internal ResponseData ResponseMessage
        {
            get { return responseMessage; }
        }

        public CWeatherCountries GetCountries(string language, string countryCode, string method, string hash)
        {
            // Clearing first means a failed call returns an empty collection with RequestOkay
            // false.
            countries.Clear();
            countries.RequestOkay = false;

            try
            {
                // Protokoll: Anfrage an Wetterservice
                string data = "clientversion=2&client_id=" + homeserverID + "&hash=" + hash + "&lang=" + language +
                    "&query=laender&searchmethod=" + method + "&searchstring=" + countryCode;

                // Exceptions from creating the request or writing its body are not caught inside
                // Request. They land in this catch, so RequestOkay stays false.
                countries.RequestOkay = Request(data, RequestType.Country);
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e.Message, e);
            }

            return countries;
        }

        public CWeatherStations GetStations(string language, string countryCode, string cityCode, string method, string hash)
        {
            stations.Clear();
            stations.RequestOkay = false;

            try
            {
                // Protokoll: Anfrage an Wetterservice
                string data = "clientversion=2&client_id=" + homeserverID + "&hash=" + hash + "&lang=" + language +
                    "&query=wetterstationen&searchmethod=" + method + "&searchstring=" + cityCode + "&land=" + countryCode;

                // Station queries add the country as land, so the city search is limited to that
                // country.
                stations.RequestOkay = Request(data, RequestType.Station);
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e.Message, e);
            }

            return stations;
        }

        public CWeatherForecast GetForecast(string language, string stationCode, int forecastDays, string hash)
        {
            // Only Days is cleared. SyncTime keeps its previous value unless this reply has a
            // lastupdate element.
            forecast.Days.Clear();
            forecast.RequestOkay = false;

            try
            {
                // Protokoll: Anfrage an Wetterservice
                string data = "clientversion=2&client_id=" + homeserverID + "&hash=" + hash + "&lang=" + language +
                    "&query=wettervorhersage&ort_id=" + stationCode;

                forecast.RequestOkay = Request(data, RequestType.Forecast);
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e.Message, e);
            }

            return forecast;
        }

        #endregion Client Version 1.1.2.2

        #region Request

        /// <summary>
        /// Request
        /// </summary>
        private bool Request(string data, RequestType type)
        {
            // Cleared so ResponseMessage reflects only this request.
            responseMessage = null;

            bool okay = true;

            WebRequest request = WebRequest.Create(service);
            request.Timeout = defaultTimeout; // 60 seconds
            request.Method = "POST";

            byte[] postBytes = Encoding.UTF8.GetBytes(data);

            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = postBytes.Length;

            // The body is written before the try below. Failures here reach the calling Get
            // method's catch.
            using (Stream post = request.GetRequestStream())
            {
                post.Write(postBytes, 0, postBytes.Length);
            }

            try
            {
                using (WebResponse response = request.GetResponse())
                using (XmlReader xml = XmlReader.Create(response.GetResponseStream()))
                {
                    if (xml != null)
                    {
                        xml.MoveToContent();

                        // A self-closing root element has no children, so nothing is parsed and
                        // the result stays true.
                        if (!xml.IsEmptyElement)
                        {
                            while (xml.Read())
                            {
                                if (xml.NodeType == XmlNodeType.Element)
                                {
                                    switch (xml.Name)
                                    {
                                        case "land":
                                            // Countries are added whenever a "land" element
                                            // appears, whatever the request type.
                                            using (XmlReader sub = xml.ReadSubtree())
                                                countries.Add(new CCountry(sub));
                                            break;

                                        case "ort":
                                            // "ort" elements only become stations for station
                                            // queries. In other replies they are skipped, and Read
                                            // then descends into their children.
                                            if (type == RequestType.Station)
                                            {
                                                using (XmlReader sub = xml.ReadSubtree())
                                                    stations.Add(new CStation(sub));
                                            }
                                            break;

                                        case "tag":
                                            using (XmlReader sub = xml.ReadSubtree())
                                                forecast.Days.Add(new DayForecast(sub));
                                            break;

                                        case "lastupdate":
                                            // ReadString returns the element's text. It is parsed
                                            // with the invariant culture, and if the format is not
                                            // recognised the current local time is used instead.
                                            string syncTime = xml.ReadString();
                                            if (syncTime != null)
                                            {
                                                try
                                                {
                                                    forecast.SyncTime = DateTimeOffset.Parse(syncTime, CultureInfo.InvariantCulture);
                                                }
                                                catch (FormatException)
                                                {
                                                    forecast.SyncTime = DateTimeOffset.Now;
                                                }
                                            }
                                            break;

                                        case "error":
                                            // One error element is enough for the whole request to
                                            // count as failed, even if data elements were also
                                            // parsed.
                                            okay = false;
                                            using (XmlReader sub = xml.ReadSubtree())
                                                LogError(3, data, sub);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (WebException e)
            {
                okay = false;
                // Covers timeouts and error HTTP statuses from GetResponse, logged with the
                // exception.
                CLog.logError(GetType().FullName, e);
            }
            catch (Exception e)
            {
                okay = false;
                CLog.logError(GetType().FullName, e);
            }

            return okay;
        }

        /// <summary>
        /// LogError
        /// </summary>
        private void LogError(int no, string request, XmlReader xml)
        {
            // Expects exactly error_nr followed by error_msg inside the error element. A different
            // order or name makes ReadElementString throw, and Request's general catch turns that
            // into a false result.
            xml.ReadStartElement();

            int id;
            // If the number does not parse, id stays 0.
            Int32.TryParse(xml.ReadElementString("error_nr"), out id);
            string msg = xml.ReadElementString("error_msg");
            responseMessage = new ResponseData(id, msg);
            // The regex masks the hash before logging. For example, "…&hash=ab12&lang=de…" becomes
            // "…&hash=***&lang=de…", because the built strings always put lang after hash.
            CLog.logError(no, GetType().FullName, string.Format("Request ({0:D}) Error [{1}]: {2}\n\n{3}",
                no, id, msg, Regex.Replace(request, @"(hash=)\w*(&)", r => r.Groups[1].Value + "***" + r.Groups[2].Value)));

            // Consumes the closing tag so the subtree reader ends at the error element's end.
            xml.ReadEndElement();
        }

        #endregion Request
    }
}
