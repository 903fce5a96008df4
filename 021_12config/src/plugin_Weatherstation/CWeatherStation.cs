/*
 * Implements a weather-station plugin that keeps a list of stations, each a CStationItem with a
 * name, an icon and three CStationItemValue entries, of which the first one to three are active.
 * The host drives it through the IPlugin methods. LoadFromArray and SaveToArray move the list to
 * and from an XML byte array. GetChilds and OnSelectChild feed the host's list and property grid.
 * CreateChild, DeleteChild and the move methods edit the list. Choosing a value count in the grid
 * goes through SetValueCount, which resets the unused values and calls back into
 * onChangeStationItem to show or hide grid rows for the selected station.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using de.welvavia.config_framework;
using de.welvavia.config_net.data;
using de.welvavia.config_net.data.type;
using de.welvavia.config_net.utils;

namespace plugin_Weatherstation
{
    sealed class CComboValueCount
    {
        /// <summary>
        /// Assigned in CWeatherStation.Init; being static, one delegate is shared by every
        /// instance.
        /// </summary>
        internal static Action<int> OnChange;
        public int Count = 1;

        /// <summary>
        /// Counts outside 1 to 3, including 0 and negatives, keep the default of 1; for example new
        /// CComboValueCount(0) has Count 1.
        /// </summary>
        public CComboValueCount(int count)
        {
            if (count > 0 && count <= 3) Count = count;
        }

        public override string ToString()
        {
            // Builds a translation key from the count, for example "#2fach" for 2, so the combo
            // shows translated text.
            return CQConfig.FW.Translate("#" + Count + "fach");
        }
    }

    /// <summary>
    /// Pairs the text shown in the combo with a .NET numeric format string.
    /// </summary>
    sealed class CComboFormat
    {
        public string FormatString = string.Empty;
        string _display = string.Empty;

        public CComboFormat(string _disp, string _fmt)
        {
            _display = _disp;
            FormatString = _fmt;
        }

        public override string ToString()
        {
            return _display;
        }
    }

    sealed class CStationItemValue : CTagItem
    {
        internal const int TagFieldOrigin = 1000;
        internal static int InstanceID = 1000;

        /// <summary>
        /// F0 to F3 are standard numeric format specifiers with zero to three decimals; BOOLEAN and
        /// TEXT carry an empty format string.
        /// </summary>
        static readonly CComboFormat[] FormatTypes = new[]{
            new CComboFormat("0","F0"),
            new CComboFormat("0.0","F1"),
            new CComboFormat("0.00","F2"),
            new CComboFormat("0.000","F3"),
            new CComboFormat("BOOLEAN",string.Empty),
            new CComboFormat("TEXT",string.Empty)
        };

        CGridFieldList formatField;
        CGridFieldStandard unitField;

        [COType(COFormatType.DPT)]
        public override CPluginLinkCObject Tag1 { get; set; }

        public CComboFormat FormatString { get; set; }
        public bool Visible { get; set; }
        public string Title { get { return base.Name; } set { base.Name = value; } }
        public string Unit { get; set; }

        /// <summary>
        /// Each new value takes the next InstanceID, which is static and never reset, so IDs keep
        /// rising across all stations.
        /// </summary>
        public CStationItemValue()
            : base(TagFieldOrigin, InstanceID++)
        {
            Tag1Field.Label("#KO", "#com_KO", this, Tag1);

            // Format and unit rows get IDs from successive LinkID values, after the Tag1 field;
            // the property names are passed as text and must match the properties above.
            var origin = CalculateFieldID(LinkID++);
            formatField = new CGridFieldList(origin, CQConfig.FW.Translate("#format"), CQConfig.FW.Translate("#com_format"), FormatTypes, this, "FormatString");

            origin = CalculateFieldID(LinkID++);
            unitField = new CGridFieldStandard(origin, CQConfig.FW.Translate("#unit"), CQConfig.FW.Translate("#com_unit"), this, "Unit");
        }

        /// <summary>
        /// Row order is base fields, then format, then unit; the fixed row indices in
        /// onChangeStationItem depend on this order.
        /// </summary>
        public override void AppendFields(CGridFields fields)
        {
            base.AppendFields(fields);
            fields.Fields.Add(formatField);
            fields.Fields.Add(unitField);
        }
    }

    sealed class CStationItem
    {
        public string Name { get; set; }
        public CPluginImage Icon { get; set; }
        public List<CBaseItem> Values { get; set; }

        /// <summary>
        /// Shared combo choices for one, two or three values.
        /// </summary>
        static readonly CComboValueCount[] ValueItemTypes = new[] { new CComboValueCount(1), new CComboValueCount(2), new CComboValueCount(3) };
        CComboValueCount valueCount;
        /// <summary>
        /// The setter goes through SetValueCount, so assigning a count resets the unused values and
        /// fires the callback.
        /// </summary>
        public CComboValueCount ValueCount { get { return valueCount; } set { SetValueCount(value); } }

        Action<int> onChange;
        CGridFieldList displayTypeField;
        CGridFieldStandard categoryField;
        CGridFieldImages imageField;


        public CStationItem(string name, CPluginImageManager imageManager, Action<int> onChange)
        {
            Name = name;
            this.onChange = onChange;

            Values = new List<CBaseItem>();

            Icon = new CPluginImage();
            Icon.Init(imageManager, "Station", "?");

            // Pads Values to three entries before the grid fields exist; it also calls onChange
            // with 3 during construction.
            SetValueCount(new CComboValueCount(3));
            displayTypeField = new CGridFieldList(100, CQConfig.FW.Translate("#display_type"), CQConfig.FW.Translate("#com_display_type"), ValueItemTypes, this, "ValueCount");
            // After SetValueCount, Values holds three entries, so this takes the "#category"
            // caption.
            var caption = Values.Count > 1 ? CQConfig.FW.Translate("#category") : CQConfig.FW.Translate("#title");
            categoryField = new CGridFieldStandard(101, caption, CQConfig.FW.Translate("#com_category"), this, "Name");
            imageField = new CGridFieldImages(102, CQConfig.FW.Translate("#symbol"), CQConfig.FW.Translate("#com_symbol"), this, "Icon");
        }

        public void AppendFields(CGridFields fields)
        {
            fields.Fields.Add(displayTypeField);
            fields.Fields.Add(categoryField);
            fields.Fields.Add(imageField);
        }


        /// <summary>
        /// First pads Values to three entries, where only index 0 starts visible and each gets a
        /// default title and the "0.0"/F1 format. Then every entry at an index at or past the
        /// chosen count is reset.
        /// </summary>
        public void SetValueCount(CComboValueCount cvc)
        {
            valueCount = cvc;

            for (int i = Values.Count; i < 3; i++)
            {
                CStationItemValue value = new CStationItemValue();
                if (i == 0)
                {
                    value.Visible = true;
                }
                else
                {
                    value.Visible = false;
                }
                value.Title = CQConfig.FW.Translate("#new_title");
                value.FormatString = new CComboFormat("0.0", "F1");

                Values.Add(value);
            }

            for (int i = Values.Count; i < cvc.Count; i++)
            {
                CStationItemValue value = Values[i] as CStationItemValue;
                value.Visible = true;
                value.Title = CQConfig.FW.Translate("#new_title");
                value.FormatString = new CComboFormat("0.0", "F1");
                value.Unit = string.Empty;
            }

            // Resets unused entries: they are hidden, unlinked (ID 0, text "?"), and their format
            // string and unit are emptied. For count 1, entries 1 and 2 are reset and entry 0 is
            // left as it is.
            for (int i = Values.Count - 1; i >= 0; i--)
            {
                if (i > cvc.Count - 1)
                {
                    CStationItemValue value = Values[i] as CStationItemValue;
                    value.Visible = false;
                    value.Title = CQConfig.FW.Translate("#new_title");
                    value.Tag1.ID = 0;
                    value.Tag1.Text = "?";
                    value.FormatString.FormatString = string.Empty;
                    value.Unit = string.Empty;
                }
            }

            // Lets the plugin update the grid rows for the new count.
            if (onChange != null) onChange(cvc.Count);
        }

        /// <summary>
        /// Reads one station_item subtree. Each "value" element fills the next entry of Values in
        /// document order. The value count comes from how many were read.
        /// </summary>
        internal void ReadConfig(XmlReader xml, CPluginImageManager imageManager)
        {
            int valueIndex = 0;
            string imageFileName = string.Empty;

            Icon.Init(imageManager, "Station", "?");

            if (xml.IsEmptyElement == false)
            {
                xml.MoveToContent();
                // The icon attribute is only read when the element has attributes; otherwise the
                // empty file name is applied.
                if (xml.HasAttributes) imageFileName = xml.GetAttribute("icon");
                Icon.SetFile(imageFileName);

                while (xml.Read())
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            case "value":
                                {
                                    CStationItemValue item = Values[valueIndex] as CStationItemValue;
                                    if (item != null)
                                    {
                                        item.Visible = true;
                                        item.Title = xml.GetAttribute("title");
                                        // TryParse writes 0 into the ID when the attribute is
                                        // missing or not a number.
                                        int.TryParse(xml.GetAttribute("dpt"), out item.Tag1.ID);

                                        // A linked object that is found supplies the caption;
                                        // otherwise the value is unlinked the same way as in
                                        // SetValueCount.
                                        var obj = CQConfig.FW.GetObject(item.Tag1.ID);
                                        if (obj != null)
                                        {
                                            item.Tag1.Text = String.Empty + obj.GetCaption();
                                        }
                                        else
                                        {
                                            item.Tag1.ID = 0;
                                            item.Tag1.Text = "?";
                                        }

                                        // Only the display text is stored in the XML, so the
                                        // format string becomes the placeholder "???".
                                        item.FormatString = new CComboFormat(xml.GetAttribute("format"), "???");
                                        item.Unit = xml.GetAttribute("unit");
                                    }
                                    // The index advances even when the entry is not a
                                    // CStationItemValue, so positions stay aligned with the
                                    // document.
                                    ++valueIndex;
                                }
                                break;
                        }
                    }
                }
            }

            // Assigned to the field directly, bypassing SetValueCount, so nothing is reset and no
            // callback fires. Two value elements give a count of 2, and none give 1 by the
            // constructor's rule.
            valueCount = new CComboValueCount(valueIndex);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class CWeatherStation : IPlugin
    {
        CPluginImageManager imageManager;
        List<CStationItem> items = new List<CStationItem>();
        CStationItem selectedItem;
        CGridFields fields;

        #region Functions Implement IPlugin

        public void Init(string defaultLang, XmlReader configXml, CPluginImageManager images)
        {
            imageManager = images;
            // The static delegate is replaced on each Init, so the most recent plugin instance
            // receives it.
            CComboValueCount.OnChange = new Action<int>(onChangeStationItem);
        }

        /// <summary>
        /// When a host object is deleted, every value in every station that links to its ID is
        /// unlinked, not just those of the selected station.
        /// </summary>
        public void OnItemChanged(CHsBase item, ItemChangedTypes type)
        {
            if (item != null && type == ItemChangedTypes.Delete)
            {
                foreach (CStationItem child in items)
                {
                    foreach (CStationItemValue value in child.Values)
                    {
                        if (value.Tag1.ID == item.ID)
                        {
                            value.Tag1.ID = 0;
                            value.Tag1.Text = "?";
                        }
                    }
                }
            }


        }

        public void OnGridChanged()
        {

        }

        public CPluginListItems GetChilds()
        {
            CPluginListItems result = new CPluginListItems();
            // Sort is off, so the host list keeps the order of items, which the move methods
            // change. Each entry's ID is its index.
            result.Sort = false;

            for (int i = 0; i < items.Count; i++)
            {
                result.Items.Add(new CPluginListItem(i, items[i]));
            }

            return result;
        }

        /// <summary>
        /// Stores the grid for later count changes. Rows are added as the three station rows, then
        /// each value's rows in order.
        /// </summary>
        public void OnSelectChild(CPluginListItem child, CGridFields fields)
        {
            this.fields = fields;
            selectedItem = child.Tag as CStationItem;
            if (selectedItem != null)
            {
                selectedItem.AppendFields(fields);
                foreach (CStationItemValue value in selectedItem.Values)
                {
                    value.AppendFields(fields);
                }
            }

            // Applies row visibility for the selected station's count right away.
            onChangeStationItem(selectedItem.ValueCount.Count);
        }

        /// <summary>
        /// Does nothing until OnSelectChild has stored a grid.
        /// </summary>
        void onChangeStationItem(int cnt)
        {
            if (fields != null)
            {
                cnt = selectedItem.ValueCount.Count;   // the grid shows the selected station, whichever station changed its count
                // Every row is first shown, then hidden by count. With cnt 1, row 3 and all rows
                // from 7 on are hidden. With cnt 2, rows from 11 on are hidden. With cnt 3, all
                // rows stay shown.
                for (int i = 0; i < fields.Fields.Count; i++)
                {
                    fields.Fields[i].Visible = true;

                    // The offsets 3, 7 and 11 are tied to the row layout from OnSelectChild and
                    // AppendFields, so adding or reordering rows shifts them.
                    if (cnt == 1) { if (i == 3) fields.Fields[i].Visible = false; }
                    if (cnt == 1) { if (i >= 7) fields.Fields[i].Visible = false; }
                    if (cnt == 2) { if (i >= 11) fields.Fields[i].Visible = false; }
                }

                // Value visibility follows the count, so SaveToArray, GetLinks and Validate only
                // see the first cnt values.
                for (int i = 0; i < selectedItem.Values.Count; i++)
                {
                    if (cnt > i)
                    {
                        (selectedItem.Values[i] as CStationItemValue).Visible = true;
                    }
                    else
                    {
                        (selectedItem.Values[i] as CStationItemValue).Visible = false;
                    }
                }
            }
        }

        public CPluginListItem CreateChild()
        {
            // Assigning ValueCount after construction cuts the new station down to one active
            // value and fires the callback.
            var child = new CStationItem(CQConfig.FW.Translate("#NEW"), imageManager, new Action<int>(onChangeStationItem));
            child.ValueCount = new CComboValueCount(1);
            items.Add(child);
            // The index as ID matches the IDs GetChilds hands out.
            return new CPluginListItem(items.Count - 1, child);
        }

        /// <summary>
        /// Returns false when the tag is null, is not a station, or is not in the list.
        /// </summary>
        public bool DeleteChild(CPluginListItem child)
        {
            if (child != null && child.Tag != null)
            {
                CStationItem item = child.Tag as CStationItem;
                return items.Remove(item);
            }
            return false;
        }

        /// <summary>
        /// Only visible values report their link; a null list adds nothing.
        /// </summary>
        public void GetLinks(ref List<CPluginLink> links)
        {
            foreach (var child in items)
            {
                foreach (CStationItemValue value in child.Values)
                {
                    if (value.Visible && links != null) links.Add(value.Tag1);
                }
            }
        }

        /// <summary>
        /// Stations are appended to whatever the list already holds, and a station_item without a
        /// caption is skipped. On a parse error the message is logged, and stations read before it
        /// stay in the list.
        /// </summary>
        public void LoadFromArray(byte[] data)
        {
            if (data != null)
            {
                try
                {
                    using (XmlReader reader = XmlReader.Create(new System.IO.MemoryStream(data)))
                    {
                        reader.MoveToContent();

                        if (reader.IsEmptyElement == false)
                        {
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.Name)
                                    {
                                        case "station_item":
                                            string caption = reader.GetAttribute("caption");
                                            if (caption != null)
                                            {
                                                var child = new CStationItem(caption, imageManager, new Action<int>(onChangeStationItem));
                                                // ReadSubtree keeps ReadConfig inside this station
                                                // element; disposing it moves the outer reader to
                                                // the end of the element.
                                                using (var xml = reader.ReadSubtree())
                                                {
                                                    child.ReadConfig(xml, imageManager);
                                                }
                                                items.Add(child);
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    CQConfig.FW.LogError("LoadFromArray: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes a project element with one station_item per station, holding caption and icon,
        /// and one value element per visible value.
        /// </summary>
        public void SaveToArray(out byte[] data)
        {
            try
            {
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    using (XmlWriter writer = XmlWriter.Create(stream))
                    {
                        writer.WriteStartElement("project");

                        foreach (CStationItem child in items)
                        {
                            writer.WriteStartElement("station_item");
                            writer.WriteAttributeString("caption", child.Name);
                            writer.WriteAttributeString("icon", child.Icon.GetFile());

                            foreach (CStationItemValue value in child.Values)
                            {
                                if (value.Visible)
                                {
                                    writer.WriteStartElement("value");
                                    // The title is only written when the station has more than one
                                    // value entry.
                                    if (child.Values.Count > 1) writer.WriteAttributeString("title", value.Title);
                                    writer.WriteAttributeString("dpt", value.Tag1.ID.ToString());
                                    // Writes the display text, for example "0.0", which ReadConfig
                                    // reads back as display text with a "???" format string.
                                    writer.WriteAttributeString("format", value.FormatString.ToString());
                                    writer.WriteAttributeString("unit", value.Unit);
                                    writer.WriteEndElement();
                                }
                            }

                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                        writer.Flush();
                    }

                    // Taken after the writer is disposed, so all buffered output is in the stream.
                    data = stream.ToArray();
                }
            }
            catch (Exception ex)
            {
                CQConfig.FW.LogError("SaveToArray: " + ex.Message);
                // A failed save hands back null rather than partial data.
                data = null;
            }
        }

        /// <summary>
        /// Checks only visible values. The check call is placed before &amp;&amp; result so each
        /// check still runs after an earlier failure, and all errors are collected.
        /// </summary>
        public bool Validate(ref List<CPluginErrorItem> errors)
        {
            bool result = true;

            foreach (var itemData in items)
            {
                if (itemData.Values != null)
                {
                    foreach (var item in itemData.Values)
                    {
                        if ((item as CStationItemValue).Visible)
                        {
                            result = item.CheckName(errors) && result;
                            var tagItem = item as CTagItem;
                            if (tagItem != null)
                            {
                                result = tagItem.CheckTag(errors) && result;
                            }
                        }
                    }
                }
            }

            return result;
        }

        public void OnSelectNode(CGridFields fields)
        {
        }

        public bool CanAddChilds()
        {
            return true;
        }

        public bool CanDeleteChilds()
        {
            return true;
        }

        public bool CanMoveChilds()
        {
            return true;
        }

        public void Free()
        {
        }

        public void MoveChildUp(CPluginListItem child)
        {
            // Tags that are not stations are ignored.
            if (child.Tag == null || (child.Tag is CStationItem) == false) return;

            CStationItem item = child.Tag as CStationItem;
            int index = items.IndexOf(item);

            // The first item cannot move up. Remove then Insert swaps it with its predecessor, so
            // an item at index 2 moves to 1.
            if (index > 0)
            {
                items.Remove(item);
                items.Insert(index - 1, item);
            }
        }

        public void MoveChildDown(CPluginListItem child)
        {
            if (child.Tag == null || (child.Tag is CStationItem) == false) return;

            CStationItem item = child.Tag as CStationItem;
            int index = items.IndexOf(item);
            // The last item cannot move down; otherwise it swaps with its successor.
            if (index < items.Count - 1)
            {
                items.Remove(item);
                items.Insert(index + 1, item);
            }
        }

        public string GetHelpTopic()
        {
            return "html/index.htm";
        }

        #endregion

         /// <summary>
         /// Only drops on the grid are allowed, judged by DragDropUtils against the selected
         /// station's values and the target field ID.
         /// </summary>
         public bool CanDrop(DragDropDestination destination, CHsBase item, int fieldID)
        {
            switch (destination)
            {
                case DragDropDestination.List:
                    return false;
                case DragDropDestination.Grid:
                    return CheckDropTarget(item, fieldID);
            }
            return false;
        }

        /// <summary>
        /// Drops on the list never create a station.
        /// </summary>
        public CPluginListItem DropOverList(CHsBase item)
        {
            return null;
        }

        public void DropOverGrid(CHsBase item, int fieldID)
        {
            // Works on the station last chosen in OnSelectChild.
            DragDropUtils.DropOverGrid(selectedItem.Values, item, fieldID);
        }

        bool CheckDropTarget(CHsBase item, int fieldID)
        {
            return DragDropUtils.CheckDropTarget(selectedItem.Values, item, fieldID);
        }
    }
}
