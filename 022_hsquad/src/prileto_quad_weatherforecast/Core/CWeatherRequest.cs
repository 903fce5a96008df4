/*
 * Queries a weather web service for countries, stations and forecasts. Each public Get method
 * clears its reused result object, marks it failed, builds a form-encoded query from the client
 * id, hash, language and search values, and hands it to Request, which posts the query and parses
 * the XML reply. Request routes elements by name into the shared result objects: land into
 * countries, ort into stations only for station queries, tag and lastupdate into the forecast, and
 * error into ResponseMessage through LogError. The same three objects are returned on every call,
 * so a later call of the same kind clears what an earlier caller still holds.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Text;

using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;

using dalnetix;
using dalnetix.Core.Attribute;

namespace prileto_quad_weatherforecast.Core
{
    public sealed class CWeatherRequest
    {
        /// <summary>
        /// Created once in the constructor and returned by the Get methods, so callers receive
        /// these same instances rather than copies.
        /// </summary>
        CWeatherCountries countries;
        CWeatherStations stations;
        CWeatherForecast forecast;

        public enum SearchMethod : byte
        {
            [LabelAttribute("")]
            None = 0,
            [LabelAttribute("exact")]
            Exact,

            [LabelAttribute("begins")]
            Beginning,

            [LabelAttribute("alt")]
            Alternative,

            [LabelAttribute("typo")]
            Typo
        }


        /// <summary>
        /// Only Station changes parsing, because it is the one type for which ort elements are
        /// turned into stations.
        /// </summary>
        enum RequestType : byte
        {
            Country = 0,
            Station = 1,
            Forecast = 2
        }

        public CWeatherRequest(string service, string homeserverID)
        {
            this.service = service;
            this.homeserverID = homeserverID;

            this.countries = new CWeatherCountries(4);
            this.stations = new CWeatherStations(8);
            this.forecast = new CWeatherForecast(3);
        }

        /// <summary>
        /// Reset to null at the start of each Request and set only when the reply contains an error
        /// element, so it describes just the latest request.
        /// </summary>
        private ResponseData responseMessage = null;
        internal ResponseData ResponseMessage
        {
            get { return responseMessage; }
        }

        public CWeatherCountries GetCountries(
        string language,
        string countryCode,
        string method, string hash)
        {
            // Clearing and marking the list failed before the try means that a thrown exception,
            // which skips the assignment below, leaves an empty list with RequestOkay false.
            this.countries.Clear();
            this.countries.RequestOkay = false;

            try
            {
                string request =
                "clientversion=2"
                + "&client_id=" + homeserverID
                + "&hash=" + hash
                + "&lang=" + language
                + "&query=laender"
                + "&searchmethod=" + method
                + "&searchstring=" + countryCode;

                this.countries.RequestOkay = Request(
                request, RequestType.Country);
            }
            catch (Exception e)
            {
                // Exceptions from Request end here, including the rewrapped connection, name and
                // timeout WebExceptions; they are logged and the caller still gets the list.
                CLog.logError(
                this.GetType().FullName,
                e.Message, e);
            }

            return this.countries;
        }

        public CWeatherStations GetStations(
        string language,
        string countryCode,
        string cityCode,
        string method, string hash)
        {
            this.stations.Clear();
            this.stations.RequestOkay = false;

            try
            {
                // This follows the same pattern as GetCountries, but cityCode is the search text
                // and the country code narrows the search through the land parameter.
                string request =
                "clientversion=2"
                + "&client_id=" + homeserverID
                + "&hash=" + hash
                + "&lang=" + language
                + "&query=wetterstationen"
                + "&searchmethod=" + method
                + "&searchstring=" + cityCode
                + "&land=" + countryCode;

                this.stations.RequestOkay = Request(
                request, RequestType.Station);
            }
            catch (Exception e)
            {
                CLog.logError(
                this.GetType().FullName,
                e.Message, e);
            }

            return this.stations;
        }

        public CWeatherForecast GetForecast(
        string language,
        string stationCode,
        int forecastDays, string hash)
        {
            // Only the day list is cleared, so SyncTime keeps the value from an earlier reply
            // unless this reply has its own lastupdate element.
            this.forecast.Days.Clear();
            this.forecast.RequestOkay = false;

            try
            {
                string request =
                "clientversion=2"
                + "&client_id=" + homeserverID
                + "&hash=" + hash
                + "&lang=" + language
                + "&query=wettervorhersage"
                + "&ort_id=" + stationCode;

                this.forecast.RequestOkay = Request(
                request, RequestType.Forecast);
            }
            catch (Exception e)
            {
                CLog.logError(
                    this.GetType().FullName,
                    e.Message, e
                );
            }

            return this.forecast;
        }

        /// <summary>
        /// Posts data to the service URL and parses the XML reply into the shared result objects.
        /// It returns true unless the reply holds an error element or an exception occurs. Connect,
        /// name-resolution and timeout failures are rethrown as new WebExceptions naming the host
        /// and URI, other WebExceptions are rethrown unchanged, and any other exception yields
        /// false.
        /// </summary>
        private bool Request(string data, RequestType type)
        {
            /// reset / reinit request result data
            this.responseMessage = null;
            bool requestOkay = true;

            WebRequest request = WebRequest.Create(service);
            request.Timeout = defaultTimeout;

            request.Method = "POST";

            byte[] requestData = Encoding.UTF8.GetBytes(data);
            request.ContentType = "application/x-www-form-urlencoded";
            // The length is the UTF-8 byte count, not the character count; a value containing ä
            // adds two bytes for that one character.
            request.ContentLength = requestData.Length;

            try
            {
                using (Stream postStream = request.GetRequestStream())
                {
                    postStream.Write(requestData, 0, requestData.Length);
                }

                using (WebResponse myWebResponse = request.GetResponse())
                {
                    using (XmlReader xml = XmlReader.Create(myWebResponse.GetResponseStream()))
                    {
                        if (xml != null)
                        {
                            xml.MoveToContent();
                            /// if document is empty there is nothing to do 
                            if (!xml.IsEmptyElement)
                            {
                                while (xml.Read())
                                {
                                    // Element names are matched at any depth. Each matched subtree
                                    // is read through its own reader, and disposing that reader
                                    // leaves the outer reader on the element's end tag, so the
                                    // loop continues after it.
                                    if (xml.NodeType != XmlNodeType.Element) continue;

                                    switch (xml.Name)
                                    {
                                        // Countries are added whatever the request type, so a land
                                        // element in any reply ends up in the countries list.
                                        case "land":

                                            using (XmlReader countryData = xml.ReadSubtree())
                                            {
                                                this.countries.Add(new CCountry(countryData));
                                            }

                                            break;

                                        // Outside station requests, ort elements are not parsed,
                                        // and the loop simply walks over their child elements.
                                        case "ort":
                                            if (type == RequestType.Station)
                                            {
                                                using (XmlReader station = xml.ReadSubtree())
                                                {
                                                    stations.Add(new CStation(station));
                                                }
                                            }

                                            break;

                                        case "tag":

                                            using (XmlReader day = xml.ReadSubtree())
                                            {
                                                forecast.Days.Add(new DayForecast(day));
                                            }

                                            break;

                                        case "lastupdate":
                                            string datetime = xml.ReadString();

                                            if (datetime != null)
                                            {
                                                try
                                                {
                                                    // The text is parsed in the invariant culture; text
                                                    // that is not a valid date falls back to the current
                                                    // local time rather than leaving SyncTime unchanged.
                                                    this.forecast.SyncTime = DateTimeOffset.Parse(datetime, CultureInfo.InvariantCulture);
                                                }
                                                catch (FormatException)
                                                {
                                                    this.forecast.SyncTime = DateTimeOffset.Now;
                                                }
                                            }

                                            break;

                                        case "error":
                                            // An error element marks the request failed even when
                                            // other data was parsed from the same reply.
                                            requestOkay = false;

                                            using (XmlReader error = xml.ReadSubtree())
                                            {
                                                this.LogError(
                                                3,
                                                data, error);
                                            }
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
                requestOkay = false;

                // Exceptions thrown from this catch block are not caught by the catch (Exception)
                // below; they propagate to the Get method, which logs them.
                switch (e.Status)
                {
                    case WebExceptionStatus.ConnectFailure:
                        throw new WebException(
                        string.Format(
                        "Remote server [{0}] unaccessible!\nRequest: [{1}]\n",
                        request.RequestUri.Host, request.RequestUri.AbsoluteUri),
                                    e,
                                    e.Status,
                                    e.Response);

                    case WebExceptionStatus.NameResolutionFailure:
                        throw new WebException(
                        string.Format(
                        "Remote server name [{0}] not resolvable!\nRequest: [{1}]\n",
                        request.RequestUri.Host, request.RequestUri.AbsoluteUri),
                                    e,
                                    e.Status,
                                    e.Response);

                    case WebExceptionStatus.Timeout:
                        throw new WebException(
                        string.Format(
                        "Remote server [{0}] request timed out!\nRequest: [{1}]\n",
                        request.RequestUri.Host, request.RequestUri.AbsoluteUri),
                            e,
                            e.Status,
                            e.Response);
                    default:
                        throw e;
                }
            }
            catch (Exception)
            {
                // Any other failure, such as malformed XML or an error element without the
                // expected children, is swallowed and reported only through the false result.
                requestOkay = false;
            }

            return requestOkay;
        }

        /// <summary>
        /// Reads an error element through the subtree reader and records it. The children must be
        /// error_nr followed by error_msg, in that order, or ReadElementString throws; a
        /// non-numeric error_nr gives code 0. The code and message become ResponseMessage and are
        /// logged with the request text, where the regex replaces the value between hash= and the
        /// next ampersand, so hash=xyz&amp;lang=en becomes hash=***&amp;lang=en.
        /// </summary>
        private void LogError(int no, string request, System.Xml.XmlReader xml)
        {
            // On a fresh subtree reader this moves onto and past the error start tag, so the next
            // call sees the first child.
            xml.ReadStartElement();

            int code;
            int.TryParse(xml.ReadElementString("error_nr"), out code);

            string message = xml.ReadElementString("error_msg");

            ResponseData response = new ResponseData(code, message);

            this.responseMessage = response;

            /// \warning Homeserver "Request" may legally contain passwords.
            ///          Makes sure never to log invocation data...
            ///          Simply remove the hash
            CLog.logError(no, this.GetType().FullName,
            string.Format(
            "Request ({0:D}) Error [{1}]: {2}\n\n{3}",
            no, code, message, Regex.Replace(request, @"(hash=)\w*(&)", "$1***$2")
            ));

            xml.ReadEndElement();
        }

        /// <summary>
        /// Carries the numeric code and text of the last error element the service returned.
        /// </summary>
        internal sealed class ResponseData
        {
            public ResponseData(int id, string message)
            {
                this.ID = id;
                this.Message = message;
            }

            public int ID { get; internal set; }
            public string Message { get; internal set; }
        }


        ///----------------------------------------------------------------------
        private string service;
        private string homeserverID;

        /// <summary>
        /// Milliseconds given to WebRequest.Timeout: 60000 lets a request wait up to one minute.
        /// </summary>
        const int defaultTimeout = 60000;
    }
}
