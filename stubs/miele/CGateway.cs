// STAND-IN for the Miele@home gateway (a device, no part of the product): lets the Miele quad (003) run. Written from
// the quad's GatewayClient, Devices, Device, DeviceDetail, DeviceAction and MieleMulticastReceiver. From its data file:
//   GET /homebus                                -> <DEVICES><device>..</device>..</DEVICES> (nothing between the
//                                                  elements of a device: the quad reads them in a fixed order)
//   GET /homebus/device?id=<uid>                -> its "Details" action: <device><information/><actions/></device>
//   GET /homebus/device?id=<uid>&action=<name>  -> runs an action: the state the data file gives it, <ok/> (or
//      <error><message/></error>), and the datagram id=<class>.<uid>&type=<class>&action=<name>&value=<state>
// HTTP Basic authentication with the settings' account and password. Datagrams: UTF-8, to the settings' multicast
// group and port on the default interface, TTL 0 (they stay on this host).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace MieleGatewayStandIn
{
    public class CGateway
    {
        private readonly XmlDocument myData = new XmlDocument();
        private readonly HttpListener myHttp = new HttpListener();
        private readonly UdpClient myUdp = new UdpClient();
        private readonly IPEndPoint myGroup;
        private readonly string myAuth;
        private readonly string myPrefix;
        private int myNext;

        // _settings: the quad's project data as the config plug-in 035 writes it (<settings ip port account password
        // multicastIP multicastPort/>); _data: devices and messages (gateway.xml)
        public CGateway(string _settings, string _data)
        {
            XmlDocument settings = new XmlDocument();
            settings.Load(_settings);
            XmlElement s = (XmlElement)settings.GetElementsByTagName("settings")[0];
            myData.Load(_data);
            myAuth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(s.GetAttribute("account") + ":" + s.GetAttribute("password")));
            myGroup = new IPEndPoint(IPAddress.Parse(s.GetAttribute("multicastIP")), int.Parse(s.GetAttribute("multicastPort")));
            myUdp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 0);
            // sent from the gateway's own address (the settings' ip): with 127.0.0.1 the datagrams go over loopback
            myUdp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Parse(s.GetAttribute("ip")).GetAddressBytes());
            myPrefix = "http://" + s.GetAttribute("ip") + ":" + s.GetAttribute("port") + "/homebus/";
            myHttp.Prefixes.Add(myPrefix);
        }

        public void start()
        {
            myHttp.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public void stop()
        {
            myHttp.Close();
            myUdp.Close();
        }

        // sends the next <message> of the data file (after the last one the first again); returns it
        public string sendNext()
        {
            XmlNodeList messages = myData.GetElementsByTagName("message");
            if (messages.Count == 0) return null;
            XmlElement m = (XmlElement)messages[myNext++ % messages.Count];
            string id = m.InnerText.Split('&')[0];
            lock (myData)
            {
                XmlElement info = (XmlElement)myData.SelectSingleNode("//device[@uid=\"" + id.Substring(id.IndexOf('.') + 1) + "\"]/key[@name=\"Info\"]");
                if (info != null && m.HasAttribute("info")) info.SetAttribute("value", m.GetAttribute("info"));
            }
            send(m.InnerText);
            return m.InnerText;
        }

        public void send(string _message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(_message);
            lock (myUdp) myUdp.Send(bytes, bytes.Length, myGroup);
        }

        private void serve()
        {
            while (myHttp.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = myHttp.GetContext(); }
                catch (Exception) { return; }
                try { answer(ctx); }
                catch (Exception e) { Console.WriteLine(e.Message); }
                finally { ctx.Response.Close(); }
            }
        }

        private void answer(HttpListenerContext _ctx)
        {
            HttpListenerResponse res = _ctx.Response;
            if (_ctx.Request.Headers["Authorization"] != myAuth)
            {
                res.StatusCode = 401;
                res.AddHeader("WWW-Authenticate", "Basic realm=\"homebus\"");
                return;
            }
            string path = _ctx.Request.Url.AbsolutePath.TrimEnd('/');
            string id = _ctx.Request.QueryString["id"], action = _ctx.Request.QueryString["action"];
            string url = _ctx.Request.Url.GetLeftPart(UriPartial.Authority) + "/homebus/device?id=";
            XmlElement device;
            StringBuilder text = new StringBuilder();
            XmlWriter xml = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true });
            lock (myData)
            {
                if (path == "/homebus")
                {
                    xml.WriteStartElement("DEVICES");
                    foreach (XmlElement d in myData.GetElementsByTagName("device"))
                    {
                        xml.WriteStartElement("device");
                        xml.WriteElementString("class", d.GetAttribute("class"));
                        xml.WriteElementString("UID", d.GetAttribute("uid"));
                        xml.WriteElementString("name", d.GetAttribute("name"));
                        xml.WriteElementString("state", d.GetAttribute("state"));
                        xml.WriteElementString("additionalName", d.GetAttribute("additionalName"));
                        xml.WriteStartElement("room");
                        xml.WriteAttributeString("id", d.GetAttribute("roomId"));
                        xml.WriteAttributeString("level", d.GetAttribute("roomLevel"));
                        xml.WriteString(d.GetAttribute("room"));
                        xml.WriteEndElement();
                        writeDetail(xml, d, url + d.GetAttribute("uid"), "Details");
                        xml.WriteEndElement();
                    }
                    xml.WriteEndElement();
                }
                else if (path != "/homebus/device" || (device = findDevice(id)) == null)
                {
                    res.StatusCode = 404;
                    return;
                }
                else if (action == null)
                {
                    xml.WriteStartElement("device");
                    writeDetail(xml, device, url + id, null);
                    xml.WriteEndElement();
                }
                else
                {
                    XmlElement a = (XmlElement)device.SelectSingleNode("action[@name=\"" + action.Replace("\"", "") + "\"]");
                    if (a == null)
                        xml.WriteRaw("<error><message>" + System.Security.SecurityElement.Escape(action) + " is no action of this appliance</message></error>");
                    else
                    {
                        if (a.HasAttribute("state")) device.SetAttribute("state", a.GetAttribute("state"));
                        xml.WriteRaw("<ok/>");
                        send("id=" + device.GetAttribute("class") + "." + id + "&type=" + device.GetAttribute("class")
                            + "&action=" + action + "&value=" + device.GetAttribute("state"));
                    }
                }
            }
            xml.Flush();
            byte[] bytes = Encoding.UTF8.GetBytes(text.ToString());
            res.ContentType = "text/xml; charset=utf-8";
            res.OutputStream.Write(bytes, 0, bytes.Length);
        }

        // <information><key name value type group/>..</information><actions><action name URL/>..</actions>
        private static void writeDetail(XmlWriter _xml, XmlElement _device, string _url, string _first)
        {
            _xml.WriteStartElement("information");
            foreach (XmlElement k in _device.GetElementsByTagName("key"))
            {
                _xml.WriteStartElement("key");
                foreach (string att in new[] { "name", "value", "type", "group" }) _xml.WriteAttributeString(att, k.GetAttribute(att));
                _xml.WriteEndElement();
            }
            _xml.WriteFullEndElement();
            _xml.WriteStartElement("actions");
            if (_first != null) writeAction(_xml, _first, _url);
            foreach (XmlElement a in _device.GetElementsByTagName("action"))
                writeAction(_xml, a.GetAttribute("name"), _url + "&action=" + Uri.EscapeDataString(a.GetAttribute("name")));
            _xml.WriteFullEndElement();
        }

        private static void writeAction(XmlWriter _xml, string _name, string _url)
        {
            _xml.WriteStartElement("action");
            _xml.WriteAttributeString("name", _name);
            _xml.WriteAttributeString("URL", _url);
            _xml.WriteEndElement();
        }

        private XmlElement findDevice(string _uid)
        {
            foreach (XmlElement d in myData.GetElementsByTagName("device"))
                if (d.GetAttribute("uid") == _uid) return d;
            return null;
        }

        private static int Main(string[] _args)
        {
            if (_args.Length < 1)
            {
                Console.WriteLine("usage: mono MieleGatewayStandIn.exe <settings: quadconfig/plugins/1-10_<id>.xml> [data: gateway.xml]");
                return 1;
            }
            string data = _args.Length > 1 ? _args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gateway.xml");
            CGateway gateway = new CGateway(_args[0], data);
            gateway.start();
            Console.WriteLine("Miele gateway stand-in: " + gateway.myPrefix + " multicast " + gateway.myGroup);
            Console.WriteLine("Enter: send the next message of " + data + "; a typed line is sent as it is; q ends.");
            string line;
            while ((line = Console.ReadLine()) != "q")
            {
                if (line == null) Thread.Sleep(Timeout.Infinite);
                Console.WriteLine("sent: " + (line.Length == 0 ? gateway.sendNext() : line));
                if (line.Length > 0) gateway.send(line);
            }
            gateway.stop();
            return 0;
        }
    }
}
