/*
 * Frame that opens a bar chart child over the tiler when clicked and closes it again;
 * CreateChartFrame builds the chart and links it. The frame icon is resolved in three passes.
 * First comes the name given by the factory, then a non-empty configured icon. After Start, the
 * class design icon is used if the icon is still empty.
 */
using System.Xml;
using dalnetix.UI.Cell;
using dalnetix.UI.Module;
using dalnetix.UI.Module.Chart;
using dalnetix.UI.Panel;
using BarChartFrame = dalnetix.UI.Module.Chart.BarChartFrame;

namespace dalnetix.UI.Frame
{
    public class CChartFrame : CChildControllerFrame
    {
        /// <summary>
        /// This is separate from CBasicFrame's static data. Only this class's LoadDesignData fills
        /// it, and it is read only for the default icon.
        /// </summary>
        private static Data data;

        private BarChartFrame child;

        public CChartFrame(XmlReader xml, Tiler<CFrame>.Design design, DISPLAY_TYPE type)
            : base(xml)
        {
            // Design is set after the base constructor has run, so it replaces the 2x3 default
            // before Start reads it.
            Design = design;
            DisplayType = type;
        }

        public override CFrame Child
        {
            get { return child; }
            set
            {
                // A value that is not a BarChartFrame becomes null, and the next line then throws.
                child = value as BarChartFrame;
                child.Controller = this;
            }
        }

        public string IconName { get; set; }

        public static CChartFrame CreateChartFrame(XmlReader xml,
                                                   Tiler<CFrame>.Design design,
                                                   DISPLAY_TYPE type,
                                                   LAYOUT_TYPE layout,
                                                   string frameIcon,
                                                   BAR_COLOR color,
                                                   string chartIcon1,
                                                   string chartIcon2)
        {
            CChartFrame frame = new CChartFrame(xml, design, type);
            // The chart shares the forward-only reader with the frame, so it sees the reader
            // wherever the frame's constructor left it.
            CBarChartFrame chart = new CBarChartFrame(xml, layout, false);

            frame.Child = chart;
            // This must be set before Start, because ApplyCustomDesignData copies it to the icon.
            frame.IconName = frameIcon;

            chart.BarColor = color;
            chart.IconNameSerial1 = chartIcon1;
            chart.IconNameSerial2 = chartIcon2;

            return frame;
        }

        public static new void LoadDesignData(XmlReader xml)
        {
            if (data == null)
                data = new Data(xml);
        }

        protected override void ApplyCustomDesignData()
        {
            base.ApplyCustomDesignData();
            SetDesignIcon();
        }

        protected override void ApplyConfigurationData()
        {
            base.ApplyConfigurationData();
            SetConfigurationIcon();
        }

        public override void Start()
        {
            base.Start();

            if (child != null)
            {
                // The handler is wired after the child has started, so closing the chart ends
                // through OnFinish.
                child.OnClose = OnFinish;
                SetDefaultIcon();
            }
        }

        protected override void Show(System.Windows.Point point)
        {
            base.Show(point);
            child.show();
        }

        protected override void OnFinish(int value)
        {
            base.OnFinish(value);
            child.clear();
        }

        private void SetDesignIcon()
        {
            if (Icon != null)
                Icon._icon = IconName;
        }

        private void SetConfigurationIcon()
        {
            if (configuration != null && !string.IsNullOrEmpty(configuration.Icon))
                if (Icon != null)
                    Icon._icon = configuration.Icon;
        }

        private void SetDefaultIcon()
        {
            // data must have been loaded through LoadDesignData before a frame with no icon
            // starts.
            if (Icon != null)
                if (string.IsNullOrEmpty(Icon._icon))
                    Icon._icon = data.Icon;
        }

        protected class Data : CBasicFrame.Data
        {
            public Data(XmlReader xml) : base(xml)
            { }

            public string Icon { get; protected set; }

            /// <summary>
            /// CFrame.Data calls this only when the root element has attributes.
            /// </summary>
            protected override void LoadAttributeAdditions(XmlReader xml)
            {
                Icon = xml.GetAttribute("icon");
            }
        }
    }
}
