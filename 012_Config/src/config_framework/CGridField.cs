/*
 * Defines the grid-row field types, each a CGridFieldBase that records its row kind in _LineType
 * and then passes id, name, bound object, member name and comment to the base Init. The
 * constructors take the comment before the object and member, but Init receives it last. The
 * standard field does not set _LineType. Every link-style field uses Link. External, List,
 * ImageLink and Checkbox each have their own kind. CGridFieldGroup is the one container type: it
 * holds an ordered list of child fields and an open flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace de.welvavia.config_framework
{
    public class CGridFieldStandard : CGridFieldBase
    {
        /// <summary>
        /// No line type is assigned here, so this field keeps whatever _LineType the base starts
        /// with.
        /// </summary>
        public CGridFieldStandard(int _id, string _name, string _comment, object _object, string _member)
        {            
            Init(_id, _name, _object, _member, _comment);
        }
    }

    public class CGridFieldCobject : CGridFieldBase
    {
        public CGridFieldCobject(int _id, string _name, string _comment, object _object, string _member)
        {
            // Object, archive, message archive, sequence, scene, camera archive and the three
            // QuadClient fields all set this same Link kind, so the class type is what tells them
            // apart.
            this._LineType = GridLineType.Link;
            Init(_id, _name, _object, _member, _comment);
        }
    }

    public class CGridFieldArchive : CGridFieldBase
    {
        public CGridFieldArchive(int _id, string _name, string _comment, object _object, string _member)
        {
            this._LineType = GridLineType.Link;
            Init(_id, _name, _object, _member, _comment);
        }
    }

    public class CGridFieldMsgArchive : CGridFieldBase
    {
        public CGridFieldMsgArchive(int _id, string _name, string _comment, object _object, string _member)
        {
            this._LineType = GridLineType.Link;
            Init(_id, _name, _object, _member, _comment);
        }
    }

    public class CGridFieldSequence : CGridFieldBase
    {
        public CGridFieldSequence(int _id, string _name, string _comment, object _object, string _member)
        {
            this._LineType = GridLineType.Link;
            Init(_id, _name, _object, _member, _comment);
        }
    }

    public class CGridFieldScene : CGridFieldBase
    {
        public CGridFieldScene(int _id, string _name, string _comment, object _object, string _member)
        {
            this._LineType = GridLineType.Link;
            Init(_id, _name, _object, _member, _comment);
        }
    }

    public class CGridFieldCamArchive : CGridFieldBase
    {
        public CGridFieldCamArchive(int _id, string _name, string _comment, object _object, string _member)
        {
            this._LineType = GridLineType.Link;
            Init(_id, _name, _object, _member, _comment);
        }
    }

    public class CGridFieldQuadClientRoom : CGridFieldBase
    {
        public CGridFieldQuadClientRoom(int _id, string _name, string _comment, object _object, string _member)
        {
            this._LineType = GridLineType.Link;
            Init(_id, _name, _object, _member, _comment);
        }
    }

    public class CGridFieldQuadClientUser : CGridFieldBase
    {
        public CGridFieldQuadClientUser(int _id, string _name, string _comment, object _object, string _member)
        {
            this._LineType = GridLineType.Link;
            Init(_id, _name, _object, _member, _comment);
        }
    }

    public class CGridFieldQuadClientUserGroup : CGridFieldBase
    {
        public CGridFieldQuadClientUserGroup(int _id, string _name, string _comment, object _object, string _member)
        {
            this._LineType = GridLineType.Link;
            Init(_id, _name, _object, _member, _comment);
        }
    }

    public class CGridFieldExternal : CGridFieldBase
    {
        public CGridFieldExternal(int _id, string _name, string _comment, object _object, string _member)
        {
            // External is set only by this class.
            this._LineType = GridLineType.External;
            Init(_id, _name, _object, _member, _comment);
        }
    }

    public class CGridFieldList : CGridFieldBase
    {
        public CGridFieldList(int _id, string _name, string _comment, object[] _listItems, object _object, string _member)
        {
            this._LineType = GridLineType.List;
            // The selectable entries go into the base's _Extended slot before Init runs; the array
            // is stored as given, not copied.
            _Extended = _listItems;
            Init(_id, _name, _object, _member, _comment);
        }
    }

    public class CGridFieldImages : CGridFieldBase
    {
        public CGridFieldImages(int _id, string _name, string _comment, object _object, string _member)
        {
            // ImageLink is used only by this field type.
            this._LineType = GridLineType.ImageLink;
            Init(_id, _name, _object, _member, _comment);
        }
    }

    public class CGridFieldCheckbox : CGridFieldBase
    {
        public CGridFieldCheckbox(int _id, string _name, string _comment, object _object, string _member)
        {
            this._LineType = GridLineType.Checkbox;
            Init(_id, _name, _object, _member, _comment);
        }
    }

    public class CGridFieldGroup : CGridFieldBase
    {
        /// <summary>
        /// Defaults to open, but the only constructor always overwrites it with the caller's value.
        /// </summary>
        private bool _Open = true;
        public bool Open
        {
            get
            {
                return _Open;
            }
            set
            {
                _Open = value;
            }
        }
        /// <summary>
        /// Children keep the order given by Add and Insert. Nothing checks for null or duplicate
        /// entries.
        /// </summary>
        private List<CGridFieldBase> _Childs = new List<CGridFieldBase>();
       
        public CGridFieldGroup(int _id, string _name, bool _open)
	{
            this._Open = _open;
            this._LineType = GridLineType.Group;
            // A group row is not bound to any object or member and has no comment, so nulls are
            // passed for all three.
            Init(_id, _name, null, null, null);
	}

       public int Count
       {
           get
           {
               return _Childs.Count;
           }
       }

       /// <summary>
       /// An out-of-range index returns null instead of throwing; with 3 children, GetItem(3) and
       /// GetItem(-1) both give null.
       /// </summary>
       public CGridFieldBase GetItem(int _index)
       {
           if (_index < 0 || _index >= _Childs.Count)
               return null;
           return _Childs[_index];
       }

       public void Add(CGridFieldBase _child)
       {
           _Childs.Add(_child);
       }

       /// <summary>
       /// Any index outside 0..Count-1 appends instead of throwing. With 2 children, Insert(5, x)
       /// and Insert(-1, x) both put x at position 2, and Insert(0, x) puts it first.
       /// </summary>
       public void Insert(int index, CGridFieldBase child)
       {
           if (index < 0 || index >= _Childs.Count)
           {
               _Childs.Add(child);
           }
           else
           {
               _Childs.Insert(index, child);
           }
       }
    }
}
