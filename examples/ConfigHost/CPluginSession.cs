using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using de.welvavia.config_framework;

namespace ConfigHost
{
    /// <summary>
    /// The configuration program's side of one plug-in instance of a project: loads the plug-in assembly by path,
    /// drives its IPlugin calls as the program's dialog does and writes its project data to
    /// &lt;project&gt;/quadconfig/plugins/&lt;parent&gt;_&lt;id&gt;.xml (the file the Quadconverter and the bundle plug-in read)
    /// and the used links to quadconfig/plugins/links.xml.
    /// </summary>
    public class CPluginSession
    {
        public IPlugin Plugin { get; private set; }
        public string DataFile { get; private set; }
        private string myPluginsPath;

        public CPluginSession(string _projectPath, string _assemblyPath, string _className, string _parent, int _id)
        {
            Assembly asm = Assembly.LoadFrom(_assemblyPath);
            foreach (Type t in asm.GetExportedTypes())
            {
                if (typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract && (_className == null || t.FullName == _className))
                {
                    Plugin = (IPlugin)Activator.CreateInstance(t);
                    break;
                }
            }
            if (Plugin == null)
                throw new ArgumentException("no IPlugin class in " + _assemblyPath);
            myPluginsPath = Path.Combine(Path.Combine(_projectPath, "quadconfig"), "plugins");
            DataFile = Path.Combine(myPluginsPath, _parent + "_" + _id + ".xml");
        }

        /// <summary> Init with the plug-in's config XML and its images, then LoadFromArray with the saved data (none the first time). </summary>
        public void Open(string _lang, string _configXml, string _imagesPath, string _pluginID)
        {
            using (XmlReader xml = XmlReader.Create(new StringReader(_configXml ?? "<config/>")))
            {
                Plugin.Init(_lang, xml, new CPluginImageManager(_pluginID, _imagesPath));
            }
            Plugin.LoadFromArray(File.Exists(DataFile) ? File.ReadAllBytes(DataFile) : null);
        }

        public CGridFields SelectNode()
        {
            CGridFields fields = new CGridFields();
            Plugin.OnSelectNode(fields);
            return fields;
        }

        public CGridFields SelectChild(CPluginListItem _child)
        {
            CGridFields fields = new CGridFields();
            Plugin.OnSelectChild(_child, fields);
            return fields;
        }

        public List<CPluginListItem> Childs()
        {
            CPluginListItems childs = Plugin.GetChilds();
            return childs != null ? childs.Items : new List<CPluginListItem>();
        }

        /// <summary> The add button: enabled by CanAddChilds. </summary>
        public CPluginListItem AddChild()
        {
            return Plugin.CanAddChilds() ? Plugin.CreateChild() : null;
        }

        /// <summary> A project object dragged onto the child list. </summary>
        public CPluginListItem DropOnList(int _objectID)
        {
            CHsBase item = CQConfig.FW.GetObject(_objectID);
            return Plugin.CanDrop(DragDropDestination.List, item, 0) ? Plugin.DropOverList(item) : null;
        }

        /// <summary> The project object was deleted: the program tells the plug-in. </summary>
        public void DeleteObject(int _objectID)
        {
            Plugin.OnItemChanged(CQConfig.FW.GetObject(_objectID), ItemChangedTypes.Delete);
            CQConfig.FW.Objects.Remove(_objectID);
        }

        /// <summary> Finds the n-th visible field (1-based, groups included) bound to a member. </summary>
        public static CGridFieldBase Find(List<CGridFieldBase> _fields, string _member, ref int _n)
        {
            foreach (CGridFieldBase f in _fields)
            {
                if (!f.Visible)
                    continue;
                if (f.Member == _member && --_n == 0)
                    return f;
                CGridFieldBase found = f is CGridFieldGroup ? Find(Items((CGridFieldGroup)f), _member, ref _n) : null;
                if (found != null)
                    return found;
            }
            return null;
        }

        public static List<CGridFieldBase> Items(CGridFieldGroup _group)
        {
            List<CGridFieldBase> items = new List<CGridFieldBase>();
            for (int i = 0; i < _group.Count; i++)
                items.Add(_group.GetItem(i));
            return items;
        }

