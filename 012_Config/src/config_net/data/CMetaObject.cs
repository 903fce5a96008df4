using System.Collections.Generic;
using System.Xml;
using de.welvavia.config_framework;

namespace de.welvavia.config_net.data
{
    /// <summary>
    /// An object of the open project: a home-server object (CO, archive ...) or a Quad object of quadconfig/project.xml
    /// (room, device, menu, plug-in instance ...). It keeps the attributes of its element; Childs are the objects inside
    /// it (a room's room devices, a function's function devices, the buttons of a MyTouch set).
    /// </summary>
    public class CMetaObject : CHsBase
    {
        private List<CMetaObject> myChilds = new List<CMetaObject>();

        public CMetaObject(XmlElement _xml, int _itemType, CMetaObject _parent)
            : base(ParseID(_xml.GetAttribute("id")), _itemType, _xml.GetAttribute("caption"))
        {
            Xml = _xml;
            Parent = _parent;
            PID = _parent != null ? _parent.ID : 0;
        }

        /// <summary> The element the object was read from; it holds its attributes. </summary>
        public XmlElement Xml { get; private set; }

        public CMetaObject Parent { get; private set; }

        /// <summary> ID of the parent (a room's floor). </summary>
        public int PID { get; protected set; }

        public string Caption
        {
            get { return _Caption; }
            set
            {
                _Caption = value;
                Xml.SetAttribute("caption", value);
            }
        }

        /// <summary> The captions from the top object down to this one. </summary>
        public string FullPath
        {
            get { return Parent != null ? Parent.FullPath + "/" + Caption : Caption; }
        }

        public IEnumerable<CMetaObject> Childs
        {
            get { return myChilds; }
        }

        public void AddChild(CMetaObject _child)
        {
            myChilds.Add(_child);
        }

        public void ClearChilds()
        {
            myChilds.Clear();
        }

        /// <summary> The object as a project.xml element of _doc, with its childs. </summary>
        public XmlElement XmlExport(XmlDocument _doc)
        {
            XmlElement _el = _doc.CreateElement(Xml.Name);
            foreach (XmlAttribute _att in Xml.Attributes)
                _el.SetAttribute(_att.Name, _att.Value);
            foreach (CMetaObject _child in myChilds)
                _el.AppendChild(_child.XmlExport(_doc));
            return _el;
        }

        /// <summary> A copy (of the same class) with this ID under this parent; the childs are copied too. </summary>
        public CMetaObject MyClone(int _id, CMetaObject _parent)
        {
            CMetaObject _clone = (CMetaObject)MemberwiseClone();
            _clone.Xml = (XmlElement)Xml.CloneNode(false);
            if (_id != ID)
                _clone.Xml.SetAttribute("id", _id.ToString());
            _clone.ID = _id;
            _clone.Parent = _parent;
            _clone.myChilds = new List<CMetaObject>();
            foreach (CMetaObject _child in myChilds)
                _clone.myChilds.Add(_child.MyClone(_child.ID, _clone));
            return _clone;
        }

        /// <summary> The link to the object whose ID is in the attribute. </summary>
        protected CQuadLink Link(string _attribute)
        {
            return new CQuadLink(ParseID(Xml.GetAttribute(_attribute)));
        }

        protected static int ParseID(string _text)
        {
            int _id;
            return int.TryParse(_text, out _id) ? _id : 0;
        }
    }

    /// <summary> A Quad object's reference to another object of the open project (a room device's device, a menu's room ...). </summary>
    public class CQuadLink
    {
        private int myID;

        public CQuadLink(int _id)
        {
            myID = _id;
        }

        public int GetID()
        {
            return myID;
        }

        /// <summary> The object referred to, null if the project has none with this ID. </summary>
        public CMetaObject Destination
        {
            get { return CHsProject.Project != null ? CHsProject.Project.GetItem(myID) : null; }
        }
    }
}
