/*
 * Provides the main window. It hosts CMain on its parent canvas, shows a tray icon with Configure
 * and Exit items, and runs text commands from a TCP server on the UI thread. calcScreen resizes
 * the window so its content matches the client size CMain requests. In frame mode closing only
 * hides the window; otherwise closing halts the client.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using Microsoft.Win32;

using System.IO;


using Selsatia.TCP;
using dalnetix.UI;
using dalnetix.Core;
using dalnetix;

namespace prileto_net
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>

    public partial class Window1 : Window
    {
        /// <summary>
        /// Lets callCommand be invoked through the dispatcher with the command string.
        /// </summary>
        private delegate void CommandDelegate(string _cmd);

        /// <summary>
        /// Window heights that setTKSState switches between.
        /// </summary>
        private const int FULLVIEW = 400;	//Höhe des gesamten Fensters
        private const int TABVIEW = 40;		//Tableiste Höhe

        private CMain myMain;

        /// <summary>
        /// Null until InitTCPServer runs; ExitApplication closes and clears it.
        /// </summary>
        private TCPServer myTCPServer;				//fürs Framework 

        private System.Windows.Forms.NotifyIcon myNotifyIcon = null;
        private System.Windows.Forms.MenuItem miExit;
        private System.Windows.Forms.MenuItem miConfigure;
        private WindowState myStoredWindowState = WindowState.Normal;

        /// <summary>
        /// Decides whether closing hides or exits, and makes setTKSState do nothing.
        /// </summary>
        private bool hasFrame = false;
        private bool myIsConfig = false;

        private bool myLastTKSState = false;

        public Window1()
        {
            #region EventHandler
            this.Closing += new System.ComponentModel.CancelEventHandler(Window1_Closing);
            this.Activated += new EventHandler(Window1_Activated);
            this.Initialized += new EventHandler(Window1_Initialized);
            this.RequestBringIntoView += new RequestBringIntoViewEventHandler(Window1_RequestBringIntoView);
            #endregion

            #region NotifyIcon
            // Stays out of the taskbar until SetFrameState(true).
            this.ShowInTaskbar = false;	//Programm erst einmal nicht in der Taskbar zeigen
            this.Topmost = true;			//Programm auch über Explorer halten

            myNotifyIcon = new System.Windows.Forms.NotifyIcon();
            myNotifyIcon.Text = "HS_PlugInClient";
            Uri iconUri = new Uri("pack://application:,,,/Resources/start_icon.ico", UriKind.RelativeOrAbsolute);
            System.Windows.Resources.StreamResourceInfo info = Application.GetResourceStream(iconUri);
            using (Stream iconStream = info.Stream)
                myNotifyIcon.Icon = new System.Drawing.Icon(iconStream);
            myNotifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(notifyIcon_Click);

            miConfigure = new System.Windows.Forms.MenuItem();
            miConfigure.Text = "Configure";
            miConfigure.Click += new EventHandler(miConfigureClick);

            miExit = new System.Windows.Forms.MenuItem();
            miExit.Text = "Exit";
            miExit.Click += new EventHandler(miExitClick);

            myNotifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu();
            // Configure is placed first and Exit second in the tray menu.
            myNotifyIcon.ContextMenu.MenuItems.Add(0, miConfigure);
            myNotifyIcon.ContextMenu.MenuItems.Add(1, miExit);
            #endregion

            // Handlers are attached before this call so that Window1_Initialized, which creates
            // myMain, is registered when initialisation completes.
            InitializeComponent();
        }

        void Window1_RequestBringIntoView(object sender, EventArgs e)
        {
            calcScreen();
        }

        private void Window1_Activated(object sender, EventArgs e)
        {
            calcScreen();
        }

        /// <summary>
        /// Acts only while the size-changed flag is set. It adds the gap between the requested
        /// client size and the content's actual size to the window size, so the frame is included.
        /// For example, a requested width of 800 and content 784 wide adds 16 to Width, and a
        /// requested size of 0 or less leaves that dimension alone. An exception before the flag is
        /// cleared leaves it set, so a later activation retries.
        /// </summary>
        private void calcScreen()
        {
            try
            {
                if (myMain.isClientSizeChanged)
                {
                    bool isChanged = false;
                    // The first visual child is the root of the window's content, whose size
                    // excludes the border and title bar.
                    FrameworkElement rootVisual = (FrameworkElement)VisualTreeHelper.GetChild(this, 0);

                    if (myMain._clientWidth > 0)
                    {
                        int diff = myMain._clientWidth - (int)Math.Round(rootVisual.ActualWidth);
                        if (diff != 0)
                        {
                            isChanged = true;
                            this.Width += diff;
                        }
                    }

                    if (myMain._clientHeight > 0)
                    {
                        int diff = myMain._clientHeight - (int)Math.Round(rootVisual.ActualHeight);
                        if (diff != 0)
                        {
                            isChanged = true;
                            this.Height += diff;
                        }
                    }


                    // The window is recentred on the work area only when its size changed and it
                    // was set to start centred.
                    if (isChanged && this.WindowStartupLocation == System.Windows.WindowStartupLocation.CenterScreen)
                    {
                        Rect desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
                        this.Left = (desktopWorkingArea.Width - this.ActualWidth) / 2;
                        this.Top = (desktopWorkingArea.Height - this.ActualHeight) / 2;
                    }

                    myMain.isClientSizeChanged = false;
                }
            }
            catch { }
        }

        private void Window1_Initialized(object sender, EventArgs e)
        {
            Canvas pC = this.parentCanvas;
            // calcScreen and SetFrameState read myMain, so nothing may call them before this runs.
            this.myMain = new CMain(pC, this);
            this.myMain.run();
        }

        public void InitTCPServer(int _port)
        {
            myTCPServer = new TCPServer(_port);
            // Incoming messages go through OnReceiveCommand, which hands them to the UI thread.
            myTCPServer.OnInfoMessage += OnReceiveCommand;
        }

        private void Window1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // In frame mode closing is cancelled and the window only hides; ExitApplication clears
            // hasFrame first, so shutdown takes the other branch.
            if (hasFrame)
            {
                e.Cancel = true;
                this.Hide();
            }
            else
            {
                myNotifyIcon.Dispose();
                myNotifyIcon = null;

                CMain._item.haltClient();
            }
        }

        private void OnReceiveCommand(string _cmd)
        {
            // Dispatcher.Invoke blocks the calling thread until callCommand has finished.
            Dispatcher.Invoke(DispatcherPriority.Normal, new CommandDelegate(callCommand), _cmd);
        }

        private void notifyIcon_Click(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (this.Visibility == Visibility.Visible)
                {
                    this.Hide();
                }
                else
                {
                    this.Show();
                }
            }
        }

        internal void ExitApplication()
        {
            if (myTCPServer != null)
            {
                myTCPServer.Close();
                myTCPServer = null;
            }

            // Clearing the flag before Shutdown keeps Window1_Closing from cancelling the close.
            this.hasFrame = false;
            this.WindowStyle = WindowStyle.None;
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Also relabels the tray Configure item, using the translated text for the new state.
        /// </summary>
        private void SetConfigState(bool _isConfig)
        {
            this.myIsConfig = _isConfig;
            CQuads.setConfigState(this.myIsConfig);
            if (this.myIsConfig)
                this.miConfigure.Text = CTranslate.translate("#SystemConfigEndEdit");
            else
                this.miConfigure.Text = CTranslate.translate("#SystemConfigStartEdit");
        }

        public void SetFrameState(bool _hasFrame)
        {
            if (_hasFrame)
            {
                this.WindowStyle = WindowStyle.SingleBorderWindow;
            }
            else
            {
                this.WindowStyle = WindowStyle.None;
            }

            this.ShowInTaskbar = _hasFrame;
            // The border change alters the client size, so the flag forces calcScreen to
            // recompute.
            myMain.isClientSizeChanged = true;
            calcScreen();
            if (myNotifyIcon != null)
            {
                this.myNotifyIcon.Visible = _hasFrame;
            }

            this.hasFrame = _hasFrame;
        }

        private void miExitClick(Object sender, EventArgs e)
        {
            this.ExitApplication();
        }

        private void miConfigureClick(Object sender, EventArgs e)
        {
            this.SetConfigState(!this.myIsConfig);
        }

        /// <summary>
        /// SetConfigState later replaces the Configure text with its own translation.
        /// </summary>
        public void LocalizeTrayBar(string _configure, string _exit)
        {
            miConfigure.Text = _configure;
            miExit.Text = _exit;
        }

        public void setTKSState(bool _state)
        {
            // Ignored in frame mode or when the state has not changed.
            if (this.hasFrame || this.myLastTKSState == _state)
                return;

            // True shows the window shrunk to tab bar height (40); false restores the full height
            // (400).
            if (_state)
            {
                this.Show();
                this.Height = TABVIEW;
            }
            else
                this.Height = FULLVIEW;
            this.myLastTKSState = _state;
            this.calcScreen();
        }

        private void callCommand(string _cmd)
        {
            // Only the first space-separated word selects the command, compared
            // case-insensitively; unknown words do nothing.
            string cmd = _cmd.Split(' ')[0];
            switch (cmd.ToUpper())
            {
                case "HIDE":
                    {
                        Hide();
                        break;
                    }
                case "SHOW":
                    {
                        Show();
                        break;
                    }
                // QUIT and CLOSE both stop the TCP server without closing the window.
                case "QUIT":
                    {
                        myTCPServer.Quit();
                        break;
                    }
                case "CLOSE":
                    {
                        myTCPServer.Quit();
                        break;
                    }
                case "CONFIG":
                    {
                        SetConfigState(true);
                        break;
                    }
                case "COFF":
                    {
                        SetConfigState(false);
                        break;
                    }
                case "EXIT":
                    {
                        ExitApplication();
                        break;
                    }
                case "POSITION":
                    {
                        double myX = 0;
                        double myY = 0;
                        // "POSITION 100 200" moves the window to left 100, top 200; a non-numeric
                        // value becomes 0.
                        double.TryParse(_cmd.Split(' ')[1], out myX);
                        double.TryParse(_cmd.Split(' ')[2], out myY);
                        Left = myX;
                        Top = myY;
                        break;
                    }
                case "FRAME":
                    {
                        SetFrameState(true);
                        break;
                    }
                case "NOFRAME":
                    {
                        SetFrameState(false);
                        break;
                    }
                case "CALC":
                    {
                            // Setting the flag makes calcScreen resize even without a pending size
                            // change.
                            myMain.isClientSizeChanged = true;
                            calcScreen();
                        break;
                    }
            }
        }
    }
}
