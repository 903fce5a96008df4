/*
 * Edits one e-mail account's settings in a three-page popup: general account data, incoming
 * server, and SMTP. Call order matters. loadXmlData fills the static layout data once and
 * storeData copies an account into working fields. run builds the OK/Abort/Up/Down areas and show
 * draws the first page. Moving between pages with Up/Down tears down the current page's widgets,
 * saving typed text into the working fields, then builds the next page from them. On OK every page
 * is saved and the working fields are written back to the account before the OK callback runs.
 */
using System;
using System.Xml;
using System.Windows.Controls;
using dalnetix;

namespace prileto_quad_email
{
    /// <summary>
    /// Works in two modes chosen by run: with the admin flag the name, server, port and login
    /// fields are editable and the delete area is shown; without it those fields are disabled and
    /// focus starts on the PIN or password.
    /// </summary>
    public class CConfigEmailAccountDialog : CAlphaPopupBase
    {
        /// <summary>
        /// The fields from here to mySMTPPassword are the dialog's working copy of the account.
        /// storeData fills them, page fields and toggles edit them, and commitData writes them
        /// back, so the account object changes only on OK.
        /// </summary>
        private string            myAccountName    = "";
        private string            myAccountPIN     = "";
        private bool              myAccountActive  = true;
        private CEmailAccount     myAccount        = null;
        private bool              myDeleteFlag     = false;
        private bool              myUseMailStatus  = false;
        private bool              myRemoveFromServer  = false;
        private string            myServerName     = "";
        private ServerProtocolType   myServerProtocol = ServerProtocolType.POP3;
        private bool              myServerSSL       = false;
        /// <summary>
        /// The default 110 matches what GetServerPortNum returns for POP3 without SSL.
        /// </summary>
        private int               myServerPort      = 110;
        private string            myServerLogin    = "";
        private string            myServerPassword = "";
        private string            mySMTPServer   = "";
        private bool              mySMTPSSL = false;
        private int               mySMTPPort     = 110;
        private string            mySMTPLogin    = "";
        private string            mySMTPPassword = "";
        /// <summary>
        /// Index of the page currently built: 0 general, 1 server, 2 SMTP. onPrev and onNext switch
        /// on it to decide which page to save and which to build.
        /// </summary>
        private int               myLastMask  = 0;
        private bool              myAdminFlag = false;
        public  int               AccountState = 0;

        /// <summary>
        /// Each static *Data field holds layout read once by loadXmlData and shared by every
        /// instance. The paired instance field holds the widget built from it, which exists only
        /// while its page is shown and is null otherwise, so a missing XML entry simply leaves that
        /// widget out.
        /// </summary>
        private static CAlphaPopupHeaderData popupMainHeaderData = null;
        private CAlphaPopupHeader            popupMainHeader     = null;
        private static CAlphaPopupFieldData  fldNameData         = null;
        internal  CAlphaPopupField           fldName              = null;
        private static CAlphaPopupFieldData fldAccountPinData  = null;
        internal  CAlphaPopupField          fldAccountPin      = null;
        private static CPopupClickAreaData  clickActiveData    = null;
        private CPopupClickArea             clickActive        = null;
        private static CPopupClickAreaData  clickDeleteData       = null;
        private CPopupClickArea             clickDelete           = null;
        private static CPopupClickAreaData clickUseMailStatusData = null;
        private CPopupClickArea            clickUseMailStatus     = null;

        private static CAlphaPopupHeaderData popupServerHeaderData = null;
        private CAlphaPopupHeader            popupServerHeader     = null;
        private static CPopupClickAreaData   clickProtocolData     = null;
        private CPopupClickArea              clickProtocol         = null;
        private static CAlphaPopupFieldData  fldServerData    = null;
        internal CAlphaPopupField            fldServer        = null;
        private static CPopupClickAreaData   clickRemoveFromServerData = null;
        private CPopupClickArea              clickRemoveFromServer     = null;
        private static CAlphaPopupFieldData  fldPortData    = null;
        internal CAlphaPopupField            fldPort        = null;
        private static CPopupClickAreaData   clickServerSSLData     = null;
        private CPopupClickArea              clickServerSSL         = null;
        private static CAlphaPopupFieldData  fldLoginData       = null;
        internal CAlphaPopupField            fldLogin           = null;
        private static CAlphaPopupFieldData  fldPasswordData    = null;
        internal CAlphaPopupField            fldPassword        = null;

