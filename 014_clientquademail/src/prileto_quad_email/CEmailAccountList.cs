/*
 * Keeps the list of mail accounts and drives their background scans and on-screen rows. Scans run
 * on a separate thread held in ScanThread: ScanAll checks every active unlocked account, and Scan
 * checks one. Both hand each account to the mail client with callbacks that forward to the public
 * delegates, then broadcast whether any account shows new mail. Show builds one CAccountFrame per
 * non-deleted account on a canvas, Clear removes them, and the list methods return row data for
 * other views. Positions used by GetAccount(int) count only non-deleted accounts, while Show
 * places rows by raw list index.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Threading;

using dalnetix;

namespace prileto_quad_email
{
    delegate void DelegateOnAccountEvent(CEmailAccount account);

    class CEmailAccountList
    {
        public static string iconHasNewMail;
        public static string iconDefault;
        public static string iconPassive;
        public static string iconSetup;
        public static string iconSetupNew;
        private CMailClient mailClient;
        private CEmailAccount mySelectedAccount;
        /// <summary>
        /// Frames added by Show, kept so that Clear can release them.
        /// </summary>
        public List<CAccountFrame> myFrameList;
        public List<CEmailAccount> myItemList;
        public int[] myUserDPT = { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };
        /// <summary>
        /// Optional listeners, called from the scan thread through the matching private forwarder,
        /// which skips a null one.
        /// </summary>
        public DelegateOnAccountEvent myOnMailChanged;
        public DelegateOnAccountEvent myOnBeforeReceive;
        public DelegateOnAccountEvent myOnAfterReceive;
        /// <summary>
        /// When true, setup views offer an extra row for adding an account.
        /// </summary>
        public Boolean UserDefine;
        internal Thread ScanThread;

        public CEmailAccountList()
        {
            this.myItemList = new List<CEmailAccount>();
            this.mailClient = new CMailClient();
            this.myFrameList = new List<CAccountFrame>();
        }

        /// <summary>
        /// Uses the same counting as CEmailAccount.GetEmailAt: the id is a position among
        /// non-deleted accounts. For example, with the second of three accounts deleted, id 1
        /// returns the third.
        /// </summary>
        public CEmailAccount GetAccount(int _id)
        {
            int i = -1;
            lock (this)
            foreach (CEmailAccount item in myItemList)
            {
                if (!item.DeleteFlag)
                {
                    i++;
                }
                if (_id == i)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first account whose name matches exactly, deleted or not, and null when none
        /// does.
        /// </summary>
        public CEmailAccount GetAccount(string _accountname)
        {
            lock (this)
            foreach (CEmailAccount item in myItemList)
            {
                if (item.AccountName == _accountname)
                {
                    return item;
                }

            }
            return null;
        }

        /// <summary>
        /// Stops a running scan thread first and clears Lock on every account, so the new scan does
        /// not skip accounts the stopped thread had locked.
        /// </summary>
        public void ScanAll(int _maxScan)
        {
            if (ScanThread != null)
            {
                ScanThread.Abort();
                foreach (CEmailAccount account in myItemList)
                {
                    account.Lock = false;
                }
            }
            this.ScanThread = new Thread(ScanAllAccount);
            ScanThread.Start();
        }

        /// <summary>
        /// Stores the account in mySelectedAccount, which the new thread reads in ScanAccount; only
        /// an active, unlocked account starts a thread. The new thread replaces ScanThread, so a
        /// later ScanAll aborts it.
        /// </summary>
        public void Scan(CEmailAccount acc, int _maxScan)
        {
            this.mySelectedAccount = acc;
            if ((this.mySelectedAccount != null) && (!this.mySelectedAccount.Lock))
            {
                if (this.mySelectedAccount.Active)
                {
                    if (!this.mySelectedAccount.Lock)
                    {

                        this.ScanThread = new Thread(ScanAccount);
                        ScanThread.Start();

                    }
                }
            }
        }

        /// <summary>
        /// Runs on ScanThread. It first drops every account with DeleteFlag set, iterating from the
        /// end so RemoveAt does not shift entries not yet visited. It then locks and receives each
        /// active unlocked account in turn and finally broadcasts the status. Errors are logged and
        /// end the pass.
        /// </summary>
        private void ScanAllAccount()
        {
            try
            {
                lock (this)
                for (int i = myItemList.Count - 1; i >= 0; i--)
                {
                    if (myItemList[i].DeleteFlag)
                    {
                        myItemList.RemoveAt(i);
                    }
                }
                foreach (CEmailAccount acc in myItemList)
                {
                    if ((!acc.Lock) && (acc.Active))
                    {
                        CLog.logInfo("+++ EMAIL: LOCK ACCOUNT: +++" + acc.AccountName);
                        // Lock is set before ReceiveMail, so Scan, Show and the setup list treat
                        // the account as busy while it is being received.
                        acc.Lock = true;
                        CLog.logInfo("EMAIL: ScanAccount: " + acc.AccountName);
                        this.mailClient.ReceiveMail(acc, this.onNewMail, onBeforeReceive, onAfterReceive);

                    }
                }

                UpdateStatusIcon();
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        private void onNewMail(CEmailAccount account)
        {
            if (myOnMailChanged != null)
            {
                myOnMailChanged(account);
            }
        }

        private void onBeforeReceive(CEmailAccount account)
        {
            if (myOnBeforeReceive != null)
            {
                myOnBeforeReceive(account);
            }
        }

        private void onAfterReceive(CEmailAccount account)
        {
            if (myOnAfterReceive != null)
            {
                myOnAfterReceive(account);
            }
        }

        /// <summary>
        /// Reads mySelectedAccount, the field Scan set before starting this thread; the status is
        /// broadcast even when the account was already locked.
        /// </summary>
        private void ScanAccount()
        {
            if (!this.mySelectedAccount.Lock)
            {
                this.mySelectedAccount.Lock = true;
                CLog.logInfo("EMAIL: ScanAccount: " + this.mySelectedAccount.AccountName);
                this.mailClient.ReceiveMail(this.mySelectedAccount, this.onNewMail, onBeforeReceive, onAfterReceive);

            }
            UpdateStatusIcon();
        }

        /// <summary>
        /// Counts active accounts that use the mail status and have new mail, then broadcasts
        /// "mail.status" as "on" if any does and "off" otherwise. For example, a passive account
        /// with new mail plus an active one with nothing new gives "off".
        /// </summary>
        public void UpdateStatusIcon()
        {
            int i = 0;
            foreach (CEmailAccount account in myItemList)
            {
                if (account.Active && account.UseMailStatus)
                {
                    if (account.HasNewMail() && (account.CountTotalMail() > 0))
                    {
                        i++;
                    }
                }
            }
            string str2;
            if (i > 0)
            {
                str2 = "on";
            }
            else
            {
                str2 = "off";
            }
            CLog.logInfo("Email", "Update Status-Icon: " + str2);
            CQuadEnvironment._item.sendBroadcast("mail.status", str2);

        }

        /// <summary>
        /// Creates one frame per non-deleted account. In setup mode it adds an add row at index
        /// Count when UserDefine is set and the list holds fewer accounts than myMaxAccount. Rows
        /// are placed by raw index j, so a deleted account leaves an empty slot: with height 65 and
        /// top 40, row 2 sits at 2*65+1+40 = 171. The frame data must define the name text, info
        /// text and state icon, because these are used without null checks. Outside setup it must
        /// also define the refresh button, and _onButtonClick must be non-null.
        /// </summary>
        public void Show(Canvas _myDisplay, CAccountFrameData _frameData, bool _isSetup, CButton.DelegateOnClickKey _onFrameClick, CButton.DelegateOnClickKey _onButtonClick)
        {
            int i = 0;
            if (_isSetup)
            {
                // The count here includes deleted accounts still held in the list.
                if ((UserDefine) && (this.myItemList.Count < _frameData.myMaxAccount))
                {
                    i = 1;
                }
            }

            lock (this)
            for (int j = 0; j < (myItemList.Count + i); j++)
            {

                if ((j == myItemList.Count) || (!myItemList[j].DeleteFlag))
                {


                    CAccountFrame frame = new CAccountFrame(_frameData);
                    frame.run(_onFrameClick, _onButtonClick);
                    // myPosition is set after run; the click handlers read it only when a click
                    // happens.
                    frame.myPosition = j;
                    frame.Width = _myDisplay.Width;
                    frame.Height = _frameData.myHeight;
                    frame.SetValue(Canvas.TopProperty, (double)((j * _frameData.myHeight + 1) + _frameData.myTop));
                    frame.SetValue(Canvas.LeftProperty, (double)0);

                    if (_isSetup)
                    {
                        if (j < myItemList.Count)
                        {
                            // Links account and frame both ways: the account keeps its frame and
                            // its row index.
                            myItemList[j].Frame = frame;
                            myItemList[j].Index = j;
                            if (myItemList[j].Lock)
                            {
                                frame.InfoText._text = CTranslate.translate("#locked");
                            }
                            else
                            {
                                frame.InfoText._text = CTranslate.translate("#edit_hint");
                            }

                            frame.StateIcon._icon = iconSetup;
                            frame.AccountName._text = myItemList[j].AccountName;
                        }
                        else
                        {
                            frame.AccountName._text = "<" + CTranslate.translate("#add_account") + ">";
                            frame.InfoText._text = CTranslate.translate("#add_account_hint");
                            frame.StateIcon._icon = iconSetupNew;
                        }
                    }
                    else
                    {
                        myItemList[j].Frame = frame;
                        myItemList[j].Index = j;
                        frame.AccountName._text = myItemList[j].AccountName;
                        if (myItemList[j].Active)
                        {
                            if (myItemList[j].lastConnectionFailed)
                            {
                                frame.InfoText._text = CTranslate.translate("#no_connect");
                            }
                            else
                            {
                                // Shows the non-deleted total and the count of new items, using
                                // translated labels.
                                frame.InfoText._text = CTranslate.translate("#total") + ": " + myItemList[j].CountTotalMail().ToString() + "   " + CTranslate.translate("#not_read") + ": " + myItemList[j].CountNewMail();

                            }

                            if (myItemList[j].HasNewMail())
                            {
                                frame.StateIcon._icon = iconHasNewMail;
                            }
                            else
                            {
                                frame.StateIcon._icon = iconDefault;
                            }
                            // The refresh button is disabled while a scan holds the account's
                            // Lock.
                            frame.RefreshButton._active = !myItemList[j].Lock;
                            frame.RefreshButton._visible = true;
                        }
                        else
                        {
                            frame.StateIcon._icon = iconPassive;
                            frame.InfoText._text = CTranslate.translate("#passive");
                            frame.RefreshButton._active = false;
                            frame.RefreshButton._visible = false;
                        }
                    }

                    frame.Visibility = Visibility.Visible;
                    _myDisplay.Children.Add(frame);
                    myFrameList.Add(frame);

                }
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift frames not yet handled; each frame releases
        /// its controls before it leaves the canvas.
        /// </summary>
        public void Clear(Canvas _myDisplay)
        {
            for (int i = myFrameList.Count - 1; i >= 0; i--)
            {
                myFrameList[i].clear();
                _myDisplay.Children.Remove(myFrameList[i]);
                myFrameList.RemoveAt(i);
            }
        }

        /// <summary>
        /// Row data for the account overview: status or mail counts on the first line and the name
        /// on the second; passive accounts get no icon.
        /// </summary>
        public List<CListeDataItem> getAccountList()
        {
            List<CListeDataItem> list = new List<CListeDataItem>();
            lock (this)
            {
                if (myItemList != null)
                {
                    foreach (CEmailAccount account in myItemList)
                    {
                        if (!account.DeleteFlag)
                        {
                            CListeDataItem item = new CListeDataItem();
                            if (account.Active)
                            {
                                if (account.lastConnectionFailed)
                                {
                                    item.myText1 = CTranslate.translate("#no_connect");
                                }
                                else
                                {
                                    item.myText1 = "insgesamt: " + account.CountTotalMail() + "   ungelesen: " + account.CountNewMail();
                                }

                                if (account.HasNewMail())
                                {
                                    item.myIcon = iconHasNewMail;
                                }
                                else
                                {
                                    item.myIcon = iconDefault;
                                }
                            }
                            else
                            {

                                item.myText1 = CTranslate.translate("#passive");
                                item.myIcon = null;
                            }
                            item.myText2 = account.AccountName;
                            list.Add(item);
                        }
                    }
                }
            }

            return list;

        }

        /// <summary>
        /// Row data for setup. Lock takes precedence over the active state, so an account being
        /// scanned shows as locked.
        /// </summary>
        public List<CListeDataItem> getSetupList()
        {
            List<CListeDataItem> list = new List<CListeDataItem>();
            lock (this)
            {
                if (myItemList != null)
                {
                    foreach (CEmailAccount account in myItemList)
                    {
                        if (!account.DeleteFlag)
                        {

                            CListeDataItem item = new CListeDataItem();
                            if (account.Lock)
                            {
                                item.myText1 = CTranslate.translate("#locked");
                            }
                            else
                            {
                                if (account.Active)
                                {
                                    item.myText1 = CTranslate.translate("#active");
                                }
                                else
                                {
                                    item.myText1 = CTranslate.translate("#passive");
                                }
                            }
                            item.myText2 = account.AccountName;
                            item.myIcon = null;
                            list.Add(item);
                        }
                    }
                    // The add row appears when fewer than five non-deleted accounts are listed.
                    // The limit is fixed here, whereas Show uses myMaxAccount and also counts
                    // deleted entries.
                    if ((UserDefine) && (list.Count < 5))
                    {
                        CListeDataItem item = new CListeDataItem();
                        item.myText1 = CTranslate.translate("#NEW");
                        item.myText2 = "< " + CTranslate.translate("#add_account") + " >";
                        item.myIcon = null;
                        list.Add(item);
                    }
                }
            }
            return list;
        }
    }
}
