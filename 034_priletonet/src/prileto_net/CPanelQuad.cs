/*
 * Describes one screen panel and the content plugins it hosts. CPanelQuadData copies the raw
 * string attributes of a panel element, and CPanelQuad parses them into a sized and positioned
 * Canvas. Contents are added with registerContent before run, which creates the display and
 * control children, runs every content on the display and shows the first one. Afterwards
 * showContent switches the visible content by list index, and the broadcast methods pass calls on
 * to every registered content, isolating each one's errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;

using dalnetix;

namespace prileto_net
{
    internal class CPanelQuadData
    {
        internal String myLeft;
        internal String myTop;
        internal String myWidth;
        internal String myHeight;
        internal String myId;
        internal String myIcoBgName;
        internal String myTitle;

        /// <summary>
        /// Reads attributes at once, so the reader must already be positioned on the panel element.
        /// </summary>
        public CPanelQuadData(XmlReader _xml)
        {
            loadXmlData(_xml);
        }

        private void loadXmlData(XmlReader _xml)
        {
            myId = _xml.GetAttribute("id");
            myLeft = _xml.GetAttribute("left");
            // The top attribute is never read; every panel sits at the top edge of its parent
            // canvas.
            myTop = "0";
            myWidth = _xml.GetAttribute("width");
            myHeight = _xml.GetAttribute("height");
            myIcoBgName = _xml.GetAttribute("ico_bg");
            myTitle = _xml.GetAttribute("title");
        }
    }
    internal class CPanelQuad : Canvas
    {
        public int myLeft;
        public int myTop;
        public int myWidth;
        public int myHeight;
        public String myTitle;
        private CQuadControl myControl;
        private CQuadDisplay myDisplay;
        /// <summary>
        /// List order defines the index used by showContent and which content run shows first; the
        /// dictionary is keyed by content _id.
        /// </summary>
        private List<IQuadContent> myContentList;
        private List<int> myContentPosList;
        private Dictionary<int, IQuadContent> myContentDict;
        private IQuadContent myAktContent;
        private CPanelQuadData myPanelQuadData;
        /// <summary>
        /// Last accepted showContent request, replayed by refeshContent; both start at 0.
        /// </summary>
        private int myLastQuad;
        private int myLastPos;

        public int myId;

        public CPanelQuad(CPanelQuadData _quadData)
        {
            myContentList = new List<IQuadContent>();
            myContentPosList = new List<int>();
            myContentDict = new Dictionary<int, IQuadContent>();
            loadData(_quadData);
        }

        private void loadData(CPanelQuadData _data)
        {
            try
            {
                // Assignments run in order, so a bad value stops the rest: a non-numeric width
                // leaves width, height and title unset and myPanelQuadData null, with the error
                // logged.
                myId = int.Parse(_data.myId);
                // Tracks the highest panel id seen so far: panels 1, 3 and 2 leave maxQuad at 3,
                // and it never decreases here.
                CQuads.maxQuad = Math.Max(CQuads.maxQuad, myId); 
                myLeft = int.Parse(_data.myLeft);
                myTop = int.Parse(_data.myTop);
                myWidth = int.Parse(_data.myWidth);
                myHeight = int.Parse(_data.myHeight);
                myTitle = _data.myTitle;
                this.Width = myWidth;
                this.Height = myHeight;
                this.SetValue(Canvas.LeftProperty, (double)(myLeft));
                this.SetValue(Canvas.TopProperty, (double)(myTop));
                myPanelQuadData = _data;
            }
            catch (Exception err)
            {
                CLog.logError(this.GetType().FullName, err);
            }
        }

        /// <summary>
        /// Does nothing before run, because the control is only created there.
        /// </summary>
        public void selectTab(int _id, int _pos)
        {
            if (myControl != null)
                myControl.selectTab(_id, _pos);
        }

        /// <summary>
        /// Each content gets its own try, so one throwing does not stop the others from receiving
        /// the message.
        /// </summary>
        public void sendBroadcast(String _msg, String _value)
        {
            foreach (IQuadContent quadContent in myContentList)
            {
                try
                {
                    quadContent.onBroadcast(_msg, _value);
                }
                catch (Exception err)
                {
                    CLog.logError(this.GetType().FullName, err);
                }
            }
        }

        public void sendAbortAction()
        {
            foreach (IQuadContent quadContent in myContentList)
            {
                try
                {
                    quadContent.onAbortAction();
                }
                catch (Exception err)
                {
                    CLog.logError(this.GetType().FullName, err);
                }
            }
        }

        /// <summary>
        /// Unlike the other fan-out methods, failures here are dropped without logging.
        /// </summary>
        public void sendHaltPlugin()
        {
            foreach (IQuadContent quadContent in myContentList)
            {
                try
                {
                    quadContent.onHaltPlugin();
                }
                catch { }
            }
        }

        public void setConfigState(Boolean _state)
        {
            foreach (IQuadContent quadContent in myContentList)
            {
                try
                {
                    quadContent.onSetConfigState(_state);
                }
                catch (Exception err)
                {
                    CLog.logError(this.GetType().FullName, err);
                }
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate _id after the list Add has already succeeded, so
        /// the list holds both contents while the dictionary keeps the first.
        /// </summary>
        public void registerContent(IQuadContent _quadContent)
        {
            try
            {
                myContentList.Add(_quadContent);
                myContentDict.Add(_quadContent._id, _quadContent);
            }
            catch (Exception err)
            {
                CLog.logError(this.GetType().FullName, err);
            }
        }

        public bool containsPlugin(IQuadContent _quadContent)
        {
            try
            {
                return myContentList.Contains(_quadContent);
            }
            catch (Exception err)
            {
                CLog.logError(this.GetType().FullName, err);
            }
            return false;
        }

        /// <summary>
        /// Must follow all registerContent calls, since the control and the initial content are
        /// taken from the list at this point.
        /// </summary>
        public void run() {
            try {
                this.ClipToBounds = true;
                myContentPosList.Clear();
                myDisplay = new CQuadDisplay(myWidth, myHeight, myPanelQuadData.myIcoBgName);
                // Added before the control, so the control is drawn above the display when no
                // ZIndex is set.
                Children.Add(myDisplay);
                myDisplay.run();
                myControl = new CQuadControl(this, myContentList);
                Children.Add(myControl);
                myControl.run();

                foreach (IQuadContent quadContent in myContentList)
                {
                    try
                    {
                        quadContent.run(myDisplay);
                        CLog.logInfo(quadContent.GetType().FullName, String.Format("Run: ID [{0}], Name [{1}]", quadContent._id, quadContent._title));
                    }
                    catch (Exception err)
                    {
                        CLog.logError(this.GetType().FullName, err);
                    }
                }
                // Shows index 0 at position 0, which matches the initial myLastQuad and myLastPos
                // values.
                if (myContentList.Count > 0)
                {
                    myAktContent = myContentList[0];
                    myAktContent.show(0);
                }
            }
            catch (Exception err) {
                CLog.logError(this.GetType().FullName, err);
            }
        }

        /// <summary>
        /// _key is a list index, not a content id; a key at or above Count is ignored. For example,
        /// with content 0 current, (1, 5) clears 0 and shows 1 at position 5.
        /// </summary>
        public void showContent(int _key, int _pos)
        {
            try
            {
                // Clearing happens only when switching to a different content, so repeating the
                // current key keeps it on screen.
                if (myAktContent != null && myContentList.Count > _key && myAktContent != myContentList[_key])
                {
                    myAktContent.clear();
                    myAktContent = null;
                }
                if (myContentList.Count > _key)
                {
                    myLastQuad = _key;
                    myLastPos = _pos;
                    // When the content is unchanged, show is not called again; a new _pos is only
                    // recorded, not applied.
                    if (myAktContent != myContentList[_key])
                    {
                        myAktContent = myContentList[_key];
                        myAktContent.show(_pos);
                    }
                }
            }
            catch (Exception err)
            {
                CLog.logError(this.GetType().FullName, err);
            }
        }

        /// <summary>
        /// Replays the last request, which redraws only if the current content was cleared in
        /// between, for example by doHide under design key 2.
        /// </summary>
        public void refeshContent()
        {
            showContent(myLastQuad, myLastPos);
        }

        public void clearContent()
        {
            try
            {
                if (myAktContent != null)
                {
                    myAktContent.clear();
                    myAktContent = null;
                }
            }
            catch (Exception err)
            {
                CLog.logError(this.GetType().FullName, err);
            }
        }

        public void doShow()
        {
            try
            {
                if (Visibility != System.Windows.Visibility.Visible)
                    Visibility = System.Windows.Visibility.Visible;
            }
            catch (Exception err)
            {
                CLog.logError(this.GetType().FullName, err);
            }
        }

        /// <summary>
        /// Under design key 2 the content is cleared, so the next showContent or refeshContent
        /// shows it afresh. A collapsed panel stays collapsed; otherwise it becomes Hidden and
        /// keeps its layout space.
        /// </summary>
        public void doHide()
        {
            if (CConfig.designKey == 2)
                clearContent();
            if (Visibility != System.Windows.Visibility.Collapsed)
                Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Reverses the list in place, for example [A, B, C] becomes [C, B, A], which changes the
        /// indices showContent uses. The same list object is kept, so any other holder of that
        /// reference sees the new order, and the current content is left as it is.
        /// </summary>
        public void changeOrder()
        {
            List<IQuadContent> myNewList = new List<IQuadContent>();
            for (int i = myContentList.Count - 1; i >= 0; i--)
            {
                myNewList.Add(myContentList[i]);
            }
            myContentList.Clear();
            foreach (IQuadContent quad in myNewList)
            {
                myContentList.Add(quad);
            }
        }
    }
}
