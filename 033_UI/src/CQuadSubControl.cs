using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace dalnetix
{
    // Design XML (client design, <quad_sub_control>): <quad_sub_control left="0" top="0" width="400" height="50" ico="bar.xaml">
    //   <btn_left .../> <btn_right .../> <btn_action1 .../> <btn_action2 .../> <txt .../> </quad_sub_control>
    // The buttons are CButtonData, the title CTextData, all relative to the bar.
    public class CQuadSubControlData
    {
        public int Left;
        public int Top;
        public int Width;
        public int Height;
        public string Icon;
        public CButtonData LeftData;
        public CButtonData RightData;
        public CButtonData Action1Data;
        public CButtonData Action2Data;
        public CTextData TextData;

        public CQuadSubControlData(XmlReader xml)
        {
            xml.MoveToContent();
            int.TryParse(xml.GetAttribute("left"), out Left);
            int.TryParse(xml.GetAttribute("top"), out Top);
            int.TryParse(xml.GetAttribute("width"), out Width);
            int.TryParse(xml.GetAttribute("height"), out Height);
            Icon = xml.GetAttribute("ico");
            // An empty element has no children and no end tag, so reading on would consume the
            // following siblings.
            if (xml.IsEmptyElement) return;
            string me = xml.Name;
            // Reads up to its own end tag. Child elements it does not know are skipped.
            while (xml.Read())
            {
                if (xml.NodeType == XmlNodeType.EndElement && xml.Name == me) return;
                if (xml.NodeType != XmlNodeType.Element) continue;
                switch (xml.Name)
                {
                    case "btn_left": LeftData = new CButtonData(xml); break;
                    case "btn_right": RightData = new CButtonData(xml); break;
                    case "btn_action1": Action1Data = new CButtonData(xml); break;
                    case "btn_action2": Action2Data = new CButtonData(xml); break;
                    case "txt": TextData = new CTextData(xml); break;
                }
            }
        }
    }

    // The title and navigation bar of a quad: previous/next buttons, a title and up to two action buttons.
    // The caller adds it to its display, then calls run.
    public class CQuadSubControl : Canvas
    {
        public delegate void DelegateOnClick();

        /// <summary>
        /// Static design data shared by every bar. It must be loaded before a bar is built;
        /// otherwise the bar stays unsized and run only logs.
        /// </summary>
        private static CQuadSubControlData defaultData;

        private CIconVector myBackground;
        private CButton myLeft;
        private CButton myRight;
        private CButton myAction1;
        private CButton myAction2;
        private CText myText;

        public static void loadDefaultData(XmlReader _xml)
        {
            defaultData = new CQuadSubControlData(_xml);
        }

        public CQuadSubControl()
        {
            if (defaultData == null) return;
            SetValue(LeftProperty, (double)defaultData.Left);
            SetValue(TopProperty, (double)defaultData.Top);
            Width = defaultData.Width;
            Height = defaultData.Height;
        }

        public bool _leftActive { set { if (myLeft != null) myLeft._active = value; } }
        public bool _rightActive { set { if (myRight != null) myRight._active = value; } }
        public string _text { set { if (myText != null) myText._text = value; } }

        public bool Action2Active
        {
            // True only when the button exists and is both active and visible.
            get { return myAction2 != null && myAction2._active && myAction2._visible; }
            set { if (myAction2 != null) { myAction2._active = value; myAction2._visible = value; } }
        }

        public bool NavigationActive
        {
            set
            {
                if (myLeft != null) myLeft._visible = value;
                if (myRight != null) myRight._visible = value;
            }
        }

        public void run(DelegateOnClick _onLeft, DelegateOnClick _onRight)
        {
            run(_onLeft, _onRight, null, null);
        }

        public void run(DelegateOnClick _onLeft, DelegateOnClick _onRight, DelegateOnClick _onAction1, DelegateOnClick _onAction2)
        {
            if (defaultData == null)
            {
                CLog.logError("Quad-FW", "CQuadSubControl: no <quad_sub_control> design data", null);
                return;
            }
            // The background is created first, so that it lies under the title and buttons added
            // after it.
            myBackground = CIconVector.create(defaultData.Icon, defaultData.Width, defaultData.Height, this);
            myText = CText.create(defaultData.TextData, this);
            myLeft = createButton(defaultData.LeftData, _onLeft);
            myRight = createButton(defaultData.RightData, _onRight);
            myAction1 = createButton(defaultData.Action1Data, _onAction1);
            myAction2 = createButton(defaultData.Action2Data, _onAction2);
        }

        public void clear()
        {
            if (myBackground != null) { myBackground.clear(); myBackground = null; }
            if (myText != null) { myText.clear(); myText = null; }
            if (myLeft != null) { myLeft.clear(); myLeft = null; }
            if (myRight != null) { myRight.clear(); myRight = null; }
            if (myAction1 != null) { myAction1.clear(); myAction1 = null; }
            if (myAction2 != null) { myAction2.clear(); myAction2 = null; }
            // The caller added the bar to its display, so it removes itself from whatever panel
            // now holds it.
            Panel parent = Parent as Panel;
            if (parent != null) parent.Children.Remove(this);
        }

        private CButton createButton(CButtonData _data, DelegateOnClick _onClick)
        {
            // A null handler means no button at all. The matching setters then do nothing, and
            // run(left, right) shows no action buttons.
            if (_onClick == null) return null;
            return CButton.create(_data, this, delegate { _onClick(); });
        }
    }
}
