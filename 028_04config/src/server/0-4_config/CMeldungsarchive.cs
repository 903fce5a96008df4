/*
 * Keeps a list of message archive entries for a configuration plugin and converts it to and from
 * XML bytes. Init must run before LoadFromArray: Init fills the icon list from the plugin
 * configuration, and LoadFromArray resolves each entry's icon by filename against that list,
 * adding a new entry for each msgarchiv element. SaveToArray writes back the same
 * project/archive/msgarchiv structure in list order. The child list callbacks (create, delete,
 * move, drop) edit that list. Both entry classes take their ids from static counters that all
 * instances share.
 */
using System.Collections.Generic;
using System.Xml;
using de.welvavia.config_framework;

namespace meldungsarchive_config
{
    #region CIcon
    /// <summary>
    /// Struktur eines Icons
    /// </summary>
    internal class CIcon
    {
        /// <summary>
        /// Set from the static counter, so each new CIcon gets the next number, starting at 1.
        /// </summary>
        public int id;

        public string caption = "";

        public string filename = "";

        /// <summary>
        /// Never reset, so ids keep rising across every plugin instance in the process.
        /// </summary>
        static private int idCount = 1;

        public CIcon()
        {
            id = idCount++;
        }
        public override string ToString()
        {
            // The caption is passed to the translator as a key; the result is the text shown in
            // the icon selection list.
            return CQConfig.FW.Translate(caption);
        }
    }
    #endregion

    #region CMsgArchiv
    /// <summary>
    /// Struktur eines Meldungsarchivs
    /// </summary>
    internal class CMsgArchiv
    {
        public int id;

        /// <summary>
        /// GetLinks hands this object to the framework, and SaveToArray writes its ID as the archid
        /// attribute.
        /// </summary>
        private CPluginLinkMsgArchive _archiv = new CPluginLinkMsgArchive();
        public CPluginLinkMsgArchive archiv { get { return _archiv; } set { _archiv = value; } }

        private string _caption = "";
        public string caption { get { return _caption; } set { _caption = value; } }

        /// <summary>
        /// Null means no icon; SaveToArray then writes an empty icon filename.
        /// </summary>
        private CIcon _icon = null;
        public CIcon icon { get { return _icon; } set { _icon = value; } }

        /// <summary>
        /// Public so LoadFromArray can move it past loaded ids: with loaded ids 3 and 7 it becomes
        /// 8, so the next CreateChild gives id 8.
        /// </summary>
        public static int idCount = 1;

        public CMsgArchiv()
        {
            id = idCount++;
        }
        public override string ToString()
        {
            return caption;
        }
    }
    #endregion

    public class CMeldungsarchive : IPlugin
    {
        /// <summary>
        /// Liste aller Icons
        /// </summary>
        private List<CIcon> iconList = new List<CIcon>();

        /// <summary>
        /// Liste aller Meldungsarchive
        /// </summary>
        private List<CMsgArchiv> archList = new List<CMsgArchiv>();

        /// <summary>
        /// Kept only if the project has no archive element.
        /// </summary>
        private int _reload = 100;
	    public int reload { get { return _reload; } set { _reload = value; } }
        #region IPlugin Members

