#pragma warning disable 1591

using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml;
using dalnetix;

namespace prileto_net
{
    /// Design of the tab strip of every quad panel (CQuads.onDesignData hands over the subtree of <quad_control>):
    /// <quad_control><tabs left top width height ico_tab_empty><tab left top width height ico_down ico_tab><txt .../></tab>...</tabs></quad_control>
    internal class CQuadControlData
    {
        internal CQuadControlTabsData myTabsData;

        public CQuadControlData(XmlReader xml)
        {
            xml.MoveToContent();
            while (xml.Read())
            {
                if (xml.NodeType == XmlNodeType.Element && xml.Name == "tabs")
                {
                    using (XmlReader subtree = xml.ReadSubtree())
                    {
                        myTabsData = new CQuadControlTabsData(subtree);
                    }
                }
            }
        }
    }

    ///
    /// Die Karteireiter eines Quads (CPanelQuad): ein Tab je Quad-Inhalt, ein Klick zeigt diesen Inhalt.
    /// Sind es mehr Inhalte als Tabs, rollt die Leiste: ein Klick auf den Tab am Rand holt dessen Nachbarn herein.
    ///
    internal class CQuadControl : Canvas
    {
        internal delegate void DelegateOnClickTab(int key);

        /// <summary>
        /// Static, so one tab design is shared by every panel; init must come before run.
        /// </summary>
        private static CQuadControlData myData;
        private CPanelQuad myPanel;
        private List<IQuadContent> myContents;
        private CQuadControlTabs myTabs;
        private int myLeftPos;
        private int myActivePos;

        public static void init(CQuadControlData _data)
        {
            myData = _data;
        }

        public CQuadControl(CPanelQuad _panel, List<IQuadContent> _contents)
        {
            myPanel = _panel;
            myContents = _contents;
        }

        public void run()
        {
            // Without a tab design there is no tab strip. selectTab still switches content, and
            // drawTabs returns early.
            if (myData == null || myData.myTabsData == null)
            {
                CLog.logError(GetType().FullName, "no <quad_control><tabs> in the design", null);
                return;
            }
            myTabs = new CQuadControlTabs(this, myData.myTabsData);
            Children.Add(myTabs);
            myTabs.run(onClickTab);
            drawTabs();
        }

        /// shows the content with the quad id _id (if this panel holds it) at position _pos
        public void selectTab(int _id, int _pos)
        {
            // The key is the content's index in myContents.
            int key = myContents.FindIndex(content => content._id == _id);
            if (key >= 0)
            {
                show(key, _pos);
            }
        }

        private void onClickTab(int _key)
        {
            // For example, with 3 tabs, left 0 and 5 contents, a click on key 2 sets left to 1; a
            // click on the leftmost tab (key 1) then sets it back to 0. A single tab never
            // scrolls.
            if (myTabs.Length > 1 && _key == myLeftPos + myTabs.Length - 1 && _key + 1 < myContents.Count)
                myLeftPos++;
            else if (_key == myLeftPos && myLeftPos > 0)
                myLeftPos--;
            show(_key, 0);
        }

        private void show(int _key, int _pos)
        {
            myPanel.showContent(_key, _pos);
            myActivePos = _key;
            drawTabs();
        }

        private void drawTabs()
        {
            if (myTabs == null)
                return;
            // Keeps the active tab inside the visible window. For example, active 6 with 3 tabs
            // gives left 4.
            if (myActivePos < myLeftPos)
                myLeftPos = myActivePos;
            else if (myActivePos >= myLeftPos + myTabs.Length)
                myLeftPos = myActivePos - myTabs.Length + 1;
            myTabs.drawTabs(myLeftPos, myActivePos, myContents);
        }
    }
}
