/*
 * Keeps one message archive. Its id, archive number, title and icon come from a project XML
 * element, and checkReload asks the environment for the archive's entries. The reply arrives in
 * onMsgArchivComplete, which rebuilds the item list. When that list is not empty, it calls
 * onDataChanged through the main canvas dispatcher, which notifies the owning reader with type 1
 * and this archive's id. The reader then pulls display rows through getTitleList and single
 * entries through getItemByPos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Xml;
using dalnetix;

namespace prileto_quad_meldungsarchive
{
    class CMsgArchiv
    {
        public int myId;
        public int archiveID;
        public string myTitel = "";
        public string myIcon = "";
        private List<CMsgItem> myItemList;
        public int myTopPos;
        private CQuadMsgArchReader myQuadMsgArchReader;

        public delegate void dlgOnDataChanged();

        public CMsgArchiv(CQuadMsgArchReader _reader)
        {
            myQuadMsgArchReader = _reader;
        }

        /// <summary>
        /// Any parse failure is swallowed. Attributes are read in order, so an unparsable id leaves
        /// archid, title and icon at their previous values. A missing title or icon attribute
        /// yields null.
        /// </summary>
        public void onProjectData(XmlReader _xml)
        {
            try
            {
                string val;

                val = _xml.GetAttribute("id");
                if (val != null)
                {
                    myId = int.Parse(val);
                }
                val = _xml.GetAttribute("archid");
                if (val != null)
                {
                    archiveID = int.Parse(val);
                }

                myTitel = _xml.GetAttribute("title");
                myIcon = _xml.GetAttribute("icon");
            }
            catch { }
        }

        public void checkReload()
        {
            try
            {
                CQuadEnvironment._item.getMsgArchiv(archiveID, 1000, onMsgArchivComplete);
            }
            catch (Exception squ)
            {
                CLog.logError(squ.ToString());
            }
        }

        private void onMsgArchivComplete(int _key, string[] _date, string[] _text)
        {
            try
            {
                // The list is replaced on every reply, so a reply with null arrays leaves it empty
                // and sends no notification.
                myItemList = new List<CMsgItem>();

                if ((_date != null) && (_text != null))
                {
                    int ct = 0;
                    foreach (string _d in _date)
                    {
                        // Dates and texts are paired by index, and the first null date ends the
                        // list. A text array shorter than the date array throws, which is logged
                        // and skips the notification.
                        if (_d == null) break;

                        myItemList.Add(new CMsgItem(_text[ct], _d));
                        ct++;
                    }

                    if (myItemList.Count > 0) CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(DispatcherPriority.Normal, new dlgOnDataChanged(onDataChanged));
                }
            }
            catch (Exception squ)
            {
                CLog.logError(squ.ToString());
            }
        }

        public void onDataChanged()
        {
            try
            {
                myQuadMsgArchReader.onDataChanged(1, myId);
            }
            catch (Exception squ)
            {
                CLog.logError(squ.ToString());
            }
        }

        public CMsgItem getItemByPos(int _pos)
        {
            // Out-of-range positions return null, and the reader checks for null before opening
            // the detail popup.
            if ((_pos >= 0) && (_pos < myItemList.Count))
            {
                return myItemList[_pos];
            }
            return null;
        }

        public List<CListeDataItem> getTitleList()
        {
            List<CListeDataItem> tmp1 = new List<CListeDataItem>();

            lock (this)
            {
                if (myItemList != null)
                {
                    foreach (CMsgItem _m in myItemList)
                    {
                        CListeDataItem _item = new CListeDataItem();
                        // Each row shows the message's timestamp and its text, and every row
                        // carries the archive's own icon.
                        _item.myText1 = _m.myPubDate.ToString();
                        _item.myText2 = _m.myTitle;
                        _item.myIcon = myIcon;
                        tmp1.Add(_item);
                    }
                }
            }

            return tmp1;
        }
    }
}
