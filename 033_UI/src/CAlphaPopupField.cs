using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using dalnetix.UI.Panel;

namespace dalnetix
{
    // Design XML: <header left="0" top="0" width="600" height="60" ico="header.xaml"> <txt_title .../> <txt_hint .../> </header>
    // (any element name; the texts relative to the header; without them the title fills the upper, the hint the lower half)
    public class CAlphaPopupHeaderData : CArea.Data
    {
        public CTextData TitleData;
        public CTextData HintData;

        public CAlphaPopupHeaderData(XmlReader xml)
            : base(xml)
        {
            // base(xml) reads the child texts, so these defaults apply only to texts the design
            // leaves out. For example, a 600 × 60 header gets a title at (8, 0) of 584 × 30 and a
            // hint at (8, 30) of 584 × 30; Height - Height / 2 gives an odd pixel to the hint.
            if (TitleData == null) TitleData = new CTextData(null, 8, 0, Width - 16, Height / 2);
            if (HintData == null) HintData = new CTextData(null, 8, Height / 2, Width - 16, Height - Height / 2);
        }

        protected override void LoadElement(XmlReader xml)
        {
            if (xml.Name == "txt_title") TitleData = new CTextData(xml);
            else if (xml.Name == "txt_hint") HintData = new CTextData(xml);
        }
    }

    // The title and hint line of an input popup.
    public class CAlphaPopupHeader : Canvas
    {
        private readonly CAlphaPopupHeaderData myData;
        private CIconVector myIcon;
        private CText myTitle;
        private CText myHint;
        private Panel myParent;

        public CAlphaPopupHeader(CAlphaPopupHeaderData _data)
        {
            myData = _data;
        }

        public string _title
        {
            set { if (myTitle != null) myTitle._text = value; }
        }

        public string _hint
        {
            set { if (myHint != null) myHint._text = value; }
        }

        public void run(Canvas _parent)
        {
            if (myData == null) return;
            myParent = _parent;
            SetValue(LeftProperty, (double)myData.Left);
            SetValue(TopProperty, (double)myData.Top);
            Width = myData.Width;
            Height = myData.Height;
            myIcon = CIconVector.create(myData.Icon, myData.Width, myData.Height, this);
            myTitle = CText.create(myData.TitleData, this);
            myHint = CText.create(myData.HintData, this);
            // The header is added to the parent only once; a repeated run does not add it twice.
            if (Parent == null) _parent.Children.Add(this);
        }

        public void clear()
        {
            Children.Clear();
            myIcon = null;
            myTitle = myHint = null;
            if (myParent != null) myParent.Children.Remove(this);
        }
    }

    // Design XML: <field left="0" top="0" width="500" height="40" ico="field.xaml" ico_focus="field_focus.xaml"
    //                    ico_disabled="field_off.xaml" caption="#key" password="false" align="left|center|right">
    //               <txt_caption .../> <txt_value .../> </field>
    // (any element name; the texts relative to the field; without them the caption takes the left 40 %, the value the rest)
    public class CAlphaPopupFieldData : CArea.Data
    {
        public string IconFocus, IconDisabled;
        public string Caption;
        public bool Password;
        public string Align;
        public CTextData CaptionData;
        public CTextData ValueData;

        public CAlphaPopupFieldData(XmlReader xml)
            : base(xml)
        {
            // Splits at two fifths of the width. A field 500 wide gives split 200: the caption
            // sits at x 8 and is 184 wide, the value at x 200 and 292 wide.
            int split = Width * 2 / 5;
            if (CaptionData == null) CaptionData = new CTextData(null, 8, 0, split - 16, Height);
            if (ValueData == null) ValueData = new CTextData(null, split, 0, Width - split - 8, Height);
        }

        protected override void LoadAttributeAdditions(XmlReader xml)
        {
            IconFocus = xml.GetAttribute("ico_focus");
            IconDisabled = xml.GetAttribute("ico_disabled");
            Caption = xml.GetAttribute("caption");
            // A missing or invalid password attribute means false.
            bool.TryParse(xml.GetAttribute("password"), out Password);
            Align = xml.GetAttribute("align");
        }

        protected override void LoadElement(XmlReader xml)
        {
            if (xml.Name == "txt_caption") CaptionData = new CTextData(xml);
            else if (xml.Name == "txt_value") ValueData = new CTextData(xml);
        }
    }

    // A text field of an input popup: caption and value; takes the keyboard's characters while it has the focus
    // (a click on it gives it the focus). A disabled field takes no input (its value is set by the dialog, e.g. a list).
    public class CAlphaPopupField : Canvas, IAlphaField
    {
        private static readonly string[] alignments = { "left", "center", "right" };

        private readonly CAlphaPopupFieldData myData;
        private readonly IAlphaFieldContainer myContainer;
        private readonly int myKey;
        private CIconVector myIcon;
        private CText myCaption;
        private CText myValueText;
        private Panel myParent;
        private string myValue = string.Empty;
        private string myCaptionText;
        private bool myFocus;
        private bool myDisabled;
        private bool myPassword;
        private int myTextAlign;

