/*
 * Keeps a list of message-archive entries and one reload value for a configuration plugin, and
 * converts them to and from an XML byte array. LoadFromArray reads an archive element for the
 * reload value and builds a CMsgArchiv from each msgarchiv element. SaveToArray writes them back
 * in list order inside project and archive elements. The same items list backs the child list, the
 * up and down moves, deletion, drag and drop and the localization keys, so its order is the order
 * shown and saved. Init must run first, because it stores the image manager that new entries
 * receive and builds the reload grid field.
 */
using de.welvavia.config_net.data.type;
using System.Collections.Generic;
using System;
using System.Xml;
using System.IO;
using de.welvavia.config_framework;
using de.welvavia.config_framework.Core.Util;
using de.welvavia.config_net.utils;

namespace meldungsarchive_config
{
    public class CMeldungsarchive : ILocalizablePlugin
    {
        /// <summary>
        /// Holds every child entry, and its order is the display and save order. This class only
        /// adds CMsgArchiv objects here, which the cast in the GetChilds loop relies on.
        /// </summary>
        private List<CBaseItem> items = new List<CBaseItem>();
        private CPluginImageManager imageManager;
        private int reload = 100;
        private CGridFieldStandard reloadField;

        public string[,] L10NKeys
        {
            get
            {
                // Each entry gets one row: column 0 is the key and column 1 is the entry's Name.
                // For an entry with ID 3 named Alarms, the row is 3.caption, Alarms.
                string[,] result = new string[this.items.Count, 2];
                for (int i = 0; i < this.items.Count; i++)
                {
                    CBaseItem item = this.items[i];
                    result[i, 0] = item.ID + ".caption";
                    result[i, 1] = item.Name;
                }
                return result;
            }
        }

        public int Reload
        {
            get { return reload; }
            set { reload = value; }
        }

        public void Init(string defaultLang, XmlReader xml, CPluginImageManager imageManager)
        {
            this.imageManager = imageManager;
            this.imageManager.Translate("Standard", null);
            // The last argument names the Reload property of this object as a string, so it must
            // be kept in step if that property is renamed.
            reloadField = new CGridFieldStandard(0, CQConfig.FW.Translate("#0-4_reload_caption"), CQConfig.FW.Translate("#0-4_reload_caption_comment"), this, "Reload");
        }

