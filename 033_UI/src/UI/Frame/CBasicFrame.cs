/*
 * Base frame that builds an icon, a caption and one to three value texts inside the click area. It
 * takes them from design data parsed once per class from XML, then applies per-instance
 * configuration parsed in the constructor. Design data lives in static fields shared by every
 * instance, so LoadDesignData must run before any frame starts, and later calls do not reload it.
 * Start runs the base click-area setup, builds components for the chosen grid layout, then lets
 * subclasses adjust design and then configuration. Stop tears the components down and always
 * finishes with the base Stop.
 */
using System;
using System.Windows;
using System.Xml;
using dalnetix.UI.Cell;
using dalnetix.UI.Extension;
using dalnetix.UI.Panel;

namespace dalnetix.UI.Frame
{
    public abstract class CBasicFrame : CClickableFrame
    {
        /// <summary>
        /// This sets the size of ValueLabel and ValueString, which limits a frame to three value
        /// lines.
        /// </summary>
        private const byte valueStringNumber = 3;

        /// <summary>
        /// This hides the base classes' static fields of the same name. LoadDesignData copies the
        /// same object into them so the base Start and overlay code can find it.
        /// </summary>
        protected static Data data;

        /// <summary>
        /// Only Grid_1x3 frames use this, and it is never copied into the base statics.
        /// </summary>
        protected static Data data_1x3;

        /// <summary>
        /// CreateComponents uses this to choose between a single value text and the line-based
        /// layout. Subclasses set it in their constructors, before Start.
        /// </summary>
        protected DISPLAY_TYPE DisplayType = DISPLAY_TYPE.dtSingle;

        protected Configuration configuration;

        private CIconVector myIcon;

        private CText myLabelCaption;

        private CText[] myValueLabel = new CText[valueStringNumber];

        private CText[] myValueString = new CText[valueStringNumber];

        private CLine[] lines;

        /// <summary>
        /// LoadConfigurationData is virtual and runs here, so an override runs before the subclass
        /// constructor body. Subclasses that set Design later replace this default.
        /// </summary>
        public CBasicFrame(XmlReader xml)
        {
            Design = Tiler<CFrame>.Design.Grid_2x3;

            LoadConfigurationData(xml);
        }

        public CIconVector Icon
        {
            get { return myIcon; }
            set { myIcon = value; }
        }

        public CText LabelCaption
        {
            get { return myLabelCaption; }
            set { myLabelCaption = value; }
        }

        public CText[] ValueLabel
        {
            get { return myValueLabel; }
            set { myValueLabel = value; }
        }

        /// <summary>
        /// The array cannot be replaced from outside, but CreateComponents fills its elements and
        /// Stop clears them.
        /// </summary>
        public CText[] ValueString
        {
            get { return myValueString; }
        }

        public CLine[] Lines
        {
            get { return lines; }
            set { lines = value; }
        }

        protected Tiler<CFrame>.Design Design { get; set; }

        /// <summary>
        /// Any design other than Grid_1x3 loads the 2x3 data.
        /// </summary>
        public static void LoadDesignData(XmlReader xml, Tiler<CFrame>.Design design)
        {
            switch (design)
            {
                case Tiler<CFrame>.Design.Grid_2x3: LoadDesignData(xml); break;
                case Tiler<CFrame>.Design.Grid_1x3: LoadDesignData_1x3(xml); break;

                default: LoadDesignData(xml); break;
            }
        }

        private static void LoadDesignData(XmlReader xml)
        {
            // The first call wins, and later calls ignore their XML.
            if (data == null)
                data = new Data(xml);

            // The base classes keep their own static data, so the same object is handed to them
            // here for the click area and the configuration overlay.
            if (CClickableFrame.data == null)
                CClickableFrame.data = data;

            if (CFrame.data == null)
                CFrame.data = data;
        }

        private static void LoadDesignData_1x3(XmlReader xml)
        {
            // This fills only data_1x3, so the click-area data in the base statics must come from
            // a 2x3 load or from the base LoadDesignData.
            if (data_1x3 == null)
                data_1x3 = new Data(xml);
        }

        protected virtual void LoadConfigurationData(XmlReader xml)
        {
            // The null check keeps any configuration an override assigned before calling this.
            if (configuration == null)
                configuration = new Configuration(xml);
        }

        public override void Start()
        {
            // The click area is created first because every component below is placed inside Area.
            base.Start();

            try
            {
                switch (Design)
                {
                    case Tiler<CFrame>.Design.Grid_2x3:
                        {
                            CreateComponents(data);

                            break;
                        }
                    case Tiler<CFrame>.Design.Grid_1x3:
                        {
                            // The 1x3 layout stretches the click area and the highlight to twice
                            // their width before building components, so 120 becomes 240. The int
                            // cast drops any fraction.
                            if (Area != null)
                                Area.Size((int)(Area.Width * 2), (int)Area.Height);

                            if (HightlightBackground != null)
                                HightlightBackground._width *= 2;

                            CreateComponents(data_1x3);

                            break;
                        }
                    default:
                        {
                            CreateComponents(data);

                            break;
                        }

                }

                // Design adjustments run before configuration so that configured values override
                // designed ones.
                ApplyCustomDesignData();
                ApplyConfigurationData();
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed. A failure skips the remaining steps, and Start
                // still returns normally.
                CLog.logError(GetType().FullName, e);
            }
        }

