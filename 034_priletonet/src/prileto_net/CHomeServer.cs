/*
 * Runs the client's one TCP connection to a home server. A background thread connects, reads
 * NUL-terminated, '|'-separated text messages and hands each batch to the UI dispatcher, where
 * checkInput acts on each message by its numeric code. Login goes greeting, user name, then a
 * salted double MD5 of the password. A successful login stores the session key and starts a chain
 * of downloads whose callbacks fill shared objects before plugins are created and a scan is
 * requested. myState decides whether a lost connection shuts the client down or leads to a silent
 * re-login.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using System.Globalization;
using dalnetix;
using System.Timers;
using System.Security.Cryptography;


namespace prileto_net
{
	/// <summary>
	/// The setters _ip, _port, _user and _password must be filled before run and the login, because
	/// run, sendUser and sendPassword read those fields directly.
	/// </summary>
	internal class CHomeServer
	{
		/// <summary>
		/// These delegates wrap methods passed to the canvas dispatcher's Invoke, so those methods
		/// run on the UI thread instead of the reader thread.
		/// </summary>
		private delegate void dlgCheckInput();
		private delegate void dlgDisableClient();
		private delegate void dlgEnableClient();

		/// <summary>
		/// These codes open a message, as in "93|...". Codes 90, 20 and 21 are sent as literals in
		/// sendUser, cmdSequenz and cmdSzene. checkInput accepts incoming 10–13, 92, 94, 96, 98 and
		/// 99 and does nothing with them.
		/// </summary>
		private const int ACCEPT_INIT = 100;
		private const int ACCEPT_IDENT = 91;
	    private const int ACCEPT_AUTH = 92;
	    private const int ACCEPT_AUTH_OK = 93;
        private const int SCAN_START = 94;
        private const int SCAN_OK = 95;
        private const int NEW_PASSWORD = 96;
	    private const int SCAN_CHANGE_DEF = 97;
	    private const int PING = 98;
	    private const int PONG = 99;
	    private const int PLC_VALUE_SET_FROM_CLIENT = 1;
	    private const int PLC_VALUE_SET_INIT_FROM_CLIENT = 2;
	    private const int PLC_VALUE_SET_INIT_FROM_SERVER = 10;
	    private const int PLC_VALUE_SET_ERROR_FROM_SERVER = 11;
	    private const int PLC_VALUE_SET_MSTATE_FROM_SERVER = 12;
        private const int PLC_VALUE_SET_NODESTATE_FROM_SERVER = 13;

        private static CHomeServer myHomeServer = null;

		/// <summary>
		/// Creates the instance on the first read and returns that same object on every later read.
		/// </summary>
		public static CHomeServer _item
		{
			get
			{
				if (myHomeServer == null)
				{
					myHomeServer = new CHomeServer();
				}
				return myHomeServer; 
			}
		}

		private string myIp;
		private int myPort;
		private string myUser;
		private string myPassword;
		/// <summary>
		/// Started by run and aborted by halt; workHsThread runs on it.
		/// </summary>
		private Thread hsThread = null;
        /// <summary>
        /// Keeps both loops in workHsThread running.
        /// </summary>
        private bool canConnect = true;
        /// <summary>
        /// Goes from 0 to 1 before the first connect, from 1 to 2 once the login request is sent,
        /// and from 2 to 3 in onAllCompletePlugins; workHsThread reads it after each lost or failed
        /// connection.
        /// </summary>
        private int myState = 0;
        /// <summary>
        /// 0: keine Verbindung und noch nicht versucht
        /// 1: eine Verbindung muss hergestellt werden
        /// 2: mit Homeserver verbunden und dowunload,
        /// 3: mit sessKey spontan neu mit Homeserver verbunden.
        /// </summary>

        private string mySystemId = null;
		/// <summary>
		/// Replaced at each successful login. It is passed to every downloader, uploader and
		/// archive download, and appended to camera picture URLs.
		/// </summary>
		private string mySessKey = null;
        /// <summary>
        /// Set only by the first full login. A later login that reports a different project makes
        /// startSession shut the client down with code 3.
        /// </summary>
        private string myProjectId = null;
		/// <summary>
		/// Holds one Read's worth of bytes. recvString keeps the decoded text across reads until a
		/// NUL completes a message.
		/// </summary>
		private byte [] recvBuffer = new byte[4096];
		private TcpClient tcpClient = null;
		private NetworkStream tcpClientStream = null;
		private StringBuilder recvString;
        private System.Timers.Timer pingTimer = null;
        private string myFavoritesFile = "";
        private string myUrlsFile = "";
        /// <summary>
        /// Holds the downloader of the current session or plugin stage, so workHsThread can halt it
        /// before reconnecting.
        /// </summary>
        private CDownloader myDownloader = null;
        private string urlPräfix;
        /// <summary>
        /// Fixes '.' as the decimal separator for numeric tag values sent and received, whatever
        /// the machine's culture.
        /// </summary>
        private NumberFormatInfo nfi;
        /// <summary>
        /// The group number from the login message. myExtUserGroup is the same group as a single
        /// bit; see startSession.
        /// </summary>
        int myUserGroup;
        long myExtUserGroup;
        private bool myIsAdminUser = false;
        private bool myHasNormalPassword = false;
        /// <summary>
        /// The coded system password from the login message, which authAdmin compares against.
        /// mySalt is the token from the ACCEPT_IDENT reply.
        /// </summary>
        private string myCodedSystemPW = null;
        private string mySalt = null;

		public CHomeServer()
		{
			recvString = new StringBuilder();
            nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
		}

		public string _ip
		{
			set
			{
				myIp = value;
			}
		}

		public int _port
		{
			set
			{
				myPort = value;
			}
		}

		public string _user
		{
			set
			{
				myUser = value;
			}
		}

		public string _password
		{
			set
			{
				myPassword = value;
			}
		}

        public long _extUserGroup
        {
            get { return myExtUserGroup; }
        }

        public bool _isAdminUser
        {
            get { return myIsAdminUser; }
        }

        public bool _hasNormalPassword
        {
            get { return myHasNormalPassword; }
        }

        internal int _state
        {
            get { return myState; }
        }

        internal string _systemId
        {
            get { return mySystemId; }
        }

		/// <summary>
		/// Does nothing unless an IP and a positive port were set. The thread does the connecting,
		/// and the timer fires every 10,000 ms on a thread-pool thread, repeating because AutoReset
		/// is true.
		/// </summary>
		public void run()
		{
			try
			{
				if (myIp != null && myIp.Length > 0 && myPort > 0)
				{
					hsThread = new Thread(new ThreadStart(workHsThread));
					hsThread.Start();
                    pingTimer = new System.Timers.Timer(10000);
                    pingTimer.AutoReset = true;
                    pingTimer.Elapsed += new ElapsedEventHandler(onPingTimerElapsed);
                    pingTimer.Start();
				}
			}
			catch (System.Exception _ex)
			{
                CLog.logError(_ex.ToString());
			}
		}

	    /// <summary>
	    /// Aborting raises ThreadAbortException inside workHsThread, and its handlers turn that
	    /// into a plain return. Closing the client ends the connection.
	    /// </summary>
	    public void halt()
	    {
	        try
	        {
	            if (hsThread != null)
	            {
	                hsThread.Abort();
	                hsThread = null;
	            }
	            if (tcpClient != null)
	            {
	                tcpClient.Close();
	                tcpClient = null;
	            }
	            if (pingTimer != null)
	            {
	                pingTimer.Stop();
	                pingTimer.Close();
	                pingTimer = null;
	            }
	        }
	        catch (System.Exception _ex)
	        {
	            CLog.logError(_ex.ToString());
	        }
	    }

        /// <summary>
        /// Sends "99||" on every tick. While no stream exists, sendMsg skips the write.
        /// </summary>
        private void onPingTimerElapsed(System.Object source, ElapsedEventArgs e)
        {
            try
            {
                sendMsg(PONG + "||");
            }
            catch (System.Exception _ex)
            {
                CLog.logError(_ex.ToString());
            }
        }

        
		/// <summary>
		/// The first request after each connect. A reply with code 100 leads on to sendUser.
		/// </summary>
		private void startAuth()
		{
            sendMsg("GET /QUAD/LOGIN \r\n\r\n");
		}

		/// <summary>
		/// Sends "90|&lt;user&gt;|" only when both user and password are set, because the password
		/// is needed for the reply that follows.
		/// </summary>
		private void sendUser()
		{
            if (myUser != null && myPassword != null)
            {
                sendMsg("90|" + myUser + "|");
            }
		}

		/// <summary>
		/// Each close has its own empty catch, so a failure on the stream still lets the client
		/// close. Nulling the fields makes sendMsg skip writes until a new connection exists.
		/// </summary>
		private void clearSock()
		{
			if (tcpClientStream != null)
			{
				try
				{
					tcpClientStream.Close();
					tcpClientStream = null;
				}
				catch
				{
				}
			}
			if (tcpClient != null)
			{
				try
				{
					tcpClient.Close();
					tcpClient = null;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Invoked on the UI thread by workHsThread before a reconnect and shows the reconnect
		/// screen. enableClient undoes this after SCAN_OK.
		/// </summary>
		private void disableClient()
		{
            try
            {
                CMain._item.clearPopups();
                CQuads.bringToBack();
                CReconnect._item.show();
            }
            catch (System.Exception _ex)
            {
                CLog.logError(_ex.ToString());
            }
        }

        private void enableClient()
        {
            try
            {
                CReconnect._item.hide();
                CQuads.bringToFront();
                CMain._item.showMenu(true);
            }
            catch (System.Exception _ex)
            {
                CLog.logError(_ex.ToString());
            }
        }

		/// <summary>
		/// Each pass of the outer loop is one connection attempt, and the state check at its top
		/// gives a lost or failed connection its meaning. From 0 the state becomes 1 and the client
		/// connects. A state still at 1 means that first attempt failed, so the client shuts down
		/// with code 1. At 2 the link dropped during the first login or download, so it shuts down
		/// with code 2. At 3 the UI is disabled, the thread waits 5 s, and it reconnects with the
		/// state unchanged.
		/// </summary>
		public void workHsThread()
		{
			try
			{
				while (canConnect)
				{
					try
					{
                        if (myState == 0)
                        {
                            myState = 1;
                        }
                        else if (myState == 1)
                        {
                            CMain._item.callShutdown(1);
                            return;
                        }
                        else if (myState == 2)
                        {
                            CMain._item.callShutdown(2);
                            return;
                        }
                        else if (myState == 3)
                        {
                            // Invoke is synchronous, so the reconnect screen is up before the
                            // thread sleeps.
                            CMain._item.clientCanvas.Dispatcher.Invoke(DispatcherPriority.Normal,
                                    new dlgDisableClient(disableClient));
                            Thread.Sleep(5000);
                        }

                        // Stops a download of the previous session so its callbacks do not run
                        // alongside the new login.
                        if (myDownloader != null)
                        {
                            myDownloader.haltDownload();
                            myDownloader = null;
                        }

                        clearSock();
                        // Drops a partial message from the broken connection so the first reply on
                        // the new one parses from its start.
                        recvString.Length = 0;
						tcpClient = new TcpClient();
						tcpClient.Connect(myIp, myPort);
						tcpClientStream = tcpClient.GetStream();
						startAuth();
                        // Only the very first connection moves from 1 to 2. At 3 the state is
                        // kept, so startSession takes its reload path.
                        if (myState == 1)
                        {
                            myState = 2;
                        }
						while (canConnect)
						{
							// Read blocks until data arrives. It returns 0 when the server closes
							// the connection, which breaks to the outer loop; an exception reaches
							// the catch below and also loops.
							int recSize = tcpClientStream.Read(recvBuffer, 0, recvBuffer.Length);
							if (recSize > 0)
							{
                                // Windows-1252 maps each byte to one character, so a message split
                                // across two reads decodes the same as one read in one piece.
                                recvString.AppendFormat("{0}", Encoding.GetEncoding("windows-1252").GetString(recvBuffer, 0, recSize));
								// Parsing runs on the UI thread. Because Invoke waits for it,
								// recvString is never appended to and parsed at the same time.
								CMain._item.clientCanvas.Dispatcher.Invoke(DispatcherPriority.Normal,
									new dlgCheckInput(checkInput));
							}
							else
							{
								break;
							}
						}
					}
					catch (ThreadAbortException )
					{
						return;
					}
					catch (System.Exception _ex)
					{
						CLog.logError(_ex.ToString());
					}
				}
			}
			catch (ThreadAbortException )
			{
				return;
			}
			catch (System.Exception _ex)
			{
                CLog.logError(_ex.ToString());
            }
        }

		/// <summary>
		/// Appends the NUL terminator. ASCII encoding turns any non-ASCII character into '?'. The
		/// lock keeps writes from the UI thread and the ping timer thread from interleaving. On a
		/// failure the socket is cleared, so the reader thread's next Read ends and reconnection
		/// starts.
		/// </summary>
		private void sendMsg(string _msg)
		{
			try
			{
				if (tcpClientStream != null)
				{
                    byte[] sendMsg;
                    lock (tcpClientStream)
                    {
                           sendMsg = Encoding.ASCII.GetBytes(_msg + '\0');
                           tcpClientStream.Write(sendMsg, 0, sendMsg.Length);
					}
				}
			}
			catch (System.Exception _ex)
			{
                CLog.logError(_ex.ToString());
				clearSock();
			}
		}

		/// <summary>
		/// Splits off every complete NUL-terminated message in recvString. For the buffer "100|\0"
		/// followed by "91|x7|\0" followed by "93|", it handles 100, then 91, and stops with "93|"
		/// kept for the next read. A NUL at position 0, which is an empty message, is simply
		/// dropped.
		/// </summary>
		private void checkInput()
		{
			try
			{
				while (true)
				{
					int pos = recvString.ToString().IndexOf('\0');
					if (pos > 0)
					{
						string rec = recvString.ToString(0, pos);
						recvString.Remove(0, pos + 1);
						try
						{
							string[] parts = rec.Split('|');
							if (parts.Length > 0)
							{
								// A non-numeric code throws here. The per-message catch logs it,
								// and the loop still parses the messages that follow.
								int msgCode = Int32.Parse(parts[0]);
								switch (msgCode)
								{
									case ACCEPT_INIT:
                                        CLog.logInfo("AUTH-INIT erkannt");
										sendUser();
										break;
									case ACCEPT_IDENT:
                                        CLog.logInfo("AUTH-CODE erkannt");
                                        // parts[1] is the salt token. The code treats an empty
                                        // token as an unknown user.
                                        if (parts[1].Length > 0)
                                        {
                                            sendPassword( parts[1] );
                                        }
                                        else
                                        {
                                            onBadUser();
                                        }
										break;
									case ACCEPT_AUTH_OK:
                                        CLog.logInfo("Login erfolgreich");
                                        // Fields 1–7 are the session key, project id, user group,
                                        // system-user flag, normal-password flag, coded system
                                        // password and system id, in that order. An empty session
                                        // key is treated as a wrong password.
                                        if (parts[1].Length > 0)
                                        {
                                            startSession(parts[1], parts[2], parts[3], parts[4], parts[5], parts[6], parts[7]);
                                        }
                                        else
                                        {
                                            onBadPassword();
                                        }
                                        break;
									case SCAN_OK:
                                        CLog.logInfo("Scan erfolgreich");
                                        // Called directly because checkInput already runs on the
                                        // UI thread.
                                        enableClient();
                                        break;
									case PLC_VALUE_SET_FROM_CLIENT:
									case PLC_VALUE_SET_INIT_FROM_CLIENT:
                                        // The layout is "1|<tag>|<value>|<isString>"; code 2 uses
                                        // the same layout.
                                        onRecvTagValue(parts[1], parts[2], parts[3]);
                                        break;
									case PLC_VALUE_SET_INIT_FROM_SERVER:
									case PLC_VALUE_SET_ERROR_FROM_SERVER:
									case PLC_VALUE_SET_MSTATE_FROM_SERVER:
                                    case PLC_VALUE_SET_NODESTATE_FROM_SERVER:
                                    case ACCEPT_AUTH:
                                    case SCAN_START:
                                    case NEW_PASSWORD:
                                    case PING:
                                    case PONG:
										break;
                                    case SCAN_CHANGE_DEF:
                                        CLog.logInfo("UserDef changed");
                                        // parts[1] is the changed file's name, compared in upper
                                        // case.
                                        onUserDataChanged(parts[1]);
                                        break;
									default:
										break;
								}
							}
						}
						catch (System.Exception _ex)
						{
                            CLog.logError(_ex.ToString());
						}
					}
					else if (pos == 0)
					{
						recvString.Remove(0, 1);
					}
					else
					{
						break;
					}
				}
                // Logs whatever incomplete text remains after the batch.
                CLog.logInfo("TCP-EMPFANG : " + recvString.ToString());
            }
            catch (System.Exception _ex)
            {
                CLog.logError(_ex.ToString());
            }
        }

        /// <summary>
        /// Code 1 tells CMain the user name failed; onBadPassword passes code 2 for the password.
        /// </summary>
        private void onBadUser()
        {
            CLog.logInfo("Login : bad user");
            CMain._item.retryLogin( 1 );
        }

        private void onBadPassword()
        {
            CLog.logInfo("Login : bad password");
            CMain._item.retryLogin( 2 );
        }

        /// <summary>
        /// Restarts the login at the user-name step on the current connection, using whatever _user
        /// and _password now hold.
        /// </summary>
        public void retryLogin()
        {
            sendUser();
        }

        /// <summary>
        /// A flag of "0" means numeric. "21.5" with flag "0" becomes the double 21.5 through nfi;
        /// any other flag passes the text on unchanged. A parse failure is only logged.
        /// </summary>
        private void onRecvTagValue(string _tag, string _value, string _isString)
        {
            try
            {
                int tag = Int32.Parse(_tag);
                if (_isString == "0")
                {
                    double dblVal = Double.Parse(_value, nfi);
                    CTags._item.setValueFromHS(tag, dblVal);
                }
                else
                {
                    CTags._item.setValueFromHS(tag, _value);
                }
            }
            catch (System.Exception _ex)
            {
                CLog.logError(_ex.ToString());
            }
        }

        /// <summary>
        /// Tag 42 with "on" gives "1|42|on". The double overload below gives "1|42|21.5" for 21.5
        /// in any culture.
        /// </summary>
        public void sendTagValue(int _tag, string _value)
        {
            sendMsg(PLC_VALUE_SET_FROM_CLIENT + "|" + _tag + "|" + _value);
        }

        public void sendTagValue(int _tag, double _value)
        {
            sendMsg(PLC_VALUE_SET_FROM_CLIENT + "|" + _tag + "|" + _value.ToString(nfi));
        }

        /// <summary>
        /// Sends "20|&lt;sequence&gt;|&lt;command&gt;"; cmdSzene below uses code 21 the same way.
        /// </summary>
        public void cmdSequenz(int _seqId, int _cmd)
        {
            sendMsg("20|" + _seqId + "|" + _cmd);
        }

        public void cmdSzene(int _scId, int _cmd)
        {
            sendMsg("21|" + _scId + "|" + _cmd);
        }

        private void startSession(string _sessKey, string _projectId, string _userGroup,
            string _isSystemUser, string _hasNormalPassword, string _codedSystemPW, string _systemID)
        {
            myCodedSystemPW = _codedSystemPW;
            // The check comes before any field changes. myProjectId is null until the first full
            // login, so that login always passes.
            if (myProjectId != null && myProjectId != _projectId)
            {
                CMain._item.callShutdown(3);
                return;
            }

            // Reconnect path: only the session key is refreshed. Each instance's user-definition
            // file is fetched again and pushed into its live content by onQuadUserDefReload, and
            // onAllCompleteUserDefReload then requests a scan.
            if (myState == 3)
            {
                mySessKey = _sessKey;
                CDownloader downLoader = new CDownloader();
                foreach (CQuadInstance quadInstance in CQuads.quadInstanceList)
                {
                    if (quadInstance.myUserDef != null)
                    {
                        downLoader.addDownload("load/plugins/userdef/" + quadInstance.myUserDef,
                            new CDownloader.dlgOnDownloadComplete(onQuadUserDefReload),
                            quadInstance, null);
                    }
                }
                downLoader.run(mySessKey, onAllCompleteUserDefReload);
            }
            else
            {
                mySystemId = _systemID;
                myProjectId = _projectId;
                mySessKey = _sessKey;
                myIsAdminUser = _isSystemUser == "1";
                myHasNormalPassword = _hasNormalPassword == "1";
                myUserGroup = int.Parse(_userGroup);
                // Group 5 gives 1 << 4 = 16, and group 60 sets bit 59. Group 0, a negative group
                // or one above 60 gives 0, so no bit is set. `&` evaluates both sides, which gives
                // the same result as && here.
                if (myUserGroup > 0 & myUserGroup <= 60)
                {
                    myExtUserGroup = (long)1 << (myUserGroup-1);
                }
                else
                {
                    myExtUserGroup = 0;
                }

                urlPräfix = "http://" + CConfig.homeServerIp + ":" + CConfig.homeServerPort + "/quad/";
                      
                myDownloader = new CDownloader();
                string     designPath = "design_" + CConfig.designKey;

                myDownloader.addDownload("client/client_language.xml",
                    new CDownloader.dlgOnDownloadComplete(onLanguageComplete), CConfig.dataPath );

                // With designKey 2 the path is "design_2", so the shared design_0 components and
                // icons are queued ahead of the design's own files. With designKey 0 only the
                // design_0 files below are fetched.
                if (designPath != "design_0")
                {
                    myDownloader.addDownload("client/design_0/client_components.xaml.zip",
                        new CDownloader.dlgOnDownloadComplete(onCommonComponentsComplete), CConfig.dataPath);

                    myDownloader.addDownload("client/design_0/client_icons.xaml.zip",
                        new CDownloader.dlgOnDownloadComplete(onCommonIconsComplete), CConfig.dataPath);
                }

                myDownloader.addDownload("client/" + designPath + "/client_icons.zip",
                    new CDownloader.dlgOnDownloadComplete(onIconsComplete), CConfig.dataPath);

                myDownloader.addDownload("client/" + designPath + "/client_design.xml",
                    new CDownloader.dlgOnDownloadComplete(onDesignComplete), CConfig.dataPath);

                myDownloader.addDownload("client/client_project.xml",
                    new CDownloader.dlgOnDownloadComplete(onProjectComplete), CConfig.dataPath);

                myDownloader.addDownload("client/quad_plugin.xml",
                    new CDownloader.dlgOnDownloadComplete(onQuadComplete), CConfig.dataPath);

                // When every file is in, onAllCompleteSession continues with startPlugins.
                myDownloader.run(mySessKey, onAllCompleteSession);

            }
        }

        private void onAllCompleteUserDefReload()
        {
            startScan();
        }

        /// <summary>
        /// Runs after all session files have arrived, so the plugin data read by onQuadComplete is
        /// in place. It queues, in one downloader, a file for every assembly, several files for
        /// every used class, and the project and user-definition files for every instance.
        /// </summary>
        private void startPlugins()
        {
            CQuads.preparePlugins();

            string designPath = "design_" + CConfig.designKey;

            myDownloader = new CDownloader();
            foreach (CQuadAssembly quadAssembly in CQuads.quadAssemblyDict.Values)
            {
                // When CConfig.assemblyPath is set, the URL is the bare assembly name and that
                // path is passed as the fourth argument. Otherwise the URL gets the
                // "plugins/assembly/" prefix and null is passed.
                myDownloader.addDownload(((CConfig.assemblyPath != null) && (CConfig.assemblyPath.Length > 0) ? "" : "plugins/assembly/") + quadAssembly.myAssemblyName,
                    new CDownloader.dlgOnDownloadComplete(onQuadAssemblyComplete), quadAssembly, (CConfig.assemblyPath != null) && (CConfig.assemblyPath.Length > 0) ? CConfig.assemblyPath : null);
            }

            foreach (CQuadClass quadClass in CQuads.quadClassDict.Values)
            {
                if (quadClass.isUsed)
                {
                    if (quadClass.myDesign != null)
                    {
                        myDownloader.addDownload("plugins/" + designPath + "/design/" + quadClass.myDesign,
                            new CDownloader.dlgOnDownloadComplete(onQuadDesignComplete), quadClass,
                            CConfig.dataPath);
                    }
                    if (quadClass.UseComponents)
                    {
                        myDownloader.addDownload("plugins/design_0/design/" + quadClass.myId + "_components.xaml.zip",
                            new CDownloader.dlgOnDownloadComplete(onQuadCommonComponentsComplete), quadClass,
                            CConfig.dataPath);
                    }
                    if (quadClass.myIcons != null)
                    {
                        // This switch runs only when myIcons is set, even for Common, whose URL
                        // uses myId instead. Mixed queues both the shared design_0 icons and the
                        // design's own icons.
                        switch (quadClass.IconSource)
                        {
                            case CQuadClass.GraphicsSource.None:
                                break;
                            case CQuadClass.GraphicsSource.Design:
                                myDownloader.addDownload("plugins/" + designPath + "/icons/" + quadClass.myIcons,
                                    new CDownloader.dlgOnDownloadComplete(onQuadIconsComplete), quadClass,
                                    CConfig.dataPath);
                                break;
                            case CQuadClass.GraphicsSource.Mixed:
                                myDownloader.addDownload("plugins/design_0/icons/" + quadClass.myId + "_icons.xaml.zip",
                                    new CDownloader.dlgOnDownloadComplete(onQuadCommonIconsComplete), quadClass,
                                    CConfig.dataPath);
                                myDownloader.addDownload("plugins/" + designPath + "/icons/" + quadClass.myIcons,
                                    new CDownloader.dlgOnDownloadComplete(onQuadIconsComplete), quadClass,
                                    CConfig.dataPath);
                                break;
                            case CQuadClass.GraphicsSource.Common:
                                myDownloader.addDownload("plugins/design_0/icons/" + quadClass.myId + "_icons.xaml.zip",
                                    new CDownloader.dlgOnDownloadComplete(onQuadCommonIconsComplete), quadClass,
                                    CConfig.dataPath);
                                break;
                        }
                    }
                    if (quadClass.myLanguage != null)
                    {
                        myDownloader.addDownload("plugins/language/" + quadClass.myLanguage,
                            new CDownloader.dlgOnDownloadComplete(onQuadLanguageComplete), quadClass,
                            CConfig.dataPath);
                    }
                }
            }
            foreach (CQuadInstance quadInstance in CQuads.quadInstanceList)
            {
                if (quadInstance.myProject != null)
                {
                    myDownloader.addDownload("plugins/project/" + quadInstance.myProject,
                        new CDownloader.dlgOnDownloadComplete(onQuadProjectComplete), quadInstance, null);
                }
                if (quadInstance.myUserDef != null)
                {
                    myDownloader.addDownload("load/plugins/userdef/" + quadInstance.myUserDef,
                        new CDownloader.dlgOnDownloadComplete(onQuadUserDefComplete), quadInstance, null);
                }
            }
            // onAllCompletePlugins runs once every queued file is done.
            myDownloader.run(mySessKey, onAllCompletePlugins);
        }

        /// <summary>
        /// _info is the object given to addDownload, cast back here. The buffer is stored as
        /// received. The other per-class and per-instance callbacks below follow the same pattern.
        /// </summary>
        private void onQuadAssemblyComplete(CDownloadItem _item)
        {
            CQuadAssembly quadAssembly = (CQuadAssembly)_item._info;
            quadAssembly.myAssemblyData = _item._dataBuffer;
        }
    
        private void onQuadDesignComplete(CDownloadItem _item)
        {
            CQuadClass quadClass = (CQuadClass)_item._info;
            quadClass.myDesignData = _item._dataBuffer;
        }

        /// <summary>
        /// A null buffer is ignored, so the class keeps whatever components data it already had.
        /// onQuadCommonIconsComplete below does the same.
        /// </summary>
        private void onQuadCommonComponentsComplete(CDownloadItem _item)
        {
            if (_item._dataBuffer != null)
            {
                CQuadClass quadClass = (CQuadClass)_item._info;
                quadClass.myComponentsData = _item._dataBuffer;
            }
        }

        private void onQuadCommonIconsComplete(CDownloadItem _item)
        {
            if (_item._dataBuffer != null)
            {
                CQuadClass quadClass = (CQuadClass)_item._info;
                quadClass.myCommonIconsData = _item._dataBuffer;
            }
        }

        private void onQuadIconsComplete(CDownloadItem _item)
        {
             CQuadClass quadClass = (CQuadClass)_item._info;
            quadClass.myIconsData = _item._dataBuffer;
        }

        private void onQuadLanguageComplete(CDownloadItem _item)
        {
            CQuadClass quadClass = (CQuadClass)_item._info;
            quadClass.myLanguageData = _item._dataBuffer;
        }

        private void onQuadProjectComplete(CDownloadItem _item)
        {
            CQuadInstance quadInstance = (CQuadInstance)_item._info;
            quadInstance.myProjectData = _item._dataBuffer;
        }

        private void onQuadUserDefComplete(CDownloadItem _item)
        {
            CQuadInstance quadInstance = (CQuadInstance)_item._info;
            quadInstance.myUserDefData = _item._dataBuffer;
        }

        private void onAllCompleteSession()
        {
            startPlugins();
        }

        /// <summary>
        /// The state becomes 3 only after the plugins are created and CMain has started; from then
        /// on a lost connection leads to a re-login instead of a shutdown. The scan request is
        /// answered with SCAN_OK, which calls enableClient.
        /// </summary>
        private void onAllCompletePlugins()
        {
            CQuads.createPlugins();
            CMain._item.start();
            myState = 3;
            startScan();
        }

        /// <summary>
        /// The language, icon, design, project and plugin callbacks parse their buffer at once from
        /// a MemoryStream.
        /// </summary>
        private void onLanguageComplete(CDownloadItem _item)
        {
            CTranslate.readTransData(new MemoryStream(_item._dataBuffer));
        }

        /// <summary>
        /// The using block disposes the stream after the components are loaded. A null buffer is
        /// skipped.
        /// </summary>
        private void onCommonComponentsComplete(CDownloadItem _item)
        {
            if (_item._dataBuffer != null)
            {
                using (MemoryStream zipStream = new MemoryStream(_item._dataBuffer))
                {
                    ComponentsLoader.LoadContent(zipStream);
                }
            }
        }

        private void onCommonIconsComplete(CDownloadItem _item)
        {
            CIconVector.addArchiv(new MemoryStream(_item._dataBuffer));       
        }


        private void onIconsComplete(CDownloadItem _item)
        {
            CIconVector.addArchiv(new MemoryStream(_item._dataBuffer));       
        }

        private void onDesignComplete(CDownloadItem _item)
        {
            CMain._item.readDesignData( new MemoryStream(_item._dataBuffer) );
        }

        private void onProjectComplete(CDownloadItem _item)
        {
            CMain._item.readProjectData( new MemoryStream(_item._dataBuffer) );
        }

        private void onQuadComplete(CDownloadItem _item)
        {
            CQuads.readQuadData(new MemoryStream(_item._dataBuffer));
        }

        
        /// <summary>
        /// The salt's ASCII bytes are padded or cut to 64 bytes. One copy of each byte is XORed
        /// with 0x5c and another with 0x36, and positions past the salt take the constant itself.
        /// For the salt "ab", positions 0–1 hold 'a'^0x36 and 'b'^0x36 in bMsg, and positions 2–63
        /// hold 0x36. The inner MD5 covers the 0x36 block plus the user plus the password. The
        /// outer MD5 covers the 0x5c block plus the inner hex digest. Without a salt the result is
        /// "".
        /// </summary>
        private string buildCodedPassword(string _password)
        {
            if (mySalt != null)
            {
                byte[] bSalt = Encoding.ASCII.GetBytes(mySalt);
                byte[] bKey = new byte[64];
                byte[] bMsg = new byte[64];
                int i;
                for (i = 0; i < 64; ++i)
                {
                    if (bSalt.Length > i)
                    {
                        bKey[i] = (byte)(bSalt[i] ^ 0x5c);
                        bMsg[i] = (byte)(bSalt[i] ^ 0x36);
                    }
                    else
                    {
                        bKey[i] = 0x5c;
                        bMsg[i] = 0x36;
                    }
                }
                // ASCII bytes are below 0x80, and XOR with constants below 0x80 stays below 0x80,
                // so the ASCII round trip keeps every byte.
                string sKey = Encoding.ASCII.GetString(bKey, 0, bKey.Length);
                string sMsg = Encoding.ASCII.GetString(bMsg, 0, bMsg.Length);
                string hash = getMd5Hash(sMsg + myUser + _password);
                hash = getMd5Hash(sKey + hash);
                return hash;
            }
            return "";
        }

        /// <summary>
        /// Uses the salt from the latest login, so it only succeeds after sendPassword has run. It
        /// returns true only for an admin user whose coded entry equals the coded system password
        /// from the login message.
        /// </summary>
        internal bool authAdmin(string _password)
        {
            if (myIsAdminUser)
            {
                String pString = buildCodedPassword(_password);
                if (pString == myCodedSystemPW)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stores the token as the salt and replies "92|&lt;hash&gt;|".
        /// </summary>
        private void sendPassword(string _token)
        {
            mySalt = _token;
            string pString = buildCodedPassword(myPassword);
            sendMsg(ACCEPT_AUTH + "|" + pString + "|");
        }

        /// <summary>
        /// Returns 32 uppercase hex digits. Encoding.Default makes the bytes of non-ASCII input
        /// depend on the system code page.
        /// </summary>
        string getMd5Hash(string input)
        {
            // Create a new instance of the MD5CryptoServiceProvider object.
            MD5 md5Hasher = MD5.Create();

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hasher.ComputeHash(Encoding.Default.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString().ToUpper();
        }

        /// <summary>
        /// Sends "94||". The server's SCAN_OK reply re-enables the client.
        /// </summary>
        private void startScan()
        {
            sendMsg(SCAN_START + "||");
        }

        /// <summary>
        /// Each call creates its own uploader with the server address and the current session key.
        /// </summary>
        public void sendUpload( string _fileName, byte[] _daten )
        {
            CUploader uploader = new CUploader(myIp, myPort, mySessKey);
            uploader.run( _fileName, _daten );
        }

        /// <summary>
        /// For group 5 the upload goes to "favorites/usergroup_5.xml". saveUrls uses
        /// "urls/usergroup_5.xml".
        /// </summary>
        public void saveFavorites(byte[] _data)
        {
            string filename = "favorites/usergroup_" + myUserGroup + ".xml";
            sendUpload( filename, _data );
        }

        public void saveUrls(byte[] _data)
        {
            string filename = "urls/usergroup_" + myUserGroup + ".xml";
            sendUpload( filename, _data );
        }

        /// <summary>
        /// Sends nothing when the old password is empty. Otherwise both new passwords are embedded
        /// between slices of their combined MD5, masked with a key derived from the old password,
        /// and sent as hex.
        /// </summary>
        public void sendNewPassword(string _pw1, string _pw2, string _pwOld)
        {
            if (_pwOld.Length > 0)
            {
                string sHash = _pw1 + _pw2;
                string hash = getMd5Hash(sHash);
                Random rand = new Random();
                // Next(0, 15) yields 0–14, so sPos1 + sPos2 is at most 28. The three hash slices
                // therefore always stay inside the 32-character hash and together cover all of it.
                int sPos1 = rand.Next(0, 15);
                int sPos2 = rand.Next(0, 15);
                // With sPos1 3, sPos2 2 and both passwords "abc", the message is "03" + "03" +
                // H[0..3) + "abc" + "02" + "03" + H[3..5) + "abc" + H[5..32). The length fields
                // are two hex digits for lengths up to 255.
                string sMessage = sPos1.ToString("x2") + _pw1.Length.ToString("x2")
                    + hash.Substring(0, sPos1) + _pw1
                    + sPos2.ToString("x2") + _pw2.Length.ToString("x2")
                    + hash.Substring(sPos1, sPos2)
                    + _pw2 + hash.Substring(sPos1+sPos2);
                byte[] bMsg = Encoding.ASCII.GetBytes(sMessage);
                // The mask is the uppercase hex MD5 of old password + session key + project id. It
                // is applied byte by byte, and i1 wraps after its 32 characters.
                sHash = _pwOld + mySessKey + myProjectId;
                hash = getMd5Hash(sHash);
                byte[] bHash = Encoding.ASCII.GetBytes(hash);
                int i2, i1 = 0;
                for (i2 = 0; i2 < bMsg.Length; i2++)
                {
                    bMsg[i2] = (byte)(bMsg[i2] ^ bHash[i1]);
                    i1++;
                    if (i1 >= bHash.Length) i1 = 0;
                }
                StringBuilder sBuilder = new StringBuilder();

                // Loop through each byte of the encoded message 
                // and format each one as a hexadecimal string.
                for (i2 = 0; i2 < bMsg.Length; i2++)
                {
                    sBuilder.Append(bMsg[i2].ToString("x2"));
                }

                // Sends "96|<hex>|", with each masked byte written as two uppercase hex digits.
                sendMsg(NEW_PASSWORD + "|" + sBuilder.ToString().ToUpper() + "|");
            }
        }

        /// <summary>
        /// The local names are upper-cased before comparing, so a match needs _fileName to arrive
        /// in upper case.
        /// </summary>
        private void onUserDataChanged(string _fileName)
        {
            if(_fileName == myFavoritesFile.ToUpper())
            {
                CDownloader downLoader = new CDownloader();
                downLoader.run( mySessKey, null );
            }
            else
            {
                foreach( CQuadInstance quadInstance in CQuads.quadInstanceList)
                {
                    // Each matching instance gets its own downloader. The download URL is "load/"
                    // plus the name as received.
                    if(("plugins/userdef/" + quadInstance.myUserDef).ToUpper() == _fileName)
                    {
                        CDownloader downLoader = new CDownloader();

                        downLoader.addDownload( "load/" + _fileName,
                            new CDownloader.dlgOnDownloadComplete(onQuadUserDefReload),
                            quadInstance, null);
                        downLoader.run(mySessKey, null);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the new data and, if the instance's content already exists, passes the data to
        /// it. A failure is logged, so other reloads are unaffected.
        /// </summary>
        private void onQuadUserDefReload(CDownloadItem _item)
        {
            try
            {
                CQuadInstance quadInstance = (CQuadInstance)_item._info;
                quadInstance.myUserDefData = _item._dataBuffer;
                if (quadInstance.myQuadContent != null)
                {
                    quadInstance.myQuadContent.onUserDefData(quadInstance.myUserDefData);
                }
            }
            catch (System.Exception _ex)
            {
                CLog.logError(_ex.ToString());
            }
        }

        /// <summary>
        /// Adds the current session key to the archive download. The caller's item and completion
        /// callbacks are passed through unchanged, and the message and camera archive methods below
        /// do the same.
        /// </summary>
        public void downloadArchiv(DateTime _start, int _blockSize, int _blockCount, int[] _keys, int[] _prec,
            CQuadEnvironment.DelegateArchivItemComplete _onItemComplete, 
            CQuadEnvironment.DelegateArchivComplete _onComplete)
        {
            CDownloadArchiv downLoadArchiv = new CDownloadArchiv(_start, _blockSize, _blockCount, _keys, _prec);
            downLoadArchiv.run(mySessKey, _onItemComplete, _onComplete);
        }

        public void downloadMsgArchiv(int _key, int _count, 
            CQuadEnvironment.DelegateMsgArchivComplete _onComplete)
        {
            CDownloadMsgArchiv downLoadArchiv = new CDownloadMsgArchiv(_key, _count);
            downLoadArchiv.run(mySessKey, _onComplete);
        }

        public void downloadCamArchiv(int _key,
            CQuadEnvironment.DelegateCamArchivComplete _onComplete)
        {
            CDownloadCamArchiv downLoadArchiv = new CDownloadCamArchiv(_key);
            downLoadArchiv.run(mySessKey, _onComplete);
        }

        /// <summary>
        /// Archive 3, picture 17 gives ".../quad/camarch/pic/3/17?&lt;session key&gt;". The host
        /// and port come from CConfig, not from myIp and myPort.
        /// </summary>
        public Uri buildCamArchPicUrl(int _archKey, int _picKey)
        {
            string url = "http://" + CConfig.homeServerIp + ":" + CConfig.homeServerPort + "/quad/camarch/pic/" + _archKey + "/" + _picKey + "?" + mySessKey;
            return new Uri(url);
        }
	}

    /// <summary>
    /// Describes one queued download: the URL, the callback to run, the caller's _info object that
    /// the callback casts back, and _dataBuffer, which the callbacks read as the received bytes.
    /// </summary>
    internal class CDownloadItem
    {
        private string myUrl;

        private CDownloader.dlgOnDownloadComplete myOnDownloadComplete;
        private Object myInfo = null;
        private string myAlternate;

        private byte[] myDataBuffer = null;

        public string _url
        {
            get { return myUrl; }
            set { myUrl = value; }
        }
        public CDownloader.dlgOnDownloadComplete _onDownloadComplete
        {
            get { return myOnDownloadComplete; }
            set { myOnDownloadComplete = value; }
        }
        public Object _info
        {
            get { return myInfo; }
            set { myInfo = value; }
        }
        public byte[] _dataBuffer
        {
            get { return myDataBuffer; }
            set { myDataBuffer = value; }
        }
        public string _alternate
        {
            get { return myAlternate; }
            set { myAlternate = value; }
        }
    }
}
