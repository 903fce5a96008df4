/*
 * Provides a fixed-size canvas that panel contents draw on, optionally filled with a background
 * icon stretched to its full size. As a popup parent it pushes popups down by the tab bar height.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using dalnetix.UI;

using dalnetix;

namespace prileto_net
{
    internal class CQuadDisplay : Canvas, IPopupVisualParent
    {
        /// <summary>
        /// Never assigned, so the display always sits at 0,0 inside its panel.
        /// </summary>
        private int myLeft;
        private int myTop;
        public int myWidth;
        public int myHeight;
        private String myIcoBgName;
        private CIconVector myIcoBg;

        public CQuadDisplay(int _width, int _height, String _icoBgName)
        {
            myWidth = _width;
            myHeight = _height;
            myIcoBgName = _icoBgName;
        }

        double IPopupVisualParent.TopOffset { get { return CQuadControlTabs.TabHeight; } }

        public void run()
        {
            try
            {
                this.Width = myWidth;
                this.Height = myHeight;
                this.SetValue(Canvas.LeftProperty, (double)(myLeft));
                this.SetValue(Canvas.TopProperty, (double)(myTop));
                // The background is created only when an icon name was given.
                if (myIcoBgName != null)
                    myIcoBg = CIconVector.create(myIcoBgName, myWidth, myHeight, this);
            }
            catch (Exception err)
            {
                CLog.logError(this.GetType().FullName, err);
            }
        }
    }
}
