/*
 * Builds an icon and two texts inside the tile's click area when the tile starts, all from one
 * static design record read once from the client design. The icon name, caption and value are kept
 * in fields, so callers can set them before Start or after Stop. Start creates the controls and
 * pushes the stored values into them, and Stop clears the controls and drops them. The design
 * loader also fills the base classes' static design slots if they are still empty.
 */
using System.Xml;

namespace dalnetix.UI.Frame
{
    // A clickable tile of a list: an icon, a caption and a value text, laid out from the client design
    // (<frames><frame_item ...>). Derived tiles set IconName, Caption and Value and handle Show(Point).
    public abstract class CListItemFrame : CClickableFrame
    {
        /// <summary>
        /// This field hides the base field and is shared by all instances; LoadDesignData keeps
        /// only the first record it reads.
        /// </summary>
        protected static new Data data;

        private CIconVector icon;
        private CText caption;
        private CText value;
        private string iconName, captionText, valueText;

        public static new void LoadDesignData(XmlReader xml)
        {
            if (data == null)
                data = new Data(xml);

            // This Data derives from both bases, so the same object can fill their empty slots; a
            // slot that is already set keeps its earlier record.
            if (CClickableFrame.data == null)
                CClickableFrame.data = data;

            if (CFrame.data == null)
                CFrame.data = data;
        }

        public string IconName
        {
            get { return iconName; }
            // The value is always stored, and it reaches the icon only while Start's controls
            // exist.
            set { iconName = value; if (icon != null) icon._icon = value; }
        }

        public string Caption
        {
            get { return captionText; }
            set { captionText = value; if (caption != null) caption._text = value; }
        }

        public string Value
        {
            get { return valueText; }
            set { valueText = value; if (this.value != null) this.value._text = value; }
        }

        public override void Start()
        {
            base.Start();
            // Without design data or a click area no controls are built, but the properties still
            // keep their values.
            if (data == null || Area == null) return;

            icon = CIconVector.create(data.IconData, Area);
            caption = CText.create(data.CaptionData, Area);
            value = CText.create(data.ValueData, Area);
            // Reassigning pushes the values that were set before Start into the newly created
            // controls.
            IconName = iconName;
            Caption = captionText;
            Value = valueText;
        }

        public override void Stop()
        {
            if (icon != null) icon.clear();
            if (caption != null) caption.clear();
            if (value != null) value.clear();
            // Nulling the controls after clearing means later setter calls update only the fields.
            icon = null;
            caption = value = null;
            base.Stop();
        }

        // Design XML: <frame_item left top width height config_bg> <click_area left top width height ico_mark/>
        //   <icon .../> <txt_caption .../> <txt_value .../> </frame_item>   (icon and texts relative to the click area)
        protected new class Data : CClickableFrame.Data
        {
            public Data(XmlReader xml)
                : base(xml)
            { }

            public CIconVectorData IconData { get; private set; }
            public CTextData CaptionData { get; private set; }
            public CTextData ValueData { get; private set; }

            /// <summary>
            /// The loop reads to the end of the reader it is given and matches the three known
            /// elements by name.
            /// </summary>
            protected override void LoadDataAdditions(XmlReader xml)
            {
                while (xml.Read())
                {
                    if (xml.NodeType != XmlNodeType.Element) continue;
                    switch (xml.Name)
                    {
                        case "icon": IconData = new CIconVectorData(xml); break;
                        case "txt_caption": CaptionData = new CTextData(xml); break;
                        case "txt_value": ValueData = new CTextData(xml); break;
                        default:
                            // Any other element goes to the base loader through a subtree reader,
                            // so the base sees only that element; disposing the subtree reader
                            // leaves the outer reader on that element's end.
                            using (XmlReader sub = xml.ReadSubtree())
                                base.LoadDataAdditions(sub);
                            break;
                    }
                }
            }
        }
    }
}
