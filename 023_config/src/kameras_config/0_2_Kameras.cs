/*
 * Lets the user edit a list of cameras in a configuration grid and stores them as XML. Each camera
 * has a caption, a URL, a refresh value and six buttons, and each button can send a set or toggle
 * command to a linked object. Init must run before any camera is created, because it sets the
 * static instance and fills the command list that every new button reads its default from. Grid
 * field IDs encode the camera ID and the button index, so drag-and-drop can find the button a
 * dropped item belongs to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Resources;
using de.welvavia.config_framework;

namespace kameras_config
{
    /// <summary>
    /// One choice in the button command list. Init creates ids 0 (none), 1 (set) and 2 (toggle),
    /// and the save and link logic test these ids.
    /// </summary>
    public class CCmd
    {
        public int id;
        public String caption = "";

        public CCmd(int _id, String _caption)
        {
            id = _id;
            caption = _caption;
        }

        /// <summary>
        /// The list field shows this text, so the caption is a translation key that is looked up
        /// each time it is displayed.
        /// </summary>
        public override string ToString()
        {
            return CQConfig.FW.Translate(caption);
        }
    }

    /// <summary>
    /// Settings of one camera button. gridGroup binds grid fields to this object's properties by
    /// name, so the strings "caption", "value", "cmd" and "ko" must match the property names.
    /// </summary>
    class CKamButton
    {
        public CGridFieldGroup gridGroup;

        private String _caption = "";
        public String caption
        {
            get { return _caption; }
            set { _caption = value; }
        }
        
        private double _value = 0;
        public double value
        {
            get { return _value; }
            set { _value = value; }
        }
        
        /// <summary>
        /// Reads the shared plugin instance while the object is being built. If Init has not run or
        /// the list is empty, constructing a button fails.
        /// </summary>
        private CCmd _cmd = CKameras.instance.cmdList[0];
        public CCmd cmd
        {
            get { return _cmd; }
            set { _cmd = value; }
        }
        
        private CPluginLinkCObject _ko = new CPluginLinkCObject();
        public CPluginLinkCObject ko
        {
            get { return _ko; }
            set { _ko = value; }
        }

        /// <summary>
        /// _id is camera id * 100 + button index * 10. Adding 4 gives the link field an ID whose
        /// last digit is 4, which CanDrop and DropOverGrid decode. For camera 3, button 2 this is
        /// 300 + 20 + 4 = 324.
        /// </summary>
        public CKamButton(int _id)
        {
            // grid
            gridGroup = new CGridFieldGroup(0, CQConfig.FW.Translate("#0-2_button"), false);
            gridGroup.Add(new CGridFieldStandard(0, CQConfig.FW.Translate("#0-2_button_caption"), CQConfig.FW.Translate("#0-2_button_caption_comment"), this, "caption"));
            gridGroup.Add(new CGridFieldStandard(0, CQConfig.FW.Translate("#0-2_button_value"), CQConfig.FW.Translate("#0-2_button_value_comment"), this, "value"));
            gridGroup.Add(new CGridFieldList(0, CQConfig.FW.Translate("#0-2_button_cmd"), CQConfig.FW.Translate("#0-2_button_cmd_comment"), CKameras.instance.cmdList.ToArray(), this, "cmd"));
            gridGroup.Add(new CGridFieldCobject(_id + 4, CQConfig.FW.Translate("#0-2_button_ko"), CQConfig.FW.Translate("#0-2_button_ko_comment"), this, "ko"));
        }
    }

    class CKamera
    {
        public int id;

        private String _caption = "";
        public String caption
        {
            get { return _caption; }
            set { _caption = value; }
        }
        
        private String _url = "";
        public String url
        {
            get { return _url; }
            set { _url = value; }
        }
        
        private int _refresh = 0;
        public int refresh
        {
            get { return _refresh; }
            set { _refresh = value; }
        }

        private bool _buttons = true;
        public bool buttons
        {
            get { return _buttons; }
            // Turning buttons off also hides all six button groups in the grid. SaveToArray and
            // GetLinks skip the buttons of such a camera.
            set { _buttons = value; foreach (CKamButton kb in buttonsArr) { kb.gridGroup.Visible = value; } }
        }

        /// <summary>
        /// Exactly six buttons. The drop handlers check the index against this same size.
        /// </summary>
        public CKamButton[] buttonsArr = new CKamButton[6];

        /// <summary>
        /// Shared counter that gives each new camera the next ID. It is never reset, so cameras
        /// loaded from data get fresh IDs rather than stored ones.
        /// </summary>
        public static int idCount = 1;
        public CKamera()
        {
            id = idCount++;
            for (int i = 0; i < buttonsArr.Length; i++)
            {
                buttonsArr[i] = new CKamButton(id * 100 + i * 10);
            }
        }
        public override string ToString()
        {
            return caption;
        }
    }

    public class CKameras : IPlugin
    {
        public static CKameras instance;

        /// <summary>
        /// Sets the static instance and adds the commands in index order 0, 1, 2. LoadFromArray
        /// picks cmdList[1] and cmdList[2] by position.
        /// </summary>
        public void Init(String _defaultLang, XmlReader _configXml, CPluginImageManager _pim)
        {
            instance = this;
            cmdList.Add(new CCmd(0, "#0-2_cmd_none"));
            cmdList.Add(new CCmd(1, "#0-2_cmd_set"));
            cmdList.Add(new CCmd(2, "#0-2_cmd_toggle"));
        }

        List<CKamera> camList = new List<CKamera>();
        public List<CCmd> cmdList = new List<CCmd>();

        /// <summary>
        /// Appends cameras to camList without clearing it. Each cam element creates a camera, and
        /// each later cmd element fills a button of the most recent camera. Null data does nothing.
        /// Any exception is swallowed, which leaves the cameras parsed before the error in the
        /// list.
        /// </summary>
        public void LoadFromArray(byte[] _data)
        {
            if (_data != null)
            {
                try
                {
                    using (Stream stream = new MemoryStream(_data))
                    {
                        XmlReader reader = XmlReader.Create(stream);
                        reader.MoveToContent();

                        if (!reader.IsEmptyElement)
                        {
                            CKamera cam = null;
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.Name)
                                    {
                                        case "cam":
                                            CKamera c = new CKamera();
                                            // A missing or non-numeric attribute makes TryParse
                                            // fail and leaves refresh at 0.
                                            int refresh = 0; int.TryParse(reader.GetAttribute("refresh"), out refresh); c.refresh = refresh;
                                            // GetAttribute returns null for a missing attribute,
                                            // so the caption and the URL can become null.
                                            c.caption = reader.GetAttribute("titel");
                                            c.url = reader.GetAttribute("url");
                                            // Only the exact value "1" enables buttons. A missing
                                            // attribute disables them, although a new camera
                                            // defaults to enabled.
                                            c.buttons = reader.GetAttribute("buttons") == "1";
                                            cam = c;
                                            camList.Add(c);
                                            break;
                                        case "cmd":
                                            // This continue applies to the while loop: a cmd
                                            // element that comes before any cam element is
                                            // skipped.
                                            if (cam == null)
                                                continue;

                                            int id = 0; int.TryParse(reader.GetAttribute("pos"), out id);
                                            // pos is 1-based, so only values 1 to 6 map to array
                                            // indices 0 to 5. For example, pos 7 gives index 6,
                                            // which is out of range and skipped.
                                            if (id <= 0 || (id - 1) >= cam.buttonsArr.Length)
                                                continue;

                                            CKamButton kb = cam.buttonsArr[id - 1];
                                            kb.caption = reader.GetAttribute("text");

                                            int tag = 0; int.TryParse(reader.GetAttribute("tag"), out tag);
                                            kb.ko.SetID(tag);

                                            // Parsed with the current culture. SaveToArray writes
                                            // the value with the culture-sensitive ToString as
                                            // well.
                                            double val = 0; double.TryParse(reader.GetAttribute("value"), out val);
                                            kb.value = val;
                                            // Any op other than "set", including a missing one,
                                            // becomes toggle.
                                            kb.cmd = reader.GetAttribute("op") == "set" ? cmdList[1] : cmdList[2];
                                            break;
                                    }
                                }
                            }
                        }
                        reader.Close();
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Writes a project root with one cam element per camera in list order. A cmd element is
        /// written only for a button that has buttons enabled, a command other than none and a link
        /// ID above 0. pos keeps the button's 1-based slot, so skipped buttons leave gaps. On an
        /// exception, _data is set to null.
        /// </summary>
        public void SaveToArray(out byte[] _data)
        {
            MemoryStream stream = new MemoryStream();
            XmlWriter writer = XmlWriter.Create(stream);
            try
            {
                writer.WriteStartElement("project");
                foreach (CKamera cam in camList)
                {
                    writer.WriteStartElement("cam");
                    writer.WriteAttributeString("titel", cam.caption);
                    writer.WriteAttributeString("url", cam.url);
                    writer.WriteAttributeString("refresh", cam.refresh.ToString());
                    writer.WriteAttributeString("buttons", cam.buttons ? "1" : "0");

                    int id = 0;
                    foreach (CKamButton kb in cam.buttonsArr)
                    {
                        id++;
                        // Same condition as in GetLinks, so the saved commands and the reported
                        // links stay in step.
                        if (cam.buttons && kb.cmd.id > 0 && kb.ko.ID > 0)
                        {
                            writer.WriteStartElement("cmd");
                            writer.WriteAttributeString("pos", id.ToString());
                            writer.WriteAttributeString("text", kb.caption);
                            writer.WriteAttributeString("tag", kb.ko.ID.ToString());
                            // Only ids 1 and 2 can reach this point, so 1 maps to set and every
                            // other id maps to toggle.
                            writer.WriteAttributeString("op", kb.cmd.id == 1 ? "set" : "toggle");
                            writer.WriteAttributeString("value", kb.value.ToString());
                            writer.WriteEndElement();
                        }
                    }

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
                _data = stream.ToArray();
            }
            catch (Exception e) { Console.WriteLine("SaveToArray() " + e.Message); _data = null; }
        }

        /// <summary>
        /// Adds the link object of every button that SaveToArray would write, and no others.
        /// </summary>
        public void GetLinks(ref List<CPluginLink> _lst)
        {
            foreach (CKamera cam in camList)
            {
                foreach (CKamButton kb in cam.buttonsArr)
                {
                    if (cam.buttons && kb.cmd.id > 0 && kb.ko.ID > 0)
                    {
                        _lst.Add(kb.ko);
                    }
                }
            }
        }

        public CPluginListItems GetChilds()
        {
            CPluginListItems lst = new CPluginListItems();
            // Sorting is turned off so the list shows camList order, which MoveChildUp and
            // MoveChildDown control.
            lst.Sort = false;
            foreach (CKamera cam in camList)
            {
                lst.Items.Add(new CPluginListItem(cam.id, cam));
            }
            return lst;
        }

        /// <summary>
        /// Fills the grid with the four camera fields followed by the six button groups. The groups
        /// are built once per button and reused on every selection.
        /// </summary>
        public void OnSelectChild(CPluginListItem _child, CGridFields cfg)
        {
            CKamera cam = _child.Tag as CKamera;
            cfg.HelpTopic = "/html/lines.html";
            if (cam != null)
            {
                cfg.Fields.Add(new CGridFieldStandard(0, CQConfig.FW.Translate("#0-2_cam_caption"), CQConfig.FW.Translate("#0-2_cam_caption_comment"), cam, "caption"));
                cfg.Fields.Add(new CGridFieldStandard(0, CQConfig.FW.Translate("#0-2_cam_refresh"), CQConfig.FW.Translate("#0-2_cam_refresh_comment"), cam, "refresh"));
                cfg.Fields.Add(new CGridFieldStandard(0, CQConfig.FW.Translate("#0-2_cam_url"), CQConfig.FW.Translate("#0-2_cam_url_comment"), cam, "url"));
                cfg.Fields.Add(new CGridFieldCheckbox(0, CQConfig.FW.Translate("#0-2_cam_buttons"), CQConfig.FW.Translate("#0-2_cam_buttons_comment"), cam, "buttons"));
                foreach (CKamButton kb in cam.buttonsArr)
                {
                    cfg.Fields.Add(kb.gridGroup);
                }
            }
        }
        public CPluginListItem CreateChild()
        {
            CKamera c = new CKamera();
            camList.Add(c);
            return new CPluginListItem(c.id, c);
        }
        /// <summary>
        /// Returns false when the item has no camera tag or the camera is not in the list.
        /// </summary>
        public bool DeleteChild(CPluginListItem _child)
        {
            if (_child != null && _child.Tag != null)
            {
                CKamera c = _child.Tag as CKamera;
                return camList.Remove(c);
            }
            return false;
        }
        public void OnItemChanged(CHsBase _item, ItemChangedTypes _type) { }
        /// <summary>
        /// Each camera whose URL cannot be parsed as an absolute Uri adds one error and makes the
        /// result false. A null or empty URL also throws and counts as invalid.
        /// </summary>
        public bool Validate(ref List<CPluginErrorItem> _lst)
        {
            bool ok = true;
            foreach (CKamera cam in camList)
            {
                try
                {
                    new Uri(cam.url);
                }
                catch
                {
                    ok = false;
                    _lst.Add(new CPluginErrorItem(EPluginErrorMsgType.plugin, CQConfig.FW.Translate("#0-2_cam_wrong_url")));
                }
            }
            return ok;
        }
        public void Free() { }
        /// <summary>
        /// Removes the camera and reinserts it one place earlier. The first camera stays where it
        /// is.
        /// </summary>
        public void MoveChildUp(CPluginListItem _child)
        {
            CKamera c = _child.Tag as CKamera;
            if (camList.Contains(c))
            {
                int pos = camList.IndexOf(c); if (pos > 0)
                {
                    camList.Remove(c);
                    camList.Insert(pos - 1, c);
                }
            }
        }
        /// <summary>
        /// Removes the camera and reinserts it one place later. The last camera stays where it is.
        /// </summary>
        public void MoveChildDown(CPluginListItem _child)
        {
            CKamera c = _child.Tag as CKamera;
            if (camList.Contains(c))
            {
                int pos = camList.IndexOf(c); if (pos + 1 < camList.Count)
                {
                    camList.Remove(c);
                    camList.Insert(pos + 1, c);
                }
            }
        }
        public void OnSelectNode(CGridFields _fields) { _fields.HelpTopic = "/html/index.html"; }
        public void OnGridChanged() { }
        public bool CanAddChilds() { return true; }
        public bool CanDeleteChilds() { return camList.Count > 0; }
        public bool CanMoveChilds() { return true; }
        /// <summary>
        /// Decodes the field ID built in CKamButton. The last digit 4 marks a link field, the ID
        /// divided by 100 is the camera ID, and the tens digit is the button index. For 324 this
        /// gives camera 3 and button 2. Negative IDs give a non-4 remainder and are rejected.
        /// </summary>
        public bool CanDrop(DragDropDestination _destination, CHsBase _item, int _fieldID)
        {
            if (_fieldID % 10 == 4 && _item != null)
            {
                int id = _fieldID / 100;
                foreach (CKamera cam in camList)
                {
                    if (cam.id == id)
                    {
                        int i = (_fieldID / 10) % 10;
                        if (i >= 0 && i < 6)
                            return cam.buttonsArr[i].ko.CanDrop(_item);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Uses the same decoding as CanDrop and stores the dropped item's ID in the button's link.
        /// It does not call CanDrop itself.
        /// </summary>
        public void DropOverGrid(CHsBase _item, int _fieldID)
        {
            if (_fieldID % 10 == 4 && _item != null)
            {
                int id = _fieldID / 100;
                foreach (CKamera cam in camList)
                {
                    if (cam.id == id)
                    {
                        int i = (_fieldID / 10) % 10;
                        if (i >= 0 && i < 6)
                            cam.buttonsArr[i].ko.SetID(_item.ID);
                    }
                }
            }
        }
        /// <summary>
        /// Dropping onto the camera list never creates an item.
        /// </summary>
        public CPluginListItem DropOverList(CHsBase _item) { return null; }
    }
}
