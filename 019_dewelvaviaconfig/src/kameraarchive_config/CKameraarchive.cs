/*
 * Keeps an ordered list of camera archive entries for a configuration plugin. Each entry pairs a
 * caption with a CPluginLinkCamArchive link to another item. LoadFromArray fills the list from XML
 * camarchiv elements, and SaveToArray writes it back as project/archive/camarchiv, so the id,
 * title and archid attributes round-trip. Every other member works on that same list: CreateChild
 * and DropOverList append to it, DeleteChild removes from it, the move methods reorder it, and
 * GetChilds and L10NKeys read it in list order. New IDs come from the static CKamArchiv.Sequence
 * counter, which loading also passes by reference to ItemUtils.GetCommonID.
 */
using de.welvavia.config_framework;
using de.welvavia.config_framework.Core.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace kameraarchive_config
{
    /// <summary>
    /// Holds one archive entry: a caption, an ID drawn from Sequence, and the link whose ID names
    /// the referenced archive.
    /// </summary>
    class CKamArchiv
    {
        public CPluginLinkCamArchive archiv
        {
            get { return _archiv; }
            set { _archiv = value; }
        }
        public string caption
        {
            get {  return _caption; }
            set { _caption = value; }
        }

        public string archid
        {
            get { return _archid; }
            set { _archid = value; }
        }
        public string path
        {
            get { return _path; }
            set { _path = value; }
        }

        public int span
        {
            get { return _span; }
            set { _span = value; }
        }

        private CPluginLinkCamArchive _archiv = new CPluginLinkCamArchive();
        private string _caption = "";
        private string _archid = "";
        private string _path = "";
        private int _span = 0;

        /// <summary>
        /// With createID true, the entry takes the current Sequence value and then increments it,
        /// so entries created in order get 1, 2, 3. Loading passes false and sets the ID from the
        /// XML id attribute instead.
        /// </summary>
        public CKamArchiv(Boolean createID = true)
        {
            if(createID)
            {
                ID = Sequence++;
            }
        }
        public int ID
        {
            get;
            internal set;
        }
        /// <summary>
        /// Returns the caption, so an entry appears as its title wherever it is turned into text.
        /// </summary>
        public override string ToString()
        {
            return caption;
        }
        /// <summary>
        /// Shared by all instances. It starts at 1, so the first entry created with createID gets
        /// ID 1 and Sequence becomes 2.
        /// </summary>
        internal static Int32 Sequence = 1;
    }
    public class CKameraarchive : ILocalizablePlugin
    {
        List<CKamArchiv> archList = new List<CKamArchiv>();
        /// <summary>
        /// Builds an array with one row per entry in list order: column 0 is the key
        /// "&lt;ID&gt;.caption" and column 1 the current caption. For example, an entry with ID 3
        /// titled "Gate" gives the row {"3.caption", "Gate"}. An empty list gives a 0x2 array.
        /// </summary>
        public string[,] L10NKeys
        {
            get
            {
                string[,] l10n = new string[archList.Count, 2];
                for (int i = 0; i < archList.Count; i++)
                {
                    CKamArchiv item = archList[i];
                    l10n[i, 0] = item.ID + ".caption";
                    l10n[i, 1] = item.caption;
                }
                return l10n;
            }
        }

        public void Init(string _defaultLang, XmlReader _configXml, CPluginImageManager _pim)
        {
        }

        /// <summary>
        /// Null data leaves the list unchanged. Entries are appended to the existing list rather
        /// than replacing it. Any exception is logged and parsing stops, but entries added before
        /// the failure stay in the list.
        /// </summary>
        public void LoadFromArray(byte[] _data)
        {
            if (_data != null)
            {
                try
                {
                    using (XmlReader xml = XmlReader.Create(new MemoryStream(_data)))
                    {
                        xml.MoveToContent();
                        // An empty root such as <project/> has no children, so nothing is read
                        // past it.
                        if (!xml.IsEmptyElement)
                        {
                            // Reads every node after the root, so camarchiv elements are found at
                            // any depth. Elements with other names are skipped.
                            while (xml.Read())
                            {
                                if (xml.NodeType == XmlNodeType.Element)
                                {
                                    string elementName = xml.Name;
                                    switch (elementName)
                                    {
                                        case "camarchiv":
                                            {
                                                CKamArchiv camValue = new CKamArchiv(false);
                                                // GetCommonID receives the id attribute text and the
                                                // shared Sequence by reference, tying loaded IDs and
                                                // later generated IDs to the same counter.
                                                camValue.ID = (ItemUtils.GetCommonID(xml.GetAttribute("id"), ref CKamArchiv.Sequence));
                                                camValue.caption = xml.GetAttribute("title");
                                                int value = 0;
                                                // A missing or non-numeric archid leaves value at 0,
                                                // so the link gets ID 0.
                                                Int32.TryParse(xml.GetAttribute("archid"), out value);
                                                camValue.archiv.SetID(value);
                                                archList.Add(camValue);
                                            }
                                            break;
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CQConfig.FW.LogError("LoadFromArray: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes a project root holding one archive element, with one camarchiv element per entry
        /// in list order, using the attribute names LoadFromArray reads. On any exception the error
        /// is logged and data is set to null.
        /// </summary>
        public void SaveToArray(out byte[] data)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (XmlWriter xml = XmlWriter.Create(ms))
                    {
                        xml.WriteStartElement("project");

                        xml.WriteStartElement("archive");
                        foreach (CKamArchiv item in archList)
                        {
                            xml.WriteStartElement("camarchiv");
                            xml.WriteAttributeString("id", item.ID.ToString());
                            xml.WriteAttributeString("title", item.caption);
                            xml.WriteAttributeString("archid", item.archiv.ID.ToString());
                            xml.WriteEndElement();
                        }
                        xml.WriteEndElement();

                        xml.WriteEndElement();

                        // Flushing and closing the writer before ToArray puts its buffered output
                        // into the stream.
                        xml.Flush();
                        xml.Close();
                    }
                    data = ms.ToArray();
                }
            }
            catch (Exception ex)
            {
                CQConfig.FW.LogError("SaveToArray: " + ex.Message);
                data = null;
            }
        }

        /// <summary>
        /// Appends each entry's link object itself to the caller's list, in list order.
        /// </summary>
        public void GetLinks(ref List<CPluginLink> _lst)
        {
            foreach (CKamArchiv item in archList)
            {
                _lst.Add(item.archiv);
            }
        }

        public CPluginListItems GetChilds()
        {
            CPluginListItems child = new CPluginListItems();
            child.Sort = false;
            // Items are added in archList order, which MoveChildUp and MoveChildDown change.
            foreach (CKamArchiv item in archList)
            {
                child.Items.Add(new CPluginListItem(item.ID, item));
            }
            return child;
        }

        /// <summary>
        /// Only tags that are CKamArchiv get fields: the caption as field 0 and the archive link as
        /// field 1, each bound to the entry by property name.
        /// </summary>
        public void OnSelectChild(CPluginListItem _child, CGridFields cfg)
        {
            cfg.HelpTopic = "/html/lines.html";
            CKamArchiv item = _child.Tag as CKamArchiv;
            if (item != null)
            {
                cfg.Fields.Add(new CGridFieldStandard(0, CQConfig.FW.Translate("#0-7_camarch_caption"), CQConfig.FW.Translate("#0-7_camarch_caption_comment"), item, "caption"));
                cfg.Fields.Add(new CGridFieldMsgArchive(1, CQConfig.FW.Translate("#0-7_camarch_msgarchiv"), CQConfig.FW.Translate("#0-7_camarch_msgarchiv_comment"), item, "archiv"));
            }
        }


        /// <summary>
        /// Takes a fresh ID from Sequence and appends the entry at the end of the list.
        /// </summary>
        public CPluginListItem CreateChild()
        {
            CKamArchiv item = new CKamArchiv(true);
            archList.Add(item);
            return new CPluginListItem(item.ID, item);
        }

        /// <summary>
        /// Returns false for a null child or a null tag. A tag that is not a CKamArchiv becomes
        /// null, and removing null finds no entry, so that case also returns false.
        /// </summary>
        public bool DeleteChild(CPluginListItem _child)
        {
            if (_child != null)
            {
                if (_child.Tag != null)
                {
                    CKamArchiv item = _child.Tag as CKamArchiv;
                    return archList.Remove(item);
                }
            }
            return false;
        }

        public void OnItemChanged(CHsBase _item, ItemChangedTypes _type)
        {

        }

        public bool Validate(ref List<CPluginErrorItem> _lst)
        {
            return true;
        }

        public void Free()
        {
        }

        /// <summary>
        /// Moves the entry one place earlier by removing it and reinserting it at index - 1; the
        /// first entry stays put. For example, moving C in [A,B,C]: index 2, removal gives [A,B],
        /// and inserting at 1 gives [A,C,B].
        /// </summary>
        public void MoveChildUp(CPluginListItem _child)
        {
            CKamArchiv item = _child.Tag as CKamArchiv;
            if (archList.Contains(item))
            {
                int index = archList.IndexOf(item);
                if (index > 0)
                {
                    archList.Remove(item);
                    archList.Insert(index - 1, item);
                }
            }
        }

        /// <summary>
        /// After removal the list is one shorter, so inserting at index + 1 places the entry just
        /// after its former successor; the last entry stays put. For example, moving A in [A,B,C]:
        /// index 0, removal gives [B,C], and inserting at 1 gives [B,A,C].
        /// </summary>
        public void MoveChildDown(CPluginListItem _child)
        {
            CKamArchiv item = _child.Tag as CKamArchiv;
            if (archList.Contains(item))
            {
                int index = archList.IndexOf(item);
                if (index + 1 < archList.Count)
                {
                    archList.Remove(item);
                    archList.Insert(index + 1, item);
                }
            }
        }

        public void OnSelectNode(CGridFields _fields)
        {
            _fields.HelpTopic = "/html/index.html";
        }

        public void OnGridChanged()
        {
            
        }

        public Boolean CanAddChilds()
        {
            return true;
        }
        public Boolean CanDeleteChilds()
        {
            // Deleting is offered only while at least one entry exists.
            return archList.Count > 0;
        }
        public Boolean CanMoveChilds()
        {
            return true;
        }

        /// <summary>
        /// Accepts a drop only onto the list and only for items whose ItemType is 16100, the same
        /// type DropOverList checks.
        /// </summary>
        public bool CanDrop(DragDropDestination _destination, CHsBase _item, int _fieldID)
        {
            if (_destination == DragDropDestination.List)
            {
                if (_item != null)
                {
                    if (_item.ItemType == 16100)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public void DropOverGrid(CHsBase _item, int _fieldID)
        {
        }

        /// <summary>
        /// Creates an entry with a fresh ID, links it to the dropped item's ID and appends it. For
        /// a null item or another item type it adds nothing and returns null.
        /// </summary>
        public CPluginListItem DropOverList(CHsBase _item)
        {
            if (_item != null)
            {
                if (_item.ItemType == 16100)
                {
                    CKamArchiv item = new CKamArchiv(true);
                    item.archiv.SetID(_item.ID);
                    archList.Add(item);
                    return new CPluginListItem(item.ID, item);
                }
            }
            return null;
        }

    }
}
