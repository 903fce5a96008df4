using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace dalnetix
{
    // Design XML: <btn left="0" top="0" width="60" height="40" ico="btn.xaml" ico_down="btn_down.xaml"
    //                  ico_inactive="btn_off.xaml" text="#key"> [<txt .../>] </btn>
    // ico_down is shown while pressed, ico_inactive while not _active (else ico, dimmed). The optional <txt> child
    // (CTextData, relative to the button) styles the caption; without it the caption is centred on the button.
    public class CButtonData
    {
        public int Left;
        public int Top;
        public int Width;
        public int Height;
        public string Icon;
        public string IconDown;
        public string IconInactive;
        public CTextData TextData;

        public CButtonData(XmlReader xml)
        {
            xml.MoveToContent();
            string text = null;
            // Without attributes, text stays null, so the default caption has no text.
            if (xml.HasAttributes)
            {
                // A missing or non-numeric attribute gives 0, since TryParse sets its out value to
                // 0 on failure.
                int.TryParse(xml.GetAttribute("left"), out Left);
                int.TryParse(xml.GetAttribute("top"), out Top);
                int.TryParse(xml.GetAttribute("width"), out Width);
                int.TryParse(xml.GetAttribute("height"), out Height);
                Icon = xml.GetAttribute("ico");
                IconDown = xml.GetAttribute("ico_down");
                IconInactive = xml.GetAttribute("ico_inactive");
                text = xml.GetAttribute("text");
            }
            // Children are read up to this element's own end tag, so the reader ends there. For an
            // empty element it stays on the start tag.
            if (!xml.IsEmptyElement)
            {
                string me = xml.Name;
                while (xml.Read())
                {
                    // A later <txt> replaces an earlier one.
                    if (xml.NodeType == XmlNodeType.Element && xml.Name == "txt") TextData = new CTextData(xml);
                    else if (xml.NodeType == XmlNodeType.EndElement && xml.Name == me) break;
                }
            }
            // Without <txt>, the caption spans the whole button from 0,0 and is centred.
            if (TextData == null)
            {
                TextData = new CTextData(text, 0, 0, Width, Height);
                TextData.Align = "center";
            }
            else if (text != null) TextData.myText = text;
        }
    }

    // A push button on a Canvas: icon, caption, pressed and inactive state; fires its delegate on release.
    public class CButton : Canvas
    {
        public delegate void DelegateOnClick();
        public delegate void DelegateOnClickKey(int _key);

        private CButtonData myData;
        private CIconVector myIcon;
        private CText myCaption;
        private Panel myParent;
        private DelegateOnClick myOnClick;
        private DelegateOnClickKey myOnClickKey;
        private int myKey;
        private bool myActive = true;
        private bool myIsDown;

        public static CButton create(CButtonData _data, Canvas _parent, DelegateOnClick _onClick)
        {
            // Null data gives a null button, so callers must check the result.
            if (_data == null) return null;
            CButton button = new CButton(_data);
            button.run(_parent, _onClick);
            return button;
        }

        public static CButton create(CButtonData _data, Canvas _parent, DelegateOnClickKey _onClick, int _key)
        {
            if (_data == null) return null;
            CButton button = new CButton(_data);
            button.run(_parent, _onClick, _key);
            return button;
        }

        public CButton(CButtonData _data)
        {
            myData = _data;
            // Canvas attached properties: the position only takes effect inside a Canvas.
            SetValue(LeftProperty, (double)_data.Left);
            SetValue(TopProperty, (double)_data.Top);
            Width = _data.Width;
            Height = _data.Height;
            // A transparent (not null) background makes the whole area hit-testable, not just the
            // drawn parts of the icon.
            Background = Brushes.Transparent;
            MouseLeftButtonDown += onMouseDown;
            MouseLeftButtonUp += onMouseUp;
            MouseLeave += onMouseLeave;
        }

        public string _text
        {
            // Ignored until run has created the caption.
            set { if (myCaption != null) myCaption._text = value; }
        }

        public bool _active
        {
            get { return myActive; }
            // Changing the state cancels a pending press, so a release after re-activation does
            // not fire.
            set { myActive = value; myIsDown = false; showState(); }
        }

        public bool _visible
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        public void run(Canvas _parent, DelegateOnClick _onClick)
        {
            myOnClick = _onClick;
            run(_parent);
        }

        public void run(Canvas _parent, DelegateOnClickKey _onClick, int _key)
        {
            myOnClickKey = _onClick;
            myKey = _key;
            run(_parent);
        }

        private void run(Canvas _parent)
        {
            myParent = _parent;
            // run may be called again, e.g. with another delegate. The Parent and null checks stop
            // a second add and keep the existing icon and caption.
            if (Parent == null) _parent.Children.Add(this);
            if (myIcon == null) myIcon = CIconVector.create(myData.Icon, (int)Width, (int)Height, this);
            if (myCaption == null) myCaption = CText.create(myData.TextData, this);
            showState();
        }

        public void clear()
        {
            if (myIcon != null) { myIcon.clear(); myIcon = null; }
            if (myCaption != null) { myCaption.clear(); myCaption = null; }
            // myParent is only set by run, so clear before run leaves the button where it is. Icon
            // and caption are nulled so a later run recreates them.
            if (myParent != null) myParent.Children.Remove(this);
        }

        /// <summary>
        /// Priority: inactive icon, then pressed icon, then ico. An inactive button without
        /// ico_inactive shows ico at opacity 0.4.
        /// </summary>
        private void showState()
        {
            if (myIcon == null) return;
            string icon = myData.Icon;
            if (!myActive && !string.IsNullOrEmpty(myData.IconInactive)) icon = myData.IconInactive;
            else if (myIsDown && !string.IsNullOrEmpty(myData.IconDown)) icon = myData.IconDown;
            myIcon._icon = icon;
            Opacity = (myActive || !string.IsNullOrEmpty(myData.IconInactive)) ? 1.0 : 0.4;
        }

        private void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            // An inactive button never arms, so no later release can fire it.
            if (!myActive) return;
            myIsDown = true;
            // Marked handled so ancestors, e.g. a click area below, do not also react to this
            // press.
            e.Handled = true;
            showState();
        }

        private void onMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving while pressed cancels the click. Coming back and releasing does not fire.
            if (!myIsDown) return;
            myIsDown = false;
            showState();
        }

        private void onMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only a release that follows a press on this button counts.
            if (!myIsDown) return;
            myIsDown = false;
            e.Handled = true;
            showState();
            // The state is reset before the delegates run, since a delegate may clear the button.
            if (!myActive) return;
            // Each run form sets its own delegate without clearing the other. If both were set,
            // both fire.
            if (myOnClick != null) myOnClick();
            if (myOnClickKey != null) myOnClickKey(myKey);
        }
    }
}