        /// <summary>
        /// Reads icon elements at any depth and ignores every other element. Any exception is
        /// swallowed, keeping the icons read so far, and a second call appends duplicates.
        /// </summary>
        public void Init(string _defaultLang, XmlReader _configXml, CPluginImageManager _pim)
        {
            try
            {
                _configXml.MoveToContent();
                if (!_configXml.IsEmptyElement)
                {
                    while (_configXml.Read())
                    {
                        if (_configXml.NodeType == XmlNodeType.Element)
                        {
                            switch (_configXml.Name)
                            {
                                case "icon":
                                    CIcon iconInfo = new CIcon();
                                    iconInfo.caption = _configXml.GetAttribute("caption");
                                    iconInfo.filename = _configXml.GetAttribute("filename");
                                    this.iconList.Add(iconInfo);
                                    break;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public void LoadFromArray(byte[] _data)
        {
            if (_data != null)
            {
                try
                {
                    System.IO.MemoryStream mem = new System.IO.MemoryStream(_data);
                    XmlReader reader = XmlReader.Create(mem);
                    reader.MoveToContent();

                    if (!reader.IsEmptyElement)
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                CMsgArchiv arch;
                                switch (reader.Name)
                                {
                                    case "archive":
                                        // On a missing or non-numeric attribute, TryParse sets
                                        // _reload to 0, not 100; continue skips the Add below.
                                        int.TryParse(reader.GetAttribute("reload"), out this._reload);
                                        continue;
                                    case "msgarchiv":
                                        // The constructor takes a counter value even though the id
                                        // attribute replaces it next.
                                        arch = new CMsgArchiv();
                                        arch.caption = reader.GetAttribute("title");
                                        // A missing or invalid id attribute gives id 0.
                                        int.TryParse(reader.GetAttribute("id"), out arch.id);
                                        int archid = 0;
                                        // A missing or invalid archid passes 0 to SetID.
                                        int.TryParse(reader.GetAttribute("archid"), out archid);
                                        arch.archiv.SetID(archid);
                                        string iconfile = reader.GetAttribute("icon");
                                        // If several icons share the filename, the last match
                                        // wins; with no match, icon stays null.
                                        foreach (CIcon icon in this.iconList)
                                            if (icon.filename == iconfile) 
                                                arch.icon = icon;
                                        break;
                                    // Every other element, the project root included, is skipped,
                                    // so only msgarchiv reaches the Add.
                                    default:
                                        continue;
                                }
                                // Only reached through the msgarchiv case's break.
                                this.archList.Add(arch);
                            }
                        }
                    }
                    // An exception before this point skips Close and the counter adjustment below,
                    // but entries already added stay in archList.
                    reader.Close();
                    // Raises the counter above the highest loaded id so that new archives don't
                    // repeat a loaded id.
                    foreach (CMsgArchiv arch in this.archList)
                        if (CMsgArchiv.idCount <= arch.id)
                            CMsgArchiv.idCount = arch.id + 1;
                }
                catch 
                {
                }
            }
        }
        /// <summary>
        /// On any exception, _data is null and the message goes to the console.
        /// </summary>
        public void SaveToArray(out byte[] _data)
        {
            System.IO.MemoryStream mem = new System.IO.MemoryStream();
            XmlWriter writer = XmlWriter.Create(mem); 
            try
            {
                // LoadFromArray's MoveToContent lands on this root and then walks its descendants.
                writer.WriteStartElement("project");

                writer.WriteStartElement("archive");
                writer.WriteAttributeString("reload", this._reload.ToString());
                foreach (CMsgArchiv arch in this.archList)
                {
                    writer.WriteStartElement("msgarchiv");
                    writer.WriteAttributeString("id", arch.id.ToString());
                    writer.WriteAttributeString("title", arch.caption);
                    // An entry without an icon is written with an empty filename.
                    writer.WriteAttributeString("icon", arch.icon != null ? arch.icon.filename : "");
                    writer.WriteAttributeString("archid", arch.archiv.ID.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement(); // project
                // Flushing before ToArray puts all buffered XML into the stream.
                writer.Flush();
                writer.Close();
                _data = mem.ToArray();
            }
            // Fehler beim Konvertieren in ein byte-Array
            catch (System.Exception ex)
            {
                System.Console.WriteLine("SaveToArray() " + ex.Message);
                _data = null;
            }
        }

        /// <summary>
        /// Appends to the caller's list without clearing it, one link per archive in list order.
        /// </summary>
        public void GetLinks(ref List<CPluginLink> _lst)
        {
            foreach (CMsgArchiv arch in this.archList)
                _lst.Add(arch.archiv);
        }
        public CPluginListItems GetChilds()
        {
            CPluginListItems retValue = new CPluginListItems();
            // Sorting is off, so the displayed order is archList order, which the move methods
            // change and SaveToArray writes.
            retValue.Sort = false;
            foreach (CMsgArchiv arch in this.archList)
                retValue.Items.Add(new CPluginListItem(arch.id, arch));
            return retValue;
        }

        /// <summary>
        /// Fields are added only when the tag is a CMsgArchiv. The strings "caption", "archiv" and
        /// "icon" match CMsgArchiv property names, and the icon choices come from iconList as
        /// filled by Init.
        /// </summary>
        public void OnSelectChild(CPluginListItem _child, CGridFields cfg)
        {
            cfg.HelpTopic = "/html/lines.html";

            CMsgArchiv arch = _child.Tag as CMsgArchiv;
            if (arch != null)
            {
                cfg.Fields.Add(new CGridFieldStandard(0, CQConfig.FW.Translate("#0-4_arch_caption"), CQConfig.FW.Translate("#0-4_arch_caption_comment"), arch, "caption"));
                cfg.Fields.Add(new CGridFieldMsgArchive(0, CQConfig.FW.Translate("#0-4_arch_msgarchiv"), CQConfig.FW.Translate("#0-4_arch_msgarchiv_comment"), arch, "archiv"));
                cfg.Fields.Add(new CGridFieldList(2, CQConfig.FW.Translate("#0-4_arch_icon"), CQConfig.FW.Translate("#0-4_arch_icon_comment"), this.iconList.ToArray(), arch, "icon"));
            }
        }

        public CPluginListItem CreateChild()
        {
            // Gets the next counter id, an empty caption, no icon and a new link object.
            CMsgArchiv arch = new CMsgArchiv();
            this.archList.Add(arch);
            return new CPluginListItem(arch.id, arch);
        }

        /// <summary>
        /// Remove returns false when the tag is not a CMsgArchiv (as gives null) or is not in the
        /// list.
        /// </summary>
        public bool DeleteChild(CPluginListItem _child)
        {
            if (_child != null && _child.Tag != null)
            {
                CMsgArchiv arch = _child.Tag as CMsgArchiv;
                return this.archList.Remove(arch);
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
        /// Nothing happens if the entry is missing or already first. With [A,B,C], moving C: pos 2,
        /// remove gives [A,B], insert at 1 gives [A,C,B].
        /// </summary>
        public void MoveChildUp(CPluginListItem _child)
        {
            CMsgArchiv arch = _child.Tag as CMsgArchiv;
            if (this.archList.Contains(arch))
            {
                int pos = this.archList.IndexOf(arch);
                if (pos > 0)
                {
                    this.archList.Remove(arch);
                    this.archList.Insert(pos-1, arch);
                }
            }
        }
        /// <summary>
        /// With [A,B,C], moving A: pos 0 passes 1 &lt; 3, remove gives [B,C], insert at 1 gives
        /// [B,A,C]; the last entry stays put.
        /// </summary>
        public void MoveChildDown(CPluginListItem _child)
        {
            CMsgArchiv arch = _child.Tag as CMsgArchiv;
            if (this.archList.Contains(arch))
            {
                int pos = this.archList.IndexOf(arch);
                if (pos + 1 < this.archList.Count)
                {
                    this.archList.Remove(arch);
                    this.archList.Insert(pos + 1, arch);
                }
            }
        }
        public void OnSelectNode(CGridFields _fields)
        {
            _fields.HelpTopic = "/html/index.html";
            // "reload" matches this class's public property name.
            _fields.Fields.Add(new CGridFieldStandard(0, CQConfig.FW.Translate("#0-4_reload_caption"), CQConfig.FW.Translate("#0-4_reload_caption_comment"), this, "reload"));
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
            // Deletion is offered only while at least one archive exists.
            return this.archList.Count > 0;
        }

        public bool CanMoveChilds()
        {
            return true;
        }

        public bool CanDrop(DragDropDestination _destination, CHsBase _item, int _fieldID)
        {
            // Accepts drops only as a new child, and only for items whose ItemType equals 16300,
            // the same check that DropOverList makes.
            if (_destination == DragDropDestination.NewChild && _item != null && _item.ItemType == 16300)
                return true;
            return false;
        }

        public void DropOverGrid(CHsBase _item, int _fieldID)
        {
        }

        public CPluginListItem DropOverList(CHsBase _item)
        {
            // Creates an archive linked to the dropped item's ID, with an empty caption and no
            // icon; any other item gives null and adds nothing.
            if (_item != null && _item.ItemType == 16300)
            {
                CMsgArchiv arch = new CMsgArchiv();
                arch.archiv.SetID(_item.ID);
                this.archList.Add(arch);
                return new CPluginListItem(arch.id, arch);
            }
            return null;
        }
        #endregion
    }
}
