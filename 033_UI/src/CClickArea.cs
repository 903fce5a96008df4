using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace dalnetix
{
    // Design XML: <click_area left="0" top="0" width="100" height="100"/>
    // Only the attributes are read and the reader stays on the start tag: derived data classes (e.g. a frame's Data)
    // read the element's children themselves.
    public class CClickAreaData
    {
        private int left;
        private int top;
        private int width;
        private int height;

        public int Left { get { return left; } }
        public int Top { get { return top; } }
        public int Width { get { return width; } }
        public int Height { get { return height; } }

        /// <summary>
        /// No HasAttributes check is needed: a missing attribute gives null, TryParse fails, and
        /// the value is 0.
        /// </summary>
        public CClickAreaData(XmlReader xml)
        {
            xml.MoveToContent();
            int.TryParse(xml.GetAttribute("left"), out left);
            int.TryParse(xml.GetAttribute("top"), out top);
            int.TryParse(xml.GetAttribute("width"), out width);
            int.TryParse(xml.GetAttribute("height"), out height);
        }
    }

    // A transparent area on a Canvas that reports a click (press and release inside) with its position.
    // The caller adds it to its parent; the area also serves as the parent of a frame's icons and texts.
    public class CClickArea : Canvas
    {
        private Action<Point> myOnClick;
        private bool myActive = true;
        private bool myIsDown;

        public CClickArea(CClickAreaData _data)
        {
            SetValue(LeftProperty, (double)_data.Left);
            SetValue(TopProperty, (double)_data.Top);
            Size(_data.Width, _data.Height);
            // A transparent background makes the whole rectangle receive mouse events.
            Background = Brushes.Transparent;
            // A press while inactive does not arm the area.
            MouseLeftButtonDown += delegate { myIsDown = myActive; };
            // Leaving the area between press and release cancels the click.
            MouseLeave += delegate { myIsDown = false; };
            MouseLeftButtonUp += onMouseUp;
        }

        public bool Active
        {
            get { return myActive; }
            set { myActive = value; }
        }

        public void Size(int _width, int _height)
        {
            Width = _width;
            Height = _height;
        }

        public void run(Action<Point> _onClick)
        {
            myOnClick = _onClick;
        }

        /// <summary>
        /// Removes the children (e.g. a frame's icons and texts) but not the area itself. Its
        /// parent is the caller's to manage.
        /// </summary>
        public void clear()
        {
            myOnClick = null;
            Children.Clear();
        }

        private void onMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!myIsDown) return;
            myIsDown = false;
            // Deactivating between press and release suppresses the click. The point is relative
            // to the area's top-left corner.
            if (myActive && myOnClick != null) myOnClick(e.GetPosition(this));
        }
    }
}