        /// <summary>
        /// The parameter hides the static data field, so the layout-specific data passed in is the
        /// data used here.
        /// </summary>
        private void CreateComponents(Data data)
        {
            if (data.IconData != null)
            {
                myIcon = new CIconVector(data.IconData);
                myIcon.run(Area);
            }

            if (data.CaptionData != null)
            {
                myLabelCaption = new CText(data.CaptionData);
                myLabelCaption.run(Area);
            }

            switch (DisplayType)
            {
                case DISPLAY_TYPE.dtSingle:
                    {
                        if (data.ValueData != null)
                        {
                            // The single display uses only the first slot, and the other slots
                            // stay null.
                            myValueString[0] = new CText(data.ValueData);
                            myValueString[0].run(Area);
                        }

                        break;
                    }
                case DISPLAY_TYPE.dtDouble:
                case DISPLAY_TYPE.dtTriple:
                    {
                        // The display type's numeric value is passed as the line count argument.
                        // LineData must be present for these types, or reading Orientation throws.
                        lines = CLine.CreateLines(Area, data.LineData, (Int32)DisplayType, data.LineData.Orientation);

                        // This copies each line's label and value text into the arrays. The arrays
                        // hold three entries, so more than three lines would throw.
                        for (var line = 0; line < lines.Length; line++)
                        {
                            myValueLabel[line] = lines[line].Label;
                            myValueString[line] = lines[line].Value;
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Use this method to set design data after class data has been
        /// loaded but before the configuration data has been set and components loaded.
        /// </summary>
        protected virtual void ApplyCustomDesignData()
        {
        }

        /// <summary>
        /// Use this method to set configuration data after class has been started and
        /// necessary components loaded.
        /// </summary>
        protected virtual void ApplyConfigurationData()
        {
            if (configuration != null && LabelCaption != null)
            {
                // Caption is null when the configuration element had no name attribute, and then
                // the designed text is replaced with null.
                LabelCaption._text = configuration.Caption;
            }
        }

        public override void Stop()
        {
            try
            {
                if (myIcon != null)
                {
                    myIcon.clear();
                    myIcon = null;
                }

                if (myLabelCaption != null)
                {
                    myLabelCaption.clear();
                    myLabelCaption = null;
                }

                // Only the single-display text is cleared here. Line texts are removed through
                // CLine.ClearLines, while the arrays still refer to them.
                if (DisplayType == DISPLAY_TYPE.dtSingle && myValueString[0] != null)
                {
                    myValueString[0].clear();
                    myValueString[0] = null;
                }

                CLine.ClearLines(Area, lines);
            }
            catch (System.Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
            finally
            {
                // This runs even after an error, so the click area and highlight are always
                // released.
                base.Stop();
            }
        }

        public class Configuration
        {
            public Configuration(XmlReader xml)
            {
                // This is a virtual call from the constructor, so an override runs before the
                // subclass constructor body.
                LoadData(xml);
            }

            public string Caption { get; protected set; }

            public string Icon { get; protected set; }

            /// <summary>
            /// Load custom configuration data. Use this method
            /// executing <see cref="base.LoadData"/> first and
            /// provide appropiate typing for configuration data.
            /// </summary>
            /// <param name="xml">The XML data.</param>
            public virtual void LoadData(XmlReader xml)
            {
                // The reader moves to the root element so its attributes can be read. Only root
                // attributes are used, and the reader is not moved past that element.
                xml.MoveToContent();

                if (xml.HasAttributes)
                {
                    // A missing attribute gives null.
                    Caption = xml.GetAttribute("name");
                    Icon = xml.GetAttribute("icon");
                }
            }
        }

        protected class Data : CClickableFrame.Data
        {
            public Data(XmlReader xml) : base(xml)
            { }

            public CTextData CaptionData { get; protected set; }
            public CTextData ValueData { get; protected set; }

            public CIconVectorData IconData { get; protected set; }
            public CLine.Data LineData { get; protected set; }

            protected override void LoadDataAdditions(XmlReader xml)
            {
                // This reads through the subtree handed in by CFrame.Data, whose first node is the
                // child element itself.
                while (xml.Read())
                {
                    switch (xml.NodeType)
                    {
                        case XmlNodeType.Element:
                            {
                                switch (xml.Name)
                                {
                                    case "txt_caption":
                                        {
                                            CaptionData = new CTextData(xml);

                                            break;
                                        }
                                    case "txt_value":
                                        {
                                            ValueData = new CTextData(xml);

                                            break;
                                        }
                                    case "icon":
                                        {
                                            IconData = new CIconVectorData(xml);

                                            break;
                                        }
                                    case "line":
                                        {
                                            // The line element gets its own subtree, so its nested
                                            // elements are consumed there and not seen by this
                                            // loop.
                                            using (XmlReader reader = xml.ReadSubtree())
                                                LineData = new CLine.Data(reader);

                                            break;
                                        }
                                    default:
                                        {
                                            // Unrecognized elements go to the click-frame parser,
                                            // which picks out click_area.
                                            using (XmlReader reader = xml.ReadSubtree())
                                                base.LoadDataAdditions(reader);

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
