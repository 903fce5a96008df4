using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace dalnetix
{
    // Design XML: <click_xxx left="0" top="0" width="80" height="40" ico="bg.xaml" ico_sec="bg2.xaml" ico_down="down.xaml"
    //                        key="1" text="#key" [grid="g" layout="l"]/>
    // key: the code handed to the popup's onKeyUp/onKeyDown (create(..., key) overrides it); ico_sec is shown while
    // _secState is set; ico_down while pressed. With layout (and grid) left/top/width/height and ico come from the cell
    // "grid+layout" of CDesignLayouts. Only the attributes are read: the reader stays on the start tag.
    public class CPopupClickAreaData
    {
        public string myLeft = "0";
        public string myTop = "0";
        public string myWidth = "0";
        public string myHeight = "0";
        public string myBackgroundIcon;
        public string myOverlayIcon;
        public string mySecondIcon;
        public string myText;
        public int myKey;
        protected string layoutName = "";

        public CPopupClickAreaData(XmlReader xml)
        {
            xml.MoveToContent();
            string layout = xml.GetAttribute("layout");
            if (!string.IsNullOrEmpty(layout))
            {
                // A layout with a '+' after its first character is already a full cell name;
                // otherwise the grid is put in front, so grid="g" layout="l" looks up "g+l".
                layoutName = layout.IndexOf('+') > 0 ? layout : xml.GetAttribute("grid") + "+" + layout;
                CDesignCell cell = CDesignLayouts._item.getLayoutCell(layoutName);
                myLeft = cell.Left.ToString();
                myTop = cell.Top.ToString();
                myWidth = cell.Width.ToString();
                myHeight = cell.Height.ToString();
                myBackgroundIcon = cell.Icon;
            }
            // Explicit attributes win over the layout cell, so one area can shift or resize its
            // cell; when an attribute is absent, ?? keeps the cell value.
            myLeft = xml.GetAttribute("left") ?? myLeft;
            myTop = xml.GetAttribute("top") ?? myTop;
            myWidth = xml.GetAttribute("width") ?? myWidth;
            myHeight = xml.GetAttribute("height") ?? myHeight;
            myBackgroundIcon = xml.GetAttribute("ico") ?? myBackgroundIcon;
            myOverlayIcon = xml.GetAttribute("ico_down");
            mySecondIcon = xml.GetAttribute("ico_sec");
            myText = xml.GetAttribute("text");
            // A missing or non-numeric key leaves myKey at 0, because TryParse writes 0 when it
            // fails.
            int.TryParse(xml.GetAttribute("key"), out myKey);
            LoadAttributeAdditions(xml);
        }

        /// <summary>
        /// Hook for derived data classes to read more attributes from the same start tag. It runs
        /// last, so the base fields are already filled.
        /// </summary>
        protected virtual void LoadAttributeAdditions(XmlReader xml)
        {
        }
    }

    // A key area of a popup: reports press and release as key codes to its IPopupBase owner
    // (onKeyDown/onKeyUp; isPrimary is false in the secondary state, which the popups read as disabled), shows ico_down while pressed and ico_sec in the secondary state.
    public class CPopupClickArea : Canvas
    {
        private IPopupBase myOwner;
        private CPopupClickAreaData myData;
        private Panel myParent;
        private CIconVector myIcon;
        private CIconVector myOverlay;
        private CText myCaption;
        private int myKey;
        private bool mySecState;
        private bool myIsDown;

        /// <summary>
        /// Returns null for null data, so optional design entries can be passed straight through.
        /// _key replaces the key read from the XML.
        /// </summary>
        public static CPopupClickArea create(IPopupBase _owner, CPopupClickAreaData _data, Canvas _parent, int _key)
        {
            if (_data == null) return null;
            CPopupClickArea area = new CPopupClickArea(_owner, _data);
            area.myKey = _key;
            area.run(_parent);
            return area;
        }

        public static CPopupClickArea create(IPopupBase _owner, CPopupClickAreaData _data, Canvas _parent, int _key, string _caption)
        {
            CPopupClickArea area = create(_owner, _data, _parent, _key);
            // Set after create, because _text builds the caption only once run has set myParent.
            if (area != null) area._text = _caption;
            return area;
        }

        public CPopupClickArea(IPopupBase _owner, CPopupClickAreaData _data)
        {
            myOwner = _owner;
            myData = _data;
            myKey = _data.myKey;
        }

        public int _key
        {
            get { return myKey; }
        }

        public bool _secState
        {
            get { return mySecState; }
            set
            {
                mySecState = value;
                // Without ico_sec the icon stays as it is. The flag still changes and is still
                // reported as isPrimary false.
                if (myIcon != null && !string.IsNullOrEmpty(myData.mySecondIcon))
                    myIcon._icon = value ? myData.mySecondIcon : myData.myBackgroundIcon;
            }
        }

        public string _text
        {
            set
            {
                // The caption is built on first use, sized to the whole area and centred. Before
                // run, setting the text does nothing.
                if (myCaption == null && myParent != null)
                {
                    CTextData data = new CTextData(null, 0, 0, (int)Width, (int)Height);
                    data.Align = "center";
                    myCaption = CText.create(data, this);
                }
                if (myCaption != null) myCaption._text = value;
            }
        }

        public void run(Canvas _parent)
        {
            int value;
            myParent = _parent;
            // Values that do not parse place and size the area at 0.
            SetValue(LeftProperty, int.TryParse(myData.myLeft, out value) ? value : 0.0);
            SetValue(TopProperty, int.TryParse(myData.myTop, out value) ? value : 0.0);
            Width = int.TryParse(myData.myWidth, out value) ? value : 0;
            Height = int.TryParse(myData.myHeight, out value) ? value : 0;
            Background = Brushes.Transparent;

            if (!string.IsNullOrEmpty(myData.myBackgroundIcon))
                myIcon = CIconVector.create(mySecState && !string.IsNullOrEmpty(myData.mySecondIcon) ? myData.mySecondIcon
                                            : myData.myBackgroundIcon, (int)Width, (int)Height, this);
            if (!string.IsNullOrEmpty(myData.myOverlayIcon))
            {
                myOverlay = CIconVector.create(myData.myOverlayIcon, (int)Width, (int)Height, this);
                // The overlay is built hidden and is shown only between press and release or
                // leave.
                myOverlay.Visibility = Visibility.Hidden;
            }
            if (myData.myText != null) _text = myData.myText;

            // The area may already be in a panel, and a WPF element cannot be added to a second
            // parent.
            if (Parent == null) _parent.Children.Add(this);
            MouseLeftButtonDown += onMouseDown;
            MouseLeftButtonUp += onMouseUp;
            MouseLeave += onMouseLeave;
        }

        /// <summary>
        /// Undoes run: unhooks the mouse handlers, clears the children and removes the area from
        /// the canvas given to run.
        /// </summary>
        public void clear()
        {
            MouseLeftButtonDown -= onMouseDown;
            MouseLeftButtonUp -= onMouseUp;
            MouseLeave -= onMouseLeave;
            if (myIcon != null) { myIcon.clear(); myIcon = null; }
            if (myOverlay != null) { myOverlay.clear(); myOverlay = null; }
            if (myCaption != null) { myCaption.clear(); myCaption = null; }
            if (myParent != null) myParent.Children.Remove(this);
        }

        private void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            myIsDown = true;
            if (myOverlay != null) myOverlay.Visibility = Visibility.Visible;
            myOwner.onKeyDown(myKey, !_secState);
        }

        private void onMouseLeave(object sender, MouseEventArgs e)
        {
            myIsDown = false;
            if (myOverlay != null) myOverlay.Visibility = Visibility.Hidden;
        }

        private void onMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A release counts only if the press began here and the pointer has not left since.
            // Leaving cancels without an onKeyUp, even though onKeyDown was already sent.
            if (!myIsDown) return;
            onMouseLeave(sender, e);
            myOwner.onKeyUp(myKey, !_secState);
        }
    }
}
