/*
 * A canvas strip that holds a fixed set of tab items and maps a sliding window of the content list
 * onto them. The constructor parses the strip's layout and stores its height in a static field.
 * run then creates the empty-frame icon and one item per parsed tab entry. drawTabs is called
 * afterwards to give the items titles, starting at a left offset, and to mark the active one.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Windows;
using dalnetix;
using System.Windows.Controls;

namespace prileto_net
{
    ///
    /// Die Karteireiter für den Viewer.
    ///
    internal class CQuadControlTabs : Canvas
    {
        /// <summary>
        /// Static, so every instance shares the height set by the most recently constructed strip;
        /// it is 0 if that strip's layout failed to parse.
        /// </summary>
        static double tabHeight;
        private int myLeft;
        private int myTop;
        private int myWidth;
        private int myHeight;
        CIconVector myIcoTabEmpty;
        List<CQuadControlTabItem> myTabList;
        private CQuadControl myQuadControl;
        private CQuadControlTabsData myTabsData;

        public CQuadControlTabs(CQuadControl _quadControl, CQuadControlTabsData _tabsData)
        {
            myQuadControl = _quadControl;
            myTabList = new List<CQuadControlTabItem>();
            loadData(_tabsData);
            tabHeight = myHeight;
        }

        internal static double TabHeight
        {
            get { return CQuadControlTabs.tabHeight; }
        }

        /// <summary>
        /// Number of tab items created by run, or 0 before run is called.
        /// </summary>
        public int Length
        {
            get
            {
                if (myTabList != null)
                {
                    return myTabList.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Example: 3 tabs, _leftPos 2, _aktivPos 3 and 4 contents. Tab 0 shows content 2, tab 1
        /// shows content 3 as selected, and tab 2 gets key 4, which is past the list, so it is
        /// cleared.
        /// </summary>
        public void drawTabs(int _leftPos, int _aktivPos, List<IQuadContent> _contentList)
        {
            try
            {
                if (myIcoTabEmpty != null)
                {
                    // The empty frame is shown when the active index is outside the visible
                    // window, e.g. _aktivPos 0 with the window 2..4 from the example above.
                    if ((_aktivPos < _leftPos) || (_aktivPos >= (_leftPos + myTabList.Count)))
                    {
                        myIcoTabEmpty.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        myIcoTabEmpty.Visibility = Visibility.Collapsed;
                    }
                }

                int _key = _leftPos;
                foreach (CQuadControlTabItem _tabItem in myTabList)
                {
                    if (_key < _contentList.Count)
                    {
                        IQuadContent _quadContent = _contentList[_key];
                        _tabItem.drawTab(_quadContent._title, _key == _aktivPos, _key);
                    }
                    else
                    {
                        _tabItem.clearTab();
                    }
                    _key++;
                }
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        /// <summary>
        /// Parses the strip's position and size the same way as the tab items do. A failure is
        /// logged, and myTabsData stays unset.
        /// </summary>
        void loadData(CQuadControlTabsData _data)
        {
            try
            {
                myLeft = Int32.Parse(_data.myLeft);
                myTop = Int32.Parse(_data.myTop);
                myWidth = Int32.Parse(_data.myWidth);
                myHeight = Int32.Parse(_data.myHeight);

                Width = myWidth;
                Height = myHeight;
                SetValue(Canvas.LeftProperty, (double)myLeft);
                SetValue(Canvas.TopProperty, (double)myTop);
                myTabsData = _data;
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        /// <summary>
        /// First creates every item and its frame icon on this strip, then adds the items as
        /// children. Each item's run is called only after the item is added, because it builds the
        /// pressed icon and title inside the item.
        /// </summary>
        public void run(CQuadControl.DelegateOnClickTab _onClickTab)
        {
            try
            {
                // Rahmen für alle Tabs
                if (myTabsData.myIcoTabEmptyName != null)
                {
                    myIcoTabEmpty = CIconVector.create(myTabsData.myIcoTabEmptyName, myWidth, myHeight, this);
                    myIcoTabEmpty.Visibility = Visibility.Collapsed;
                }

                // die Tabs
                foreach (CQuadControlTabItemData _tabItemData in myTabsData.myTabDataList)
                {
                    CQuadControlTabItem _tabItem = new CQuadControlTabItem(_tabItemData);
                    _tabItem.runTabIcon(this, myWidth, myHeight);
                    myTabList.Add(_tabItem);
                }
                foreach (CQuadControlTabItem _tabItem in myTabList)
                {
                    this.Children.Add(_tabItem);
                    _tabItem.run(_onClickTab);
                }
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }
    }
}