        private static CAlphaPopupHeaderData popupSMTPHeaderData  = null;
        private CAlphaPopupHeader            popupSMTPHeader      = null;
        private static CAlphaPopupFieldData  fldSMTPServerData     = null;
        internal CAlphaPopupField            fldSMTPServer         = null;
        private static CAlphaPopupFieldData  fldSMTPPortData    = null;
        internal CAlphaPopupField           fldSMTPPort         = null;
        private static CAlphaPopupFieldData  fldSMTPSSLData   = null;
        internal CAlphaPopupField           fldSMTPSSL       = null;
        private static CAlphaPopupFieldData  fldSMTPLoginData    = null;
        internal CAlphaPopupField            fldSMTPLogin        = null;
        private static CAlphaPopupFieldData  fldSMTPPasswordData = null;
        internal CAlphaPopupField            fldSMTPPassword     = null;

        private static CPopupClickAreaData clickOkData   = null;
        private CPopupClickArea           clickOk        = null;
        private static CPopupClickAreaData clickEscData  = null;
        private CPopupClickArea           clickEsc       = null;
        private static CPopupClickAreaData clickNextData = null;
        private CPopupClickArea            clickNext     = null;
        private static CPopupClickAreaData clickPrevData = null;
        private CPopupClickArea           clickPrev     = null;
        /// <summary>
        /// Signature of the OK and Abort callbacks set through _onOk and _onAbort.
        /// </summary>
        public delegate void dlgOnAction();
        private dlgOnAction myOnOk    = null;
        private dlgOnAction myOnAbort = null;

