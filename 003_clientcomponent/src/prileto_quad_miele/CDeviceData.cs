/*
 * Loads the layout of one device tile from XML and, as a side effect, fills four lookup tables
 * shared by every instance. The constructor reads the current element up to its matching end tag
 * and creates a visual data object for each known child element. The icons, bubbles and states
 * sections are parsed only while their table is still empty, with the built-in wildcard entry
 * counting as empty for states. So the first instance whose XML holds a section fills that table,
 * and later copies of the section are read past and ignored. The tables map device class to icon
 * id, state to bubble id, "Class.State" to a class-specific bubble id, and "type.property" to a
 * fire and quit byte pair.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Selsatia.QuadClient.Plugins.Miele.Core;

namespace prileto_quad_miele
{
    sealed class CDeviceData
    {
        #region Properties
        /// <summary>
        /// Keyed by the parsed class attribute; each value is the icon's id attribute.
        /// </summary>
        internal static readonly IDictionary<int, string> Icons;
        /// <summary>
        /// Keyed by the parsed state number; each value is the bubble's id attribute.
        /// </summary>
        internal static readonly IDictionary<int, string> Bubbles;
        /// <summary>
        /// Keys are the two enum names joined by a dot, such as "Dishwasher.Fault".
        /// </summary>
        internal static readonly IDictionary<string, string> ClassBubbles;
        /// <summary>
        /// Keys are "type.property"; each value holds the fire flag at index 0 and the quit flag at
        /// index 1.
        /// </summary>
        internal static readonly IDictionary<string, byte[]> States;

        /// <summary>
        /// Each visual data property stays null when its element is absent, and a repeated element
        /// replaces the earlier one.
        /// </summary>
        internal dalnetix.CIconVectorData IconData { get; private set; }
        internal dalnetix.CIconVectorData BubbleData { get; private set; }

        internal dalnetix.CTextData CaptionData { get; private set; }
        internal dalnetix.CTextData RoomData { get; private set; }
        internal dalnetix.CTextData NotificationData { get; private set; }

        internal dalnetix.CTextData Key2Data { get; private set; }
        internal dalnetix.CTextData Key3Data { get; private set; }
        internal dalnetix.CTextData Value1Data { get; private set; }
        internal dalnetix.CTextData Value2Data { get; private set; }
        internal dalnetix.CTextData Value3Data { get; private set; }

        internal dalnetix.CButtonData AreaData { get; private set; }
        #endregion

        #region Constructors
        internal CDeviceData(XmlReader xml)
        {
            this.LoadXMLData(xml);
        }
        static CDeviceData()
        {
            Icons = new Dictionary<int, string>(23);
            Bubbles = new Dictionary<int, string>(23);

            ClassBubbles = new Dictionary<string, string>(13);
            States = new Dictionary<string, byte[]>(13);
            // This wildcard entry exists before any XML is read, which is why LoadStates runs
            // while Count is at most 1 rather than 0.
            States.Add("*.*", new byte[] { 1, 0 });
        }
        #endregion

        #region Methods
        void LoadXMLData(XmlReader xml)
        {
            // An empty element has no children and no end tag to wait for, so all properties stay
            // null.
            if (xml.IsEmptyElement == false)
            {
                // The loop stops at the end tag carrying this name; if none comes, it reads on to
                // the end of the input.
                string tag = xml.Name;

                while (xml.Read())
                {
                    switch (xml.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (xml.Name)
                            {
                                case "ico_device":
                                    this.IconData = new dalnetix.CIconVectorData(xml);
                                    break;
                                case "ico_bubble":
                                    this.BubbleData = new dalnetix.CIconVectorData(xml);
                                    break;
                                case "txt_caption":
                                    this.CaptionData = new dalnetix.CTextData(xml);
                                    break;
                                case "txt_room":
                                    this.RoomData = new dalnetix.CTextData(xml);
                                    break;
                                case "txt_notification":
                                    this.NotificationData = new dalnetix.CTextData(xml);
                                    break;
                                case "txt_key2":
                                    this.Key2Data = new dalnetix.CTextData(xml);
                                    break;
                                case "txt_key3":
                                    this.Key3Data = new dalnetix.CTextData(xml);
                                    break;
                                case "txt_value1":
                                    this.Value1Data = new dalnetix.CTextData(xml);
                                    break;
                                case "txt_value2":
                                    this.Value2Data = new dalnetix.CTextData(xml);
                                    break;
                                case "txt_value3":
                                    this.Value3Data = new dalnetix.CTextData(xml);
                                    break;
                                case "area":
                                    this.AreaData = new dalnetix.CButtonData(xml);
                                    break;
                                case "icons":
                                    // When this section is skipped, the loop keeps reading through
                                    // it. Its children match no case here and are passed over, so
                                    // the reader still stops at this element's end tag.
                                    if (Icons.Count == 0)
                                    {
                                        LoadIcons(xml);
                                    }
                                    break;
                                case "bubbles":
                                    if (Bubbles.Count == 0)
                                    {
                                        LoadBubbles(xml);
                                    }
                                    break;
                                case "states":
                                    if (States.Count <= 1)
                                    {
                                        LoadStates(xml);
                                    }
                                    break;
                            }

                            break;
                        case XmlNodeType.EndElement:
                            if (xml.Name == tag)
                            {
                                return;
                            }

                            break;
                    }
                }
            }
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Reads "icon" children until the section's end tag, mapping each one's class number to
        /// its id attribute.
        /// </summary>
        static void LoadIcons(XmlReader xml)
        {
            if (xml.IsEmptyElement == false)
            {
                string tag = xml.Name;

                while (xml.Read())
                {
                    switch (xml.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (xml.Name)
                            {
                                case "icon":
                                    try
                                    {
                                        // A missing or non-numeric class gives key 0. The indexer
                                        // lets a later entry with the same class overwrite an
                                        // earlier one instead of throwing.
                                        int id = GetID(xml.GetAttribute("class"));
                                        Icons[id] = xml.GetAttribute("id");
                                    }
                                    catch (Exception e)
                                    {
                                        // A failing entry is logged and skipped, and the rest of
                                        // the section still loads.
                                        dalnetix.CLog.logError("CDeviceData", e);
                                    }
                                    break;
                            }

                            break;
                        case XmlNodeType.EndElement:
                            if (xml.Name == tag)
                            {
                                return;
                            }

                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Reads "icon" children into Bubbles keyed by state number. A non-empty icon also carries
        /// "custom" children that hold per-class overrides.
        /// </summary>
        static void LoadBubbles(XmlReader xml)
        {
            if (xml.IsEmptyElement == false)
            {
                string tag = xml.Name;

                while (xml.Read())
                {
                    switch (xml.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (xml.Name)
                            {
                                case "icon":
                                    try
                                    {
                                        int state = GetID(xml.GetAttribute("state"));
                                        // Both attributes are read here, before LoadClassBubbles
                                        // moves the reader off this element.
                                        Bubbles[state] = xml.GetAttribute("id");

                                        if (xml.IsEmptyElement == false)
                                        {
                                            // LoadClassBubbles reads up to this icon's end tag, so
                                            // this loop resumes at the next sibling.
                                            LoadClassBubbles(xml, (DeviceState)state);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        dalnetix.CLog.logError("CDeviceData", e);
                                    }

                                    break;
                            }

                            break;
                        case XmlNodeType.EndElement:
                            if (xml.Name == tag)
                            {
                                return;
                            }

                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Reads the "custom" children of one bubble icon, storing each id under its device class
        /// together with the given state.
        /// </summary>
        static void LoadClassBubbles(XmlReader xml, DeviceState state)
        {
            if (xml.IsEmptyElement == false)
            {
                string tag = xml.Name;

                while (xml.Read())
                {
                    switch (xml.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (xml.Name)
                            {
                                case "custom":
                                    try
                                    {
                                        int deviceClass = GetID(xml.GetAttribute("class"));
                                        // Formatting the enums gives member names: class 22017
                                        // with state 8 yields "Dishwasher.Fault". A number with no
                                        // member stays numeric, so class 12345 gives
                                        // "12345.Fault", and an unparseable class gives
                                        // "Unknown.Fault".
                                        string key_device_class_device_state = string.Format("{0}.{1}", (DeviceClass)deviceClass, state);
                                        ClassBubbles[key_device_class_device_state] = xml.GetAttribute("id");
                                    }
                                    catch (Exception e)
                                    {
                                        dalnetix.CLog.logError("CDeviceData", e);
                                    }

                                    break;
                            }

                            break;
                        case XmlNodeType.EndElement:
                            if (xml.Name == tag)
                            {
                                return;
                            }

                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Reads "state" children into States, one two-byte entry per type and property pair.
        /// </summary>
        static void LoadStates(XmlReader xml)
        {
            if (xml.IsEmptyElement == false)
            {
                string tag = xml.Name;

                while (xml.Read())
                {
                    switch (xml.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (xml.Name)
                            {
                                case "state":
                                    try
                                    {
                                        // A missing attribute concatenates as an empty string, so
                                        // type "22017" without a property gives the key "22017.".
                                        // An entry with type "*" and property "*" replaces the
                                        // built-in wildcard.
                                        string key_device_property = xml.GetAttribute("type") + "." + xml.GetAttribute("property");
                                        // For example, fire="1" and quit="0" store {1, 0}.
                                        States[key_device_property] = new byte[]
                                        {
                                            GetBit(xml.GetAttribute("fire")),
                                            GetBit(xml.GetAttribute("quit"))
                                        };
                                    }
                                    catch (Exception e)
                                    {
                                        dalnetix.CLog.logError("CDeviceData", e);
                                    }

                                    break;
                            }

                            break;
                        case XmlNodeType.EndElement:
                            if (xml.Name == tag)
                            {
                                return;
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 for null, empty, non-numeric or out-of-range input, so all bad attributes land
        /// on key 0.
        /// </summary>
        static int GetID(string value)
        {
            int id = 0;
            int.TryParse(value, out id);

            return id;
        }
        /// <summary>
        /// Follows the same rule within the range 0 to 255: "1" gives 1, while "256", "-1" or a
        /// missing attribute gives 0.
        /// </summary>
        static byte GetBit(string value)
        {
            byte id = 0;
            byte.TryParse(value, out id);

            return id;
        }
        #endregion
    }
}
