/*
 * Runs a message-archive quad. Design data supplies a detail popup layout, and project data
 * supplies a list of archives plus a reload interval. run starts loading every archive and starts
 * a one-shot timer that restarts itself, so archives reload every myReloadTime seconds. show
 * builds the list view for the current archive, adding left and right navigation when there are
 * several archives. Fresh data returns through onDataChanged, and clicking a line opens the popup
 * with the message's date as header and its text as body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Windows.Controls;
using System.Windows.Threading;
using dalnetix;

namespace prileto_quad_meldungsarchive
{
    public class CQuadMsgArchReader : IQuadContent
    {
        /// <summary>
        /// Null when the design has no popup_detail element; every use checks for that.
        /// </summary>
        private CPopupDetail popupDetail;

        private Canvas display;
        private List<CMsgArchiv> archivList;
        /// <summary>
        /// Index into archivList of the archive on screen, kept in range by show and the arrow
        /// handlers.
        /// </summary>
        private int myAktArchivPos;

        private string myTitel;

        private int myId;

        /// <summary>
        /// Reload interval in seconds. The project's archive element can replace it with a positive
        /// value.
        /// </summary>
        private int myReloadTime = 100;
        private System.Timers.Timer reloadTimer;


        private CQuadListe listeFull;
        private CQuadSubControl archivControl;


        public CQuadMsgArchReader()
        {
            archivList = new List<CMsgArchiv>();
        }

        public void init(int _id, string _titel)
        {
            myId = _id;
            myTitel = _titel;

        }

        /// <summary>
        /// Only popup_detail elements under the root are handled, and a later one replaces an
        /// earlier one.
        /// </summary>
        public void onDesignData(byte[] _data)
        {
            MemoryStream tmp_ms = new MemoryStream(_data);
            XmlReader _xml = XmlReader.Create(tmp_ms);

            _xml.MoveToContent();
            if (!_xml.IsEmptyElement)
            {
                string _en = _xml.Name;

                while (_xml.Read())
                {
                    if ((_xml.NodeType == XmlNodeType.EndElement) && (_xml.Name == _en))
                    {
                        return;
                    }

                    if (_xml.NodeType == XmlNodeType.Element)
                    {
                        switch (_xml.Name)
                        {
                            case "popup_detail":
                                popupDetail = new CPopupDetail();
                                popupDetail.onDesignData(_xml);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each msgarchiv element adds one archive in document order, which is the order the arrows
        /// step through.
        /// </summary>
        public void onProjectData(byte[] _data)
        {
            MemoryStream tmp_ms = new MemoryStream(_data);
            XmlReader _xml = XmlReader.Create(tmp_ms);

            _xml.MoveToContent();
            if (!_xml.IsEmptyElement)
            {
                string _en = _xml.Name;

                while (_xml.Read())
                {
                    if ((_xml.NodeType == XmlNodeType.EndElement) && (_xml.Name == _en))
                    {
                        return;
                    }

                    if (_xml.NodeType == XmlNodeType.Element)
                    {
                        switch (_xml.Name)
                        {
                            case "msgarchiv" :
                                CMsgArchiv _a = new CMsgArchiv(this);
                                _a.onProjectData(_xml);
                                archivList.Add(_a);
                                break;

                            case "archive":
                                int _reload;
                                // A missing, non-numeric, zero or negative reload value keeps the
                                // current interval.
                                if (int.TryParse(_xml.GetAttribute("reload"), out _reload) && (_reload > 0))
                                    myReloadTime = _reload;
                                break;
                        }
                    }
                }
            }
        }

        public void onUserDefData(byte[] _data)
        {
        }

        public void run(Canvas _display)
        {
            display = _display;

            // The popup is built here so its controls exist before any line click calls onStart.
            if (popupDetail != null)
                popupDetail.run();

            foreach (CMsgArchiv _a in archivList)
            {
                _a.checkReload();
            }

            // AutoReset is off, and onTimerElapsed restarts the timer in its finally block, so
            // each wait begins only after the previous reload requests have been issued, even if
            // one throws. The default of 100 seconds becomes 100000 milliseconds.
            reloadTimer = new System.Timers.Timer(myReloadTime * 1000);
            reloadTimer.AutoReset = false;
            reloadTimer.Elapsed += new System.Timers.ElapsedEventHandler(onTimerElapsed);
            reloadTimer.Start();
        }

        /// <summary>
        /// Raised on a timer thread; replies reach the list through the dispatcher call in
        /// CMsgArchiv.
        /// </summary>
        private void onTimerElapsed(object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                foreach (CMsgArchiv _a in archivList)
                {
                    _a.checkReload();
                }
            }
            catch (Exception squ)
            {
                CLog.logError(squ.ToString());
            }
            finally
            {
                reloadTimer.Start();
            }
        }

        public void show(int _pos)
        {
            try
            {
                // Requests fresh data for all archives. Failures are logged, and the list is still
                // shown.
                try
                {
                    foreach (CMsgArchiv _a in archivList)
                    {
                        _a.checkReload();
                    }
                }
                catch (Exception squ)
                {
                    CLog.logError(squ.ToString());
                }

                listeFull = new CQuadListe();

                // An out-of-range position keeps the previously selected archive.
                if (_pos < archivList.Count)
                {
                    myAktArchivPos = _pos;
                }

                // With more than one archive, a sub-control with left and right arrows is added,
                // and the list is shown with a different fourth argument.
                if (archivList.Count > 1)
                {
                    archivControl = new CQuadSubControl();
                    display.Children.Add(archivControl);
                    archivControl.run(onLeftClick, onRightClick);
                    listeFull.show(display, true, null, false, true);
                }
                else
                {
                    listeFull.show(display, true, null, true, true);
                }

                // Every archive's saved scroll position goes back to the top for this showing.
                foreach (CMsgArchiv _a in archivList)
                {
                    _a.myTopPos = 0;
                }

                refreshList();
            }
            catch (Exception squ)
            {
                CLog.logError(squ.ToString());
            }
        }

        public void clear()
        {
            try
            {
                if (listeFull != null)
                {
                    listeFull.clear(display);
                    listeFull = null;
                }

                if (archivControl != null)
                {
                    archivControl.clear();
                    archivControl = null;
                }
            }
            catch (Exception squ)
            {
                CLog.logError(squ.ToString());
            }
        }

        public void bringToBack()
        {
        }

        public void bringToFront()
        {
        }

        public void onDataChanged(int _type, int _key)
        {
            try
            {
            switch (_type)
            { 
                case 1:
                    // Only refreshes when the list is open and the changed archive is the one on
                    // screen; other archives show their new items on the next refreshList. Here
                    // the top line is -1 and the action callback is passed, unlike in refreshList.
                    if ((listeFull != null) && (archivList[myAktArchivPos].myId == _key))
                    {
                        listeFull.setDataList(archivList[myAktArchivPos].getTitleList(), -1, onLineClickCallback, onActionClickCallback, false);
                    }
                break;
                }
            }
            catch (Exception squ)
            {
                CLog.logError(squ.ToString());
            }
        }

        public void onLineClickCallback(int _topLine, int _clickLine)
        {
            try
            {
                if (popupDetail != null)
                {
                    // _clickLine is used directly as the index into the archive's items, matching
                    // the one-row-per-item order of getTitleList.
                    CMsgItem _item = archivList[myAktArchivPos].getItemByPos(_clickLine);
                    if (_item != null)
                    {
                        popupDetail.onStart(display, _item.myPubDate.ToString(), _item.myTitle);
                    }
                }
            }
            catch (Exception squ)
            {
                CLog.logError(squ.ToString());
            }
        }

        public void onSetConfigState(bool _state)
        {
        }

        public void onActionClickCallback(int _topLine, int _clickLine)
        {
            try
            {
                if (popupDetail != null)
                {
                    CMsgItem _item = archivList[myAktArchivPos].getItemByPos(_clickLine);
                    if (_item != null)
                    {
                        popupDetail.onStart(display, _item.myPubDate.ToString(), _item.myTitle);
                    }
                }
            }
            catch (Exception squ)
            {
                CLog.logError(squ.ToString());
            }
        }

        public void onLeftClick()
        {
            try
            {
                // Saves the current scroll position so that returning to this archive restores it.
                archivList[myAktArchivPos].myTopPos = listeFull._topLine;

                if (myAktArchivPos > 0)
                {
                    myAktArchivPos--;
                }

                refreshList();
            }
            catch (Exception squ)
            {
                CLog.logError(squ.ToString());
            }
        }

        public void onRightClick()
        {
            try
            {
                archivList[myAktArchivPos].myTopPos = listeFull._topLine;

                if (myAktArchivPos < (archivList.Count - 1))
                {
                    myAktArchivPos++;
                }

                refreshList();
            }
            catch (Exception squ)
            {
                CLog.logError(squ.ToString());
            }
        }

        private void refreshList()
        {
            try
            {
                // Rebuilds the list from the current archive at its saved top line. Left is active
                // except on the first archive, and right except on the last.
                if (archivList.Count > myAktArchivPos)
                {
                    listeFull.setDataList(archivList[myAktArchivPos].getTitleList(), archivList[myAktArchivPos].myTopPos, onLineClickCallback, null, false);
                    if (archivControl != null)
                    {
                        archivControl._leftActive = (myAktArchivPos > 0);
                        archivControl._rightActive = (myAktArchivPos < (archivList.Count - 1));
                        archivControl._text = archivList[myAktArchivPos].myTitel;
                    }
                }
            }
            catch (Exception squ)
            {
                CLog.logError(squ.ToString());
            }
        }

        public int _id { get { return myId; } set { myId = value; } }
        public string _title { get { return myTitel; } set { myTitel = value; } }

        public void onBroadcast(string _msg, string _value)
        {
        }

        public void onAbortAction()
        {
            if (popupDetail != null)
                popupDetail.abort();
        }


        /// <summary>
        /// Stops periodic reloads by closing and dropping the timer.
        /// </summary>
        public void onHaltPlugin()
        {
            if (reloadTimer != null)
            {
                reloadTimer.Close();
                reloadTimer = null;
            }
        }
    }
}