        /// <summary>
        /// Enters a value into a field as a user does: text into a text field, a choice of a list (by its shown text),
        /// a check box ("1"/"true"), an image (by key or name), or for a link the ID of a project object, dragged onto the
        /// field where the plug-in takes drops, else chosen with the field's button. Returns null or what went wrong.
        /// </summary>
        public string Set(CGridFields _fields, string _member, int _n, string _value)
        {
            CGridFieldBase f = Find(_fields.Fields, _member, ref _n);
            if (f == null)
                return "no visible field " + _member;
            try
            {
                switch (f.LineType)
                {
                    case GridLineType.Link:
                        CHsBase item = CQConfig.FW.GetObject(int.Parse(_value));
                        CPluginLink link = f.Value as CPluginLink;
                        if (item != null && Plugin.CanDrop(DragDropDestination.Grid, item, f.ID))
                            Plugin.DropOverGrid(item, f.ID);
                        else if (item != null && link != null && link.CanDrop(item))
                            link.SetID(item.ID);
                        else
                            return "object " + _value + " does not fit " + _member;
                        break;
                    case GridLineType.List:
                        object choice = Array.Find(f.Extended, c => c.ToString() == _value);
                        if (choice == null)
                            return _value + " is none of " + Choices(f);
                        f.Value = choice;
                        break;
                    case GridLineType.ImageLink:
                        CPluginImage image = (CPluginImage)f.Value;
                        CPluginImageItem picked = image.GetImages().Find(i => i.Xaml == _value || i.Name == _value);
                        if (picked == null)
                            return _value + " is none of " + Choices(f);
                        image.SetFile(picked.Xaml);
                        break;
                    case GridLineType.Checkbox:
                        f.Value = _value == "1" || _value.ToLower() == "true";
                        break;
                    default:
                        f.Value = Convert.ChangeType(_value, f.ValueType, CultureInfo.InvariantCulture);
                        break;
                }
            }
            catch (Exception ex)
            {
                return _member + ": " + ex.Message;
            }
            Plugin.OnGridChanged();
            return null;
        }

        /// <summary> What the user can choose in a list or image field. </summary>
        public static string Choices(CGridFieldBase _field)
        {
            List<string> names = new List<string>();
            if (_field.LineType == GridLineType.List)
                foreach (object o in _field.Extended)
                    names.Add(o.ToString());
            if (_field.LineType == GridLineType.ImageLink)
                foreach (CPluginImageItem i in ((CPluginImage)_field.Value).GetImages())
                    names.Add(i.Xaml);
            return "{" + string.Join("|", names.ToArray()) + "}";
        }

        public List<CPluginErrorItem> Validate()
        {
            List<CPluginErrorItem> errors = new List<CPluginErrorItem>();
            Plugin.Validate(ref errors);
            return errors;
        }

        public List<CPluginLink> GetLinks()
        {
            List<CPluginLink> links = new List<CPluginLink>();
            Plugin.GetLinks(ref links);
            return links;
        }

        /// <summary> SaveToArray; writes the data file and adds the used links to links.xml. Null if the plug-in gave no data. </summary>
        public byte[] Save()
        {
            byte[] data;
            Plugin.SaveToArray(out data);
            if (data == null)
                return null;
            Directory.CreateDirectory(myPluginsPath);
            File.WriteAllBytes(DataFile, data);

            string linksFile = Path.Combine(myPluginsPath, "links.xml");
            XmlDocument doc = new XmlDocument();
            if (File.Exists(linksFile))
                doc.Load(linksFile);
            else
                doc.AppendChild(doc.CreateElement("links"));
            foreach (CPluginLink link in GetLinks())
            {
                if (link.ID != 0 && doc.DocumentElement.SelectSingleNode("link[@id='" + link.ID + "']") == null)
                    ((XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("link"))).SetAttribute("id", link.ID.ToString());
            }
            doc.Save(linksFile);
            return data;
        }

        public void Close()
        {
            Plugin.Free();
        }
    }
}