        public void LoadFromArray(byte[] data)
        {
            // With no data, the current items and reload value stay unchanged.
            if (data == null) return;

            try
            {
                using (XmlReader xml = XmlReader.Create(new MemoryStream(data)))
                {
                    xml.MoveToContent();
                    // An empty root element holds nothing to read, so the loop is skipped.
                    if (!xml.IsEmptyElement)
                    {
                        // Elements are matched by name at any depth, and other names are passed
                        // over. New entries are appended to the existing list, which is not
                        // cleared first.
                        while (xml.Read())
                        {
                            if (xml.NodeType == XmlNodeType.Element)
                            {
                                switch (xml.Name)
                                {
                                    case "archive":
                                        // Reload keeps 100 when the data has no archive element.
                                        // An archive element with a missing or non-numeric reload
                                        // attribute sets it to 0, because int.TryParse writes 0
                                        // when it fails.
                                        int.TryParse(xml.GetAttribute("reload"), out reload);
                                        break;
                                    case "msgarchiv":
                                        // The false argument skips taking a new ID from the
                                        // sequence, because LoadData sets the ID from the id
                                        // attribute.
                                        CBaseItem item = new CMsgArchiv(imageManager, false);
                                        // ReadSubtree limits LoadData to this element, so it
                                        // cannot read on into the sibling elements that follow.
                                        using (XmlReader subXml = xml.ReadSubtree())
                                        {
                                            subXml.MoveToContent();
                                            item.LoadData(subXml);
                                        }
                                        items.Add(item);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Entries added before the failure stay in the list, and only the message is
                // logged.
                CQConfig.FW.LogError("LoadFromArray: " + ex.Message);
            }
        }

        public void SaveToArray(out byte[] data)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (XmlWriter xml = XmlWriter.Create(ms))
                    {
                        xml.WriteStartElement("project");
                        // The archive element stays open while the entries are written, so each
                        // msgarchiv element ends up inside it, where LoadFromArray looks for it.
                        xml.WriteStartElement("archive");
                        xml.WriteAttributeString("reload", reload.ToString());

                        foreach (CBaseItem item in items)
                        {
                            item.WriteData(xml);
                        }

                        xml.WriteEndElement();
                        xml.WriteEndElement();
                        xml.Flush();
                    }
                    // ToArray runs after the writer's using block has closed the writer, so all
                    // buffered output is already in the stream.
                    data = ms.ToArray();
                }
            }
            catch (Exception ex)
            {
                CQConfig.FW.LogError("SaveToArray: " + ex.Message);
                // On failure, callers get null rather than partial XML.
                data = null;
            }
        }

        public void GetLinks(ref List<CPluginLink> links)
        {
            foreach (CBaseItem item in items)
            {
                item.GetLinks(ref links);
            }
        }

        public CPluginListItems GetChilds()
        {
            CPluginListItems result = new CPluginListItems();
            // Sorting is off so the list keeps the items order that the move methods change.
            result.Sort = false;
            foreach (CMsgArchiv item in items)
            {
                result.Items.Add(new CPluginListItem(item.ID, item));
            }
            return result;
        }

        public void OnSelectChild(CPluginListItem child, CGridFields fields)
        {
            fields.HelpTopic = "/html/lines.html";
            if (child.Tag is CBaseItem)
                (child.Tag as CBaseItem).AppendFields(fields);
        }

        public CPluginListItem CreateChild()
        {
            CBaseItem item = new CMsgArchiv(imageManager);
            items.Add(item);
            return new CPluginListItem(item.ID, item);
        }

        public bool DeleteChild(CPluginListItem child)
        {
            if (child != null && child.Tag != null)
            {
                CMsgArchiv item = child.Tag as CMsgArchiv;
                // Returns false when the tag is not a CMsgArchiv or is not in the list.
                return items.Remove(item);
            }
            return false;
        }

        public void OnItemChanged(CHsBase item, ItemChangedTypes type)
        {
        }

        public bool Validate(ref List<CPluginErrorItem> errors)
        {
            return true;
        }

        public void Free()
        {
        }

        public void MoveChildUp(CPluginListItem child)
        {
            if (child.Tag != null && child.Tag is CBaseItem)
            {
                CBaseItem item = child.Tag as CBaseItem;
                // Example: for A, B, C, moving C (index 2) removes it and inserts it at 1, giving
                // A, C, B. Index 0, or an entry that is not found (-1), does nothing.
                int id = items.IndexOf(item);
                if (id > 0)
                {
                    items.Remove(item);
                    items.Insert(id - 1, item);
                }
            }
        }

        public void MoveChildDown(CPluginListItem child)
        {
            if (child.Tag != null && child.Tag is CBaseItem)
            {
                CBaseItem item = child.Tag as CBaseItem;
                int id = items.IndexOf(item);
                // Example: for A, B, C, moving B (index 1) removes it, leaving A, C, then inserts
                // it at 2, giving A, C, B. The last entry, or one that is not found, stays where
                // it is.
                if (id >= 0 && id < items.Count - 1)
                {
                    items.Remove(item);
                    items.Insert(id + 1, item);
                }
            }
        }

        public void OnSelectNode(CGridFields fields)
        {
            fields.HelpTopic = "/html/index.html";
            fields.Fields.Add(reloadField);
        }

        public void OnGridChanged()
        {
        }

        public bool CanAddChilds()
        {
            return true;
        }

        public bool CanDeleteChilds()
        {
            return items.Count > 0;
        }

        public bool CanMoveChilds()
        {
            return true;
        }

        public bool CanDrop(DragDropDestination destination, CHsBase item, int fieldID)
        {
            switch (destination)
            {
                case DragDropDestination.GRID:
                    return CheckDropTarget(item, fieldID);
                case DragDropDestination.TREE:
                    // Only items with the same ItemType that DropOverList accepts may be dropped
                    // on the tree.
                    return item != null && item.ItemType == 16300;
            }
            return false;
        }

        private bool CheckDropTarget(CHsBase item, int fieldID)
        {
            return DragDropUtils.CheckDropTarget(items, item, fieldID);
        }

        public void DropOverGrid(CHsBase item, int fieldID)
        {
            DragDropUtils.DropOverGrid(items, item, fieldID);
        }

        public CPluginListItem DropOverList(CHsBase item)
        {
            if (item != null && item.ItemType == 16300)
            {
                CMsgArchiv item2 = new CMsgArchiv(imageManager);
                // The new entry takes its own ID from the sequence, and its Archive link points at
                // the dropped item's ID.
                item2.Archive.SetID(item.ID);
                items.Add(item2);
                return new CPluginListItem(item2.ID, item2);
            }
            return null;
        }
    }
}
