/*
 * Shows one or more message archives in a quad as a scrollable list, with a detail popup for a
 * clicked entry. Layout and archive settings arrive as XML through onDesignData and onProjectData,
 * which need to run before run; run then builds the popup and starts a reload cycle. Each
 * CMsgArchiv loads its entries asynchronously and calls back into onDataChanged, which refreshes
 * the list only when that archive is the one on screen. myAktArchivPos selects the visible
 * archive, and the left/right sub-control moves it when there is more than one archive.
 */
using dalnetix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using System.Text.RegularExpressions;
using System.Timers;
using Selsatia.Common.L10N;

namespace prileto_quad_meldungsarchive
{
    public class CQuadMsgArchReader : ILocalizableQuadContent, IQuadContent, IThemeable
    {
        /// <summary>
        /// Canvas passed to run; the list and the sub-control are added to it, and the popup is
        /// placed relative to it.
        /// </summary>
        private Canvas display;
        private CPopupDetail popupDetail;
        private CQuadListe listeFull;
        private CQuadSubControl archivControl;

        /// <summary>
        /// Archives in the order of their msgarchiv elements; myAktArchivPos indexes into this
        /// list.
        /// </summary>
        private List<CMsgArchiv> archivList;
        private System.Timers.Timer reloadTimer;

        private string l10nPrefix;
        /// <summary>
        /// Index of the archive on screen; show only accepts positions below Count and the arrow
        /// handlers clamp at both ends.
        /// </summary>
        private int myAktArchivPos = 0;
        /// <summary>
        /// Reload interval in seconds; run multiplies it by 1000, so the default of 100 gives a
        /// 100000 ms timer.
        /// </summary>
        private int myReloadTime = 100;

        public CQuadMsgArchReader()
        {
            this.archivList = new List<CMsgArchiv>();
        }

        public int _id { get; set; }

        public string _title { get; set; }

        public void init(int id, string title)
        {
            this._id = id;
            this._title = title;
            // Strips a trailing "title" to form the localisation key prefix, e.g.
            // "quad.archive.title" becomes "quad.archive."; a title without that ending is used
            // unchanged.
            this.l10nPrefix = Regex.Replace(_title, @"(^.*)title$", "$1");
        }


        public void onDesignData(byte[] data)
        {
            XmlReader xml;
            xml = XmlReader.Create(new MemoryStream(data));
            xml.MoveToContent();

            // An empty root element has no children, so nothing is read.
            if (!xml.IsEmptyElement)
            {
                String to = xml.Name;
                // Reads nodes until the root's end tag; CPopupDetail.onDesignData consumes the
                // popup_detail subtree itself, so its child elements never reach this loop.
                while (xml.Read())
                {
                    if (xml.NodeType == XmlNodeType.EndElement && xml.Name == to)
                    {
                        break;
                    }
                    else if (xml.NodeType == XmlNodeType.Element)
                    {
                        string elementName = xml.Name;
                        if (elementName == "popup_detail")
                        {
                            this.popupDetail = new CPopupDetail();
                            this.popupDetail.onDesignData(xml);
                        }
                    }
                }
            }
        }

        public void onProjectData(byte[] data)
        {
            XmlReader xml;
            xml = XmlReader.Create(new MemoryStream(data));
            xml.MoveToContent();

            if (!xml.IsEmptyElement)
            {
                String to = xml.Name;
                while (xml.Read())
                {
                    if (xml.NodeType == XmlNodeType.EndElement && xml.Name == to)
                    {
                        break;
                    }
                    else if (xml.NodeType == XmlNodeType.Element)
                    {
                        CMsgArchiv _arch;
                        string elementName = xml.Name;
                        switch (elementName)
                        {
                            case "msgarchiv":
                                _arch = new CMsgArchiv(this);
                                // Uses the prefix built in init, so init has to run before the
                                // project data is read.
                                _arch.onProjectData(xml, this.l10nPrefix);
                                archivList.Add(_arch);
                                break;
                            case "archive":
                                int reload;
                                // A missing, non-numeric, zero or negative reload attribute keeps
                                // the previous interval.
                                if (int.TryParse(xml.GetAttribute("reload"), out reload) && reload > 0)
                                {
                                    myReloadTime = reload;
                                }
                                break;
                        }
                    }
                }
            }
        }

