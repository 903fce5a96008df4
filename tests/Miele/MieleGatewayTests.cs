using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using MieleGatewayStandIn;
using Selsatia.QuadClient.Plugins.Miele.Core;
using Selsatia.QuadClient.Plugins.Miele.Net;
using Xunit;

namespace QuadClient.Tests.Miele
{
    // The Miele quad's gateway client and multicast receiver (003), built and joined as CQuadMiele.run does, against the
    // gateway stand-in (stubs/miele) with its data file, on 127.0.0.1 and a multicast group of this host.
    public class MieleGatewayTests : IDisposable
    {
        /// <summary>
        /// One group address for all tests; the ports, not the group, differ between test
        /// instances.
        /// </summary>
        private const string Group = "239.255.10.3";
        private readonly int myPort = Repo.FreePort(), myMulticastPort = Repo.FreePort();
        private readonly CGateway myGateway;
        /// <summary>
        /// Stays null until Listen runs, which Dispose allows for.
        /// </summary>
        private UdpClient myUdp;

        public MieleGatewayTests()
        {
            // The settings file only has to exist until the CGateway object is built, and it is
            // deleted before start is called.
            string settings = Settings();
            myGateway = new CGateway(settings, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gateway.xml"));
            File.Delete(settings);
            myGateway.start();
        }

        public void Dispose()
        {
            if (myUdp != null) myUdp.Close();
            // The gateway is stopped after the socket is closed, once per test.
            myGateway.stop();
        }

        // the quad's project data as the config plug-in 035 writes it
        private string Settings()
        {
            // A unique temp name, so instances never read each other's settings.
            string file = Path.Combine(Path.GetTempPath(), "miele_" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, "<project><settings ip=\"127.0.0.1\" port=\"" + myPort + "\" account=\"xgw2000\""
                + " password=\"xgw2000\" timeout=\"60\" multicastIP=\"" + Group + "\" multicastPort=\"" + myMulticastPort + "\"/></project>");
            return file;
        }

        // as CQuadMiele.run: http://ip:port/homebus, the account, the timeout in ms
        private GatewayClient Client(string _password, int _port)
        {
            // _password lets a test send a wrong account password, and _port lets it target a port
            // where no gateway listens; 60 * 1000 gives the 60-second timeout in milliseconds.
            return new GatewayClient(new Uri("http://127.0.0.1:" + _port + "/homebus"), new NetworkCredential("xgw2000", _password), 60 * 1000);
        }

        // the quad's MulticastListener hands its datagrams to the client's UI Dispatcher, which Mono's WindowsBase does not
        // implement (Dispatcher.Invoke): here a socket joined to the group takes its part
        private MieleMulticastReceiver Listen()
        {
            // Binds to any address on the multicast port first, so datagrams sent to the group on
            // that port reach this socket.
            myUdp = new UdpClient(new IPEndPoint(IPAddress.Any, myMulticastPort));
            myUdp.JoinMulticastGroup(IPAddress.Parse(Group), IPAddress.Loopback);   // the stand-in sends from 127.0.0.1
            // With the 5000 ms timeout, Receive throws a SocketException instead of waiting
            // forever when no datagram comes.
            myUdp.Client.ReceiveTimeout = 5000;
            // The receiver has no socket of its own; it only parses text passed to ProcessMessage.
            return new MieleMulticastReceiver();
        }

        // as MulticastListener.Listen: one datagram (UTF-8, the quad's 128-byte buffer) to receiver.ProcessMessage,
        // which raises MulticastReceived, the event CQuadMiele, COverview and CItem subscribe to
        private MieleMessage Receive(MieleMulticastReceiver _receiver, Action _trigger)
        {
            MieleMessage got = null;
            // got stays null if the receiver does not raise its event for the datagram.
            EventHandler<MieleMessage> onReceived = (s, m) => got = m;
            _receiver.MulticastReceived += onReceived;
            // The trigger runs only after the handler is attached and the socket has joined the
            // group.
            _trigger();
            IPEndPoint from = null;
            byte[] data = myUdp.Receive(ref from);
            // At most the first 128 bytes are decoded; a 200-byte datagram is cut to 128.
            _receiver.ProcessMessage(Encoding.UTF8.GetString(data, 0, Math.Min(data.Length, 128)));
            // Detached so that a later Receive on the same receiver does not also write into this
            // closure.
            _receiver.MulticastReceived -= onReceived;
            return got;
        }

        [Fact]
        public void Overview_LoadsTheAppliancesOfHomebus()
        {
            GatewayClient miele = Client("xgw2000", myPort);
            Assert.True(miele.CheckGatewayAccessibility());
            miele.Devices.Load();

            // Three appliances load, and the third has an empty additional name.
            Assert.Equal(3, miele.Devices.Count);
            Device dw = miele.Devices[0];
            Assert.Equal(new object[] { DeviceClass.Dishwasher, 10036, "Dishwasher", "Kitchen DW", DeviceState.InOperation, "Kitchen" },
                new object[] { dw.Class, dw.Uid, dw.Name, dw.AdditionalName, dw.State, dw.Room.Name });
            Assert.Equal(new object[] { DeviceClass.FridgeFreezer, "", DeviceState.InOperation },
                new object[] { miele.Devices[2].Class, miele.Devices[2].AdditionalName, miele.Devices[2].State });
        }

        [Fact]
        public void DevicePage_ShowsTheDetailAndRunsAnAction_WhichTheGatewayAnnouncesForRefresh()
        {
            MieleMulticastReceiver receiver = Listen();
            GatewayClient miele = Client("xgw2000", myPort);
            miele.Devices.Load();
            DeviceDetail detail = miele.Devices[0].LoadDetail();
            Assert.Equal(new[] { "Info", "Programme", "Remaining" }, detail.Informations.ConvertAll(i => i.Key).ToArray());
            Assert.Equal("0:45 h", detail.Informations[2].Value);
            Assert.Equal(new[] { "Stop", "Start" }, detail.Actions.ConvertAll(a => a.Name).ToArray());

            bool executed = false;
            // Running the first action, Stop, both returns true and makes the gateway send a
            // datagram, which Receive reads.
            MieleMessage refresh = Receive(receiver, () => executed = detail.Actions[0].Execute());

            Assert.True(executed);
            Assert.True(detail.Actions[0].State.Result);
            Assert.True(refresh.RequiresRefresh);
            Assert.False(refresh.RequiresNotification);
            Assert.Equal(new object[] { 10036, "22017", "Stop", 2L }, new object[] { refresh.ID, refresh.Type, refresh.Action, refresh.Value });
            // Loading again shows the dishwasher changed from InOperation to Ready after the
            // action.
            miele.Devices.Load();
            Assert.Equal(DeviceState.Ready, miele.Devices[0].State);
        }

        [Fact]
        public void Alarm_FireThenQuit_ForTheSameNotification()
        {
            MieleMulticastReceiver receiver = Listen();
            GatewayClient miele = Client("xgw2000", myPort);

            // Each sendNext call yields one datagram here: first the fire with value 1, then the
            // quit with value 0.
            MieleMessage fire = Receive(receiver, () => myGateway.sendNext());
            Assert.True(fire.RequiresNotification);
            Assert.False(fire.RequiresRefresh);
            // CQuadMiele.ProcessNotification: the state key Type.Property, value 1 = fire (default "*.*"), the device by
            // ID, its last "Info" as the text
            Assert.Equal(new object[] { "22017.0", 1L, 10036 }, new object[] { fire.Type + "." + fire.Property, fire.Value, fire.ID });
            miele.Devices.Load();
            Device device = miele.Devices.Find(d => d.Uid == fire.ID);
            Assert.Equal("Water inlet fault", device.LoadDetail().Informations.FindLast(i => i.Key == "Info").Value);

            MieleMessage quit = Receive(receiver, () => myGateway.sendNext());
            Assert.Equal(0L, quit.Value);
            // Fire and quit have to share NotificationHashCode for the quit to match its alarm.
            Assert.Equal(fire.NotificationHashCode, quit.NotificationHashCode);
        }

        [Fact]
        public void GatewayFaults_AreWebExceptionsForTheMessagePage()
        {
            // A port from Repo.FreePort with no gateway on it gives ConnectFailure, with
            // "unaccessible" in the message.
            WebException refused = Assert.Throws<WebException>(() => Client("xgw2000", Repo.FreePort()).CheckGatewayAccessibility());
            Assert.Equal(WebExceptionStatus.ConnectFailure, refused.Status);
            Assert.Contains("unaccessible", refused.Message);

            // Created before the failed login and loaded after it, to show a refused client does
            // not affect another client.
            GatewayClient other = Client("xgw2000", myPort);   // a second Miele quad of the project, its own gateway account
            WebException denied = Assert.Throws<WebException>(() => Client("wrong", myPort).Devices.Load());
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)denied.Response).StatusCode);
            other.Devices.Load();
            Assert.Equal(3, other.Devices.Count);
        }

        [Fact]
        public void ActionError_GivesItsMessage()
        {
            // An error document gives Result false and takes Message from the <message> element.
            DeviceAction.ExecutionState state = new DeviceAction.ExecutionState(XmlReader.Create(new StringReader(
                "<error><error-type>2</error-type><cu-id>7</cu-id><message>Door open</message></error>")));
            Assert.False(state.Result);
            Assert.Equal("Door open", state.Message);
        }

        [Fact]
        public void Multicast_IdWithoutClassIsZero_AndStatesAndClassesParseByNumberOrName()
        {
            // The id is given but the result is 0, as the test name describes for an ID without
            // class, while value is read as the long 144.
            MieleMessage m = new MieleMulticastReceiver().Parse("id=1652215&type=MieleHausgeraeteAufZeitSchalten&action=0&value=144&group=");
            Assert.Equal(new object[] { 0, true, false, 144L }, new object[] { m.ID, m.RequiresRefresh, m.RequiresNotification, m.Value });

            // Parse accepts names or numbers; an unmatched number yields Unknown for both states
            // and classes.
            Assert.Equal(DeviceState.Fault, DeviceState.Unknown.Parse("Fault"));
            Assert.Equal(DeviceState.Default, DeviceState.Unknown.Parse("144"));
            Assert.Equal(DeviceState.Unknown, DeviceState.Unknown.Parse("99"));
            Assert.Equal(DeviceClass.Unknown, DeviceClass.Unknown.Parse("12345"));
        }
    }
}
