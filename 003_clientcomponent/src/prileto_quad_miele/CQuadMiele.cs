using System;
using System.Xml;
using System.IO;
using Selsatia.QuadClient.Plugins.Miele.Net;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Threading;

using Selsatia.QuadClient.Framework.Net;
using Selsatia.QuadClient.Framework.Tool;
using Selsatia.QuadClient.Plugins.Miele.Core;
using dalnetix;


namespace prileto_quad_miele
{
    //
    // C L A S S   CQuadMiele
    public sealed class CQuadMiele : IQuadContent
    {
        /// <summary>
        /// This is a service plugin for the Miele gateway. onDesignData and onProjectData parse
        /// settings, run creates the gateway client and the multicast listener, show rebuilds the
        /// canvases on each call, and clear tears them down.
        /// </summary>
        internal const string name = "Miele@Home - Miele Gateway";
        internal const string NotificationStateDefaultKey = "*.*";
        /// <summary>
        /// This is written into a message's Text when its notification is removed, and the canvases
        /// treat it, like null, as "clear". COverview compares against the literal "$quit$", so the
        /// two must stay equal.
        /// </summary>
        internal const string NotificationQuit = "$quit$";
        internal static readonly long NotificationDisplayPulse = 500;

        //
        // P R I V A T E   C O N S T A N T S

        // This plugin's queue defines top quads lead time to be
        // 300 seconds (5 mins).
        //
        // This time period controls to show allowed time periode
        // of this Plugin to show notifications on top of other
        // active Plugins.
        //
        private const int QuadQueuePriority = 1;
        private const int QuadQueueLease = (60 * 5);

        private const string protocol = @"http://";
        private const string path = @"/homebus";

        //
        // P R I V A T E   F I E L D S

        // Plugin properties:
        //  + Runtime position on stack
        public int _id { get; set; }
        //  + Plugin name
        public string _title { get; set; }


        // Canvas data container
        private COverviewData overviewData;
        private CItemData itemData;
        private CMessageData messageData;

        // Visual plugin part representation
        private COverview overview;
        private CItem item;
        private CMessage message;

        // Root painting area
        private System.Windows.Controls.Canvas display;

        // Miele communication objects
        private GatewayClient miele;
        private Devices devices;

        // Mulicast communication objects
        internal MulticastListener listener;
        internal MulticastReceiver<MieleMessage> receiver;

        // Establish a connection with the Miele network (only one device per network)
        private string ip;
        private string port;
        private string account;
        private string password;

        // Multicast server endpoint
        private string multicastIP;
        private string multicastPort;

        // The send a receive timeout in milliseconds.
        private int timeout;

        // Indicates whether the plug-in is running with accessible Miele web service.
        private bool connected = false;
        private bool runAsService;

        // Notifications requested for rendering
        internal List<MieleMessage> Notifications { get; private set; }

        internal COverview Overview
        {
            get { return overview; }
            private set { overview = value; }
        }

        internal CItem Item
        {
            get { return item; }
            private set { item = value; }
        }

        internal Devices Devices
        {
            get { return devices; }
            private set { devices = value; }
        }

        public CQuadMiele() { }

        // MulticastMessage handling notification content
        private static Predicate<MieleMessage> ByNotificationHashCode(MieleMessage other)
        {
            return (MieleMessage message) => { return message.NotificationHashCode == other.NotificationHashCode; };
        }

        private static Predicate<MieleMessage> ByUid(int uid)
        {
            return (MieleMessage message) => { return message.ID == uid; };
        }


        //
        // I M P L E M E N T E D   I N T E R F A C E   I Q u a d C o n t e n t

        public void init(int id, string title)
        {
            _id = id;
            _title = title;
        }

        //
        // CMain call receivers
        public void onBroadcast(string msg, string value) { }

        // CMain - when detection of alarm
        public void onAbortAction() { }

        // CMain - called to close plugin when CMain shuts down
        public void onHaltPlugin()
        {
            if (listener != null)
            {
                listener.Close();
            }
        }

        // CMain - switching to config state
        public void onSetConfigState(bool state) { }

