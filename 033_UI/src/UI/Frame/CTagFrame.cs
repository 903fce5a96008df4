using System.Windows;
using System.Xml;
using dalnetix.Data;

namespace dalnetix.UI.Frame
{
    // A tile bound to one home-server tag: the tag id comes from the tile's configuration (attribute co1, or ko1), the
    // change handler is registered once the tile is loaded and released on Stop. CTwinTagFrame/CTripleTagFrame add tags 2 and 3.
    public abstract class CTagFrame : CBasicFrame
    {
        public CTagFrame(XmlReader xml)
            : base(xml)
        {
            Configuration config = configuration as Configuration;
            Tag1 = (config != null) ? config.Tag1 : new Tag();
            DatumFormat = "{0:F1} {1}";
            Loaded += OnLoad;
        }

        public Tag Tag1 { get; set; }

        // format of the tag value with its unit: {0} value, {1} unit
        public string DatumFormat { get; set; }

        protected override void LoadConfigurationData(XmlReader xml)
        {
            if (configuration == null)
                configuration = new Configuration(xml);
        }

        protected virtual void OnLoad(object sender, RoutedEventArgs args)
        {
            Tag1.Register(OnTag1Changed);
        }

        public override void Stop()
        {
            Tag1.Release(OnTag1Changed);
            base.Stop();
        }

        protected virtual void OnTag1Changed(int tagID, double numericValue, string textValue)
        {
            if (tagID != Tag1.ID) return;

            if (string.IsNullOrEmpty(textValue))
            {
                Tag1.Value = numericValue;
                if (ValueString[0] != null)
                    ValueString[0]._text = string.Format(DatumFormat, numericValue, Tag1.Unit);
            }
            else
            {
                Tag1.Text = textValue;
                if (ValueString[0] != null)
                    ValueString[0]._text = textValue;
            }
        }

        public new class Configuration : CBasicFrame.Configuration
        {
            private Tag tag1 = new Tag();

            public Configuration(XmlReader xml)
                : base(xml)
            { }

            public Tag Tag1 { get { return tag1; } }

            public override void LoadData(XmlReader xml)
            {
                base.LoadData(xml);

                if (xml.HasAttributes)
                {
                    int value;
                    if (!int.TryParse(xml.GetAttribute("co1"), out value))
                        int.TryParse(xml.GetAttribute("ko1"), out value);
                    Tag1.ID = value;
                }
            }
        }
    }
}