        public CAlphaPopupField(CAlphaPopupFieldData _data, IAlphaFieldContainer _container, int _key)
        {
            myData = _data;
            myContainer = _container;
            myKey = _key;
            myCaptionText = _data.Caption;
            myPassword = _data.Password;
            // An unknown or missing align gives index -1, which becomes 0 (left).
            myTextAlign = Math.Max(0, Array.IndexOf(alignments, _data.Align));
            MouseLeftButtonUp += onClick;
        }

        // the field's number in its input list (handed to the container with a keyboard command)
        public int _key
        {
            get { return myKey; }
        }

        public string _caption
        {
            get { return myCaptionText; }
            set { myCaptionText = value; if (myCaption != null) myCaption._text = value; }
        }

        public string _value
        {
            get { return myValue; }
            // Null is stored as an empty string, so Length and concatenation below always work.
            set { myValue = value ?? string.Empty; showValue(); }
        }

        public bool _isDisabled
        {
            get { return myDisabled; }
            set { myDisabled = value; showState(); }
        }

        public bool _isPassword
        {
            get { return myPassword; }
            set { myPassword = value; showValue(); }
        }

        // 0 left, 1 centre, 2 right
        public int _textAlign
        {
            get { return myTextAlign; }
            set
            {
                // Clamped to an index into alignments.
                myTextAlign = Math.Max(0, Math.Min(2, value));
                if (myValueText == null) return;
                // The alignment is fixed when the value text is created, so the text is built
                // again.
                Children.Remove(myValueText);
                createValueText();
            }
        }

        public bool _focus
        {
            get { return myFocus; }
            set { myFocus = value; showState(); showValue(); }
        }

        public void run(Canvas _parent)
        {
            myParent = _parent;
            SetValue(LeftProperty, (double)myData.Left);
            SetValue(TopProperty, (double)myData.Top);
            Width = myData.Width;
            Height = myData.Height;
            // A non-null background makes the whole field area take clicks, not only its drawn
            // parts.
            Background = System.Windows.Media.Brushes.Transparent;
            myIcon = CIconVector.create(myData.Icon, myData.Width, myData.Height, this);
            myCaption = CText.create(myData.CaptionData, this);
            myCaption._text = myCaptionText;
            createValueText();
            showState();
            if (Parent == null) _parent.Children.Add(this);
        }

        public void clear()
        {
            // The keyboard focus is dropped first so that typing cannot reach a removed field.
            if (CTastatur._item._focus == this) CTastatur._item._focus = null;
            CAlphaPopupBase owner = myContainer as CAlphaPopupBase;
            if (owner != null) owner.removeField(this);
            Children.Clear();
            myIcon = null;
            myCaption = myValueText = null;
            if (myParent != null) myParent.Children.Remove(this);
        }

        public void onKeyboardChar(string _char)
        {
            // A disabled field ignores typed characters; every accepted character is reported to
            // the container.
            if (myDisabled || string.IsNullOrEmpty(_char)) return;
            _value = myValue + _char;
            myContainer.onValueChanged();
        }

        // Back and clear edit the value; every other command goes to the container (e.g. next field).
        public void onKeyboardCmd(int _cmd)
        {
            switch (_cmd)
            {
                case CTastatur.CMD_BACK:
                    // Back or clear on an empty value changes nothing and reports nothing.
                    if (myDisabled || myValue.Length == 0) return;
                    _value = myValue.Substring(0, myValue.Length - 1);
                    myContainer.onValueChanged();
                    break;
                case CTastatur.CMD_CLEAR:
                    if (myDisabled || myValue.Length == 0) return;
                    _value = string.Empty;
                    myContainer.onValueChanged();
                    break;
                default:
                    myContainer.onKeyboardCmd(_cmd, myKey);
                    break;
            }
        }

        private void createValueText()
        {
            CTextData d = myData.ValueData;
            // The design data is copied so that setting Align does not change the shared ValueData
            // used by other fields.
            CTextData data = new CTextData(null, d.Left, d.Top, d.Width, d.Height);
            data.Font = d.Font;
            data.Size = d.Size;
            data.Color = d.Color;
            data.Bold = d.Bold;
            data.Italic = d.Italic;
            data.VAlign = d.VAlign;
            data.Align = alignments[myTextAlign];
            myValueText = CText.create(data, this);
            showValue();
        }

        private void showValue()
        {
            if (myValueText == null) return;
            // A password shows one asterisk per character. The trailing "|" appears only while the
            // field has the focus and is enabled.
            string text = myPassword ? new string('*', myValue.Length) : myValue;
            myValueText._text = myFocus && !myDisabled ? text + "|" : text;
        }

        private void showState()
        {
            if (myIcon != null)
            {
                // Order of precedence: disabled icon, then focus icon, then the normal icon.
                string icon = myDisabled && myData.IconDisabled != null ? myData.IconDisabled
                            : myFocus && !myDisabled && myData.IconFocus != null ? myData.IconFocus : myData.Icon;
                myIcon._icon = icon;
            }
            // A disabled field without its own disabled icon is dimmed to 60 % opacity instead.
            Opacity = myDisabled && myData.IconDisabled == null ? 0.6 : 1.0;
        }

        private void onClick(object sender, MouseButtonEventArgs e)
        {
            // A click on a disabled field leaves the focus unchanged.
            if (!myDisabled) CTastatur._item._focus = this;
        }
    }
}
