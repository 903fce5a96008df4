/*
 * Extends a tag frame with a second tag, Tag2, whose ID is read from the configuration's "co2"
 * attribute or, failing that, "ko2". The constructor takes Tag2 from that configuration when it is
 * this class's nested type. Tag2's change handler is registered after the base load handling and
 * released before the base stop, and it accepts updates only for Tag2's own ID.
 */
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using dalnetix.Data;

namespace dalnetix.UI.Frame
{
    public abstract class CTwinTagFrame : CTagFrame
    {
        public CTwinTagFrame(XmlReader xml)
            : base(xml)
        {
            Configuration config = configuration as Configuration;
            // If the configuration is not this class's Configuration, Tag2 becomes a new,
            // unconfigured Tag, so Tag2 is never null after construction.
            Tag2 = (config != null) ? config.Tag2 : new Tag();
        }

        public Tag Tag2 { get; set; }

        protected override void LoadConfigurationData(XmlReader xml)
        {
            // Creates a configuration only when none exists yet, so one assigned earlier is kept.
            if (configuration == null)
            {
                configuration = new Configuration(xml);
            }
        }


        #region CTagFrame

        protected override void OnLoad(object sender, RoutedEventArgs args)
        {
            base.OnLoad(sender, args);
            Tag2.Register(OnTag2Changed);
        }

        public override void Stop()
        {
            // Released before base.Stop(), the reverse of the order used in OnLoad.
            Tag2.Release(OnTag2Changed);
            base.Stop();
        }


        protected virtual void OnTag2Changed(int tagID, double numericValue, string textValue)
        {
            if (tagID == Tag2.ID)
            {
                // An empty or null text means a numeric update; otherwise only the text is stored.
                if (string.IsNullOrEmpty(textValue)) Tag2.Value = numericValue;
                else Tag2.Text = textValue;
            }
        }

        #endregion


        public class Configuration : CTagFrame.Configuration
        {
            private Tag tag2 = new Tag();

            public Configuration(XmlReader xml)
                : base(xml)
            { }

            public Tag Tag2 { get { return tag2; } }


            #region User Data

            public override void LoadData(XmlReader xml)
            {
                base.LoadData(xml);

                if (xml.HasAttributes)
                {
                    int value = 0;
                    // If "co2" is missing or not an integer, "ko2" is tried; if both fail,
                    // TryParse leaves value at 0.
                    if (!int.TryParse(xml.GetAttribute("co2"), out value))
                    {
                        int.TryParse(xml.GetAttribute("ko2"), out value);
                    }
                    Tag2.ID = value;
                }
            }

            #endregion
        }
    }
}
