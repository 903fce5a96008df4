using System;
using System.Windows.Controls;
using System.Xml;

namespace dalnetix
{
    // Design XML: <scroll left="0" top="0" width="10" height="300" ico="scroll_bg.xaml" ico_knob="scroll_knob.xaml"/>
    public class CPanelScrollData
    {
        public int Left;
        public int Top;
        public int Width;
        public int Height;
        public string Icon;
        public string IconKnob;

        public CPanelScrollData(XmlReader xml)
        {
            xml.MoveToContent();
            int.TryParse(xml.GetAttribute("left"), out Left);
            int.TryParse(xml.GetAttribute("top"), out Top);
            int.TryParse(xml.GetAttribute("width"), out Width);
            int.TryParse(xml.GetAttribute("height"), out Height);
            Icon = xml.GetAttribute("ico");
            IconKnob = xml.GetAttribute("ico_knob");
            // Children are skipped up to the end tag, leaving the reader there.
            if (xml.IsEmptyElement) return;
            string me = xml.Name;
            while (xml.Read())
            {
                if (xml.NodeType == XmlNodeType.EndElement && xml.Name == me) return;
            }
        }
    }

    // A scroll position indicator: the knob covers the visible rows of all rows. The caller adds it to its display.
    public class CPanelScroll : Canvas
    {
        private CPanelScrollData myData;
        private CIconVector myBackground;
        private CIconVector myKnob;
        /// <summary>
        /// Start at 1 so update never divides by zero. calcSize keeps both at least 1.
        /// </summary>
        private int myVisible = 1;
        private int myTotal = 1;
        private int myPos;

        public CPanelScroll(CPanelScrollData _data)
        {
            myData = _data;
            SetValue(LeftProperty, (double)_data.Left);
            SetValue(TopProperty, (double)_data.Top);
            Width = _data.Width;
            Height = _data.Height;
        }

        public int _pos
        {
            // Stored unclamped; update clamps it.
            set { myPos = value; update(); }
        }

        public void run()
        {
            // Both icons start at full size, and update then resizes and moves the knob.
            myBackground = CIconVector.create(myData.Icon, myData.Width, myData.Height, this);
            myKnob = CIconVector.create(myData.IconKnob, myData.Width, myData.Height, this);
            update();
        }

        public void clear()
        {
            if (myBackground != null) { myBackground.clear(); myBackground = null; }
            if (myKnob != null) { myKnob.clear(); myKnob = null; }
        }

        public void calcSize(int _visible, int _total)
        {
            myVisible = Math.Max(1, _visible);
            myTotal = Math.Max(1, _total);
            update();
        }

        private void update()
        {
            if (myKnob == null) return;
            // Hidden when all rows fit.
            Visibility = myTotal > myVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            // Clamped to 0..total-visible, so the knob never runs past the bottom.
            int pos = Math.Max(0, Math.Min(myPos, myTotal - myVisible));
            // Example: height 300, visible 10, total 40, pos 15 gives a knob height of 75 and a
            // top of 112 (112.5 truncated).
            myKnob._height = (int)(myData.Height * Math.Min(myVisible, myTotal) / (double)myTotal);
            myKnob._top = (int)(myData.Height * pos / (double)myTotal);
        }
    }
}
