/*
 * Runs an email-account panel as quad content. Design XML fills static layout data and icon names.
 * Project XML sets the scan interval, the per-account tag numbers and the fixed accounts.
 * User-define XML merges user-edited accounts. run starts the first scan and the timers. show,
 * clear and the config state only set flags and call RefreshDisplay, which picks a DisplayMode on
 * the UI dispatcher, tears down every view and builds the one for that mode. Receive events from
 * the account list toggle an account's refresh button and write 0 or 1 to a tag when its new-mail
 * state changes. The setup dialog edits accounts, and the result is uploaded as user-define XML.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using MailBee.Mime;
using MailBee.ImapMail;
using MailBee.Pop3Mail;
using MailBee.SmtpMail;
using MailBee.Security;
using dalnetix;
using dalnetix.UI;
using dalnetix.UI.Extension;
using prileto_quad_email.UI;

namespace prileto_quad_email {
    /// <summary>
    /// The view that onRefreshDisplay builds. None means the quad is not shown.
    /// </summary>
    enum DisplayMode { None, AccountList, Account, Config, Setup }
    delegate void dlgOnRefreshAccountState();
    delegate void dlgOnRefreshDisplay();

    class CQuadEmail : IQuadContent {
        /// <summary>
        /// run resets this to None, and onRefreshDisplay recomputes it on each refresh.
        /// onAccountMailChanged reads it to decide whether to redraw.
        /// </summary>
        DisplayMode myDisplayMode = DisplayMode.AccountList;
        Canvas myDisplay;
        Canvas listPanel;
        String myTitel;
        int myId;
        bool myUserDefine;
        /// <summary>
        /// Set only by onSetConfigState. With it, mySetupMode chooses Setup over Config.
        /// </summary>
        bool myConfigState;
        bool myQuadVisible;
        bool mySetupMode;
        /// <summary>
        /// Outside config, this chooses Account over AccountList.
        /// </summary>
        bool myAccountVisible;
        /// <summary>
        /// While true, onRefreshDisplay returns at once, so the PIN popup is not torn down by a
        /// redraw.
        /// </summary>
        bool myPinVisible;
        /// <summary>
        /// The static design data is shared by all instances and filled by onDesignData. Where it
        /// stays null, the matching element is not built.
        /// </summary>
        static CAccountFrameData myAccountFrameData;
        static CButtonData btnRefreshData;
        static CIconVectorData bgListHeaderData;
        static CIconVectorData bgAccountListData;
        static CButtonData btnListBackData;
        CButton btnListBack;
        static CTextData txtListHeaderData;
        CText txtListHeader;
        static CButtonData btnConfigData;
        CButton btnConfig;
        CIconVector bgListHeader;
        CIconVector bgAccountList;
        /// <summary>
        /// Minutes between periodic scans. If it is 0, no scan timer is created.
        /// </summary>
        int scanInterval;
        CEmailAccountList myAccountList;
        CQuadListe lstAccount;
        CEmailAccount selectedAccount;
        /// <summary>
        /// Handoff from RefreshAccountState to onRefreshAccountState. It is written on the calling
        /// thread and read on the dispatcher.
        /// </summary>
        CEmailAccount myRefreshAccount;
        System.Timers.Timer closeAccountTimer;
        System.Timers.Timer scanAccountTimer;
        int lastTopLine;
        CMailItemFrame frameEmail;
        CPopupPIN popupPIN;
        CConfigEmailAccountDialog popupConfig;

        public static CQuadSubControlData controlData;

        /// <summary>
        /// Before- and after-receive events both go through RefreshAccountState, so they reach the
        /// UI through the dispatcher.
        /// </summary>
        public CQuadEmail() {
            myAccountList = new CEmailAccountList();
            myAccountList.myOnMailChanged = onAccountMailChanged;
            myAccountList.myOnBeforeReceive = onBeforeReceive;
            myAccountList.myOnAfterReceive = onAfterReceive;
        }

        // interface functions

        // init
        public void init(int _id, String _titel) {
            myId = _id;
            myTitel = _titel;
        }

        // id
        public int _id {
            set { myId = value; }
            get { return myId; }
        }

        // title
        public String _title {
            set { myTitel = value; }
            get { return myTitel; }
        }

        // broadcast messages
        public void onBroadcast(String _msg, String _value) {
        }

        // quit quad thread
        public void onHaltPlugin() {
            // Aborts the account list's scan thread, if one exists, when the plugin halts.
            if (myAccountList.ScanThread != null)
                myAccountList.ScanThread.Abort();
        }

        // get design data
        // <root><logging enable path email/></root>
        public void onDesignData(Byte[] _data) {
            // load xml with email design information
            XmlReader reader = XmlReader.Create(new System.IO.MemoryStream(_data));
            // Moves to the root element. Its attributes are not read here; only its child elements
            // are.
            reader.MoveToContent();

            String _value = null;

            // <root>
            if (reader.IsEmptyElement == false) {
                String rootName = reader.Name;
                // Reads until the root's end tag, so elements after the root are never read.
                while (reader.Read()) {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == rootName)
                        return;
                    if (reader.NodeType != XmlNodeType.Element) continue;

                    switch (reader.Name) {
                        // logging properties
                        case "logging": // <logging>
                            _value = reader.GetAttribute("enable");
                            // Boolean.Parse accepts only "true" or "false" (any case). Any other
                            // value throws out of onDesignData, because nothing here catches it.
                            if (_value != null) CMailClient.logEnable = Boolean.Parse(_value);
                            _value = reader.GetAttribute("path");
                            if (_value != null) CMailClient.logPath = _value;
                            _value = reader.GetAttribute("email");
                            if (_value != null) CMailClient.logEmail = Boolean.Parse(_value);
                            break;

                        // button overview
                        case "list_btn_back":        // <list_btn_back>
                            // Each data constructor receives the reader positioned on its own
                            // element.
                            btnListBackData = new CButtonData(reader);
                            break;

                        // header
                        case "list_bg_header":      // <list_bg_header>
                            bgListHeaderData = new CIconVectorData(reader);
                            break;
                        case "list_txt_header":     // <list_txt_header>
                            txtListHeaderData = new CTextData(reader);
                            break;
                        case "btn_config":           // <btn_config>
                            btnConfigData = new CButtonData(reader);
                            break;
                        case "accountlist_bg":      // <accountlist_bg>
                            bgAccountListData = new CIconVectorData(reader);
                            break;
                        case "account_frame":       // <account_frame />
                            myAccountFrameData = new CAccountFrameData(reader);
                            break;

                        // icons
                        case "email":
                            // GetAttribute returns null for a missing attribute, so an absent icon
                            // attribute sets the static name to null.
                            CEmailAccount.iconNewMail = reader.GetAttribute("icon_new");
                            CEmailAccount.iconDeletedMail = reader.GetAttribute("icon_deleted");
                            CEmailAccount.iconNewMailAttachment = reader.GetAttribute("icon_new_attachment");
                            CEmailAccount.iconAttachment = reader.GetAttribute("icon_attachment");
                            break;
                        case "account":
                            CEmailAccountList.iconHasNewMail = reader.GetAttribute("icon_new");
                            CEmailAccountList.iconDefault = reader.GetAttribute("icon_default");
                            CEmailAccountList.iconPassive = reader.GetAttribute("icon_passive");
                            CEmailAccountList.iconSetup = reader.GetAttribute("icon_setup");
                            CEmailAccountList.iconSetupNew = reader.GetAttribute("icon_setupnew");
                            break;
                        case "refresh_btn":     // <refresh_btn>
                            btnRefreshData = new CButtonData(reader);
                            break;

                        case "frame_mail":
                            // ReadSubtree limits CMailItemFrame to this element. Disposing it
                            // leaves the outer reader on the element's end tag, so the loop goes
                            // on with the next sibling.
                            using (XmlReader subtree = reader.ReadSubtree()) {
                                CMailItemFrame.LoadDesignData(subtree);
                            }
                            break;

                        // popup design - pin
                        case "popup_pin":
                            // The popup is built only when the design has popup_pin. Without it,
                            // an account with a PIN cannot be opened (see CheckPIN_ShowAccount).
                            popupPIN = new CPopupPIN();
                            popupPIN.onDesignData(reader);
                            break;
                        case "popup_server":
                            CConfigEmailAccountDialog.loadXmlData(reader);
                            break;
                    }
                }
            }
        }

        // get instance data
        // <root userdefine interval dpt1..dpt5><account .../></root>
        public void onProjectData(Byte[] _data) {
            // Null or empty data keeps the defaults: userdefine false and interval 0, so there is
            // no periodic scan.
            if (_data != null && _data.Length > 0) {
                // load xml with instance information
                XmlReader reader = XmlReader.Create(new System.IO.MemoryStream(_data));
                reader.MoveToContent();

                String _value = null;
                // Root attributes are read before the child loop, so userdefine is known when the
                // account elements are handled.
                _value = reader.GetAttribute("userdefine");
                if (_value != null) {
                    myUserDefine = Boolean.Parse(_value);
                    myAccountList.UserDefine = myUserDefine;
                }
                _value = reader.GetAttribute("interval");
                if (_value != null)
                    scanInterval = Int32.Parse(_value);

                // dptN goes into myUserDPT[N-1]. In user-define mode, SendDPT indexes this array
                // by account Index; for example, dpt2="12" sets myUserDPT[1] = 12, so the account
                // with Index 1 writes tag 12.
                _value = reader.GetAttribute("dpt1");
                if (_value != null)
                    myAccountList.myUserDPT[0] = Int32.Parse(_value);
                _value = reader.GetAttribute("dpt2");
                if (_value != null)
                    myAccountList.myUserDPT[1] = Int32.Parse(_value);
                _value = reader.GetAttribute("dpt3");
                if (_value != null)
                    myAccountList.myUserDPT[2] = Int32.Parse(_value);
                _value = reader.GetAttribute("dpt4");
                if (_value != null)
                    myAccountList.myUserDPT[3] = Int32.Parse(_value);
                _value = reader.GetAttribute("dpt5");
                if (_value != null)
                    myAccountList.myUserDPT[4] = Int32.Parse(_value);
                

                // <root>
                if (reader.IsEmptyElement == false) {
                    String rootName = reader.Name;
                    while (reader.Read()) {
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == rootName)
                            return;
                        if (reader.NodeType != XmlNodeType.Element) continue;

                        switch (reader.Name) {
                            // login data
                            case "account": // <account .../>
                                // Project accounts are created only outside user-define mode. In
                                // that mode, accounts come from onUserDefData.
                                if (myUserDefine == false) {
                                    try {
                                        CEmailAccount account = new CEmailAccount();
                                        account.onProjectData(reader);
                                        account.Index = myAccountList.myItemList.Count;   // its tag is written from the first scan on
                                        myAccountList.myItemList.Add(account);
                                    } catch {
                                        CLog.logError("QuadEmail/LoadProject: Can't create account!");
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }

        // get user define data
        // <root><account/>...</root>
        public void onUserDefData(Byte[] _data) {
            try {
                // Mark and sweep: every account is marked here, an account named in the data is
                // unmarked, and any still marked at the end gets DeleteFlag. For example, with
                // accounts A and B and data naming B and C: B is updated, C is appended and A gets
                // DeleteFlag.
                if (myUserDefine)
                    foreach (CEmailAccount acc in myAccountList.myItemList) acc.KillFlag = true;

                // load xml with instance information
                if (_data != null && _data.Length > 0) {
                    XmlReader reader = XmlReader.Create(new System.IO.MemoryStream(_data));
                    reader.MoveToContent();

                    // <root>
                    if (reader.IsEmptyElement == false) {
                        String rootName = reader.Name;
                        while (reader.Read()) {
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == rootName)
                                break;
                            if (reader.NodeType != XmlNodeType.Element) 
                                continue;

                            switch (reader.Name) {
                                // login data
                                case "account": // <account .../>
                                    if (myUserDefine) {
                                        try {
                                            CEmailAccount newAccount = new CEmailAccount();
                                            newAccount.onUserDefData(reader, true);
                                            newAccount.Index = myAccountList.myItemList.Count;   // used if it is added: its tag is written from the first scan on
                                            bool newAccountAdded = true;
                                            // Accounts match by AccountName. The loop does not
                                            // break, so every account with that name takes the new
                                            // settings.
                                            foreach(CEmailAccount acc in myAccountList.myItemList) {
                                                if (acc.AccountName == newAccount.AccountName) {
                                                    acc.UpdateSettings(newAccount);
                                                    newAccountAdded = false;
                                                    acc.KillFlag = false;
                                                }
                                            }
                                            // Only unmatched accounts are appended, so the Index
                                            // set above equals their list position.
                                            if (newAccountAdded) myAccountList.myItemList.Add(newAccount);
                                        } catch {
                                            CLog.logError("Email-Client/Userdef: Can't create account!");
                                        }
                                    } else {
                                        CEmailAccount account = null;
                                        // Outside user-define mode, user data only updates the
                                        // project account with that accountname. Unknown names are
                                        // ignored.
                                        account = myAccountList.GetAccount(reader.GetAttribute("accountname"));
                                        if (account != null)
                                            myAccountList.GetAccount(reader.GetAttribute("accountname")).onUserDefData(reader, false);
                                    }
                                    break;
                            }
                        }
                    }
                }

                // Any account that the data did not name still has KillFlag true from the start,
                // so it is flagged for deletion.
                if (myUserDefine)
                    foreach (CEmailAccount acc in myAccountList.myItemList) acc.DeleteFlag = acc.KillFlag;
            } catch (Exception e) { CLog.logError(e.ToString()); }
        }

        /// <summary>
        /// Writes every account under a userdef element and uploads it under this quad's id. Errors
        /// are only logged, so a failed upload leaves the in-memory list as it is.
        /// </summary>
        private void writeUserDefData() {
            try {
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                XmlWriter writer = XmlWriter.Create(ms);

                writer.WriteStartDocument();
                writer.WriteStartElement("userdef");

                foreach (CEmailAccount acc in myAccountList.myItemList)
                    acc.WriteUserDefData(writer, myUserDefine);

                writer.WriteEndElement(); // </userdef>
                writer.WriteEndDocument();
                // Close flushes the writer into the stream. ToArray before it could miss buffered
                // output.
                writer.Close();

                CQuadEnvironment._item.uploadUserDef(myId, ms.ToArray());
            } catch (Exception ex) {
                CLog.logError(ex.ToString());
            }
        }

        // run quad content
        public void run(Canvas _display) {
            myDisplay = _display;
            // Nothing is drawn until show makes the quad visible.
            myDisplayMode = DisplayMode.None;

            if (popupPIN != null) popupPIN.run(myDisplay);
            // The first scan starts at once, without waiting for the interval.
            myAccountList.ScanAll(200);
            if (scanInterval > 0) {
                // 60000 ms per minute times the interval; for example, 5 gives 300000 ms. With
                // AutoReset false, each Start gives one tick.
                scanAccountTimer = new System.Timers.Timer(60000 * scanInterval);
                scanAccountTimer.AutoReset = false;
                scanAccountTimer.Elapsed += onScanAccountTimer;
                scanAccountTimer.Start();
            }

            // Two-minute one-shot timer that returns from an open account to the list. It is
            // created unstarted. clear and onRefreshDisplay call it without a null check, so run
            // must come first.
            closeAccountTimer = new System.Timers.Timer(120000);
            closeAccountTimer.AutoReset = false;
            closeAccountTimer.Elapsed += onCloseAccountTimer;
        }

        public void onSetConfigState(bool _state) {
            // Entering config closes an open mail frame. Either way, the PIN popup and the account
            // and setup views are reset.
            if (_state && frameEmail != null) 
                ClearFrame();
            if (popupPIN != null) popupPIN.hide();
            myPinVisible = false;
            myConfigState = _state;
            myAccountVisible = false;
            mySetupMode = false;
            RefreshDisplay();
        }

        private void onConfigureAccount() {
            mySetupMode = true;
            RefreshDisplay();
        }

        /// <summary>
        /// Timer callback on a pool thread; RefreshDisplay sends the work to the UI dispatcher.
        /// </summary>
        private void onCloseAccountTimer(object source, ElapsedEventArgs e) {
            myAccountVisible = false;
            RefreshDisplay();
        }

        private void RefreshAccountState(CEmailAccount _acc) {
            myRefreshAccount = _acc;
            // Invoke blocks until the dispatcher has run onRefreshAccountState.
            CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(DispatcherPriority.Normal, new dlgOnRefreshAccountState(onRefreshAccountState));
        }
        private void RefreshDisplay() {
            CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(DispatcherPriority.Normal, new dlgOnRefreshDisplay(onRefreshDisplay));
        }

        private void onRefreshAccountState() {
            try {
                // The refresh button is disabled while the account is locked and enabled
                // otherwise. The empty catches skip this when Frame or its button is null.
                if (myRefreshAccount.Lock) {
                    try { myRefreshAccount.Frame.RefreshButton._active = false; } catch { }
                } else {
                    try { myRefreshAccount.Frame.RefreshButton._active = true; } catch { }
                }
                // The tag is written only once the account is unlocked.
                if (!myRefreshAccount.Lock)
                    SendDPT(myRefreshAccount);
            } catch (IndexOutOfRangeException e) {
                CLog.logError(GetType().FullName, e);
            } catch (Exception e) {
                CLog.logError(e.Message);
            }
        }

        /// <summary>
        /// Takes the tag number from myUserDPT by Index in user-define mode, otherwise from the
        /// account. It writes 1 for new mail or 0 for none, but only when this differs from
        /// LastDPTState. Example: new mail, LastDPTState 0, DPT 12 writes tag 12 = 1, and further
        /// calls write nothing until the mail state changes. An Index past the end of myUserDPT
        /// throws IndexOutOfRangeException.
        /// </summary>
        public void SendDPT(CEmailAccount _acc) {
            if (_acc != null && _acc.Index >= 0) {
                int DPT = -1;
                if (myAccountList.UserDefine)
                    DPT = myAccountList.myUserDPT[_acc.Index];
                else
                    DPT = _acc.DPT;

                if (_acc.HasNewMail()) {
                    if (_acc.LastDPTState != 1) {
                        dalnetix.CLog.logInfo("EMAIL: write TAG: " + DPT + " = 1");

                        // A negative tag number is only logged. LastDPTState is still updated, so
                        // the log line is not repeated.
                        if (DPT >= 0)
                            CQuadEnvironment._item.writeTagNum(DPT, 1);
                        _acc.LastDPTState = 1;
                    }
                } else {
                    if (_acc.LastDPTState != 0) {
                        dalnetix.CLog.logInfo("EMAIL: write TAG: " + DPT + " = 0");

                        if (DPT >= 0)
                            CQuadEnvironment._item.writeTagNum(DPT, 0);
                        _acc.LastDPTState = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Hides the dialogs and the keyboard without redrawing.
        /// </summary>
        public void onAbortAction() {
            if (popupConfig != null) popupConfig.hide();
            CTastatur._item.hide();
            if (popupPIN != null) popupPIN.hide();
            myPinVisible = false;
        }

        // show digital quad
        public void show(int _pos) {
            myQuadVisible = true;
            myDisplayMode = DisplayMode.AccountList;
            mySetupMode = false;
            try {
                // A new config dialog is built on each show. onSetupAccount and the setup
                // callbacks rely on it existing.
                popupConfig = new CConfigEmailAccountDialog();
                popupConfig.run(myUserDefine);
                RefreshDisplay();
            } catch (Exception e) {
                CLog.logError(e.ToString());
                // If building the dialog fails, clear hides the quad again.
                clear();
            }
        }

        // clear digital quad
        public void clear() {
            // With myQuadVisible false, the refresh chooses None and only tears views down.
            closeAccountTimer.Stop();
            myQuadVisible = false;
            mySetupMode = false;
            myAccountVisible = false;

            // The dialog is cleared and dropped here, and show builds a new one.
            if (popupConfig != null) {
                popupConfig.clear();
                popupConfig = null;
            }

            myPinVisible = false;
            RefreshDisplay();
        }

        // scroll quad vertical
        public void onShowAccountList(int _topLine, int _dir) {
            // Both arguments are ignored; any call returns to the account list.
            myAccountVisible = false;
            RefreshDisplay();
        }

        private void onEmailListBack() {
            myAccountVisible = false;
            RefreshDisplay();
        }

        private void onScanAccountTimer(object source, ElapsedEventArgs e) {
            try {
                myAccountList.ScanAll(200);
            } catch (Exception ex) {
                CLog.logError(ex.ToString());
            } finally {
                // Restarts even after a failed scan, so each tick schedules the next.
                scanAccountTimer.Start();
            }
        }

        /// <summary>
        /// Scan handler for the whole list; its arguments are ignored.
        /// </summary>
        private void onScanAccount(int _topLine, int _dir) {
            myAccountList.ScanAll(200);
        }

        /// <summary>
        /// Scans only the account at the given list position.
        /// </summary>
        private void onScanAccount(int _pos) {
            myAccountList.Scan(myAccountList.GetAccount(_pos), 200);
        }

        private void onAccountMailChanged(CEmailAccount acc) {
            // Mail changes redraw only the plain list, so an open account, config or setup view is
            // not rebuilt.
            if (myDisplayMode == DisplayMode.AccountList)
                RefreshDisplay();
        }


        private void onBeforeReceive(CEmailAccount acc) {
            RefreshAccountState(acc);
        }

        private void onAfterReceive(CEmailAccount acc) {
            RefreshAccountState(acc);
        }

        /// <summary>
        /// In setup, clicks go to onSetupAccount and no scan handler is passed. Otherwise, clicks
        /// open accounts and the refresh scans them.
        /// </summary>
        private void ShowAccountListNew(bool _isSetup) {
            if (bgAccountListData != null) {
                bgAccountList = new CIconVector(bgAccountListData);
                bgAccountList.run(myDisplay);
            }

            if (myAccountFrameData != null) {
                if (_isSetup)
                    myAccountList.Show(myDisplay, myAccountFrameData, true, onSetupAccount, null);
                else
                    myAccountList.Show(myDisplay, myAccountFrameData, false, onShowAccount, onScanAccount);
            }
        }

        private void ClearAccountListNew() {
            if (bgAccountList != null) {
                bgAccountList.clear();
                bgAccountList = null;
            }

            myAccountList.Clear(myDisplay);
        }

        private void CheckPIN_ShowAccount(CEmailAccount _acc) {
            // An empty PIN opens the account directly. Otherwise, the popup's result decides in
            // onCloseCheckPIN.
            if (_acc.PIN == "") {
                ShowAccount();
            } else if (popupPIN != null) {
                myPinVisible = true;
                // The flag is set before the popup shows, so any refresh while it is open does
                // nothing.
                popupPIN.show(_acc.PIN, onCloseCheckPIN);
            }
        }

        private void onCloseCheckPIN(Boolean _valid) {
            // The flag is cleared before ShowAccount, so its RefreshDisplay is not skipped.
            myPinVisible = false;
            if (_valid == true)
                ShowAccount();
        }

        public void onShowAccount(int _pos) {
            // A position past the list, or an inactive account, is ignored.
            if (_pos < myAccountList.myItemList.Count) {
                CEmailAccount acc = myAccountList.GetAccount(_pos);
                if (acc.Active) {
                    selectedAccount = myAccountList.GetAccount(_pos);
                    CheckPIN_ShowAccount(selectedAccount);
                }
            }
        }

        private void ShowAccount() {
            // Compares HasNewMail before and after LastVisit is set. If the visit changes it, the
            // tag is written at once instead of waiting for the next receive.
            bool hasMail = false;
            hasMail = selectedAccount.HasNewMail();
            selectedAccount.LastVisit = DateTime.Now;
            if (hasMail != selectedAccount.HasNewMail())
                SendDPT(selectedAccount);
            myAccountList.UpdateStatusIcon();
            myAccountVisible = true;
            RefreshDisplay();
        }

        /// <summary>
        /// Builds everything in its own canvas, listPanel, so ClearEmailList can remove it as one
        /// unit. Clicks on the list go to onDisplayEmail.
        /// </summary>
        private void ShowEmailList(CEmailAccount acc) {
            listPanel = new Canvas();
            myDisplay.Children.Add(listPanel);

            if (bgListHeaderData != null) {
                bgListHeader = new CIconVector(bgListHeaderData);
                bgListHeader.run(listPanel);
            }

            if (txtListHeaderData != null) {
                txtListHeader = new CText(txtListHeaderData);
                txtListHeader.run(listPanel);
                txtListHeader._text = acc.AccountName;
            }

            lstAccount = new CQuadListe();
            lstAccount.show(listPanel, false, null, false, true);
            lstAccount.setDataList(acc.getDisplayList(), 0, onDisplayEmail, null, true);
        }

        private void ClearEmailList() {
            if (bgListHeader != null) {
                bgListHeader.clear(); bgListHeader = null;
            }
            if (txtListHeader != null) {
                txtListHeader.clear(); txtListHeader = null;
            }
            if (btnListBack != null) {
                btnListBack.clear(); btnListBack = null;
            }
            if (lstAccount != null) {
                lstAccount.clear(listPanel); lstAccount = null;
            }
            // A mail frame on top of the list is closed before the panel goes.
            if (frameEmail != null) {
                ClearFrame();
            }
            if (listPanel != null) {
                // The panel is disabled before it is removed from the display.
                listPanel.Disable();
                myDisplay.Children.Remove(listPanel); listPanel = null;
            }
        }

        private void ShowConfigTouch() {
            // The config button appears only in config state and only when the design defines it.
            if (btnConfigData != null && myConfigState == true) {
                btnConfig = new CButton(btnConfigData);
                btnConfig.run(myDisplay, onConfigureAccount);
            }
        }
        private void ClearConfigTouch() {
            if (btnConfig != null) {
                btnConfig.clear();
                btnConfig = null;
            }
        }

        private void onRefreshDisplay() {
            if (myPinVisible)
                return;

            // Not visible gives None. In config, setup gives Setup and otherwise Config. Outside
            // config, an open account gives Account and otherwise AccountList.
            myDisplayMode = DisplayMode.AccountList;
            if (myQuadVisible) {
                if (myConfigState == true) {
                    if (mySetupMode == true)
                        myDisplayMode = DisplayMode.Setup;
                    else
                        myDisplayMode = DisplayMode.Config;
                } else {
                    if (myAccountVisible)
                        myDisplayMode = DisplayMode.Account;
                    else
                        myDisplayMode = DisplayMode.AccountList;
                }
            } else
                myDisplayMode = DisplayMode.None;

            // clear old display mode
            ClearAccountListNew();
            // Every refresh tears down all views before building one, so each builder starts from
            // an empty display.
            ClearEmailList();
            ClearConfigTouch();

            switch (myDisplayMode) {
                case DisplayMode.AccountList:
                    // The list view stops the close timer and resumes periodic scanning.
                    closeAccountTimer.Stop();
                    if (scanAccountTimer != null) scanAccountTimer.Start();
                    ShowAccountListNew(false);
                    break;
                case DisplayMode.Account:
                    // An open account returns to the list after two minutes unless a mail is
                    // opened.
                    closeAccountTimer.Start();
                    ShowEmailList(selectedAccount);
                    break;
                case DisplayMode.Config:
                    // Config pauses periodic scanning until the list view is shown again.
                    if (scanAccountTimer != null) scanAccountTimer.Stop();
                    ShowAccountListNew(false);
                    ShowConfigTouch();
                    break;
                case DisplayMode.Setup:
                    // Setup shows the list with setup click handling and no config button.
                    ShowAccountListNew(true);
                    break;
            }
        }

        // setup dialog

        private void onSetupAccount(int _topLine, int _clickLine) {
            // The top line is dropped; only the clicked row matters.
            onSetupAccount(_clickLine);
        }

        private void onSetupAccount(int _clickLine) {
            // A row equal to Count is the new-account row, allowed while there are fewer than 5
            // accounts. Example: with 3 accounts, row 3 creates a new account (AccountState 1),
            // and row 1 edits the second account (AccountState 0).
            if (_clickLine <= myAccountList.myItemList.Count) {
                // a new account
                if (_clickLine == myAccountList.myItemList.Count && myAccountList.myItemList.Count < 5/*MAXIMALE_ACCOUNTS*/) {
                    selectedAccount = new CEmailAccount();
                    popupConfig.AccountState = 1;
                } else {  // modifiy a existing account
                    selectedAccount = myAccountList.GetAccount(_clickLine);
                    popupConfig.AccountState = 0;
                }
                // A locked account cannot be edited; the view is only redrawn.
                if (!selectedAccount.Lock) {
                    popupConfig._onOk = onSetupOk;
                    popupConfig._onAbort = onSetupAbort;
                    popupConfig.storeData(selectedAccount);
                    CTastatur._item.show();
                    popupConfig.show();
                } else {
                    RefreshDisplay();
                }
            }
        }

        public void onSetupOk() {
            popupConfig.hide();
            CTastatur._item.hide();

            // A new account is appended with Index equal to its position.
            if (popupConfig.AccountState == 1) {
                selectedAccount.Index = myAccountList.myItemList.Count;
                myAccountList.myItemList.Add(selectedAccount);
            }
            // An account with DeleteFlag set that is not locked is removed before saving.
            if (selectedAccount.DeleteFlag == true && !selectedAccount.Lock)
                myAccountList.myItemList.Remove(selectedAccount);

            // Saves after any add or remove, then leaves setup mode.
            writeUserDefData();
            mySetupMode = false;
            RefreshDisplay();
        }

        public void onSetupAbort() {
            popupConfig.hide();
            CTastatur._item.hide();
            // Leaves setup without changes; the PIN popup is hidden too.
            if (popupPIN != null) popupPIN.hide();

            myPinVisible = false;
            mySetupMode = false;
            RefreshDisplay();
        }

        private void onDisplayEmail(int _topLine, int _clickLine) {
            // A click line of -1 returns to the account list.
            if (_clickLine == -1) {
                myAccountVisible = false;
                RefreshDisplay();
            } else {
                lastTopLine = _topLine;
                // The close timer is paused while a mail is open, and OnFinish restarts it.
                closeAccountTimer.Stop();
                ShowFrame(_clickLine);
            }
        }

        private void ShowFrame(int position) {
            // The list is collapsed, not removed, so it can be enabled again when the frame
            // closes.
            listPanel.Collapse();

            var items = selectedAccount.myItemList.FindAll(m => !m.DeleteFlag);   // the list shown; a deletion keeps its flag for the scan
            // With no undeleted mail, no frame is created.
            if (items != null && items.Count > 0) {
                frameEmail = new CMailItemFrame();

                myDisplay.Children.Add(frameEmail);
                frameEmail.run(OnFinish);
                frameEmail.Show(items, position);
            }
        }

        /// <summary>
        /// Runs when the frame finishes: it removes the frame, enables the list, redraws and
        /// restarts the two-minute close timer.
        /// </summary>
        private void OnFinish() {
            ClearFrame();
            listPanel.Enable();
            RefreshDisplay();
            closeAccountTimer.Start();
        }

        /// <summary>
        /// Hides, disables and clears the frame before removing it from the display. Callers check
        /// that frameEmail is not null first.
        /// </summary>
        private void ClearFrame() {
            frameEmail.Hide();
            frameEmail.Disable();
            frameEmail.clear();
            myDisplay.Children.Remove(frameEmail);
            frameEmail = null;
        }
    }
}
