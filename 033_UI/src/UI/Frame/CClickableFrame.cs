/*
 * Frame with a clickable area that calls Show on click, and a highlight image that Mark and Unmark
 * toggle. Start creates both only when the design data has a click_area element, so Area and
 * HightlightBackground can be null. Stop clears them and removes the area from the canvas.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using dalnetix.UI.Extension;

namespace dalnetix.UI.Frame
{
    public abstract class CClickableFrame : CFrame, IMarkableCanvas
    {
        /// <summary>
        /// This hides CFrame.data. LoadDesignData copies the same object there if it is empty.
        /// </summary>
        protected static Data data;

        private CClickArea area;

        private CIconVector hightlightBackground;

        protected abstract void Show(Point point);

        public CClickableFrame()
        { }

        protected CClickArea Area
        {
            get { return area; }
        }

        protected CIconVector HightlightBackground
        {
            get { return hightlightBackground; }
        }

        public static new void LoadDesignData(XmlReader xml)
        {
            if (data == null)
                data = new Data(xml);

            if (CFrame.data == null)
                CFrame.data = data;
        }

        public override void Start()
        {
            try
            {
                // Start reads data without a null check, so LoadDesignData must have run first.
                if (data.AreaData != null)
                {
                    area = new CClickArea(data.AreaData);
                    Children.Add(area);

                    // Show is registered as the click callback.
                    area.run(Show);

                    // The highlight is sized to the area and created collapsed, so nothing is
                    // highlighted until Mark is called.
                    hightlightBackground = CIconVector.create(
                        data.HighlightBackgroundName, data.AreaData.Width, data.AreaData.Height, this);

                    hightlightBackground.Collapse();
                }
            }
            catch (System.Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        public override void Stop()
        {
            try
            {
                if (area != null)
                {
                    area.clear();
                    Children.Remove(area);

                    area = null;
                }

                if (hightlightBackground != null)
                {
                    hightlightBackground.clear();
                    hightlightBackground = null;
                }
            }
            catch (System.Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        public void Mark()
        {
            if (hightlightBackground != null)
                hightlightBackground.Enable();
        }

        public void Unmark()
        {
            if (hightlightBackground != null)
                hightlightBackground.Collapse();
        }

        public override void OnConfigurationMode(bool enable)
        {
            base.OnConfigurationMode(enable);

            // Input on the area is turned off in configuration mode, but only while the area is
            // active.
            if (Area != null && Area.Active)
                Area.IsEnabled = !enable;
        }

        protected class Data : CFrame.Data
        {
            public Data(XmlReader xml) : base(xml)
            { }

            public CClickAreaData AreaData { get; private set; }

            public string HighlightBackgroundName { get; private set; }

            protected override void LoadDataAdditions(XmlReader xml)
            {
                while (xml.Read())
                {
                    switch (xml.NodeType)
                    {
                        case XmlNodeType.Element:
                            {
                                switch (xml.Name)
                                {
                                    case "click_area":
                                        {
                                            // The highlight name is read from the same click_area
                                            // element before that element is handed to
                                            // CClickAreaData.
                                            HighlightBackgroundName = xml.GetAttribute("ico_mark");
                                            AreaData = new CClickAreaData(xml);

                                            break;
                                        }
                                }

                                break;
                            }
                    }
                }
            }
        }
    }
}
