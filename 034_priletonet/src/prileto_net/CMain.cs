using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using dalnetix;
using dalnetix.UI.Popup;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("QuadClient.Tests")]

namespace prileto_net
{
    /// Der Ablauf des Clients (Window1 legt ihn an): liest die Konfiguration (erstes Argument, sonst config.xml neben der exe),
    /// rahmt das Fenster, startet den Steuer-Port, die Quad-Umgebung und die Sitzung mit dem Homeserver. CHomeServer ruft
    /// danach readDesignData, readProjectData und, wenn alle Plug-ins geladen sind, start().
    /// client_design.xml: <design width height> <quads>(CQuads.onDesignData: layouts, quad_control, quad, quad_sub_control,
    ///   quad_liste_full, panels, frames, popups)</quads> <reconnect left top width height ico_bg><close_btn .../></reconnect> </design>
    ///   width/height: size of the design; the client area (config <size>) shows it scaled.
    /// client_project.xml (Quadconverter): <project> <tags><tag id ko/></tags> ... <cmd type plugin_id pos/> in menus and
    ///   MyTouch buttons ... </project>
    internal class CMain
    {
        /// <summary>
        /// Lets callShutdown re-post itself to the dispatcher with its int argument.
        /// </summary>
        private delegate void dlgInt(int _value);

        /// <summary>
        /// One request for the front. The entry expires at until, and showOnTop drops expired
        /// entries.
        /// </summary>
        private class COnTopItem
        {
            internal IQuadContent content;
            internal int priority;
            internal DateTime until;
        }

        /// <summary>
        /// Set by the constructor, so the last CMain created is the one returned by _item.
        /// </summary>
        internal static CMain myItem;

        private Window1 myWindow;
        private Canvas myCanvas;
        private string myConfigFile;
        private int myDesignWidth;
        private int myDesignHeight;
        private DispatcherTimer myTouchTimer;
        private DispatcherTimer myOnTopTimer;
        private List<COnTopItem> myOnTopQueue = new List<COnTopItem>();
        private IQuadContent myOnTopContent;
        private string myLoginUser;
        // the commands of the project's menus and MyTouch buttons (CCmdPlugin: show a quad); the menu view is not in the tree
        internal List<CCmdBase> myCommands = new List<CCmdBase>();

        public CMain(Canvas _parentCanvas, Window1 _window)
        {
            myItem = this;
            myWindow = _window;
            myCanvas = _parentCanvas;
            myTouchTimer = new DispatcherTimer();
            myTouchTimer.Tick += onMyTouchTimeout;
            myOnTopTimer = new DispatcherTimer();
            // While the on-top queue holds entries, this one-second tick drops expired leases and
            // brings the next quad forward.
            myOnTopTimer.Interval = TimeSpan.FromSeconds(1);
            myOnTopTimer.Tick += (sender, e) => showOnTop();
        }

        public static CMain _item
        {
            get { return myItem; }
        }

        /// the client area the window is sized to (Window1.calcScreen), 0: left as it is
        public int _clientWidth { get; private set; }
        public int _clientHeight { get; private set; }
        public bool isClientSizeChanged { get; set; }

        public Canvas clientCanvas
        {
            get { return myCanvas; }
        }

