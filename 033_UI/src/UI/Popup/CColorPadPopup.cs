/*
 * Manages numbered color presets grouped by device ID, plus a popup grid of slots for saving,
 * recalling and clearing them. ColorPreset holds one slot's color. ColorSet holds the presets of
 * one device and converts them to and from XML with a scaling factor. CColorPadPopup keeps a list
 * of sets that is loaded from and written to user settings. SelectColorSet picks or creates the
 * set for a device and paints each preset onto the slot button whose index equals its ID, while
 * slot clicks arrive as key code 100 plus the slot index and are routed by save mode and the
 * delete toggle.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using dalnetix.Core;
using dalnetix.Core.Extension;
using dalnetix.Data;
using dalnetix.DataStorage;
using dalnetix.Service;

using dalnetix.UI.Components;
using dalnetix.UI.Extension;
using dalnetix.UI.Canvases;

namespace dalnetix.UI.Popup
{
    using Panel = System.Windows.Controls.Panel; // dalnetix.UI.Panel is a namespace
    public class ColorPreset
    {
        public int ID;
        public RGBValue RGB;

        public ColorPreset(int id, RGBValue rgb)
        {
            this.ID = id;
            this.RGB = rgb;
        }

        /// <summary>
        /// Copies the color into a new RGBValue through CopyColorFromRGB, so the clone does not
        /// share this preset's RGBValue object.
        /// </summary>
        public ColorPreset GetClone()
        {
            RGBValue rgbClone = new RGBValue(0, 0, 0);
            rgbClone.CopyColorFromRGB(this.RGB);
            return new ColorPreset(this.ID, rgbClone);
        }

        /// <summary>
        /// Writes each channel divided by factor with no decimals. With factor 2.55, a red of 255
        /// is written as 100; with factor 1, the raw values are written.
        /// </summary>
        public void WriteXML(XmlWriter xml, double factor)
        {
            xml.WriteStartElement("preset");
            xml.WriteAttributeString("id", ID.ToString());
            xml.WriteAttributeString("red", (RGB.ColorRed / factor).ToString("0"));
            xml.WriteAttributeString("green", (RGB.ColorGreen / factor).ToString("0"));
            xml.WriteAttributeString("blue", (RGB.ColorBlue / factor).ToString("0"));
            xml.WriteAttributeString("white", (RGB.ColorWhite / factor).ToString("0"));
            xml.WriteEndElement();
        }
    }

    public class ColorSet
    {
        public int ID;
        public List<ColorPreset> ColorPresets;

        public ColorSet(XmlReader xml)
        {
            this.ColorPresets = new List<ColorPreset>();
            ReadXML(xml, 1);
        }

        public ColorSet(int id)
        {
            this.ColorPresets = new List<ColorPreset>();
            this.ID = id;
        }

        /// <summary>
        /// A null color removes the preset with that ID. A non-null color replaces the RGB of the
        /// existing preset or adds a new one. Null for an unknown ID does nothing.
        /// </summary>
        public void UpdatePreset(int id, RGBValue color)
        {
            ColorPreset preset = this.PresetByID(id);
            if (preset != null)
            {
                if (color != null)
                {
                    preset.RGB = color;
                }
                else
                {
                    ColorPresets.Remove(preset);
                }
            }
            else if (color != null)
            {
                ColorPresets.Add(new ColorPreset(id, color));
            }
        }

        /// <summary>
        /// Deep copy: each preset is cloned, so changes to the clone's list or presets leave this
        /// set untouched.
        /// </summary>
        public ColorSet GetClone()
        {
            ColorSet clone = new ColorSet(this.ID);

            foreach (ColorPreset cp in this.ColorPresets)
            {
                clone.ColorPresets.Add(cp.GetClone());
            }

            return clone;
        }

        /// <summary>
        /// Linear search that returns the first preset with the ID, or null.
        /// </summary>
        public ColorPreset PresetByID(int id)
        {
            foreach (ColorPreset cp in this.ColorPresets)
            {
                if (cp.ID == id)
                {
                    return cp;
                }
            }
            return null;
        }

        /// <summary>
        /// A set with a negative ID is written as an empty set element, with no id and no presets.
        /// </summary>
        public void WriteXML(XmlWriter xml, double factor)
        {
            xml.WriteStartElement("set");
            if (this.ID >= 0)
            {
                xml.WriteAttributeString("id", ID.ToString());
                foreach (ColorPreset cp in this.ColorPresets)
                {
                    cp.WriteXML(xml, factor);
                }
            }
            xml.WriteEndElement();
        }

        /// <summary>
        /// Builds a colorpad/presets fragment without an XML declaration; unlike WriteXML, it
        /// leaves out the set element and its ID.
        /// </summary>
        public String CreateStorageString(double factor)
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriterSettings ws = null;
            ws = new XmlWriterSettings();
            ws.OmitXmlDeclaration = true;
            using (var xml = XmlWriter.Create(stringWriter, ws))
            {
                xml.WriteStartElement("colorpad");
                xml.WriteStartElement("presets");
                foreach (ColorPreset cp in this.ColorPresets)
                {
                    cp.WriteXML(xml, factor);
                }
                xml.WriteEndElement();

                xml.WriteEndElement();
                xml.Close();
            }
            return stringWriter.ToString();
        }

        /// <summary>
        /// Replaces the presets from a reader. The element name at the start is remembered so the
        /// loop stops at its matching end tag. If the reader has not yet been moved to a node, that
        /// name is empty, no end tag matches and the loop reads to the end of the input. Attributes
        /// on the starting element set ID, and an empty element returns with no presets.
        /// </summary>
        public void ReadXML(XmlReader xml, double factor)
        {
            this.ColorPresets.Clear();

            String parent = xml.Name;

            if (xml.HasAttributes)
            {
                // TryParse writes 0 into ID when the attribute is missing or not a number.
                Int32.TryParse(xml.GetAttribute("id"), out ID);
            }

            if (xml.NodeType == XmlNodeType.Element && xml.IsEmptyElement)
            {
                return;
            }

            while (xml.Read())
            {
                if (xml.NodeType == XmlNodeType.EndElement && xml.Name == parent)
                { break; }
                if (xml.NodeType == XmlNodeType.Element)
                {
                    switch (xml.Name)
                    {
                        case "preset":
                            // Channels are parsed as bytes, so text that is not a number in 0–255
                            // becomes 0. Each value is then multiplied by factor and cast back to
                            // byte, which drops the fraction: with factor 2.55, "10" becomes 25.5
                            // and then 25.
                            Int32 id = 0;
                            Int32.TryParse(xml.GetAttribute("id"), out id);
                            byte red = 0;
                            byte.TryParse(xml.GetAttribute("red"), out red);
                            red = (byte)(red * factor);
                            byte green = 0;
                            byte.TryParse(xml.GetAttribute("green"), out green);
                            green = (byte)(green * factor);
                            byte blue = 0;
                            byte.TryParse(xml.GetAttribute("blue"), out blue);
                            blue = (byte)(blue * factor);
                            byte white = 0;
                            byte.TryParse(xml.GetAttribute("white"), out white);
                            white = (byte)(white * factor);
                            // When an ID appears twice, only its first preset is kept.
                            if (this.PresetByID(id) == null)
                            {
                                ColorPresets.Add(new ColorPreset(id, new RGBValue(red, green, blue, white)));
                            }
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Singleton popup holding the color sets of all devices. colorSet is the set currently shown
    /// on the slots.
    /// </summary>
    public class CColorPadPopup : CPopup, IUserSettings
    {
        List<ColorSet> colorSets;
        ColorSet colorSet;
        bool saveMode, autoClose;

        /// <summary>
        /// Design data: click areas, slot layout, background, slot marker shape and the delete
        /// button.
        /// </summary>
        protected new class Data : CPopup.Data
        {
            public CPopupClickAreaData ClickTestButtonData { get; private set; }
            public CPopupClickAreaData ClickSaveButtonData { get; private set; }
            public CPopupDesignButtonData[] ClickSlotData { get; private set; }
            public String BackgroundIconName { get; private set; }
            public SHAPE_TYPE ShapeType { get; set; }
            public CPopupDesignButtonData ButtonDeleteData { get; private set; }

            public Data(XmlReader xml)
                : base(xml)
            {

            }

            /// <summary>
            /// Reads the slots element. count, defaulting to 1, sizes ClickSlotData, and marker
            /// sets the shape type. unused_bg, with its extension changed to xaml, becomes each
            /// slot's alternative background. Slot tags beyond count are skipped, and if fewer
            /// appear, the remaining entries stay null.
            /// </summary>
            private void LoadSlots(XmlReader xml)
            {
                int count = 1;
                int current = 0;
                String unused_bg = "";

                xml.MoveToContent();
                if (xml.HasAttributes)
                {
                    int countValue;
                    if (Int32.TryParse(xml.GetAttribute("count"), out countValue)) count = countValue;
                    String sh = xml.GetAttribute("marker");
                    unused_bg = xml.GetAttribute("unused_bg");
                    unused_bg = System.IO.Path.ChangeExtension(unused_bg, "xaml");
                    if (!string.IsNullOrEmpty(sh))
                    {
                        ShapeType = ShapeType.Parse<SHAPE_TYPE>(sh, true);
                    }
                }

                ClickSlotData = new CPopupDesignButtonData[count];

                while (xml.Read())
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            case "slot":
                                if (current < count)
                                {
                                    ClickSlotData[current] = new CPopupDesignButtonData(xml);
                                    if (!String.IsNullOrEmpty(unused_bg))
                                    {
                                        ClickSlotData[current].alternativeBG = unused_bg;
                                    }
                                }
                                current++;
                                break;
                        }
                    }
                }
            }

            /// <summary>
            /// Unrecognized elements go to the base loader through a subtree reader, so it sees
            /// only that element.
            /// </summary>
            protected override void LoadDataAdditions(XmlReader xml)
            {
                while (xml.Read())
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            case "popup":
                                BackgroundIconName = xml.GetAttribute("bg");
                                break;
                            case "click_test":
                                ClickTestButtonData = new CPopupClickAreaData(xml);
                                break;
                            case "click_save":
                                ClickSaveButtonData = new CPopupClickAreaData(xml);
                                break;
                            case "slots":
                                LoadSlots(xml.ReadSubtree());
                                break;
                            case "btn_delete":
                                ButtonDeleteData = new CPopupDesignButtonData(xml);
                                break;

                            default:
                                using (XmlReader subtree = xml.ReadSubtree())
                                {
                                    base.LoadDataAdditions(subtree);
                                }
                                break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Shared design data; null until LoadDesignData runs, and Run builds no slots without it.
        /// </summary>
        protected static Data data = null;
        private static CColorPadPopup item = null;

        /// <summary>
        /// One button per design slot; index i gets key code 100 + i and shows the preset whose ID
        /// is i.
        /// </summary>
        CPopupDesignButton[] clickSlot = null;
        CPopupDesignButton btnDelete;

        /// <summary>
        /// Set to true when the delete button is toggled, while slot clicks themselves check
        /// btnDelete.Selected.
        /// </summary>
        bool deleteMode = false;


        protected CPopupDesignButton[] ClickSlot
        {
            get { return this.clickSlot; }
            private set { this.clickSlot = value; }
        }

        public bool DeleteMode
        {
            get { return this.deleteMode; }
        }

        public bool AutoClose
        {
            get { return this.autoClose; }
            set { this.autoClose = value; }
        }

        public static CColorPadPopup Item
        {
            get
            {
                if (CColorPadPopup.item == null)
                {
                    CColorPadPopup.item = new CColorPadPopup();
                }
                return CColorPadPopup.item;
            }
        }

        public ColorSet ColorSet
        {
            get { return this.colorSet; }
        }

        /// <summary>
        /// Snapshot taken by StoreColorSlots. While it is set, SelectColorSet puts a clone of it in
        /// place of the device's stored set. Key 1 clears it.
        /// </summary>
        private ColorSet tempColorSet;

        public bool SaveMode
        {
            get { return saveMode; }
            set { this.setSaveMode(value); }
        }

        /// <summary>
        /// btnDelete is created in Run, so save mode can only be set after Run; the delete button
        /// is visible only in save mode.
        /// </summary>
        private void setSaveMode(bool value)
        {
            this.saveMode = value;
            if (saveMode)
            {
                btnDelete.Visibility = Visibility.Visible;
            }
            else
            {
                btnDelete.Visibility = Visibility.Hidden;
            }
        }


        private int currentDeviceID;

        protected string lastStorage = "";

        /// <summary>
        /// SecondButton takes saveMode, which is still false here; the three-argument Show sets it
        /// again for the current mode.
        /// </summary>
        public CColorPadPopup() : base()
        {
            this.colorSets = new List<ColorSet>();

            this.HasDesignButton = true;
            this.SecondButton = this.saveMode;
        }

        public static void LoadDesignData(XmlReader xml)
        {
            if (data == null)
            {
                data = new Data(xml);
            }
        }

        /// <summary>
        /// Replaces all sets with those found in the settings, one per set element, and makes the
        /// first one current. If there are none, the current set stays as it was.
        /// </summary>
        public virtual void onLoadUserSettings(XmlReader xml)
        {
            this.colorSets.Clear();

            while (xml.Read())
            {
                if (xml.NodeType == XmlNodeType.Element)
                {
                    switch (xml.Name)
                    {
                        case "set":
                            colorSets.Add(new ColorSet(xml));
                            break;
                    }
                }
            }
            if (this.colorSets.Count > 0)
            {
                this.colorSet = this.colorSets[0];
            }
        }

        /// <summary>
        /// Writes the sets with factor 1, so stored values are raw channel values, unlike the 2.55
        /// scaling applied in ParseStorageString.
        /// </summary>
        public virtual void writeUserSettings(XmlWriter xml)
        {
            xml.WriteStartElement("colorpad");
            foreach (ColorSet cs in this.colorSets)
            {
                cs.WriteXML(xml, 1);
            }
            xml.WriteEndElement();
        }

        /// <summary>
        /// Makes the set with ID deviceID current. If a snapshot exists, the stored set is removed
        /// and a clone of the snapshot is appended in its place. If no set matches, an empty one
        /// with that ID is added. The slot buttons are then repainted.
        /// </summary>
        public void SelectColorSet(int deviceID)
        {
            this.currentDeviceID = deviceID;

            this.colorSet = null;
            foreach (ColorSet cs in this.colorSets)
            {
                if (cs.ID == deviceID)
                {
                    if (this.tempColorSet == null)
                    {
                        this.colorSet = cs;
                        break;
                    }
                    else
                    {
                        ColorSet nclone = this.tempColorSet.GetClone();
                        this.colorSets.Remove(cs);
                        this.colorSets.Add(nclone);
                        this.colorSet = nclone;
                        break;
                    }
                }
            }
            if (this.colorSet == null)
            {
                this.colorSet = new ColorSet(deviceID);
                this.colorSets.Add(this.colorSet);
            }
            this.UpdateColorSlots();
        }

        /// <summary>
        /// Clears every marker, then marks each preset's slot with its normalized color. Each
        /// preset ID must be a valid index into clickSlot, and Run must already have created
        /// clickSlot.
        /// </summary>
        private void UpdateColorSlots()
        {
            foreach (CPopupDesignButton button in this.clickSlot)
            {
                if (button != null)
                {
                    button.RGBMarker = null;
                }
            }

            foreach (ColorPreset cp in this.ColorSet.ColorPresets)
            {
                this.clickSlot[cp.ID].RGBMarker = cp.RGB.NormalizeRGBW();
            }

        }

        private void StoreColorSlots()
        {
            this.tempColorSet = this.ColorSet.GetClone();
        }

        protected virtual void RestoreColorSlots()
        {
        }

        /// <summary>
        /// Returns the preset's own RGBValue, not a copy, or black when the slot has no preset.
        /// </summary>
        protected RGBValue GetRGBValue(int id)
        {
            foreach (ColorPreset cp in this.colorSet.ColorPresets)
            {
                if (cp.ID == id)
                {
                    return cp.RGB;
                }
            }
            return new RGBValue(0, 0, 0);
        }

        /// <summary>
        /// Slot buttons take key codes from 100 upward and the delete button takes 200, matching
        /// onKeyUp.
        /// </summary>
        public override void Run(Panel display)
        {
            base.Run(display);

            if (data != null)
            {
                clickSlot = new CPopupDesignButton[data.ClickSlotData.Length];
                for (int slot = 0; slot < data.ClickSlotData.Length; slot++)
                {
                    clickSlot[slot] = CPopupDesignButton.create(this, data.ClickSlotData[slot], this, 100 + slot, data.ShapeType);
                }

                btnDelete = CPopupDesignButton.create(this, data.ButtonDeleteData, this, 200);
            }
        }

        /// <summary>
        /// SecondButton is set before base.Show so the second button follows save mode.
        /// </summary>
        public void Show(string title, object test, Action<PopupResult> onFinish)
        {
            this.SecondButton = saveMode;
            base.Show(title, onFinish);

            if (BackgroundIcon != null)
            {
                BackgroundIcon._icon = data.BackgroundIconName;
            }
        }

        /// <summary>
        /// Sets owner, mode and auto-close, clears the delete toggle in save mode, and empties
        /// lastStorage so the next ParseStorageString records its string. Requires Run, because the
        /// SaveMode setter uses btnDelete.
        /// </summary>
        public void Show(String title, String text, Action<PopupResult> onFinish, IMarkableCanvas owner, bool sMode, bool aClose)
        {
            Owner = owner;
            SaveMode = sMode;
            AutoClose = aClose;
            if (SaveMode)
            {
                btnDelete.Selected = false;
            }
            lastStorage = "";
            this.Show(title, text, onFinish);
        }

        public override void onKeyUp(int key, bool isPrimary)
        {
            switch (key)
            {
                case 1: // test or save
                    // Dropping the snapshot makes later SelectColorSet calls use the stored set
                    // again.
                    tempColorSet = null;
                    if (this.saveMode)
                    {
                        onSaveSettings();
                    }
                    base.onKeyUp(key, isPrimary);
                    break;
                case 2: //back
                    this.RestoreColorSlots();
                    base.onKeyUp(key, isPrimary);
                    break;

                case 200: //switch delete mode
                    btnDelete.Selected = !btnDelete.Selected;
                    deleteMode = true;
                    break;

                default:
                    // Any other code of 100 or more is a slot. In recall mode with auto-close, the
                    // popup then confirms through OnOk, and this also happens for unknown codes
                    // below 100.
                    if ((key >= 100))
                    {
                        onClickSlot(key - 100);
                    }
                    if ((!this.saveMode) && (this.AutoClose))
                    {
                        this.OnOk();
                    }
                    break;
            }
        }

        /// <summary>
        /// In save mode, a slot click clears the slot when the delete toggle is on and saves into
        /// it otherwise; in recall mode it recalls the slot. The save and recall hooks are empty in
        /// this class.
        /// </summary>
        protected virtual void onClickSlot(int slot)
        {
            if (this.saveMode)
            {
                if (btnDelete.Selected)
                {
                    onClearSlot(slot);
                }
                else
                {
                    onSaveSlot(slot);
                }
            }
            else
            {
                onRecallSlot(slot);
            }
        }

        protected virtual void onSaveSlot(int slot)
        {
            
        }

        /// <summary>
        /// Removes the preset from the set only; the slot markers are not repainted here.
        /// </summary>
        protected virtual void onClearSlot(int slot)
        {
            this.ColorSet.UpdatePreset(slot, null);
        }

        protected virtual void onRecallSlot(int slot)
        {
            
        }

        protected virtual void onSaveSettings()
        {

        }

        /// <summary>
        /// Keeps the first string seen since Show in lastStorage. Then it replaces the current
        /// set's presets with those in the string, scaling each channel by 2.55, and repaints the
        /// slots. Because the new reader starts before any node, the whole string is scanned and
        /// the set's ID is kept.
        /// </summary>
        protected virtual void ParseStorageString(string cStorage)
        {
            if (string.IsNullOrEmpty(lastStorage)) lastStorage = cStorage;
            using (var xml = XmlReader.Create(new StringReader(cStorage)))
            {
                this.ColorSet.ReadXML(xml, 2.55);
                UpdateColorSlots();
            }
        }
    }
}