        /// <summary>
        /// Each known child of the root element builds its data object from the same reader. A
        /// missing child leaves its data null, and that canvas is not created.
        /// </summary>
        public void onDesignData(byte[] data)
        {
            // the overall xml block is "stack"
            var xml = XmlReader.Create(new MemoryStream(data));
            xml.MoveToContent();
            if (!xml.IsEmptyElement)
            {
                var node = xml.Name;
                while (xml.Read())
                {
                    switch (xml.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (xml.Name)
                            {
                                case "overview":
                                    this.overviewData = new COverviewData(xml);
                                    break;
                                case "item":
                                    this.itemData = new CItemData(xml);
                                    break;
                                case "message":
                                    this.messageData = new CMessageData(xml);
                                    break;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            if (xml.Name == node)
                            {
                                return;
                            }
                            break;
                    }
                }
            }
        }

        // CMain - Loading specific data (selsatia tool settings)
        public void onProjectData(byte[] data)
        {
            // The overall xml block is "stack".
            var xml = XmlReader.Create(new MemoryStream(data));
            xml.MoveToContent();
            if (!xml.IsEmptyElement)
            {
                var node = xml.Name;
                while (xml.Read())
                {
                    switch (xml.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (xml.Name)
                            {
                                case "settings":

                                    // Miele@Home connection settings.
                                    ip = xml.GetAttribute("ip");
                                    port = xml.GetAttribute("port");

                                    // The attribute is in seconds and is stored in milliseconds.
                                    // Example: "30" gives 30000. A missing or non-integer value
                                    // gives 60000.
                                    timeout = (Int32.TryParse(xml.GetAttribute("timeout"), out timeout)) ?
                                        timeout * 1000 : 1000 * 60;

                                    account = xml.GetAttribute("account");
                                    password = xml.GetAttribute("password");

                                    // Multicast server endpoint.
                                    multicastIP = xml.GetAttribute("multicastIP");
                                    multicastPort = xml.GetAttribute("multicastPort");

                                    break;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            if (xml.Name == node)
                            {
                                return;
                            }
                            break;
                    }
                }
            }
        }

        public void onUserDefData(byte[] data) { }

        public void run(System.Windows.Controls.Canvas display)
        {
            this.display = display;

            // Enabling/Disabling the Miele Notifier dynamically.
            // Quad can run as background server service, or plain Quad in Config Mode.
            runAsService = true;

            try
            {
                var uri = new Uri(protocol + ip + ":" + port + path);
                var credentials = new NetworkCredential(account, password);

                miele = new GatewayClient(uri, credentials, this.timeout);
                devices = miele.Devices; // Loaded on demand basis to save traffic!

                Notifications = new List<MieleMessage>(10);

                // If the multicast settings fail to parse, the error is logged and listener and
                // receiver stay null. The start below then fails and is logged as well.
                CreateMulticastListener();

                // Open on demand ... only if running as Service.
                if (runAsService)
                {
                    StartMulticastListener();
                }
            }
            catch (Exception error) { CLog.logError(GetType().FullName, error); }
        }

        // Clears all references, subscriptions and loaded content to release resources
        public void clear()
        {
            try
            {
                // Service owns and handles (delayed) open/close on timeout of the Listener,
                // as the Layer itself is opened/closed frequently.
                if (!runAsService)
                {
                    if (listener != null)
                        listener.Stop();

                    if (receiver != null)
                        receiver.MulticastReceived -= OnMulticastReceived;
                }

                if (overview != null)
                {
                    overview.Clear();
                    overview = null;
                }

                if (item != null)
                {
                    item.Clear();
                    item = null;
                }

                if (message != null)
                {
                    message.Clear();
                    message = null;
                }

                return;

            }
            catch (Exception exception) { CLog.logError(GetType().FullName, exception); }
        }

        // Runs plugin.
        public void show(int pos)
        {
            try
            {
                if (!runAsService)
                {
                    // Start the listener once per active display time-period,
                    // i.e. this is also the time-boundary of the Notifications.
                    StartMulticastListener();

                    // Taking care of sequence (order) of received messages:
                    receiver.MulticastReceived += OnMulticastReceived;
                }

                // Withdraw elements from the root canvas.
                CreateContainers();
                HideContainers();

                // Able to communicate hsenabled Miele Gateway?
                this.connected = miele.CheckGatewayAccessibility();

                // Load again - device state refresh from Miele Gateway.
                devices.Load();
                // Requires overview design data. Without it overview is null, and the general
                // handler clears the plugin.
                overview.navigator.itemCount = devices.Count;
                overview.ShowDevices(pos);
                ShowOverview();

                return;
            }
            catch (WebException exception)
            {
                ShowMessage(string.Format(@"{0} [{1}]", name, miele.Uri), exception);
                CLog.logError(GetType().FullName, exception);
                return;
            }
            catch (Exception exception)
            {
                CLog.logError(GetType().FullName, exception);
                this.clear();
            }
        }

        // Create Miele@Home multicast listener, after plugin settings have loaded.
        private void CreateMulticastListener()
        {
            try
            {
                CLog.logInfo(GetType().FullName, string.Format(
                    @"Multicast Listener listening at: [{0}:{1}].", multicastIP, multicastPort));

                IPAddress mIP = IPAddress.Parse(multicastIP);
                int mPort = int.Parse(multicastPort);

                receiver = new MieleMulticastReceiver();
                // ProcessMessage parses datagrams, and receiver raises MulticastReceived. This
                // plugin's handler is subscribed before the canvases subscribe in show. Event
                // handlers run in subscription order, so the notification is queued and its Text
                // set before COverview and CItem see it.
                listener = new MulticastListener(mIP, mPort, receiver.ProcessMessage);

                // Service only ...
                if (runAsService)
                {
                    receiver.MulticastReceived += OnMulticastReceived;
                }

                // What priority should this gettin' treated?
                listener.Priority = ThreadPriority.Lowest;
                listener.BufferSize = 128;

                return;
            }
            catch (Exception error) { CLog.logError(GetType().FullName, error); }
        }

        // Start the Miele@Home multicast listener.
        private void StartMulticastListener()
        {
            try
            {
                CLog.logInfo(GetType().FullName, string.Format(
                                @"Multicast Listener ... begin - MAIN thread [{0}].", Thread.CurrentThread.ManagedThreadId)); 

                try
                {
                    // On a socket error the listener is stopped, and the plugin runs without
                    // notifications.
                    listener.Connect();
                    listener.Start();
                }
                catch (SocketException exception)
                {
                    listener.Stop();
                    CLog.logError(GetType().FullName, exception);
                }

                CLog.logInfo(GetType().FullName, string.Format(@"MAIN THREAD processing ... - thread [{0}].", Thread.CurrentThread.ManagedThreadId));
            }
            catch (Exception exception) { CLog.logError(GetType().FullName, exception); }
        }

        // Receiver notification subscription
        private void OnMulticastReceived(object sender, MieleMessage message)
        {
            if ((message.RequiresNotification))
            {
                // The top queue is only asked for when a notification was actually added.
                if (ProcessNotification(message))
                {
                    // Our project's regulation - the quads management needs to be informed
                    // in cases there's a new incoming notification.
                    CQuadEnvironment._item.onTopEnqueue(this, QuadQueuePriority, QuadQueueLease);
                }
            }
        }

        /// <summary>
        /// Compares message.Value against the fire and quit bytes that CDevice.LoadState returns
        /// for "Type.Property". Fire is checked first. Returns true only when a notification was
        /// queued. A value matching neither byte is ignored.
        /// </summary>
        private bool ProcessNotification(MieleMessage message)
        {
            string state = message.Type + "." + message.Property;
            byte[] stateCode = CDevice.LoadState(state);

            // Refers the state when the device state equals notification 'fire' state.
            byte fire = stateCode[0];

            // Refers the state when the device state equals notification 'quit' state.
            byte quit = stateCode[1];

            // Notification fire condition.
            if (message.Value == fire)
            {
                if (devices.Count == 0)
                {
                    // The list loads lazily. An empty list triggers a gateway load so that the uid
                    // lookup can succeed.
                    devices.Load();
                }

                Device referenced = devices.Find(COverview.ByUid(message.ID));

                // Failed to reference the device.
                if (referenced == null)
                {
                    return false;
                }

                // Each device provides for two specific reserved (hsdatabinder) attributes:
                //
                // Info -- information.
                // Info2 -- a copy of 'Info' server-time refreshment.
                //
                DeviceDetail detail = referenced.LoadDetail();
                // The last "Info" entry wins.
                DeviceInformation referencedInfo = detail.Informations.FindLast(CItem.ByKey(@"Info"));

                if (referencedInfo != null)
                {
                    // There might be an additional notification-related 
                    // text content to be visualized.
                    message.Text = referencedInfo.Value;
                }

                CLog.logInfo(GetType().FullName,
                    string.Format(@"NotificationReceiver - addition: Type: [{0}] Property [{1}], FIRE state: [{2}]", message.Type, message.Property, fire));

                // There is no duplicate check, so a repeated fire message adds another entry.
                Notifications.Add(message);
                return true;
            }

            // Notification quit condition. Respond to near-time state quit state only.
            if (message.Value == quit)
            {
                CLog.logInfo(GetType().FullName,
                    string.Format(@"NotificationReceiver - removal: Type: [{0}] Property [{1}], QUIT state: [{2}]", message.Type, message.Property, quit));

                // Matching is by NotificationHashCode, so the quit message need not be the same
                // instance. Only the first match is removed.
                int where = Notifications.FindIndex(
                    CQuadMiele.ByNotificationHashCode(message));

                // Notification existent?
                if (where > -1)
                {
                    message.Text = NotificationQuit;

                    // Remove from list.
                    Notifications.RemoveAt(where);

                    // Finish device render enabling the plugin quad to endorse time-boundary.
                    CQuadEnvironment._item.onTopDequeue();
                }
                // A quit never requests the top position.
                return false;
            }
            return false;
        }

        internal void ShowOverview()
        {
            CanvasExtensions.Visualize(item, System.Windows.Visibility.Hidden);
            CanvasExtensions.Visualize(message, System.Windows.Visibility.Hidden);
            CanvasExtensions.Visualize(overview, System.Windows.Visibility.Visible);

            // Render overview notification (potential).
            ShowNotification(overview);
        }

        internal void ShowItem()
        {
            CanvasExtensions.Visualize(overview, System.Windows.Visibility.Hidden);
            CanvasExtensions.Visualize(message, System.Windows.Visibility.Hidden);
            CanvasExtensions.Visualize(item, System.Windows.Visibility.Visible);

            ShowNotification(item);
        }

        internal void ShowMessage(string caption, Exception exception)
        {
            CanvasExtensions.Visualize(overview, System.Windows.Visibility.Hidden);
            CanvasExtensions.Visualize(item, System.Windows.Visibility.Hidden);
            CanvasExtensions.Visualize(message, System.Windows.Visibility.Visible);

            if (message != null)
            {
                message.Load(caption, exception);
            }
        }

        internal void ShowNotification(System.Windows.Controls.Canvas canvas)
        {
            // The newest queued notification is passed on. COverview scrolls to that device, and
            // CItem may switch to it.
            MieleMessage message = GetNotification();

            if (message != null)
            {
                if (canvas is COverview)
                {
                    overview.ShowNotification(this, message);
                    return;
                }

                if (canvas is CItem)
                {
                    item.ShowNotification(this, message);
                }
            }
        }

        // Retrieving outstanding notification.
        internal MieleMessage GetNotification()
        {
            MieleMessage message = null;

            if ((HasNotifications()))
            {
                // Pending notification.
                message = Notifications[Notifications.Count - 1];
            }
            return message;
        }

        internal MieleMessage GetNotification(int id)
        {
            // FindLast returns the newest entry for that uid.
            return (!HasNotifications())
                ? null : Notifications.FindLast(CQuadMiele.ByUid(id));
        }

        // Method dervies from occurance of outstanding notifications according specific overview device information.
        internal bool HasNotifications()
        {
            return ((Notifications != null) && (Notifications.Count > 0)) ? true : false;
        }

        internal bool HasNotifications(int id)
        {
            return !(!HasNotifications() || (Notifications.Find(CQuadMiele.ByUid(id)) == null));
        }

        // Plugin rendering.

        private void CreateContainers()
        {
            try
            {
                // Prepare this layer for location toward message canvas. Associated to display
                // as foreground element (d-root).
                if (messageData != null)
                {
                    // Children added later draw above earlier ones, so the order is message, then
                    // overview, then item. Only one of them is made visible at a time.
                    message = new CMessage(messageData);
                    display.Children.Add(message);
                    message.Run();
                }

                // Prepare document(s) for location toward overview canvas. Associated to display
                // as foreground element (d-root).
                if (overviewData != null)
                {
                    overview = new COverview(overviewData, this);
                    display.Children.Add(overview);
                    overview.Run();
                }

                // Prepare document(s) for location toward device canvas. Associated to display
                // as foreground element (d-root).
                if (itemData != null)
                {
                    item = new CItem(itemData, this);
                    display.Children.Add(item);
                    item.Run();
                }
            }
            catch (Exception exception)
            {
                CLog.logError(GetType().FullName, exception);
                // Anything built before the failure is cleared.
                this.clear();
            }
        }

        private void HideContainers()
        {
            CanvasExtensions.Visualize(item, System.Windows.Visibility.Hidden);
            CanvasExtensions.Visualize(message, System.Windows.Visibility.Hidden);
            CanvasExtensions.Visualize(overview, System.Windows.Visibility.Hidden);
        }
    }
}
