/*
 * Keeps an ordered list of camera archive entries, each with an id, a caption and an archive link,
 * and edits them for a configuration framework. LoadFromArray parses XML bytes into the list and
 * raises the shared id counter above every loaded id. SaveToArray writes the list back as XML. The
 * create, delete, move and drop methods all change the same list, and GetChilds shows it in list
 * order. New entries take their ids from the static counter, so loading before creating keeps new
 * ids clear of loaded ones.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

using de.welvavia.config_framework;


namespace kameraarchive_config
{
    /// <summary>
    /// One archive entry; each constructor call takes the next value of the shared static counter
    /// as its id.
    /// </summary>
    class CKamArchiv
    {
        public CKamArchiv()
        {
            // With idCount at 5, this entry gets id 5 and the counter becomes 6.
            id = idCount++;
        }
        /// <summary>
        /// The initializer runs before the constructor body, so this zero is always replaced by the
        /// counter value.
        /// </summary>
        public int id = 0;

        public CPluginLinkCamArchive archiv
        { get { return _archiv; } set { _archiv = value; } }
        private CPluginLinkCamArchive _archiv = new CPluginLinkCamArchive();
        public string caption
        { get { return _caption; } set { _caption = value; } }
        private string _caption = "";
        public string archid
        { get { return _archid; } set { _archid = value; } }
        private string _archid = "";
        public string path
        { get { return _path; } set { _path = value; } }
        private string _path = "";
        private int _span = 0;
        public int span
        { get { return _span; } set { _span = value; } }
        public override string ToString() {
            return this.caption;
        }
       
        /// <summary>
        /// Shared by all instances and starting at 1; LoadFromArray pushes it past the highest
        /// loaded id.
        /// </summary>
        public static int idCount = 1;

    }

    public class CKameraarchive : IPlugin
    {
        #region IPlugin Members

        public void Init(String _defaultLang, XmlReader _configXml, CPluginImageManager _pim)
        {
        }
        /// <summary>
        /// List order is the order shown by GetChilds, written by SaveToArray and changed by the
        /// move methods.
        /// </summary>
        private List<CKamArchiv> archList = new List<CKamArchiv>();
        public void LoadFromArray(byte[] _data)
        {
            // Null data leaves the list unchanged. Any exception is swallowed, and entries parsed
            // before the failure stay in the list.
            if (_data != null)
                try
                {
                    XmlReader r = XmlReader.Create(new MemoryStream(_data));
                    r.MoveToContent();
                    // An empty root element such as <project/> yields no entries.
                    if (r.IsEmptyElement == false)
                    {
                        // Visits every element at any depth; only elements named camarchiv create
                        // entries.
                        while (r.Read())
                        {
                            if (r.NodeType == XmlNodeType.Element)
                            {
                                switch (r.Name) // element name
                                {
                                    case "camarchiv":
                                        // Constructing the entry still uses up a counter value,
                                        // even though the id attribute then overwrites its id.
                                        CKamArchiv arch = new CKamArchiv();

                                        arch.caption = r.GetAttribute("title");
                                        // A missing or non-numeric id makes TryParse set the id to
                                        // 0.
                                        Int32.TryParse(r.GetAttribute("id"), out arch.id);
                                        Int32 ar_id = 0;
                                        // A missing or invalid archid likewise links the entry to
                                        // ID 0.
                                        Int32.TryParse(r.GetAttribute("archid"),out ar_id );
                                        arch.archiv.SetID(ar_id);
                                        archList.Add(arch);
                                        break;
                                }
                            }
                        }
                    }
                    r.Close();
                    //compute global count
                    foreach (var arch in archList)
                    {
                        // With loaded ids 3 and 7 and the counter at 1, the counter ends at 8, so
                        // the next created entry gets id 8.
                        if (CKamArchiv.idCount <= arch.id)
                        {
                            CKamArchiv.idCount = arch.id + 1;
                        }
                    }
                }

                catch
                {
                }

        }

        public void SaveToArray(out byte[] _data)
        {

            MemoryStream st = new MemoryStream();

            // The writer is created outside the try block, so a failure here is not caught below.
            XmlWriter w = XmlWriter.Create(st);

            try
            {
                // Writes project > archive > one camarchiv per entry, using the attribute names
                // LoadFromArray reads.
                w.WriteStartElement("project");

                w.WriteStartElement("archive");

                foreach (var arch in archList)
                {
                    w.WriteStartElement("camarchiv");
                    w.WriteAttributeString("id", arch.id.ToString());
                    w.WriteAttributeString("title", arch.caption);
                    w.WriteAttributeString("archid", arch.archiv.ID.ToString());
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
                // Flush and Close push buffered output into the stream before ToArray copies it.
                w.Flush();
                w.Close();
                _data = st.ToArray();

            }
            catch (Exception eb)
            {
                Console.WriteLine("SaveToArray() " + eb.Message);
                // Callers get null data when writing fails.
                _data = null;
            }

        }

        /// <summary>
        /// Appends one link per entry in list order; _lst must already exist.
        /// </summary>
        public void GetLinks(ref List<CPluginLink> _lst)
        {
            foreach (CKamArchiv arch in archList)
            {
                _lst.Add(arch.archiv);
            }
        }

        #endregion


        #region IPluginChilds Members

        public CPluginListItems GetChilds()
        {
            CPluginListItems retval = new CPluginListItems();
            retval.Sort = false; // keep order
            foreach (CKamArchiv arch in archList)
            {
                // Each list item is keyed by the entry id and carries the entry itself as its tag.
                retval.Items.Add(new CPluginListItem(arch.id, arch));
            }
            return retval;
        }

        public void OnSelectChild(CPluginListItem _child, CGridFields cfg)
        {
            cfg.HelpTopic = "/html/lines.html";
            CKamArchiv item = _child.Tag as CKamArchiv;

            if (item != null)
            {
                // Grid fields bind to the entry's properties by name, "caption" and "archiv", so
                // renaming those properties breaks the binding.
                cfg.Fields.Add(new CGridFieldStandard(0, 
                    CQConfig.FW.Translate("#0-7_camarch_caption"),
                    CQConfig.FW.Translate("#0-7_camarch_caption_comment"),
                    item, "caption"));
                cfg.Fields.Add(new CGridFieldMsgArchive(1, 
                    CQConfig.FW.Translate("#0-7_camarch_msgarchiv"),
                    CQConfig.FW.Translate("#0-7_camarch_msgarchiv_comment") ,  item, "archiv"));
            }
        }

        public CPluginListItem CreateChild()
        {
            CKamArchiv arch = new CKamArchiv();
            // New entries go to the end of the list with an empty caption and a fresh counter id.
            archList.Add(arch);
            return new CPluginListItem(arch.id, arch);
        }

        public bool DeleteChild(CPluginListItem _child)
        {


            if (_child != null && _child.Tag != null)
            {
                CKamArchiv arch = _child.Tag as CKamArchiv;
                // Returns false when the tag is not a CKamArchiv or is not in the list.
                return archList.Remove(arch);
            }
            return false;

        }

        public void OnItemChanged(CHsBase _item, ItemChangedTypes _type)
        {
        }
        #endregion

        #region IPlugin Members

        public bool Validate(ref List<CPluginErrorItem> _lst)
        {
            return true;
        }

        public void Free()
        {
        }

        public void MoveChildUp(CPluginListItem _child)
        {
            CKamArchiv arch = _child.Tag as CKamArchiv;

            if (archList.Contains(arch))
            {
                int ind = archList.IndexOf(arch);
                // Removing first doesn't shift earlier positions, so index 2 moves to 1.
                if (ind>0)
                {
                    archList.Remove(arch);
                    archList.Insert(ind - 1, arch);
                }
            }
        }

        public void MoveChildDown(CPluginListItem _child)
        {
             CKamArchiv arch = _child.Tag as CKamArchiv;

             if (archList.Contains(arch))
            {
                int ind = archList.IndexOf(arch);
                // For A,B,C moving A: removal leaves B,C, and inserting at 1 gives B,A,C.
                if (ind + 1 < archList.Count)
                {
                    archList.Remove(arch);
                    archList.Insert(ind + 1, arch);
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

        #endregion
        #region IPlugin Members


        public bool CanAddChilds()
        {
            return true;
        }

        public bool CanDeleteChilds()
        {
            // Deleting is offered only while at least one entry exists.
            return archList.Count > 0;
        }

        public bool CanMoveChilds()
        {
            return true;
        }

        public bool CanDrop(DragDropDestination _destination, CHsBase _item, Int32 _fieldID)
        {
            // Only items of type 16100 dropped on the list are accepted; DropOverList applies the
            // same check.
            if (_destination == DragDropDestination.LIST && _item != null && _item.ItemType == 16100)
            {
                return true;
            }
            return false;
        }

        public void DropOverGrid(CHsBase _item, Int32 _fieldID)
        {
        }

        public CPluginListItem DropOverList(CHsBase _item)
        {
            if (_item != null && _item.ItemType == 16100)
            {
                CKamArchiv arch = new CKamArchiv();
                // The dropped item's ID becomes the archive link of a new entry appended with an
                // empty caption.
                arch.archiv.SetID(_item.ID);
                archList.Add(arch);
                return new CPluginListItem(arch.id, arch);
            }
            return null;
        }

        #endregion
    }
}