        public CConfigEmailAccountDialog()
            : base()
        { }
        /// <summary>
        /// Change handler for the input list; it acts only while the PIN field has focus. Text that
        /// int.Parse rejects, such as "12a", the empty string or a value too large for int, is
        /// replaced by "". Numeric text longer than four characters is cut to its first four, so
        /// "12345" becomes "1234".
        /// </summary>
        private void onChangeField()
        {
            if (fldAccountPin != null && fldAccountPin._focus)
            {
                try
                {
                    int i = int.Parse(fldAccountPin._value);
                    if (fldAccountPin._value.Length > 4)
                        fldAccountPin._value = fldAccountPin._value.Substring(0, 4);
                }
                catch
                {
                    fldAccountPin._value = "";
                }
            }
        }
        /// <summary>
        /// Loads the working fields from the account and remembers it for commitData. A null
        /// account leaves the working fields as they were, and commitData is then skipped by onOk.
        /// </summary>
        internal void storeData(CEmailAccount _account)
        {
            myAccount = _account;
            if (myAccount != null)
            {
                myAccountName = myAccount.AccountName;
                myAccountPIN = myAccount.PIN;
                myAccountActive = myAccount.Active;
                myDeleteFlag = myAccount.DeleteFlag;
                myUseMailStatus = myAccount.UseMailStatus;
                myRemoveFromServer = myAccount.RemoveFromServer;
                myServerName = myAccount.Server;
                myServerProtocol = myAccount.Protocol;
                myServerSSL = myAccount.SSL;
                myServerPort = myAccount.Port;
                myServerLogin = myAccount.Login;
                myServerPassword = myAccount.Password;
                mySMTPServer  = myAccount.SMTPServer;
                mySMTPSSL = myAccount.SMTPSSL;
                mySMTPPort = myAccount.SMTPPort;
                mySMTPLogin = myAccount.SMTPLogin;
                mySMTPPassword = myAccount.SMTPPassword;
            }
        }
        /// <summary>
        /// Mirror of storeData. It needs myAccount to be non-null, which onOk checks before calling
        /// it.
        /// </summary>
        private void commitData()
        {
            myAccount.AccountName = myAccountName;
            myAccount.PIN = myAccountPIN;
            myAccount.Active = myAccountActive;
            myAccount.DeleteFlag = myDeleteFlag;
            myAccount.UseMailStatus = myUseMailStatus;
            myAccount.RemoveFromServer = myRemoveFromServer;
            myAccount.Server = myServerName;
            myAccount.Protocol = myServerProtocol;
            myAccount.SSL = myServerSSL;
            myAccount.Port = myServerPort;
            myAccount.Login = myServerLogin;
            myAccount.Password = myServerPassword;
            myAccount.SMTPServer = mySMTPServer;
            myAccount.SMTPSSL = mySMTPSSL;
            myAccount.SMTPPort = mySMTPPort;
            myAccount.SMTPLogin = mySMTPLogin;
            myAccount.SMTPPassword = mySMTPPassword;
        }
        /// <summary>
        /// Write-only; invoked by onOk after the account has been updated.
        /// </summary>
        internal dlgOnAction _onOk
        {
            set { myOnOk = value; }
        }
        internal dlgOnAction _onAbort
        {
            set { myOnAbort = value; }
        }
        //-------------------------------------
        public static new void loadXmlData(XmlReader _xml)
        {
            try
            {
                // Reads the children of the element the reader is positioned on, stopping at the
                // end tag with the same name, so nested elements of the same name would end the
                // loop early. An empty element yields no children and leaves all layout data
                // unchanged.
                if (!_xml.IsEmptyElement)
                {
                    string sEndName = _xml.Name;
                    while (_xml.Read())
                    {
                        if (_xml.NodeType == XmlNodeType.EndElement && _xml.Name == sEndName)
                            break;
                        else if (_xml.NodeType == XmlNodeType.Element)
                        {
                            // Names not listed here are skipped. A repeated name replaces the
                            // earlier data, because each case assigns a new object.
                            switch (_xml.Name)
                            {
                                case "account_header":
                                    popupMainHeaderData = new CAlphaPopupHeaderData(_xml);
                                    break;
                                case "account_name":
                                    fldNameData = new CAlphaPopupFieldData(_xml);
                                    break;
                                case "account_pin":
                                    fldAccountPinData = new CAlphaPopupFieldData(_xml);
                                    break;
                                case "click_account_active":
                                    clickActiveData = new CPopupClickAreaData(_xml);
                                    break;
                                case "click_account_delete":
                                    clickDeleteData = new CPopupClickAreaData(_xml);
                                    break;
                                case "click_use_mailstatus":
                                    clickUseMailStatusData = new CPopupClickAreaData(_xml);
                                    break;
                                case "server_header":
                                    popupServerHeaderData = new CAlphaPopupHeaderData(_xml);
                                    break;
                                case "server_name":
                                    fldServerData = new CAlphaPopupFieldData(_xml);
                                    break;
                                case "remove_from_server":
                                    CLog.logInfo("loadXML: click_use_mailstatus");
                                    clickRemoveFromServerData = new CPopupClickAreaData(_xml);
                                    break;
                                case "click_protocol":
                                    clickProtocolData = new CPopupClickAreaData(_xml);
                                    break;
                                case "click_server_ssl":
                                    clickServerSSLData = new CPopupClickAreaData(_xml);
                                    break;
                                case "server_port":
                                    fldPortData = new CAlphaPopupFieldData(_xml);
                                    break;
                                case "server_login":
                                    fldLoginData = new CAlphaPopupFieldData(_xml);
                                    break;
                                case "server_password":
                                    fldPasswordData = new CAlphaPopupFieldData(_xml);
                                    break;
                                case "smtp_header":
                                    popupSMTPHeaderData = new CAlphaPopupHeaderData(_xml);
                                    break;
                                case "smtp_server":
                                    fldSMTPServerData = new CAlphaPopupFieldData(_xml);
                                    break;
                                case "smtp_ssl":
                                    fldSMTPSSLData = new CAlphaPopupFieldData(_xml);
                                    break;
                                case "smtp_port":
                                    fldSMTPPortData = new CAlphaPopupFieldData(_xml);
                                    break;
                                case "smtp_login":
                                    fldSMTPLoginData = new CAlphaPopupFieldData(_xml);
                                    break;
                                case "smtp_password":
                                    fldSMTPPasswordData = new CAlphaPopupFieldData(_xml);
                                    break;
                                case "click_ok":
                                    clickOkData = new CPopupClickAreaData(_xml);
                                    break;
                                case "click_esc":
                                    clickEscData = new CPopupClickAreaData(_xml);
                                    break;
                                case "click_up":
                                    // The Up key maps to the "previous page" area and the Down key
                                    // to "next page", matching onPrev and onNext in onKeyUp.
                                    clickPrevData = new CPopupClickAreaData(_xml);
                                    break;
                                case "click_down":
                                    clickNextData = new CPopupClickAreaData(_xml);
                                    break;
                            } // end switch
                        }
                    } // end while
                }
            }
            catch (Exception ex)
            {
                // An exception stops the read, but the layout entries already built are kept, so
                // the dialog can still show a partial layout.
                CLog.logError(ex.ToString());
            }
        }
        //-------------------------------------
        private void run_main()
        {
            // Builds the general page from the working fields. The caller must first clear any
            // other page's widgets, since they share the popup.
            myLastMask = 0;
            // header
            if (popupMainHeaderData != null)
            {
                popupMainHeader = new CAlphaPopupHeader(popupMainHeaderData);
                popupMainHeader.run(this);
            }

            // account name
            if (fldNameData != null)
            { // 'Account'
                fldName = myInputList.createInputField(fldNameData);
                fldName._value = myAccountName;
                // Only an admin may rename the account.
                fldName._isDisabled = !myAdminFlag;
            }

            // account pin
            if (fldAccountPinData != null)
            { // 'PIN'
                fldAccountPin = myInputList.createInputField(fldAccountPinData);
                fldAccountPin._value = myAccountPIN;
            }
            // active
            if (clickActiveData != null)
            { // 'Activated'
                clickActive = new CPopupClickArea(this, clickActiveData);
                clickActive.run(this);
                // The toggle state is assigned after run, and the toggles write the working field
                // directly, so clear_main has nothing to save for them.
                clickActive._secState = myAccountActive;
            }
            // delete
            if (clickDeleteData != null && myAdminFlag)
            {	// 'Delete'
                // The delete area is created only for admins; clear_main and clear handle it being
                // null.
                clickDelete = new CPopupClickArea(this, clickDeleteData);
                clickDelete.run(this);
            }
            // use mail status
            if (clickUseMailStatusData != null)
            {	// 'Use for Status'
                clickUseMailStatus = new CPopupClickArea(this, clickUseMailStatusData);
                clickUseMailStatus.run(this);
                clickUseMailStatus._secState = myUseMailStatus;
            }
        }
        private void run_server()
        {
            // Builds the server page. Server, port and login are read-only for non-admins, but the
            // password stays editable.
            myLastMask = 1;
            // header
            if (popupServerHeaderData != null)
            {
                popupServerHeader = new CAlphaPopupHeader(popupServerHeaderData);
                popupServerHeader.run(this);
            }

            if (fldServerData != null)
            { // Server
                fldServer = myInputList.createInputField(fldServerData);
                fldServer._value = myServerName;
                fldServer._isDisabled = !myAdminFlag;
            }
            //-remove from server--------------
            if (clickRemoveFromServerData != null)
            {	// remove from server
                CLog.logInfo("run_server: click_use_mailstatus");
                clickRemoveFromServer = new CPopupClickArea(this, clickRemoveFromServerData);
                clickRemoveFromServer.run(this);
                clickRemoveFromServer._secState = myRemoveFromServer;
            }
            // protocol
            if (clickProtocolData != null)
            {
                clickProtocol = new CPopupClickArea(this, clickProtocolData);
                clickProtocol.run(this);
                // Shows the protocol name as the area's text; onServerProtocolClick updates it on
                // each toggle.
                clickProtocol._text = myServerProtocol.ToString();
                clickProtocol._secState = !myAdminFlag;
            }
            // ssl
            if (clickServerSSLData != null)
            {
                clickServerSSL = new CPopupClickArea(this, clickServerSSLData);
                clickServerSSL.run(this);
                clickServerSSL._secState = myServerSSL;
            }

            if (fldPortData != null)
            { // Server-Port
                fldPort = myInputList.createInputField(fldPortData);
                // The port is edited as text and turned back into an int only by
                // clear_server(true).
                fldPort._value = myServerPort.ToString();
                fldPort._isDisabled = !myAdminFlag;
            }
            if (fldLoginData != null)
            { // Server-login
                fldLogin = myInputList.createInputField(fldLoginData);
                fldLogin._value = myServerLogin;
                fldLogin._isDisabled = !myAdminFlag;
            }
            if (fldPasswordData != null)
            { // Server-password
                fldPassword = myInputList.createInputField(fldPasswordData);
                fldPassword._value = myServerPassword;
            }
        }
        private void run_smtp()
        {
            // Builds the SMTP page, the last of the three. All SMTP fields are editable regardless
            // of the admin flag.
            myLastMask = 2;
            // header
            if (popupSMTPHeaderData != null)
            {
                popupSMTPHeader = new CAlphaPopupHeader(popupSMTPHeaderData);
                popupSMTPHeader.run(this);
            }

            if (fldSMTPServerData != null)
            { // SMTP-Server
                fldSMTPServer = myInputList.createInputField(fldSMTPServerData);
                fldSMTPServer._value = mySMTPServer;
            }
            if (fldSMTPSSLData != null)
            {
                fldSMTPSSL = myInputList.createInputField(fldSMTPSSLData);
                // SMTP SSL is shown as bool text ("True" or "False"), which clear_smtp parses back
                // with bool.TryParse.
                fldSMTPSSL._value = mySMTPSSL.ToString();
            }
            if (fldSMTPPortData != null)
            {
                fldSMTPPort = myInputList.createInputField(fldSMTPPortData);
                fldSMTPPort._value = mySMTPPort.ToString();
            }
            if (fldSMTPLoginData != null)
            {
                fldSMTPLogin = myInputList.createInputField(fldSMTPLoginData);
                fldSMTPLogin._value = mySMTPLogin;
            }
            if (fldSMTPPasswordData != null)
            {
                fldSMTPPassword = myInputList.createInputField(fldSMTPPasswordData);
                fldSMTPPassword._value = mySMTPPassword;
            }
        }

