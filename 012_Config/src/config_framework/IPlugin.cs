using System.Collections.Generic;
using System.Xml;

namespace de.welvavia.config_framework
{
    /// <summary>
    /// A configuration plug-in as the configuration program calls it. The program builds one instance per plug-in
    /// instance of the project, calls Init once, LoadFromArray when the dialog opens and SaveToArray when it is saved.
    /// </summary>
    public interface IPlugin
    {
        void Init(string _defaultLang, XmlReader _configXml, CPluginImageManager _pim);
        void LoadFromArray(byte[] _data);
        void SaveToArray(out byte[] _data);
        void GetLinks(ref List<CPluginLink> _lst);
        CPluginListItems GetChilds();
        void OnSelectChild(CPluginListItem _child, CGridFields _fields);
        CPluginListItem CreateChild();
        bool DeleteChild(CPluginListItem _child);
        void OnItemChanged(CHsBase _item, ItemChangedTypes _type);
        bool Validate(ref List<CPluginErrorItem> _lst);
        void Free();
        void MoveChildUp(CPluginListItem _child);
        void MoveChildDown(CPluginListItem _child);
        void OnSelectNode(CGridFields _fields);
        void OnGridChanged();
        bool CanAddChilds();
        bool CanDeleteChilds();
        bool CanMoveChilds();
        bool CanDrop(DragDropDestination _destination, CHsBase _item, int _fieldID);
        void DropOverGrid(CHsBase _item, int _fieldID);
        CPluginListItem DropOverList(CHsBase _item);
    }

    /// <summary> What happened to a project object (OnItemChanged). </summary>
    public enum ItemChangedTypes
    {
        Store,
        Delete,
        /// <summary>
        /// TypeDeletedObject is another name for Delete, so a switch may list only one of them.
        /// </summary>
        TypeDeletedObject = Delete
    }

    /// <summary> Where an object is dragged to: the child list (left) or a field of the grid (right). </summary>
    public enum DragDropDestination
    {
        /// <summary>
        /// LIST, NewChild and TREE equal List, and GRID equals Grid, so only two destinations
        /// exist.
        /// </summary>
        List,
        LIST = List,
        NewChild = List,
        TREE = List,
        Grid,
        GRID = Grid
    }

    /// <summary> The list of children shown left (GetChilds). </summary>
    public class CPluginListItems
    {
        private List<CPluginListItem> _Items = new List<CPluginListItem>();

        public bool Sort { get; set; }

        public List<CPluginListItem> Items
        {
            get { return _Items; }
        }
    }

    /// <summary> One child of the list; Tag is the plug-in's own object, shown with its ToString(). </summary>
    public class CPluginListItem
    {
        public CPluginListItem(int _id, object _tag)
        {
            ID = _id;
            Tag = _tag;
        }

        public int ID { get; private set; }

        public object Tag { get; private set; }

        public override string ToString()
        {
            // A null Tag shows as an empty line.
            return Tag != null ? Tag.ToString() : string.Empty;
        }
    }

    /// <summary>
    /// All three names share one value. Enum.ToString may return any of them, so the text of
    /// CPluginErrorItem.ToString is not fixed.
    /// </summary>
    public enum EPluginErrorMsgType
    {
        Error,
        ERROR = Error,
        plugin = Error
    }

    /// <summary> A fault found by Validate. </summary>
    public class CPluginErrorItem
    {
        public CPluginErrorItem(EPluginErrorMsgType _type, string _msg)
        {
            Type = _type;
            Message = _msg;
        }

        public EPluginErrorMsgType Type { get; private set; }

        public string Message { get; private set; }

        /// <summary> The item (name) and the value the fault is about, where given. </summary>
        public string Name { get; private set; }

        public string Value { get; private set; }

        /// <summary>
        /// Adds the fault for the dialog and writes it to the error log as "Source: msg (name =
        /// value)". _lst and _source must not be null.
        /// </summary>
        public static void Log(List<CPluginErrorItem> _lst, EPluginErrorMsgType _type, System.Type _source, string _msg, string _name, string _value)
        {
            _lst.Add(new CPluginErrorItem(_type, _msg) { Name = _name, Value = _value });
            CQConfig.FW.LogError(_source.Name + ": " + _msg + " (" + _name + " = " + _value + ")");
        }

        public override string ToString()
        {
            return Type + ": " + Message;
        }
    }
}
