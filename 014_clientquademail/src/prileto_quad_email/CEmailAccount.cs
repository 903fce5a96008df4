/*
 * Holds one mail account: its incoming and outgoing server settings, its on/off and scan state,
 * and the mail items received for it. Settings arrive in two passes. onProjectData reads fixed
 * server settings, and onUserDefData reads per-user values such as PIN, state and passwords, plus
 * the server settings when the user may define accounts. WriteUserDefData writes the same
 * attribute names back, and UpdateSettings copies edited values from another instance. The
 * counting and display methods skip items whose DeleteFlag is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml;
using System.Windows;
using System.Threading;
using MailBee.Mime;

using dalnetix;

namespace prileto_quad_email
{
    class CEmailAccount
    {
        /// <summary>
        /// Icon keys shared by all accounts; getDisplayList reads them to mark new, deleted and
        /// attachment mails.
        /// </summary>
        public static string iconNewMail;
        public static string iconDeletedMail;
        public static string iconNewMailAttachment;
        public static string iconAttachment;
        private bool bActive = false;
        /// <summary>
        /// Plain wrapper over bActive; several parse paths set it to false when a required
        /// attribute is missing.
        /// </summary>
        public bool Active
        {
            get
            {
                return this.bActive;

            }
            set
            {
                this.bActive = value;
            }
        }
        /// <summary>
        /// The account list reads this to show a "no connect" message instead of mail counts.
        /// </summary>
        public bool lastConnectionFailed;
        public DateTime lastConnection = DateTime.MinValue;
        /// <summary>
        /// Busy flag: the account list sets it before starting a receive and skips any account that
        /// has it set. ScanAll clears it on every account when it restarts the scan thread.
        /// </summary>
        public bool Lock;
        public bool KillFlag;
        public CAccountFrame Frame;
        /// <summary>
        /// Marks an account as removed: it is left out of counting, display and saving, and
        /// ScanAllAccount drops flagged accounts from the list.
        /// </summary>
        public bool DeleteFlag;
        /// <summary>
        /// Row position set by the account list's Show; stays -1 until the account is shown.
        /// </summary>
        public int Index = -1;
        public string AccountName = "";
        public string PIN = "";
        /// <summary>
        /// When false, this account is left out of the combined mail status that the account list
        /// broadcasts.
        /// </summary>
        public bool UseMailStatus = true;
        public bool RemoveFromServer = false;
        public ServerProtocolType Protocol;
        public int LastDPTState = -1;
        public int DPT;
        public string Server = "";
        public int Port = 110;
        public string Login = "";
        public string Password = "";
        public bool SSL = false;
        public string SMTPServer = "";
        public bool SMTPSSL = false;
        public int SMTPPort = 143;
        public string SMTPLogin = "";
        public string SMTPPassword = "";
        public int CountLastReceive = 0;
        /// <summary>
        /// LastVisit and LastIncoming both start at DateTime.MinValue; HasNewMail compares them.
        /// </summary>
        public DateTime LastVisit = System.DateTime.MinValue;
        public DateTime LastIncoming = System.DateTime.MinValue;
        public string LastUID = "";
        public MailMessageCollection MailMessages;
        public List<CEmailItem> myItemList;

        /// <summary>
        /// The collections are created before Init, so they are never null on a new account; Init
        /// then gives the account the translated "#NEW" name and an active POP3 setup.
        /// </summary>
        public CEmailAccount()
        {
            this.myItemList = new List<CEmailItem>();
            this.MailMessages = new MailMessageCollection();
            this.Init();
        }

        private void Init()
        {
            this.AccountName = CTranslate.translate("#NEW");
            this.Active = true;
            this.Protocol = ServerProtocolType.POP3;
            this.SSL = false;
            this.Port = 110;
            this.SMTPSSL = false;
            this.SMTPPort = 143;
        }

        /// <summary>
        /// Reads the fixed server settings from the project XML, and a missing server or login
        /// marks the account passive. Attribute order matters: the port default depends on protocol
        /// and ssl, which are read just before it. For example, protocol IMAP with ssl true and no
        /// port gives 993, and a missing protocol attribute always means POP3. A bad number or
        /// boolean throws, is logged, and leaves the remaining attributes unread.
        /// </summary>
        public void onProjectData(System.Xml.XmlReader _xml)
        {
            try
            {
                string str = "";
                str = _xml.GetAttribute("accountname");
                if (str != null)
                {
                    this.AccountName = str;
                }
                str = _xml.GetAttribute("protocol");
                if (str == "IMAP")
                {
                    this.Protocol = ServerProtocolType.IMAP;
                }
                else
                {
                    this.Protocol = ServerProtocolType.POP3;
                }
                str = _xml.GetAttribute("dpt");
                if (str != null)
                {
                    this.DPT = Int32.Parse(str);
                    // The DPT value goes to the environment's registerTag with a null second
                    // argument as soon as it is parsed.
                    CQuadEnvironment._item.registerTag(this.DPT, null);
                }
                str = _xml.GetAttribute("server");
                if (str != null)
                {
                    this.Server = str;
                }
                else
                {
                    Active = false;
                }
                str = _xml.GetAttribute("ssl");
                if (str != null)
                {
                    this.SSL = Boolean.Parse(str);
                }
                str = _xml.GetAttribute("port");
                if (str != null)
                {
                    this.Port = Int32.Parse(str);
                }
                else if (this.Protocol == ServerProtocolType.POP3)
                {
                    this.Port = this.SSL ? 995 : 110;
                }
                else
                {
                    this.Port = this.SSL ? 993 : 143;
                }
                str = _xml.GetAttribute("login");
                if (str != null)
                {
                    this.Login = str;
                }
                else
                {
                    Active = false;
                }
                str = _xml.GetAttribute("smtp_server");
                if (str != null)
                {
                    this.SMTPServer = str;
                }
                str = _xml.GetAttribute("smtp_ssl");
                if (str != null)
                {
                    this.SMTPSSL = Boolean.Parse(str);
                }
                str = _xml.GetAttribute("smtp_port");
                if (str != null)
                {
                    this.SMTPPort = Int32.Parse(str);
                }
                else
                {
                    // Outgoing defaults follow the same pattern, 465 with SSL and 25 without; a
                    // missing smtp_login reuses the incoming Login.
                    this.SMTPPort = this.SMTPSSL ? 465 : 25;
                }
                str = _xml.GetAttribute("smtp_login");
                if (str != null)
                {
                    this.SMTPLogin = str;
                }
                else
                {
                    this.SMTPLogin = Login;
                }
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        /// <summary>
        /// Reads per-user values; with _userdefine true it also reads the full server settings and
        /// overrides anything onProjectData set. The state counts as active only for the exact text
        /// "active". A missing password makes the account passive, and a missing smtp_password
        /// reuses Password. PIN is taken as is, so it becomes null when the attribute is absent. A
        /// parse failure is logged and stops reading at that attribute.
        /// </summary>
        public void onUserDefData(XmlReader _xml, bool _userdefine)
        {

            try
            {
                string str = "";

                this.PIN = _xml.GetAttribute("pin");

                str = _xml.GetAttribute("state");
                if (str != null)
                {
                    this.Active = str == "active";
                }
                str = _xml.GetAttribute("display_newmail");
                if (str != null)
                {
                    this.UseMailStatus = Boolean.Parse(str);

                }

                str = _xml.GetAttribute("remove_from_server");
                if (str != null)
                {
                    this.RemoveFromServer = Boolean.Parse(str);

                }

                str = _xml.GetAttribute("password");
                if (str != null)
                {
                    this.Password = str;
                }
                else
                {
                    Active = false;
                }
                str = _xml.GetAttribute("smtp_password");
                if (str != null)
                {
                    this.SMTPPassword = str;
                }
                else
                {
                    this.SMTPPassword = Password;
                }


                // In user-defined mode the server block mirrors onProjectData, including its port
                // defaults; for example, POP3 without SSL and no port gives 110.
                if (_userdefine)
                {
                    str = _xml.GetAttribute("accountname");
                    if (str != null)
                    {
                        this.AccountName = str;
                    }


                    str = _xml.GetAttribute("server");
                    if (str != null)
                    {
                        this.Server = str;
                    }
                    else
                    {
                        Active = false;
                    }

                    str = _xml.GetAttribute("protocol");
                    if (str == "IMAP")
                    {
                        this.Protocol = ServerProtocolType.IMAP;
                    }
                    else
                    {
                        this.Protocol = ServerProtocolType.POP3;
                    }
                    str = _xml.GetAttribute("ssl");
                    if (str != null)
                    {
                        this.SSL = Boolean.Parse(str);
                    }

                    str = _xml.GetAttribute("port");
                    if (str != null)
                    {
                        this.Port = Int32.Parse(str);
                    }
                    else if (SSL)
                    {
                        if (this.Protocol == ServerProtocolType.POP3)
                        {
                            this.Port = 995;
                        }
                        else
                        {
                            this.Port = 993;
                        }
                    }
                    else
                    {
                        if (this.Protocol == ServerProtocolType.POP3)
                        {
                            this.Port = 110;
                        }
                        else
                        {
                            this.Port = 143;
                        }
                    }

                    str = _xml.GetAttribute("login");
                    if (str != null)
                    {
                        this.Login = str;
                    }
                    else
                    {
                        Active = false;
                    }




                    str = _xml.GetAttribute("smtp_server");
                    if (str != null)
                    {
                        this.SMTPServer = str;
                    }

                    str = _xml.GetAttribute("smtp_ssl");
                    if (str != null)
                    {
                        this.SMTPSSL = Boolean.Parse(str);
                    }


                    str = _xml.GetAttribute("smtp_port");
                    if (str != null)
                    {
                        this.SMTPPort = Int32.Parse(str);
                    }
                    else
                    {
                        if (SMTPSSL)
                        {
                            SMTPPort = 465;
                        }
                        else
                        {
                            SMTPPort = 25;
                        }
                    }
                    str = _xml.GetAttribute("smtp_login");
                    if (str != null)
                    {
                        this.SMTPLogin = str;
                    }
                    else
                    {
                        this.SMTPLogin = Login;
                    }
                }

            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        /// <summary>
        /// Writes one account element unless DeleteFlag is set, so deleted accounts disappear from
        /// the saved file. Booleans are written with ToString, which Boolean.Parse reads back. The
        /// protocol is written as the enum name, and onUserDefData maps it to IMAP only when it is
        /// exactly "IMAP". Server settings are written only with _userdefine, matching the reader.
        /// </summary>
        public void WriteUserDefData(System.Xml.XmlWriter _xml, bool _userdefine)
        {
            if (!this.DeleteFlag)
            {
                string str = "";
                _xml.WriteStartElement("account");
                try
                {
                    _xml.WriteAttributeString("accountname", this.AccountName);
                    _xml.WriteAttributeString("pin", this.PIN);
                    if (this.Active)
                    {
                        str = "active";
                    }
                    else
                    {
                        str = "passive";
                    }
                    _xml.WriteAttributeString("state", str);
                    _xml.WriteAttributeString("display_newmail", this.UseMailStatus.ToString());
                    _xml.WriteAttributeString("remove_from_server", this.RemoveFromServer.ToString());
                    _xml.WriteAttributeString("password", this.Password);
                    _xml.WriteAttributeString("smtp_password", this.SMTPPassword);

                    if (_userdefine)
                    {
                        _xml.WriteAttributeString("server", this.Server);
                        _xml.WriteAttributeString("protocol", this.Protocol.ToString());
                        _xml.WriteAttributeString("ssl", this.SSL.ToString());
                        _xml.WriteAttributeString("port", this.Port.ToString());
                        _xml.WriteAttributeString("login", this.Login);

                        _xml.WriteAttributeString("smtp_server", this.SMTPServer);
                        _xml.WriteAttributeString("smtp_ssl", this.SMTPSSL.ToString());
                        _xml.WriteAttributeString("smtp_port", this.SMTPPort.ToString());
                        _xml.WriteAttributeString("smtp_login", this.SMTPLogin);

                    }
                }
                catch (Exception e)
                {
                    CLog.logError(e.ToString());
                }
                // This sits outside the try, so the element is closed even when writing an
                // attribute fails.
                _xml.WriteEndElement();
            }
        }

        /// <summary>
        /// Copies edited settings from acc onto this instance. It leaves this account's mail items,
        /// name, counters and RemoveFromServer untouched, and a null acc changes nothing.
        /// </summary>
        public void UpdateSettings(CEmailAccount acc)
        {
            if (acc != null)
            {
                PIN = acc.PIN;
                Active = acc.Active;
                DeleteFlag = acc.DeleteFlag;
                UseMailStatus = acc.UseMailStatus;

                Server = acc.Server;
                Protocol = acc.Protocol;
                SSL = acc.SSL;
                Port = acc.Port;
                Login = acc.Login;
                Password = acc.Password;

                SMTPServer = acc.SMTPServer;
                SMTPSSL = acc.SMTPSSL;
                SMTPPort = acc.SMTPPort;
                SMTPLogin = acc.SMTPLogin;
                SMTPPassword = acc.SMTPPassword;
            }
        }

        /// <summary>
        /// Counts items that are new and not deleted.
        /// </summary>
        public int CountNewMail()
        {
            int i = 0;
            foreach (CEmailItem item in myItemList)
            {
                if (item.IsNewEmail && !item.DeleteFlag)
                {
                    i++;
                }
            }
            return i;

        }

        public int CountTotalMail()
        {
            int i = 0;
            foreach (CEmailItem item in myItemList)
            {
                if (!item.DeleteFlag)
                {
                    i++;
                }
            }
            return i;

        }

        /// <summary>
        /// Maps a visible position to an item; i counts only non-deleted items, so deleted ones are
        /// stepped over. For flags [deleted, kept, deleted, kept] and pos 1, i runs -1, 0, 0, 1 and
        /// the fourth item is returned. A pos past the last kept item gives null.
        /// </summary>
        public CEmailItem GetEmailAt(int pos)
        {
            int i = -1;
            foreach (CEmailItem item in myItemList)
            {
                if (!item.DeleteFlag)
                {
                    i++;
                }
                if (pos == i)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// True only when mail arrived after the last visit and at least one non-deleted item
        /// exists; with both times at DateTime.MinValue, as on a new account, it is false.
        /// </summary>
        public bool HasNewMail()
        {
            return (LastVisit < LastIncoming) && (CountTotalMail() > 0);
        }

        /// <summary>
        /// Builds list rows for non-deleted items under a lock on this account. The first line
        /// holds the subject, and the second holds the date in the translated format, three spaces,
        /// then the sender.
        /// </summary>
        public List<CListeDataItem> getDisplayList()
        {
            List<CListeDataItem> list = new List<CListeDataItem>();
            lock (this)
            {
                if (myItemList != null)
                {
                    foreach (CEmailItem item in myItemList)
                    {
                        if (!item.DeleteFlag)
                        {
                            CListeDataItem item1 = new CListeDataItem();

                            item1.myText1 = item.Subject;
                            item1.myText2 = item.ReceiveDate.ToString(CTranslate.translate("#receivedateformat")) + "   " + item.Sender;
                            // The icon is chosen in this order: new with attachment, new without,
                            // old with attachment, or no icon for an old mail without attachment.
                            if (item.IsNewEmail)
                            {
                                if (item.HasAttachment)
                                {
                                    item1.myIcon = CEmailAccount.iconNewMailAttachment;
                                }
                                else
                                {
                                    item1.myIcon = CEmailAccount.iconNewMail;
                                }
                            }
                            else
                            {
                                if (item.HasAttachment)
                                {
                                    item1.myIcon = CEmailAccount.iconAttachment;
                                }
                                else
                                {
                                    item1.myIcon = null;
                                }
                            }
                            if (item.DeleteFlag)
                            {
                                item1.myIcon = CEmailAccount.iconDeletedMail;
                            }

                            list.Add(item1);
                        }
                    }
                }
            }

            return list;

        }
    }
}
