/*
 * Holds one message archive: its ids, title and icon from project XML and the entries most
 * recently fetched for it. checkReload requests data through CQuadEnvironment, onMsgArchivComplete
 * rebuilds the entry list and, on the UI thread, tells the owning reader that this archive's myId
 * changed. The reader then pulls rows through getTitleList and single entries through
 * getItemByPos.
 */
using Selsatia.Common.L10N;
using dalnetix;
using System;
using System.Collections.Generic;
using System.Xml;

namespace prileto_quad_meldungsarchive
{
    class CMsgArchiv
    {        
        private List<CMsgItem> myItemList;
        private CQuadMsgArchReader myQuadMsgArchReader;

        public delegate void dlgOnDataChanged();
        /// <summary>
        /// Key the reader compares in onDataChanged; archiveID is the value used to fetch the data.
        /// </summary>
        public int myId = 0;
        public int archiveID = 0;
        /// <summary>
        /// Top line the reader saves when switching away from this archive.
        /// </summary>
        public int myTopPos = 0;
        public string myTitel = "";
        public string myIcon = "";

        public CMsgArchiv(CQuadMsgArchReader archiveReader)
        {
            this.myQuadMsgArchReader = archiveReader;
        }

        public void onProjectData(XmlReader xml, string l10nPrefix)
        {
            try
            {
                // Int32.Parse throws on a non-numeric value, and the catch below then skips every
                // attribute after it, leaving their defaults.
                string val = xml.GetAttribute("id");
                if (val != null)
                {
                    myId = Int32.Parse(val);
                }
                val = xml.GetAttribute("archid");
                if (val != null)
                {
                    archiveID = Int32.Parse(val);
                }
                myTitel = xml.GetAttribute("title");
                // With localisation on, a non-empty title becomes a key, e.g. prefix
                // "quad.archive." and id 3 give "quad.archive.3.caption".
                if (CQuadEnvironment._item.UseL10N && !string.IsNullOrEmpty(myTitel))
                {
                    myTitel = l10nPrefix + myId + ".caption";
                }
                myIcon = xml.GetAttribute("icon");
            }
            catch (Exception)
            {
                // Unimportant Exception/Error
            }
        }

        public void checkReload()
        {
            try
            {
                CQuadEnvironment._item.getMsgArchiv(archiveID, 1000, onMsgArchivComplete);
            }
            catch (Exception err)
            {
                CLog.logError(GetType().FullName,err);
            }
        }

        private void onMsgArchivComplete(int key, string[] dates, string[] texts)
        {
            try
            {
                // The list is replaced on every completion, so null arrays leave the archive empty
                // without notifying the reader.
                myItemList = new List<CMsgItem>();
                if (dates != null && texts != null)
                {
                    int i = 0;
                    // dates and texts are paired by index; the first null date ends the list, and
                    // a texts array shorter than the used dates throws and is logged.
                    foreach (string date in dates)
                    {
                        if (date == null)
                        {
                            break;
                        }
                        myItemList.Add(new CMsgItem(texts[i], date));
                        ++i;
                    }

                    if (myItemList.Count > 0)
                    {
                        // Invoke runs onDataChanged synchronously on the main canvas's dispatcher,
                        // because this callback may arrive on another thread and the reader
                        // updates UI elements.
                        CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new dlgOnDataChanged(onDataChanged));
                    }
                }
            }
            catch (Exception err)
            {
                CLog.logError(GetType().FullName, err);
            }
        }

        public void onDataChanged()
        {
            try
            {
                myQuadMsgArchReader.onDataChanged(1, myId);
            }
            catch (Exception err)
            {
                CLog.logError(GetType().FullName, err);
            }
        }

        public CMsgItem getItemByPos(int pos)
        {
            if ((pos >= 0) && (pos < myItemList.Count))
            {
                return myItemList[pos];
            }
            return null;
        }

        /// <summary>
        /// Returns an empty list until the first load completes; each row shows the timestamp in
        /// the current culture, the text and the archive's icon.
        /// </summary>
        public List<CListeDataItem> getTitleList()
        {
            List<CListeDataItem> result = new List<CListeDataItem>();
            lock (this)
            {
                if (myItemList != null)
                {
                    foreach (CMsgItem item in myItemList)
                    {
                        CListeDataItem dataItem = new CListeDataItem();
                        dataItem.myText1 = item.Timestamp.ToString();
                        dataItem.myText2 = item.Text;
                        dataItem.myIcon = myIcon;
                        result.Add(dataItem);
                    }
                }
            }
            return result;
        }
    }
}
