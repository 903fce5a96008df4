/*
 * A single clickable tab, placed by the layout numbers in its data on a canvas with a transparent
 * background. The constructor positions it. runTabIcon then creates its selection frame on the
 * parent strip, and run creates the pressed icon and the title and hooks the mouse events.
 * Afterwards drawTab shows a content title or clearTab blanks the tab. A left-button press on an
 * active tab reports its key through the click delegate and shows the pressed icon until the
 * button is released or the mouse leaves.
 */
#pragma warning disable 1591

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using dalnetix;

namespace prileto_net
{
    internal class CQuadControlTabItem : Canvas
    {
        private int myLeft;
        private int myTop;
        private int myWidth;
        private int myHeight;
        CIconVector myIcoDown;
        CIconVector myIcoTab;
        /// <summary>
        /// True between a press and the following release or leave, so the pressed icon is hidden
        /// only once.
        /// </summary>
        bool myIsDown;
        /// <summary>
        /// Starts true; clearTab sets it false so presses on a blank tab report nothing.
        /// </summary>
        bool myIsAktiv = true;
        CText myTitel;
        /// <summary>
        /// Content index given by the last drawTab and passed to the click delegate.
        /// </summary>
        int myKey;
        CQuadControlTabItemData myTabItemData;
        CQuadControl.DelegateOnClickTab myOnClickTab;

        public CQuadControlTabItem(CQuadControlTabItemData _tabItemData)
        {
            loadData(_tabItemData);
        }

        /// <summary>
        /// Only the selected tab shows its frame icon; the title text is replaced and made visible
        /// in both cases.
        /// </summary>
        public void drawTab(string _text, bool _isSelected, int _key)
        {
            try
            {
                myKey = _key;
                myIsAktiv = true;
                if (myIcoTab != null)
                {
                    if (_isSelected)
                    {
                        myIcoTab.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        myIcoTab.Visibility = Visibility.Collapsed;
                    }
                }
                if (myTitel != null)
                {
                    myTitel._text = _text;
                    myTitel._visible = true;
                }
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        public void clearTab()
        {
            // Marking the tab inactive stops this_MouseLeftButtonDown from reporting the key of
            // content that is no longer shown.
            myIsAktiv = false;
            if (myIcoTab != null)
            {
                myIcoTab.Visibility = Visibility.Collapsed;
            }
            if (myTitel != null)
            {
                myTitel._visible = false;
            }
        }

        void loadData(CQuadControlTabItemData _data)
        {
            try
            {
                // A missing or non-numeric value makes Int32.Parse throw. The exception is logged
                // and the rest of this method is skipped, including storing the data.
                myLeft = Int32.Parse(_data.myLeft);
                myTop = Int32.Parse(_data.myTop);
                myWidth = Int32.Parse(_data.myWidth);
                myHeight = Int32.Parse(_data.myHeight);

                Width = myWidth;
                Height = myHeight;
                SetValue(Canvas.LeftProperty, (double)myLeft);
                SetValue(Canvas.TopProperty, (double)myTop);
                // Alpha 0 makes the brush fully transparent but still hit-testable in WPF, so
                // clicks anywhere in the tab's area reach the mouse handlers.
                Background = new SolidColorBrush(Color.FromArgb(0, 0x00, 0x00, 0x00));
                myTabItemData = _data;
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        public void runTabIcon(Canvas _canvas, int _width, int _height)
        {
            // Der "rote" oder "bunter" Rahmen für die einzelne Tabs
            if (myTabItemData.myIcoTabName != null)
            {
                // The frame is created with the size and canvas the caller passes, which is the
                // whole tab strip, not this tab.
                myIcoTab = CIconVector.create(myTabItemData.myIcoTabName, _width, _height, _canvas);
                myIcoTab.Visibility = Visibility.Collapsed;
            }
        }

        public void run(CQuadControl.DelegateOnClickTab _onClickTab)
        {
            try
            {
                myOnClickTab = _onClickTab;
                // Der "Ein- bzw Ausblender wenn man auf den Tab klickt (rote Tab)
                if (myTabItemData.myIcoDownName != null)
                {
                    // The pressed icon is sized to this tab and created on this tab's own canvas.
                    myIcoDown = CIconVector.create(myTabItemData.myIcoDownName, myWidth, myHeight, this);
                    myIcoDown.Visibility = Visibility.Collapsed;
                }

                // Der Text im Tab
                myTitel = CText.create(myTabItemData.myTitelData, this);
                if (myTitel != null)
                {
                    myTitel._visible = false;
                }

                // Each call adds the handlers again, so run is meant to be called once per tab.
                MouseLeftButtonDown += this_MouseLeftButtonDown;
                MouseLeftButtonUp += this_MouseLeftButtonUp;
                MouseLeave += this_MouseLeave;
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        public void this_MouseLeftButtonDown(object sender, MouseEventArgs args)
        {
            try
            {
                myIsDown = true;
                if (myIsAktiv)
                {
                    // The delegate is called before the pressed icon is shown; an exception from
                    // it is logged and the icon then stays hidden.
                    myOnClickTab(myKey);

                    // Wenn man in den Tab klickt dann wird ich der Ein- bzw Ausblender eingeblendet
                    if (myIcoDown != null)
                    {
                        myIcoDown.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        /// <summary>
        /// Leaving the tab while the button is held ends the press, so a later release elsewhere
        /// does not count.
        /// </summary>
        public void this_MouseLeave(object sender, EventArgs args)
        {
            try
            {
                if (myIsDown)
                {
                    myIsDown = false;

                    // Wenn die Mouse aus dem Bereich bewegt wird dann muss der "Ein- bzw Ausblender" ausgeblendet werden
                    if (myIcoDown != null)
                    {
                        myIcoDown.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        /// <summary>
        /// A release without an earlier press on this tab changes nothing.
        /// </summary>
        public void this_MouseLeftButtonUp(object sender, MouseEventArgs args)
        {
            try
            {
                if (myIsDown)
                {
                    myIsDown = false;

                    // Jetzt Wieder den "Ein- bzw Ausblender" wieder ausblenden
                    if (myIcoDown != null)
                    {
                        myIcoDown.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }
    }
}
