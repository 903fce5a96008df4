using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using de.welvavia.config_framework;
using de.welvavia.config_net.data;

namespace de.welvavia.config_net
{
    /// <summary>
    /// The project the configuration program has open: the Quad objects of &lt;ProjectPath&gt;/quadconfig/project.xml
    /// and the home-server objects (CQConfig.FW.Objects). The program opens it with Open; plug-ins reach it as Project.
    /// </summary>
    public class CHsProject
    {
        // ItemType of the Quad objects: 999006..999013 are the codes the bundle plug-in tests, the others this framework's
        public const int GRP_USER = 999001;
        public const int GRP_USERGRP = 999002;
        public const int GRP_BROWSER = 999003;
        public const int GRP_DEVICE = 999005;
        public const int GRP_ROOM = 999006;
        public const int GRP_ROOMDEVICE = 999007;
        public const int GRP_MENU = 999008;
        public const int GRP_FUNCTION = 999009;
        public const int GRP_FUNCTION_DEVICE = 999010;
        public const int GRP_PLUGIN = 999011;
        public const int GRP_MYTOUCH = 999012;
        public const int GRP_MYTOUCH_MENU = 999013;

        private XmlDocument myDoc = new XmlDocument();
        private Dictionary<int, CMetaObject> myObjects = new Dictionary<int, CMetaObject>();

        public static CHsProject Project { get; private set; }

        /// <summary> Opens the project in this folder (the one holding quadconfig/); it becomes Project. </summary>
        public static CHsProject Open(string _projectPath)
        {
            Project = new CHsProject(_projectPath);
            return Project;
        }

        private CHsProject(string _projectPath)
        {
            ProjectPath = _projectPath;
            Items = new Dictionary<int, List<CMetaObject>>();
            myDoc.Load(ProjectFile);
            Read(myDoc.DocumentElement, null);
        }

        public string ProjectPath { get; private set; }

        public string ProjectFile
        {
            get { return Path.Combine(ProjectPath, "quadconfig", "project.xml"); }
        }

        /// <summary> The Quad objects by ItemType (childs included). </summary>
        public Dictionary<int, List<CMetaObject>> Items { get; private set; }

        /// <summary> The Quad object with this ID, null if there is none. </summary>
        public CMetaObject GetItem(int _id)
        {
            CMetaObject _item;
            return myObjects.TryGetValue(_id, out _item) ? _item : null;
        }

        /// <summary> The home-server object with this ID, null if there is none. </summary>
        public CMetaObject GetHs3Item(int _id)
        {
            return CQConfig.FW.GetObject(_id) as CMetaObject;
        }

        public void Save()
        {
            myDoc.Save(ProjectFile);
        }

        /// <summary> Copies project.xml to quadconfig/backup/ and notes the copy with the text in backup.lst. </summary>
        public void CreateBackup(string _text)
        {
            string _dir = Path.Combine(ProjectPath, "quadconfig", "backup");
            string _name = "project_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xml";
            Directory.CreateDirectory(_dir);
            File.Copy(ProjectFile, Path.Combine(_dir, _name), true);
            File.AppendAllText(Path.Combine(_dir, "backup.lst"), _name + "|" + _text + Environment.NewLine);
        }

        private void Read(XmlElement _xml, CMetaObject _parent)
        {
            foreach (XmlNode _node in _xml.ChildNodes)
            {
                XmlElement _el = _node as XmlElement;
                if (_el == null)
                    continue;
                CMetaObject _item = Create(_el, _parent);
                if (_item != null)
                {
                    if (!myObjects.ContainsKey(_item.ID))
                        myObjects[_item.ID] = _item;
                    if (!Items.ContainsKey(_item.ItemType))
                        Items[_item.ItemType] = new List<CMetaObject>();
                    Items[_item.ItemType].Add(_item);
                    if (_parent != null)
                        _parent.AddChild(_item);
                }
                if (_item != null || _parent == null)
                    Read(_el, _item);
            }
        }

        private static CMetaObject Create(XmlElement _el, CMetaObject _parent)
        {
            switch (_el.Name)
            {
                case "floor":
                case "room": return new CQuadRoom(_el, _parent);
                case "roomdevice": return new CQuadRoomDevice(_el, _parent);
                case "device": return new CQuadDevice(_el, _parent);
                case "functiondevice": return new CQuadFunctionDevice(_el, _parent);
                case "menu": return new CQuadMenu(_el, _parent);
                case "mytouchbtns": return new CQuadMyTouch(_el, _parent);
                case "mytouchbtn": return new CQuadMyTouchItem(_el, _parent);
                case "function": return new CMetaObject(_el, GRP_FUNCTION, _parent);
                case "plugin": return new CMetaObject(_el, GRP_PLUGIN, _parent);
                case "user": return new CMetaObject(_el, GRP_USER, _parent);
                case "usergrp": return new CMetaObject(_el, GRP_USERGRP, _parent);
                case "browser": return new CMetaObject(_el, GRP_BROWSER, _parent);
            }
            return null;
        }
    }

    /// <summary> The configuration program's main window, here what it knows of the open project: unsaved changes. </summary>
    public static class FDock
    {
        /// <summary> Set by the program when the project was changed and not saved yet. </summary>
        public static bool Modified { get; set; }

        public static bool needsSave()
        {
            return Modified;
        }

        public static void wasSaved()
        {
            Modified = false;
        }
    }
}
