using System.Collections.Generic;
using System.Xml;
using de.welvavia.config_framework;

namespace de.welvavia.config_net.data.type
{
    /// <summary>
    /// An item of a plug-in's list that brings its own grid fields, links and XML. Each field ID is worked out from the
    /// item's field origin, its instance and a running link number, so the IDs of all items stay apart and a drop on a
    /// field finds the link behind it (Links, DragDropUtils).
    /// </summary>
    public abstract class CBaseItem
    {
        private Dictionary<int, CPluginLink> _Links = new Dictionary<int, CPluginLink>();
        private int _FieldOrigin;
        private int _InstanceID;
        private CGridFieldStandard _NameField;
        protected int LinkID;

        protected CBaseItem(int _fieldOrigin, int _instanceID)
        {
            _FieldOrigin = _fieldOrigin;
            _InstanceID = _instanceID;
            _NameField = new CGridFieldStandard(CalculateFieldID(LinkID++), CQConfig.FW.Translate("#name"), CQConfig.FW.Translate("#com_name"), this, "Name");
        }

        public int ID { get; set; }

        public string Name { get; set; }

        /// <summary> field ID -> the link the field edits </summary>
        public Dictionary<int, CPluginLink> Links
        {
            get { return _Links; }
        }

        protected int CalculateFieldID(int _linkID)
        {
            return _FieldOrigin + _InstanceID * 100 + _linkID;
        }

        public virtual void AppendFields(CGridFields _fields)
        {
            _fields.Fields.Add(_NameField);
        }

        public virtual void GetLinks(ref List<CPluginLink> _links)
        {
        }

        public virtual void LoadData(XmlReader _xml)
        {
        }

        public virtual void WriteData(XmlWriter _xml)
        {
        }

        public bool CheckName(List<CPluginErrorItem> _errors)
        {
            if (!string.IsNullOrEmpty(Name))
                return true;
            CPluginErrorItem.Log(_errors, EPluginErrorMsgType.Error, GetType(), CQConfig.FW.Translate("#item.missingName"), "?", Name);
            return false;
        }

        public override string ToString()
        {
            return Name;
        }

        protected void LoadLink(CPluginLink _link, XmlReader _xml, string _attribute)
        {
            int _id;
            int.TryParse(_xml.GetAttribute(_attribute), out _id);
            _link.SetID(_id);
        }
    }

    /// <summary> An item with a name and a link to a CO (Tag1). </summary>
    public class CTagItem : CBaseItem
    {
        public CTagItem(int _fieldOrigin, int _instanceID)
            : base(_fieldOrigin, _instanceID)
        {
            Tag1 = new CPluginLinkCObject();
            int _id = CalculateFieldID(LinkID++);
            Links[_id] = Tag1;
            Tag1Field = new CGridFieldCobject(_id, CQConfig.FW.Translate("#KO"), CQConfig.FW.Translate("#com_KO"), this, "Tag1");
        }

        public virtual CPluginLinkCObject Tag1 { get; set; }

        protected CGridFieldCobject Tag1Field { get; private set; }

        public override void AppendFields(CGridFields _fields)
        {
            base.AppendFields(_fields);
            _fields.Fields.Add(Tag1Field);
        }

        public bool CheckTag(List<CPluginErrorItem> _errors)
        {
            if (Tag1.ID != 0)
                return true;
            CPluginErrorItem.Log(_errors, EPluginErrorMsgType.Error, GetType(), CQConfig.FW.Translate("#item.missingTag"), Name, Tag1.Text);
            return false;
        }
    }

    /// <summary> An item with a name and a symbol from the image category "Standard". </summary>
    public class CSymbolItem : CBaseItem
    {
        private CGridFieldImages _IconField;

        public CSymbolItem(int _fieldOrigin, int _instanceID, CPluginImageManager _imageManager)
            : base(_fieldOrigin, _instanceID)
        {
            Icon = new CPluginImage();
            Icon.Init(_imageManager, "Standard", string.Empty);
            _IconField = new CGridFieldImages(CalculateFieldID(LinkID++), CQConfig.FW.Translate("#symbol"), CQConfig.FW.Translate("#com_symbol"), this, "Icon");
        }

        public CPluginImage Icon { get; private set; }

        public override void AppendFields(CGridFields _fields)
        {
            base.AppendFields(_fields);
            _fields.Fields.Add(_IconField);
        }

        public override void LoadData(XmlReader _xml)
        {
            base.LoadData(_xml);
            Icon.SetFile(_xml.GetAttribute("icon"));
        }
    }
}
