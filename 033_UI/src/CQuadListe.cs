using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace dalnetix
{
    // One line of a CQuadListe: icon, first and (in two-line lists) second text.
    public class CListeDataItem
    {
        public string myIcon;
        public string myText1;
        public string myText2;
    }

    // Design XML (client design, <quad_liste_full>):
    // <quad_liste_full left="0" top="0" width="400" height="360" lines="6" ico_line="line.xaml" ico_line_down="line_down.xaml">
    //   <ico .../> <txt .../> <txt1 .../> <txt2 .../>      icon, one-line text, two-line texts of a line (relative to the line)
    //   <btn_back .../> <btn_home .../> <btn_up .../> <btn_down .../>   CButtonData, relative to the list
    // </quad_liste_full>
    // A line is height/lines high. The list that is not "full" leaves its first line free for a header.
    public class CQuadListeData
    {
        public int Left;
        public int Top;
        public int Width;
        public int Height;
        public int Lines = 6;
        public string LineIcon;
        public string LineIconDown;
        public CIconVectorData IconData;
        public CTextData TextData;
        public CTextData Text1Data;
        public CTextData Text2Data;
        public CButtonData BackData;
        public CButtonData HomeData;
        public CButtonData UpData;
        public CButtonData DownData;

        public CQuadListeData(XmlReader xml)
        {
            xml.MoveToContent();
            int.TryParse(xml.GetAttribute("left"), out Left);
            int.TryParse(xml.GetAttribute("top"), out Top);
            int.TryParse(xml.GetAttribute("width"), out Width);
            int.TryParse(xml.GetAttribute("height"), out Height);
            // Lines that are missing, non-numeric or below 1 fall back to 6, which keeps the line
            // height division from dividing by zero.
            if (!int.TryParse(xml.GetAttribute("lines"), out Lines) || Lines < 1) Lines = 6;
            LineIcon = xml.GetAttribute("ico_line");
            LineIconDown = xml.GetAttribute("ico_line_down");
            // An empty element has no children and no end tag, so reading on would consume the
            // following siblings.
            if (xml.IsEmptyElement) return;
            string me = xml.Name;
            // Reads up to its own end tag and leaves the reader there. Child elements it does not
            // know are skipped.
            while (xml.Read())
            {
                if (xml.NodeType == XmlNodeType.EndElement && xml.Name == me) return;
                if (xml.NodeType != XmlNodeType.Element) continue;
                switch (xml.Name)
                {
                    case "ico": IconData = new CIconVectorData(xml); break;
                    case "txt": TextData = new CTextData(xml); break;
                    case "txt1": Text1Data = new CTextData(xml); break;
                    case "txt2": Text2Data = new CTextData(xml); break;
                    case "btn_back": BackData = new CButtonData(xml); break;
                    case "btn_home": HomeData = new CButtonData(xml); break;
                    case "btn_up": UpData = new CButtonData(xml); break;
                    case "btn_down": DownData = new CButtonData(xml); break;
                }
            }
        }
    }

    // The scrolling list view of a quad. Callbacks get (topLine, clickLine): clickLine is the item index,
    // -1 for the back button, -2 for the home button.
    public class CQuadListe
    {
        /// <summary>
        /// Static design data shared by every list. show refuses to build anything until
        /// loadListeDataDefault has run.
        /// </summary>
        private static CQuadListeData defaultData;

        private Canvas myParent;
        private Canvas myCanvas;
        private List<Canvas> myLines = new List<Canvas>();
        private List<CListeDataItem> myItems = new List<CListeDataItem>();
        private CButtonData myActionData;
        private CButton myBack, myHome, myUp, myDown;
        private Action<int, int> myOnLineClick;
        private Action<int, int> myOnActionClick;
        private bool myTwoLines;
        private int myFirstLine;
        private int myTopLine;

        public static void loadListeDataDefault(XmlReader _xml)
        {
            defaultData = new CQuadListeData(_xml);
        }

        public int _topLine
        {
            get { return myTopLine; }
        }

        private int visibleLines
        {
            // A list that is not full loses its header row; for example, 6 lines gives 5 visible.
            get { return defaultData.Lines - myFirstLine; }
        }

        public void show(Canvas _parent, bool _showHome, CButtonData _actionData, bool _full, bool _twoLines)
        {
            if (defaultData == null)
            {
                CLog.logError("Quad-FW", "CQuadListe: no <quad_liste_full> design data", null);
                return;
            }
            myParent = _parent;
            myActionData = _actionData;
            myTwoLines = _twoLines;
            // A list that is not full starts its items on row 1, leaving row 0 for a header.
            myFirstLine = _full ? 0 : 1;
            myCanvas = new Canvas();
            myCanvas.SetValue(Canvas.LeftProperty, (double)defaultData.Left);
            myCanvas.SetValue(Canvas.TopProperty, (double)defaultData.Top);
            myCanvas.Width = defaultData.Width;
            myCanvas.Height = defaultData.Height;
            _parent.Children.Add(myCanvas);

            myBack = CButton.create(defaultData.BackData, myCanvas, delegate { lineClick(-1); });
            myHome = _showHome ? CButton.create(defaultData.HomeData, myCanvas, delegate { lineClick(-2); }) : null;
            // Up and down move one page; scrollTo clamps the result.
            myUp = CButton.create(defaultData.UpData, myCanvas, delegate { scrollTo(myTopLine - visibleLines); });
            myDown = CButton.create(defaultData.DownData, myCanvas, delegate { scrollTo(myTopLine + visibleLines); });
            // The back button stays hidden until setDataList asks for it.
            EnableBackButton(false);
            enableScroll();
        }

        public void EnableBackButton(bool _enable)
        {
            if (myBack != null) { myBack._active = _enable; myBack._visible = _enable; }
        }

        public void setDataList(List<CListeDataItem> _items, int _pos, Action<int, int> _onLineClick)
        {
            setDataList(_items, _pos, _onLineClick, null, false);
        }

        public void setDataList(List<CListeDataItem> _items, int _pos, Action<int, int> _onLineClick, Action<int, int> _onActionClick, bool _back)
        {
            // Null items are treated as an empty list.
            myItems = _items ?? new List<CListeDataItem>();
            myOnLineClick = _onLineClick;
            myOnActionClick = _onActionClick;
            EnableBackButton(_back);
            // Before show there is no canvas, so the items are only stored and no lines are built.
            if (myCanvas != null) scrollTo(_pos);
        }

        public void clear(Canvas _parent)
        {
            clearLines();
            foreach (CButton button in new CButton[] { myBack, myHome, myUp, myDown })
                if (button != null) button.clear();
            myBack = myHome = myUp = myDown = null;
            if (myCanvas != null) _parent.Children.Remove(myCanvas);
            myCanvas = null;
        }

        // Shows the items from _pos on (clamped so that the last page is full).
        private void scrollTo(int _pos)
        {
            // Clamped so the last page is full: 12 items, 5 visible and _pos 10 give min(10, 7) =
            // 7, showing items 7..11. With fewer items than visible lines the result is 0.
            myTopLine = Math.Max(0, Math.Min(_pos, myItems.Count - visibleLines));
            clearLines();
            // Divides by all Lines, not the visible ones, so a header row keeps the same height.
            // For example, 360 / 6 = 60; any remainder in pixels stays unused.
            int lineHeight = defaultData.Height / defaultData.Lines;
            for (int i = 0; i < visibleLines && myTopLine + i < myItems.Count; i++)
                myLines.Add(createLine(myItems[myTopLine + i], myTopLine + i, (myFirstLine + i) * lineHeight, lineHeight));
            enableScroll();
        }

        private Canvas createLine(CListeDataItem _item, int _index, int _top, int _height)
        {
            Canvas line = new Canvas();
            line.SetValue(Canvas.TopProperty, (double)_top);
            line.Width = defaultData.Width;
            line.Height = _height;
            line.Background = System.Windows.Media.Brushes.Transparent;
            myCanvas.Children.Add(line);

            CIconVector background = CIconVector.create(defaultData.LineIcon, defaultData.Width, _height, line);
            if (defaultData.IconData != null && !string.IsNullOrEmpty(_item.myIcon))
                CIconVector.create(defaultData.IconData, line)._icon = _item.myIcon;
            if (myTwoLines)
            {
                // Each mode falls back to the other text design: two-line lists use txt1, else
                // txt; one-line lists use txt, else txt1.
                CText text1 = CText.create(defaultData.Text1Data ?? defaultData.TextData, line);
                if (text1 != null) text1._text = _item.myText1;
                CText text2 = CText.create(defaultData.Text2Data, line);
                if (text2 != null) text2._text = _item.myText2;
            }
            else
            {
                CText text = CText.create(defaultData.TextData ?? defaultData.Text1Data, line);
                if (text != null) text._text = _item.myText1;
            }
            if (myActionData != null && myOnActionClick != null)
                CButton.create(myActionData, line, delegate { myOnActionClick(myTopLine, _index); });

            // Pressing shows the down icon, or the normal icon if there is none. Leaving restores
            // the normal icon.
            line.MouseLeftButtonDown += delegate { background._icon = defaultData.LineIconDown ?? defaultData.LineIcon; };
            line.MouseLeave += delegate { background._icon = defaultData.LineIcon; };
            line.MouseLeftButtonUp += delegate
            {
                background._icon = defaultData.LineIcon;
                // Reports the absolute item index, not the row on screen.
                lineClick(_index);
            };
            return line;
        }

        private void clearLines()
        {
            foreach (Canvas line in myLines)
            {
                // Works on a copy, so children can leave line.Children while they are being
                // cleared.
                foreach (UIElement child in new List<UIElement>(line.Children.OfType<UIElement>()))
                {
                    if (child is CIconVector) ((CIconVector)child).clear();
                    else if (child is CButton) ((CButton)child).clear();
                }
                if (myCanvas != null) myCanvas.Children.Remove(line);
            }
            myLines.Clear();
        }

        private void enableScroll()
        {
            if (myUp != null) myUp._active = myTopLine > 0;
            // Down stays active while items remain below the current page.
            if (myDown != null) myDown._active = myTopLine + visibleLines < myItems.Count;
        }

        private void lineClick(int _line)
        {
            // topLine is passed so the caller can return to the same page through setDataList.
            if (myOnLineClick != null) myOnLineClick(myTopLine, _line);
        }
    }
}