        /// <summary>
        /// Stores the admin flag and hooks onChangeField into the input list. It creates the popup
        /// on the main canvas together with the four navigation and action areas. Call it before
        /// show, which uses clickNext and clickPrev.
        /// </summary>
        public void run(bool _adminFlag)
        {
            myAdminFlag = _adminFlag;
            if (myInputList != null)
                myInputList._onChange = new CAlphaInputList.dlgOnChange(onChangeField);

            try
            {
                // Any exception from here on is logged, and the areas after the failing one are
                // not created.
                base.run(CQuadEnvironment._item.mainCanvas);
                // buttons
                myLastMask = 0;
                if (clickOkData != null)
                { // 'OK'
                    clickOk = new CPopupClickArea(this, clickOkData);
                    clickOk.run(this);
                }
                if (clickEscData != null)
                { // 'Abort'
                    clickEsc = new CPopupClickArea(this, clickEscData);
                    clickEsc.run(this);
                }
                if (clickPrevData != null)
                { // 'UP'
                    clickPrev = new CPopupClickArea(this, clickPrevData);
                    clickPrev.run(this);
                }
                if (clickNextData != null)
                { // 'Down'
                    clickNext = new CPopupClickArea(this, clickNextData);
                    clickNext.run(this);
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }
        new public void show()
        {
            try
            {
                base.show();
                // restore fields
                clear_main(false);
                clear_server(false);
                clear_smtp(false);
                run_main();
                // On the first page Prev gets _secState true and Next false. Across onPrev and
                // onNext, _secState is true on a direction that has no further page.
                clickNext._secState = false;
                clickPrev._secState = true;
                // Admins start on the account name; others, who cannot edit the name, start on the
                // PIN.
                if (myAdminFlag)
                    CTastatur._item._focus = fldName;
                else
                    CTastatur._item._focus = fldAccountPin;
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }
        /// <summary>
        /// Removes the general page's widgets. With store=true it first copies the name and PIN
        /// text into the working fields. Each block checks for null, so it is harmless when the
        /// page is not shown.
        /// </summary>
        private void clear_main(bool store)
        {
            try
            {
                // header
                if (popupMainHeader != null)
                {
                    popupMainHeader.clear();
                    popupMainHeader = null;
                }

                // name
                if (fldName != null)
                {
                    // The name is copied even when the field is disabled; it then holds the value
                    // run_main put there, or the text written by onDeleteClick.
                    if (store)
                        myAccountName = fldName._value;
                    fldName.clear();
                    fldName = null;
                }

                // pin
                if (fldAccountPin != null)
                {
                    if (store)
                        myAccountPIN = fldAccountPin._value;
                    fldAccountPin.clear();
                    fldAccountPin = null;
                }

                // active
                if (clickActive != null)
                {
                    clickActive.clear();
                    clickActive = null;
                }
                // delete
                if (clickDelete != null)
                {
                    clickDelete.clear();
                    clickDelete = null;
                }
                // use mail status
                if (clickUseMailStatus != null)
                {
                    clickUseMailStatus.clear();
                    clickUseMailStatus = null;
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }
        /// <summary>
        /// Same pattern as clear_main for the server page. Only text fields need saving; the
        /// protocol, SSL and remove-from-server toggles already wrote their working fields.
        /// </summary>
        private void clear_server(bool store)
        {
            try
            {
                // header
                if (popupServerHeader != null)
                {
                    popupServerHeader.clear();
                    popupServerHeader = null;
                }

                // server
                if (fldServer != null)
                {
                    if (store)
                        myServerName = fldServer._value;
                    fldServer.clear();
                    fldServer = null;
                }
                if (clickRemoveFromServer != null)
                {
                    clickRemoveFromServer.clear();
                    clickRemoveFromServer = null;
                }

                // protocol
                if (clickProtocol != null)
                {
                    clickProtocol.clear();
                    clickProtocol = null;
                }
                // ssl
                if (clickServerSSL != null)
                {
                    clickServerSSL.clear();
                    clickServerSSL = null;
                }

                // port
                if (fldPort != null)
                {
                    int port;
                    // Text that is not a valid int keeps the previous port. For example, "abc"
                    // leaves 110 in place, while "995" stores 995.
                    if (store && int.TryParse(fldPort._value, out port))
                        myServerPort = port;
                    fldPort.clear();
                    fldPort = null;
                }

                // login
                if (fldLogin != null)
                {
                    if (store)
                        myServerLogin = fldLogin._value;
                    fldLogin.clear();
                    fldLogin = null;
                }

                // password
                if (fldPassword != null)
                {
                    if (store)
                        myServerPassword = fldPassword._value;
                    fldPassword.clear();
                    fldPassword = null;
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }
        /// <summary>
        /// Same pattern for the SMTP page. SSL and port are parsed, and text that does not parse
        /// leaves the earlier value in place.
        /// </summary>
        private void clear_smtp(bool store)
        {
            try
            {
                // header
                if (popupSMTPHeader != null)
                {
                    popupSMTPHeader.clear();
                    popupSMTPHeader = null;
                }

                // server
                if (fldSMTPServer != null)
                {
                    if (store)
                        mySMTPServer = fldSMTPServer._value;
                    fldSMTPServer.clear();
                    fldSMTPServer = null;
                }
                if (fldSMTPSSL != null)
                {
                    bool ssl;
                    // bool.TryParse accepts "True" or "False" in any letter case, with surrounding
                    // whitespace; anything else keeps the old setting.
                    if (store && bool.TryParse(fldSMTPSSL._value, out ssl))
                        mySMTPSSL = ssl;
                    fldSMTPSSL.clear();
                    fldSMTPSSL = null;
                }
                // port
                if (fldSMTPPort != null)
                {
                    int smtpPort;
                    if (store && int.TryParse(fldSMTPPort._value, out smtpPort))
                        mySMTPPort = smtpPort;
                    fldSMTPPort.clear();
                    fldSMTPPort = null;
                }
                // login
                if (fldSMTPLogin != null)
                {
                    if (store)
                        mySMTPLogin = fldSMTPLogin._value;
                    fldSMTPLogin.clear();
                    fldSMTPLogin = null;
                }
                // password
                if (fldSMTPPassword != null)
                {
                    if (store)
                        mySMTPPassword = fldSMTPPassword._value;
                    fldSMTPPassword.clear();
                    fldSMTPPassword = null;
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }
        /// <summary>
        /// Tears down all three pages without saving, then the four action areas. base.clear runs
        /// last, after every widget created on the popup is gone.
        /// </summary>
        new public void clear()
        {
            try
            {
                clear_main(false);
                clear_server(false);
                clear_smtp(false);
                // buttons
                if (clickOk != null)
                {
                    clickOk.clear();
                    clickOk = null;
                }
                if (clickEsc != null)
                {
                    clickEsc.clear();
                    clickEsc = null;
                }
                if (clickPrev != null)
                {
                    clickPrev.clear();
                    clickPrev = null;
                }
                if (clickNext != null)
                {
                    clickNext.clear();
                    clickNext = null;
                }

                base.clear();
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// Accepts an empty PIN or numeric text of exactly four characters. Otherwise it clears the
        /// field and returns false; for example, "123" or "12x4" yields false and an empty field.
        /// </summary>
        private bool ValidatePIN()
        {
            // The PIN field exists only on the general page, so on the server or SMTP page this
            // always returns true.
            if (fldAccountPin != null)
            {	// empty pin is allowed
                if (fldAccountPin._value == "")
                    return true;
                try
                {
                    int i = int.Parse(fldAccountPin._value);
                }
                catch
                {
                    fldAccountPin._value = "";
                    return false;
                }
                bool fl = (fldAccountPin._value.Length == 4);
                if (!fl)
                    fldAccountPin._value = "";
                return fl;
            }
            return true;
        }

        /// <summary>
        /// Saves the page that is currently shown; the other two clear calls find null widgets and
        /// do nothing. Values from pages left earlier were already saved by onNext or onPrev. The
        /// account is then updated and the OK callback runs. The widgets are gone at this point, so
        /// the dialog needs show again to be usable.
        /// </summary>
        private void onOk()
        {
            clear_main(true);
            clear_server(true);
            clear_smtp(true);
            if (myAccount != null)
            {	// commit data to account
                commitData();
            }
            if (myOnOk != null)
                myOnOk();
        }
        /// <summary>
        /// The working fields are not reset here, so toggles or saved page edits stay in them until
        /// storeData is called again.
        /// </summary>
        private void onAbort()
        {
            if (myOnAbort != null)
                myOnAbort();
        }
        /// <summary>
        /// Goes back one page, saving the page being left. On the general page (mask 0) there is no
        /// previous page, so nothing happens.
        /// </summary>
        private void onPrev()
        {
            switch (myLastMask)
            {
                case 1:
                    clear_server(true);
                    run_main();
                    // Back on the first page, so Prev is marked as the end.
                    clickNext._secState = false;
                    clickPrev._secState = true;
                    if (myAdminFlag)
                        CTastatur._item._focus = fldName;
                    break;
                case 2:
                    clear_smtp(true);
                    run_server();
                    clickNext._secState = false;
                    clickPrev._secState = false;
                    if (myAdminFlag)
                        CTastatur._item._focus = fldServer;
                    else
                        CTastatur._item._focus = fldPassword;
                    break;
            }
        }
        /// <summary>
        /// Goes forward one page, saving the page being left. On the SMTP page (mask 2) there is no
        /// next page, so nothing happens.
        /// </summary>
        private void onNext()
        {
            switch (myLastMask)
            {
                case 0:
                    clear_main(true);
                    run_server();
                    clickNext._secState = true;
                    clickPrev._secState = false;
                    if (myAdminFlag)
                        CTastatur._item._focus = fldServer;
                    else
                        CTastatur._item._focus = fldPassword;
                    break;
                case 1:
                    clear_server(true);
                    run_smtp();
                    // Only Next is set here. Prev keeps the false value it got when the server
                    // page was built.
                    clickNext._secState = true;
                    if (myAdminFlag)
                        CTastatur._item._focus = fldSMTPServer;
                    break;
            }
        }
        /// <summary>
        /// Toggles whether the account is active, unless it has been marked for deletion.
        /// clickActive must exist, which holds only while the general page is shown.
        /// </summary>
        private void onActiveClick()
        {
            if (!myDeleteFlag)
            {
                myAccountActive = !myAccountActive;
                clickActive._secState = myAccountActive;
            }
        }
        /// <summary>
        /// Admin only. It marks the account for deletion and blocks later activation toggles. The
        /// name field is overwritten with translated text that clear_main(true) will store as the
        /// name. Both navigation areas are marked as ended.
        /// </summary>
        private void onDeleteClick()
        {
            if (myAdminFlag)
            {
                if (fldName != null)
                {
                    fldName._value = CTranslate.translate("#deleteAccount");
                }
                clickNext._secState = true;
                clickPrev._secState = true;
                myDeleteFlag = true;
            }
        }
        /// <summary>
        /// Returns the standard port for the current protocol and SSL setting: POP3 gives 110, or
        /// 995 with SSL; IMAP gives 143, or 993 with SSL.
        /// </summary>
        private string GetServerPortNum()
        {
            if (myServerProtocol == ServerProtocolType.POP3)
            {
                if (myServerSSL)
                    return "995";
                return "110";
            }
            if (myServerSSL)
                return "993";
            return "143";
        }
        /// <summary>
        /// Admin only. It flips SSL and, if the server page is shown, refills the port text. For
        /// example, POP3 with SSL turned on shows "995", and myServerPort takes it on the next
        /// clear_server(true).
        /// </summary>
        private void onServerSSLClick()
        {
            if (myAdminFlag)
            {
                myServerSSL = !myServerSSL;
                clickServerSSL._secState = myServerSSL;
                if (fldPort != null)
                    fldPort._value = GetServerPortNum();
            }
        }
        /// <summary>
        /// Switches between POP3 and IMAP and refreshes the protocol text. The port text follows
        /// the new protocol; for example, IMAP without SSL gives "143". This uses clickProtocol,
        /// which exists only while the server page is built.
        /// </summary>
        private void onServerProtocolClick()
        {
            if (myServerProtocol == ServerProtocolType.POP3)
            {
                myServerProtocol = ServerProtocolType.IMAP; ;
            }
            else
            {
                myServerProtocol = ServerProtocolType.POP3;
            }
            clickProtocol._text = myServerProtocol.ToString();
            if (fldPort != null)
                fldPort._value = GetServerPortNum();
        }
        /// <summary>
        /// Flips the use-for-status setting and shows it on its area, which exists only on the
        /// general page.
        /// </summary>
        private void onUseMailStatusClick()
        {
            myUseMailStatus = !myUseMailStatus;
            clickUseMailStatus._secState = myUseMailStatus;
        }
        /// <summary>
        /// Flips the remove-from-server setting and shows it on its area, which exists only on the
        /// server page.
        /// </summary>
        private void onRemoveFromServerClick()
        {
            myRemoveFromServer = !myRemoveFromServer;
            clickRemoveFromServer._secState = myRemoveFromServer;
        }
        /// <summary>
        /// Confirm handler for the PIN error message; it only closes that message.
        /// </summary>
        private void onConfirm()
        {
            CAlphaPopupError._item.hide();
        }
        /// <summary>
        /// Keys in the first block act only when _isPrimary is true; the toggle keys at the end act
        /// in both cases.
        /// </summary>
        public override void onKeyUp(int _key, bool _isPrimary)
        {
            if (_isPrimary)
            {
                if (_key == CKeyData.OK)
                {
                    // OK is refused while the PIN is invalid, so an invalid PIN is never saved.
                    // ValidatePIN has already cleared the field when the message appears.
                    if (ValidatePIN())
                        onOk();
                    else
                        CAlphaPopupError._item.show(CTranslate.translate("#validate_config"),
                        CTranslate.translate("#pin_not_valid"),
                        new CAlphaPopupError.dlgOnConfirm(onConfirm));
                }
                else if (_key == CKeyData.ESC)
                {
                    onAbort();
                }

                // This chain is separate from the OK/ESC check above. Up needs no PIN check, since
                // it can only leave the server or SMTP page.
                if (_key == CKeyData.UP)
                    onPrev();
                else if (_key == CKeyData.DOWN)
                {
                    // Down is checked like OK, so the general page cannot be left with an invalid
                    // PIN.
                    if (ValidatePIN())
                        onNext();
                    else
                        CAlphaPopupError._item.show(CTranslate.translate("#validate_config"),
                        CTranslate.translate("#pin_not_valid"),
                        new CAlphaPopupError.dlgOnConfirm(onConfirm));
                }
                else if (_key == CKeyData.LOCK)
                {	// delete account
                    onDeleteClick();
                }
                else if (_key == CKeyData.UNLOCK)
                { // server protocol
                    onServerProtocolClick();
                }
            } // end primary
            // Both STAR and HASH call onServerSSLClick.
            if (_key == CKeyData.MENU)
            {	// toggle account active
                onActiveClick();
            }
            else if (_key == CKeyData.STAR)
            {
                onServerSSLClick();
            }
            else if (_key == CKeyData.HASH)
            {
                onServerSSLClick();
            }
            else if (_key == CKeyData.VOL_UP)
            {	// use this account for status
                onUseMailStatusClick();
            }
            else if (_key == CKeyData.VOL_DN)
            {	// remove email from server after reading
                onRemoveFromServerClick();
            }

        }

    } // end class
}
