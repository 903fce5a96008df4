// STAND-IN for the weather portal (a web service of the maker's that can't be had): a plain stand-in that lets the
// weather forecast quad (022, CWeatherRequest) run. It is no part of the product. Written from the quad's code:
//   request   HTTP POST to the project data's "server" URL, form body (values not encoded)
//             clientversion=2&client_id=<system id>&hash=<sha256 hex of portalID+system id>&lang=..&query=<q>&...
//             q = laender (searchmethod, searchstring), wetterstationen (searchmethod, searchstring, land),
//                 wettervorhersage (ort_id)
//   answer    <wetter> with the matching <land>, <ort> or <lastupdate> + <tag>s of the data file,
//             or <error><error_nr>10</error_nr><error_msg/></error> for a client that is not registered.
// Data file: <portal><registration client_id hash/>* <land/>* <ort land="land_id"/>* <vorhersage ort_id>(lastupdate, tag*)</vorhersage>*</portal>
// A client is registered only by a <registration> with its client_id and the hash it sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace WeatherPortalStandIn
{
    public static class CPortal
    {
        private static int Main(string[] _args)
        {
            if (_args.Length < 2)
            {
                Console.WriteLine("usage: mono WeatherPortalStandIn.exe <server url, e.g. http://127.0.0.1:8080/wetter.xml> <data file>");
                return 1;
            }
            start(_args[0], _args[1]);
            Console.WriteLine("weather portal stand-in on " + _args[0] + " (Ctrl+C ends it)");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            return 0;
        }

        // Listens on the server URL's host and port and answers POSTs to its path, each on a thread pool thread.
        public static HttpListener start(string _server, string _dataFile)
        {
            Uri server = new Uri(_server);
            XmlDocument data = new XmlDocument();
            data.Load(_dataFile);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(server.GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            listener.BeginGetContext(onContext, new object[] { listener, server.AbsolutePath, data });
            return listener;
        }

        private static void onContext(IAsyncResult _result)
        {
            object[] state = (object[])_result.AsyncState;
            HttpListener listener = (HttpListener)state[0];
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(_result);
                listener.BeginGetContext(onContext, state);
            }
            catch (Exception)
            {
                return; // stopped
            }
            using (HttpListenerResponse response = context.Response)
            {
                if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != (string)state[1])
                {
                    response.StatusCode = 404;
                    return;
                }
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                byte[] answer = Encoding.UTF8.GetBytes(answerOf(parseForm(body), (XmlDocument)state[2]));
                response.ContentType = "text/xml; charset=utf-8";
                response.OutputStream.Write(answer, 0, answer.Length);
            }
        }

        private static Dictionary<string, string> parseForm(string _body)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in _body.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                    form[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return form;
        }

        private static string value(Dictionary<string, string> _form, string _key)
        {
            string v;
            return _form.TryGetValue(_key, out v) ? v : "";
        }

        private static string answerOf(Dictionary<string, string> _form, XmlDocument _data)
        {
            XmlDocument answer = new XmlDocument();
            XmlElement root = answer.CreateElement("wetter");
            answer.AppendChild(root);
            lock (_data)
            {
                if (!isRegistered(_data, value(_form, "client_id"), value(_form, "hash")))
                {
                    XmlElement error = answer.CreateElement("error");
                    error.AppendChild(answer.CreateElement("error_nr")).InnerText = "10";
                    error.AppendChild(answer.CreateElement("error_msg")).InnerText = "client not registered at the portal";
                    root.AppendChild(error);
                    return answer.OuterXml;
                }
                bool exact = value(_form, "searchmethod") == "exact";
                string search = value(_form, "searchstring");
                switch (value(_form, "query"))
                {
                    case "laender":
                        foreach (XmlElement land in _data.DocumentElement.SelectNodes("land"))
                            if (matches(land["landname"], search, exact))
                                root.AppendChild(answer.ImportNode(land, true));
                        break;
                    case "wetterstationen":
                        foreach (XmlElement ort in _data.DocumentElement.SelectNodes("ort"))
                            if (ort.GetAttribute("land") == value(_form, "land") && matches(ort["ortsname"], search, exact))
                                root.AppendChild(answer.ImportNode(ort, true));
                        break;
                    case "wettervorhersage":
                        foreach (XmlElement forecast in _data.DocumentElement.SelectNodes("vorhersage"))
                            if (forecast.GetAttribute("ort_id") == value(_form, "ort_id"))
                                foreach (XmlNode item in forecast.ChildNodes)
                                    root.AppendChild(answer.ImportNode(item, true));
                        break;
                }
            }
            return answer.OuterXml;
        }

        private static bool isRegistered(XmlDocument _data, string _clientId, string _hash)
        {
            foreach (XmlElement registration in _data.DocumentElement.SelectNodes("registration"))
                if (_clientId.Length > 0 && registration.GetAttribute("client_id") == _clientId
                    && string.Equals(registration.GetAttribute("hash"), _hash, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        // "exact": the whole name, else the name begins with the search text (case ignored)
        private static bool matches(XmlElement _name, string _search, bool _exact)
        {
            string name = _name == null ? "" : _name.InnerText;
            return _exact ? string.Equals(name, _search, StringComparison.CurrentCultureIgnoreCase)
                : name.StartsWith(_search, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
