using System.Collections.Generic;
using System.Reflection;

namespace de.welvavia.config_framework
{
    /// <summary> How the grid shows and edits a field. </summary>
    public enum GridLineType
    {
        Standard,   // text, converted to the member's type
        Link,       // a CPluginLink: drop a project object on it or choose one
        External,
        List,       // one of Extended, shown with ToString()
        ImageLink,  // a CPluginImage: choose one of its category's images
        Checkbox,   // bool
        Group       // a CGridFieldGroup holding fields
    }

    /// <summary> The fields the grid (right side) shows for the selected node or child, filled by the plug-in. </summary>
    public class CGridFields
    {
        private List<CGridFieldBase> _Fields = new List<CGridFieldBase>();

        public string HelpTopic { get; set; }

        public string Title { get; set; }

        public List<CGridFieldBase> Fields
        {
            get { return _Fields; }
        }
    }

    /// <summary>
    /// One row of the grid, bound to the public property Member of Object. The grid reads and writes the value through it
    /// and re-reads Visible after each change, since the plug-ins show and hide fields in their setters.
    /// </summary>
    public abstract class CGridFieldBase
    {
        protected GridLineType _LineType = GridLineType.Standard;
        protected object[] _Extended;
        private int _ID;
        private string _Name;
        private string _Comment;
        private object _Object;
        private string _Member;
        private bool _Visible = true;

        /// <summary>
        /// Derived fields set their binding here. The member is resolved by reflection on every
        /// access, so if the property is renamed in the plug-in, Value reads null.
        /// </summary>
        protected void Init(int _id, string _name, object _object, string _member, string _comment)
        {
            this._ID = _id;
            this._Name = _name;
            this._Object = _object;
            this._Member = _member;
            this._Comment = _comment;
        }

        public int ID { get { return _ID; } }

        public string Name { get { return _Name; } }

        public string Comment { get { return _Comment; } }

        public object Object { get { return _Object; } }

        public string Member { get { return _Member; } }

        public GridLineType LineType { get { return _LineType; } }

        /// <summary> The choices of a list field. </summary>
        public object[] Extended { get { return _Extended; } }

        public bool Visible
        {
            get { return _Visible; }
            set { _Visible = value; }
        }

        private PropertyInfo Property
        {
            // Only a public property is found. This is null when the field has no object or no
            // member, as with a group.
            get { return _Object != null && _Member != null ? _Object.GetType().GetProperty(_Member) : null; }
        }

        /// <summary> The value of the bound member (null for a group). </summary>
        public object Value
        {
            get { return Property != null ? Property.GetValue(_Object, null) : null; }
            // Needs a bound property. The value must already have the property's type, which the
            // grid produces for a Standard field by converting the text.
            set { Property.SetValue(_Object, value, null); }
        }

        /// <summary> The type the bound member takes. </summary>
        public System.Type ValueType
        {
            get { return Property != null ? Property.PropertyType : null; }
        }

        /// <summary> Gives the field its caption and comment (translation keys) and the object that holds the link it edits. </summary>
        public void Label(string _nameKey, string _commentKey, object _owner, CPluginLinkCObject _link)
        {
            // Keeps the field's ID and member but rebinds it to _owner. Keys without "#", and
            // unknown keys, are shown as given.
            Init(_ID, CQConfig.FW.Translate(_nameKey), _owner, _Member, CQConfig.FW.Translate(_commentKey));
        }
    }
}