        public void run()
        {
            string[] args = Environment.GetCommandLineArgs();
            // The first argument is made absolute so that the restart in callShutdown(3) passes a
            // path that does not depend on the working directory.
            myConfigFile = args.Length > 1 ? Path.GetFullPath(args[1]) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.xml");
            CConfig.readConfigData(myConfigFile);
            CLog.logInfo("CMain", CConfig.APP_NAME + " " + CConfig.APP_VERSION + ", config " + myConfigFile);

            if (CConfig.screenFull > 0)
            {
                myWindow.WindowState = WindowState.Maximized;
            }
            else
            {
                _clientWidth = CConfig.screenWidth;
                _clientHeight = CConfig.screenHeight;
                // The window is placed by hand only if both values are 0 or more; a negative top
                // or left centres it.
                if (CConfig.screenTop >= 0 && CConfig.screenLeft >= 0)
                {
                    myWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                    myWindow.Left = CConfig.screenLeft;
                    myWindow.Top = CConfig.screenTop;
                }
                else
                {
                    myWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
            myWindow.SetFrameState(CConfig.screenBorder == 1);
            if (CConfig.startHidden == 1)
            {
                // Posted at ApplicationIdle, so the window hides only after the pending startup
                // work on the dispatcher has run.
                myWindow.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(myWindow.Hide));
            }

            myWindow.InitTCPServer(CConfig.controlPort);
            CQuads.init(myCanvas, myWindow, 1.0, 1.0);

            myLoginUser = CConfig.loginUser;
            // A missing server address is only logged; the session below still starts with those
            // values.
            if (string.IsNullOrEmpty(CConfig.homeServerIp) || CConfig.homeServerPort <= 0)
            {
                CLog.logError("CMain", "no <homeserver ip port> in " + myConfigFile, null);
            }
            CHomeServer._item._ip = CConfig.homeServerIp;
            CHomeServer._item._port = CConfig.homeServerPort;
            CHomeServer._item._user = CConfig.loginUser;
            CHomeServer._item._password = CConfig.loginPassword;
            CHomeServer._item.run();
        }

        public void readDesignData(Stream _xmlStream)
        {
            try
            {
                using (XmlReader xml = XmlReader.Create(_xmlStream))
                {
                    xml.MoveToContent();
                    // TryParse leaves 0 for a missing or non-numeric attribute, and with 0
                    // scaleDesign leaves the canvas unscaled.
                    int.TryParse(xml.GetAttribute("width"), out myDesignWidth);
                    int.TryParse(xml.GetAttribute("height"), out myDesignHeight);
                    while (xml.Read())
                    {
                        if (xml.NodeType == XmlNodeType.Element)
                        {
                            switch (xml.Name)
                            {
                                case "quads":
                                    CQuads.onDesignData(xml);
                                    break;
                                case "reconnect":
                                    CReconnect._item.onDesignData(xml);
                                    break;
                            }
                        }
                    }
                }
                // Runs only after the whole design is read; an exception while reading skips the
                // scaling.
                scaleDesign();
            }
            catch (Exception e)
            {
                CLog.logError("CMain", e);
            }
        }

        // the design is drawn at its own size and scaled to the client area: the configured size, the screen (full 1:
        // each axis, full 2: keeping proportions), or, without a size, the design's size
        private void scaleDesign()
        {
            if (myDesignWidth <= 0 || myDesignHeight <= 0)
                return;
            double scaleWidth = 1.0, scaleHeight = 1.0;
            if (CConfig.screenFull > 0)
            {
                // For example, a 1920x1080 screen and a 1280x800 design give 1.5 and 1.35; full 2
                // uses 1.35 on both axes.
                scaleWidth = SystemParameters.PrimaryScreenWidth / myDesignWidth;
                scaleHeight = SystemParameters.PrimaryScreenHeight / myDesignHeight;
                if (CConfig.screenFull == 2)
                    scaleWidth = scaleHeight = Math.Min(scaleWidth, scaleHeight);
            }
            else if (_clientWidth > 0 && _clientHeight > 0)
            {
                // The cast avoids integer division, which would give 0 or 1.
                scaleWidth = (double)_clientWidth / myDesignWidth;
                scaleHeight = (double)_clientHeight / myDesignHeight;
            }
            else
            {
                // Without full screen or a configured size, the client area takes the design's
                // size at scale 1.
                _clientWidth = myDesignWidth;
                _clientHeight = myDesignHeight;
            }
            myCanvas.Width = myDesignWidth;
            myCanvas.Height = myDesignHeight;
            // A LayoutTransform, unlike a RenderTransform, makes the window's layout use the
            // scaled size.
            myCanvas.LayoutTransform = new ScaleTransform(scaleWidth, scaleHeight);
            // The scales are kept so quads can convert between design and screen coordinates.
            CQuadEnvironment._item.scaleWidth = scaleWidth;
            CQuadEnvironment._item.scaleHeight = scaleHeight;
            myWindow.SetFrameState(CConfig.screenBorder == 1);   // sizes the window anew
        }

        public void readProjectData(Stream _xmlStream)
        {
            try
            {
                using (XmlReader xml = XmlReader.Create(_xmlStream))
                {
                    while (xml.Read())
                    {
                        if (xml.NodeType == XmlNodeType.Element)
                        {
                            switch (xml.Name)
                            {
                                case "tags":
                                    CTags._item.onProjectData(xml);
                                    break;
                                case "cmd":
                                    // A cmd element is collected wherever it appears in the
                                    // project; a null result from CCommand is skipped.
                                    CCmdBase cmd = CCommand.onProjectData(xml);
                                    if (cmd != null)
                                        myCommands.Add(cmd);
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CLog.logError("CMain", e);
            }
        }

        /// all plug-ins are created (CHomeServer.onAllCompletePlugins): panels with their quads, the reconnect overlay,
        /// each instance's call tag (coCallPlugIn)
        public void start()
        {
            try
            {
                CQuads.run(myCanvas);
                CReconnect._item.run(myCanvas, myDesignWidth, myDesignHeight);
                // Only instances that have content register their events.
                foreach (CQuadInstance instance in CQuads.quadInstanceList)
                {
                    if (instance.myQuadContent != null)
                        instance.RegisterEvents();
                }
                myWindow.LocalizeTrayBar(CTranslate.translate("#SystemConfigStartEdit"), CTranslate.translate("#SystemExit"));
                // Starts the idle countdown for the first time.
                resetMyTouchTimeout();
            }
            catch (Exception e)
            {
                CLog.logError("CMain", e);
            }
        }

        /// 0: closed on the reconnect overlay, 1: no connection or login, 2: connection lost while starting,
        /// 3: the server holds another project (the client starts anew)
        public void callShutdown(int _reason)
        {
            // Callable from any thread; the call is re-posted to the window's dispatcher.
            if (!myWindow.Dispatcher.CheckAccess())
            {
                myWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new dlgInt(callShutdown), _reason);
                return;
            }
            if (_reason == 1 || _reason == 2)
                CLog.logError("CMain", "no connection or login to the home server " + CConfig.homeServerIp + ":" + CConfig.homeServerPort + ", reason " + _reason, null);
            else
                CLog.logInfo("CMain", "shutdown, reason " + _reason);
            myWindow.ExitApplication();
            if (_reason == 3)
            {
                // The new process gets the same configuration file, quoted so that a path with
                // spaces stays one argument.
                Process.Start(Assembly.GetEntryAssembly().Location, "\"" + myConfigFile + "\"");
            }
        }

        /// the server refused the user (1) or the password (2): ask again, or end without a login
        public void retryLogin(int _reason)
        {
            Window dialog = new Window();
            dialog.Title = CConfig.APP_NAME;
            dialog.SizeToContent = SizeToContent.WidthAndHeight;
            dialog.ResizeMode = ResizeMode.NoResize;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            dialog.Topmost = true;
            TextBox user = new TextBox();
            // The last user entered is filled in again.
            user.Text = myLoginUser ?? "";
            PasswordBox password = new PasswordBox();
            Button ok = new Button();
            ok.Content = "OK";
            ok.IsDefault = true;
            // Setting DialogResult closes the dialog with true. Closing it any other way ends the
            // client as reason 1.
            ok.Click += (sender, e) => dialog.DialogResult = true;
            StackPanel panel = new StackPanel();
            panel.Width = 240;
            panel.Margin = new Thickness(10);
            panel.Children.Add(new TextBlock { Text = _reason == 1 ? "Unknown user" : "Wrong password", Margin = new Thickness(0, 0, 0, 8) });
            panel.Children.Add(new TextBlock { Text = "User" });
            panel.Children.Add(user);
            panel.Children.Add(new TextBlock { Text = "Password" });
            panel.Children.Add(password);
            panel.Children.Add(ok);
            dialog.Content = panel;
            if (dialog.ShowDialog() == true)
            {
                // Kept so that the next dialog shows this user.
                myLoginUser = user.Text;
                CHomeServer._item._user = user.Text;
                CHomeServer._item._password = password.Password;
                CHomeServer._item.retryLogin();
            }
            else
            {
                callShutdown(1);
            }
        }

        /// hides every open framework popup (dalnetix CPopup) on the client's canvas
        public void clearPopups()
        {
            hidePopups(myCanvas);
        }

        private static void hidePopups(Panel _panel)
        {
            // Iterates over a copy, so the loop does not fail if hiding a popup changes Children.
            foreach (UIElement child in _panel.Children.Cast<UIElement>().ToList())
            {
                // Children of a CPopup are not searched further.
                if (child is CPopup)
                    ((CPopup)child).Hide();
                else if (child is Panel)
                    hidePopups((Panel)child);
            }
        }

        /// the main view after the scan; the menu view (menus, rooms) is not in the tree, so the quads are the main view
        public void showMenu(bool _show)
        {
            if (_show)
                CQuads.doShow();
            else
                CQuads.doHide();
        }

        public void showQuad()
        {
            CQuads.doShow();
        }

        /// a quad was used: the idle time (config <mytouch timeout> seconds) starts anew
        public void resetMyTouchTimeout()
        {
            // With a timeout of 0 or less the timer never starts, so there is no return to the
            // main view on idle.
            if (CConfig.myTouchTimeout > 0)
            {
                myTouchTimer.Stop();
                // Stop and Start restart the countdown from the full interval.
                myTouchTimer.Interval = TimeSpan.FromSeconds(CConfig.myTouchTimeout);
                myTouchTimer.Start();
            }
        }

        private void onMyTouchTimeout(object sender, EventArgs e)
        {
            // Stopped so it fires once per idle period, until the next reset.
            myTouchTimer.Stop();
            clearPopups();
            CQuads.sendAbortAction();
            showMenu(true);
        }

        /// brings the window and the quad to the front, at its position _pos
        public void onTopAndClearPopups(IQuadContent _content, int _pos)
        {
            if (!myWindow.Dispatcher.CheckAccess())
            {
                myWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<IQuadContent, int>(onTopAndClearPopups), _content, _pos);
                return;
            }
            // A null content is ignored, even after the call was re-posted.
            if (_content == null)
                return;
            myWindow.Show();
            clearPopups();
            showQuad();
            CQuads.selectTab(_content._id, _pos);
        }

        /// a quad wants the front (an alarm) for _leaseSeconds; the highest priority is shown, the first of equals
        public void onTopEnqueue(IQuadContent _content, int _priority, int _leaseSeconds)
        {
            if (!myWindow.Dispatcher.CheckAccess())
            {
                myWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<IQuadContent, int, int>(onTopEnqueue), _content, _priority, _leaseSeconds);
                return;
            }
            // One entry per content, so enqueueing again replaces its priority and lease. A lease
            // of 0 or less expires at once.
            myOnTopQueue.RemoveAll(item => item.content == _content);
            myOnTopQueue.Add(new COnTopItem { content = _content, priority = _priority, until = DateTime.Now.AddSeconds(_leaseSeconds) });
            // OrderByDescending is stable, so equal priorities keep their arrival order; a
            // re-enqueued content goes behind its equals.
            myOnTopQueue = myOnTopQueue.OrderByDescending(item => item.priority).ToList();
            showOnTop();
        }

        /// the quad in front gives the front back
        public void onTopDequeue()
        {
            if (!myWindow.Dispatcher.CheckAccess())
            {
                myWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(onTopDequeue));
                return;
            }
            // Always removes the first entry, whichever quad makes the call.
            if (myOnTopQueue.Count > 0)
                myOnTopQueue.RemoveAt(0);
            // Cleared so that showOnTop brings the new head forward even if it is the same
            // content.
            myOnTopContent = null;
            showOnTop();
        }

        private void showOnTop()
        {
            myOnTopQueue.RemoveAll(item => item.until <= DateTime.Now);
            if (myOnTopQueue.Count == 0)
            {
                myOnTopTimer.Stop();
                myOnTopContent = null;
                return;
            }
            myOnTopTimer.Start();
            // Only a change of head brings a quad forward, so the one-second tick does not clear
            // popups again and again.
            if (myOnTopContent != myOnTopQueue[0].content)
            {
                myOnTopContent = myOnTopQueue[0].content;
                onTopAndClearPopups(myOnTopContent, 0);
            }
        }

        /// the window closes (Window1_Closing): quads, session and timers end
        public void haltClient()
        {
            // The timers stop first so that no tick runs while plug-ins and the session halt.
            myTouchTimer.Stop();
            myOnTopTimer.Stop();
            CQuads.sendHaltPlugin();
            CHomeServer._item.halt();
        }
    }
}