        public void onUserDefData(byte[] data)
        {
        }

        public void run(Canvas display)
        {
            this.display = display;

            if (this.popupDetail != null)
            {
                this.popupDetail.run();
            }

            // Loads every archive once right away instead of waiting a full interval for the first
            // tick.
            foreach (CMsgArchiv arch in archivList)
            {
                arch.checkReload();
            }

            this.reloadTimer = new System.Timers.Timer(myReloadTime * 1000);
            // One-shot timer: onTimerElapsed restarts it only after its pass, so a new tick cannot
            // start while the previous pass is running.
            this.reloadTimer.AutoReset = false;
            this.reloadTimer.Elapsed += onTimerElapsed;

            this.reloadTimer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread; CMsgArchiv hands its results to the UI dispatcher before
        /// the list is touched.
        /// </summary>
        private void onTimerElapsed(object source, ElapsedEventArgs args)
        {
            try
            {
                foreach (CMsgArchiv arch in archivList)
                {
                    arch.checkReload();
                }
            }
            catch (Exception err)
            {
                CLog.logError(GetType().FullName, err);
            }
            finally
            {
                // Restarting in finally keeps the cycle going when a pass throws.
                this.reloadTimer.Start();
            }
        }

        public void show(int pos)
        {
            try
            {
                // The inner catch lets the list still be built when a reload request fails.
                try
                {
                    foreach (CMsgArchiv arch in archivList)
                    {
                        arch.checkReload();
                    }
                }
                catch (Exception err)
                {
                    CLog.logError(GetType().FullName, err);
                }
                listeFull = new CQuadListe();
                // An out-of-range pos keeps the archive that was selected before.
                if (pos < archivList.Count)
                {
                    myAktArchivPos = pos;
                }
                // Only several archives get the left/right sub-control; the two show calls differ
                // only in their fourth argument.
                if (archivList.Count > 1)
                {
                    this.archivControl = new CQuadSubControl();
                    this.display.Children.Add(archivControl);
                    this.archivControl.run(onLeftClick, onRightClick);

                    listeFull.show(this.display, true, null, false, true);
                }
                else
                {
                    listeFull.show(this.display, true, null, true, true);
                }

                // Every archive starts again at its first line each time the quad is shown.
                foreach (CMsgArchiv arch in archivList)
                {
                    arch.myTopPos = 0;
                }
                RefreshList();
            }
            catch (Exception err)
            {
                CLog.logError(GetType().FullName, err);
            }
        }

        public void clear()
        {
            try
            {
                // With listeFull null, later onDataChanged and RefreshList calls do nothing until
                // show runs again.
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
            catch (Exception err)
            {
                CLog.logError(GetType().FullName, err);
            }
        }

        public void OnCultureChanged(CultureEventArgs args)
        {
            RefreshList();
        }

        public void OnThemeChanged(ThemeMode mode)
        {
            if (this.popupDetail != null)
            {
                // The popup is itself a Canvas, so the walk starts from it.
                ReDrawCanvas(this.popupDetail);
            }
        }

        /// <summary>
        /// Walks the canvas tree depth-first, reloading icons and texts so they pick up the new
        /// theme; nested canvases are searched recursively and other children are skipped.
        /// </summary>
        private void ReDrawCanvas(Canvas c)
        {
            foreach (Object child in c.Children)
            {
                if (child is CIconVector)
                {
                    (child as CIconVector).Reload();
                }
                else if (child is CText)
                {
                    (child as CText).Reload();
                }
                else if (child is Canvas)
                {
                    ReDrawCanvas(child as Canvas);
                }
            }
        }

        public void onDataChanged(int type, int key)
        {
            try
            {
                // Type 1 is the only change type handled, and only while the list exists.
                if ((type == 1) && (listeFull != null))
                {
                    // Updates from archives not on screen are ignored; RefreshList reads their
                    // data when the user switches to them. With no archives the index throws and
                    // the catch logs it.
                    if (archivList[myAktArchivPos].myId == key)
                    {
                        // Passes -1 as the position, where RefreshList passes the saved myTopPos,
                        // and also registers onActionClickCallback.
                        listeFull.setDataList(
                                archivList[myAktArchivPos].getTitleList(),
                                -1,
                                onLineClickCallback,
                                onActionClickCallback,
                                false);

                    }
                }
            }
            catch (Exception err)
            {
                CLog.logError(GetType().FullName, err);
            }
        }

        public void onSetConfigState(bool state)
        {
        }

        public void onLineClickCallback(int topLine, int clickLine)
        {
            try
            {
                ShowPopup(clickLine);
            }
            catch (Exception err)
            {
                CLog.logError(GetType().FullName, err);
            }
        }

        public void onActionClickCallback(int topLine, int clickLine)
        {
            try
            {
                ShowPopup(clickLine);
            }
            catch (Exception err)
            {
                CLog.logError(GetType().FullName, err);
            }
        }

        /// <summary>
        /// clickLine indexes the current archive's entries; getItemByPos returns null for an
        /// out-of-range line, and then no popup opens.
        /// </summary>
        private void ShowPopup(int clickLine)
        {
            if (this.popupDetail != null)
            {
                CMsgItem msgItem = archivList[myAktArchivPos].getItemByPos(clickLine);
                if (msgItem != null)
                {
                    this.popupDetail.onStart(display, msgItem.Timestamp, msgItem.Text);
                }
            }
        }

        public void onLeftClick()
        {
            try
            {
                // Saves the current scroll line in the archive so RefreshList restores it when the
                // user comes back.
                archivList[myAktArchivPos].myTopPos = listeFull._topLine;
                // Stops at the first archive instead of wrapping.
                if (myAktArchivPos > 0)
                {
                    myAktArchivPos--;
                }
                RefreshList();
            }
            catch (Exception err)
            {
                CLog.logError(GetType().FullName, err);
            }
        }

        public void onRightClick()
        {
            try
            {
                archivList[myAktArchivPos].myTopPos = listeFull._topLine;
                // Stops at the last archive instead of wrapping, e.g. with 3 archives the index
                // reaches at most 2.
                if (myAktArchivPos < archivList.Count - 1)
                {
                    myAktArchivPos++;
                }
                RefreshList();
            }
            catch (Exception err)
            {
                CLog.logError(GetType().FullName, err);
            }
        }

        private void RefreshList()
        {
            try
            {
                if (listeFull != null)
                {
                    if (archivList.Count > myAktArchivPos)
                    {
                        // Restores the archive's saved top line, which show resets to 0.
                        listeFull.setDataList(
                                archivList[myAktArchivPos].getTitleList(),
                                archivList[myAktArchivPos].myTopPos,
                                onLineClickCallback,
                                null,
                                false);

                        if (archivControl != null)
                        {
                            // Arrows are enabled only where a neighbour exists, matching the
                            // clamps in onLeftClick and onRightClick.
                            this.archivControl._leftActive = (myAktArchivPos > 0);
                            this.archivControl._rightActive = (myAktArchivPos < archivList.Count - 1);
                            this.archivControl._text = archivList[myAktArchivPos].myTitel;
                        }
                    }
                }


            }
            catch (Exception err)
            {
                CLog.logError(GetType().FullName, err);
            }
        }

        public void onBroadcast(string msg, string value)
        {
        }

        public void onAbortAction()
        {
            if (this.popupDetail != null)
            {
                this.popupDetail.abort();
            }
        }

        public void onHaltPlugin()
        {
            if (reloadTimer != null)
            {
                // Ends the reload cycle; calling run again creates a new timer.
                reloadTimer.Close();
                reloadTimer = null;
            }
        }
    }
}
