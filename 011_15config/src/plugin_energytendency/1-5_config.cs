/*
 * Keeps an ordered list of energy sources, each one of gas, water or power, and exposes it to a
 * configuration host through the IPlugin interface. The host lists the entries with GetChilds,
 * adds, deletes and reorders them, and gets one combo field for the selected entry's SourceType.
 * CComboSource keeps the untranslated key for saving and translates it only for display.
 * SaveToArray writes the list as project/module XML, and LoadFromArray appends entries read back
 * from that XML.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Windows.Forms;

using de.welvavia.config_framework;

namespace plugin_energytendency
{
    public class CComboSource
    {
        public CComboSource(string _val)
        {
            this.Name = _val;
        }

        public string GetID()
        {
            return this.Name;
        }
        private string Name = "";

        /// <summary>
        /// The display text is translated here, while GetID returns the raw key, so a saved file
        /// does not depend on the user's language.
        /// </summary>
        public override string ToString()
        {
            return CQConfig.FW.Translate(Name);
        }
    }

    class CEnergieSource
    {
        private CComboSource _SourceType;
        public CComboSource SourceType
        {
            get { return _SourceType; }
            set { _SourceType = value; }
        }

        public CEnergieSource(string _source)
        {
            this.SourceType = new CComboSource(_source);
        }

        public override string ToString()
        {
            // The SourceType setter accepts null, so display falls back to "?" instead of
            // throwing.
            if (SourceType != null)
            {
                return SourceType.ToString();
            }
            return "?";
        }
    }

    //******************************************************************************


    /// <summary>
    /// Main Plugin Interface
    /// </summary>
    public class CConfigEnergyTendency : IPlugin
    {
        private CPluginImageManager _ImageManager;

        /// <summary>
        /// The list order is the display order and also the order of the idx values written by
        /// SaveToArray.
        /// </summary>
        private List<CEnergieSource> _EnergySourceList = new List<CEnergieSource>();

        #region IPlugin Member

        /// <summary>
        /// Only the image manager is kept; the default language and the configuration XML are not
        /// used.
        /// </summary>
        public void Init(string _defaultLang, System.Xml.XmlReader _configXml, CPluginImageManager _images)
        {
            try
            {
                _ImageManager = _images;
            }
            catch (System.Exception)
            {
            } // try
        }

        public void OnSelectNode(CGridFields _fields)
        {
        }

        public void OnItemChanged(CHsBase _item, ItemChangedTypes _type)
        {
            if (_item != null)
            {
            }
        }

        /// <summary>
        /// The items are rebuilt on each call, with the list position as id and the source as Tag.
        /// Sort stays false so that moves made by MoveChildUp and MoveChildDown show in the list.
        /// </summary>
        public CPluginListItems GetChilds()
        {
            CPluginListItems lstItems = new CPluginListItems();
            lstItems.Sort = false;
            for (int i = 0; i < _EnergySourceList.Count; i++)
            {
                lstItems.Items.Add(new CPluginListItem(i, _EnergySourceList[i]));
            }
            return lstItems;
        }

        public void OnSelectChild(CPluginListItem _child, CGridFields _fields)
        {
            CEnergieSource _source = _child.Tag as CEnergieSource;
            if (_source != null)
            {
                // A fresh set of the three keys is offered each time. The grid field with id 100
                // binds to the property named "SourceType" on the selected source.
                object[] _Content = new object[] {  new CComboSource("#GAS"),
                                                    new CComboSource("#WATER"),
                                                    new CComboSource("#POWER")};

                CGridFieldList _fieldlistBack = new CGridFieldList(100, CQConfig.FW.Translate("#1-5.energy.type"), CQConfig.FW.Translate("#1-5.energy.type.comment"), _Content, _source, "SourceType");
                _fields.Fields.Add(_fieldlistBack);
            }
        }
        public CPluginListItem CreateChild()
        {
            // A new entry defaults to gas and is appended, so its position is Count-1.
            CEnergieSource _energySource = new CEnergieSource("#GAS");
            _EnergySourceList.Add(_energySource);
            return new CPluginListItem(_EnergySourceList.Count-1, _energySource);
        }

        public bool DeleteChild(CPluginListItem _child)
        {
            if ((_child != null) && (_child.Tag != null))
            {
                CEnergieSource _source = _child.Tag as CEnergieSource;
                // The entry is removed by reference. Remove returns false when the tag is not a
                // CEnergieSource or the entry is not in the list.
                return _EnergySourceList.Remove(_source);
            }
            return false;
        }

        public void GetLinks(ref List<CPluginLink> _lst)
        {
        }

        public void SaveToArray(out byte[] _data)
        {
            MemoryStream _stream = new MemoryStream();
            XmlWriter _writer = XmlWriter.Create(_stream);
            try
            {
                _writer.WriteStartElement("project");

                // idx counts list positions from 0. For example, three sources are written with
                // idx 0, 1 and 2.
                int _idx=0;
                foreach (CEnergieSource _source in _EnergySourceList)
                {
                    _writer.WriteStartElement("module");
                        _writer.WriteAttributeString("idx", _idx.ToString());
                        _writer.WriteAttributeString("type", _source.SourceType.GetID());
                    _writer.WriteEndElement();
                    _idx++;
                }
                _writer.WriteEndElement();
                _writer.Flush();
                // The writer is closed before ToArray, so all buffered output is in the stream.
                // Any exception leaves _data null instead of partial XML.
                _writer.Close();
                _data = _stream.ToArray();
            }
            catch (System.Exception)
            {
                _data = null;
            } // try
        }

        /// <summary>
        /// Entries read here are appended to the existing list without clearing it. Null data does
        /// nothing.
        /// </summary>
        public void LoadFromArray(byte[] _data)
        {
            if (_data!=null)
            {
                MemoryStream _buffer = new MemoryStream(_data);
                XmlReader _reader = XmlReader.Create(_buffer);
                try
                {
                    // MoveToContent moves to the root element. A self-closing root such as
                    // <project/> adds no entries.
                    _reader.MoveToContent();
                    if (!_reader.IsEmptyElement)
                    {
                        while (_reader.Read())
                        {
                            // Elements named module are taken at any depth. A missing type
                            // attribute gives a null key.
                            if (_reader.NodeType == XmlNodeType.Element)
                            {
                                switch (_reader.Name)
                                {
                                    case "module":
                                    {
                                        CEnergieSource _es = new CEnergieSource(_reader.GetAttribute("type"));
                                        _EnergySourceList.Add(_es);
                                    } break;
                                } // switch
                            }
                        }
                    }
                }
                catch
                {
                    // On an exception, any modules read before the failure stay in the list.
                    CQConfig.FW.LogError("Energie-Ampel-Projektdaten ungültig");
                } // try
                _reader.Close();
            }
        }

        public bool Validate(ref List<CPluginErrorItem> _lst)
        {
            // always return true
            return true;
        }

        public void Free()
        {
        }

        public bool CanAddChilds()
        {
            // Example: with two entries this returns true; with three it returns false.
            return (_EnergySourceList.Count < 3);
        }

        public bool CanDeleteChilds()
        {
            return (_EnergySourceList.Count>=1);
        }

        public bool CanMoveChilds()
        {
            // Reordering needs at least two entries.
            return (_EnergySourceList.Count > 1);
        }

        public void MoveChildUp(CPluginListItem _child)
        {
            if ((_child.Tag == null) || (!(_child.Tag is CEnergieSource)))
            {
                return;
            }

            CEnergieSource _source = _child.Tag as CEnergieSource;
            int _idx = _EnergySourceList.IndexOf(_source);
            // Example: in [A,B,C], moving C finds idx 2, removing it gives [A,B], and inserting at
            // 1 gives [A,C,B]. The first entry (idx 0) stays where it is.
            if (_idx > 0)
            {
                _EnergySourceList.Remove(_source);
                _EnergySourceList.Insert(_idx-1, _source);
            }
        }

        public void MoveChildDown(CPluginListItem _child)
        {
            if ((_child.Tag == null) || (!(_child.Tag is CEnergieSource)))
            {
                return;
            }

            CEnergieSource _source = _child.Tag as CEnergieSource;
            int _idx = _EnergySourceList.IndexOf(_source);
            // Example: in [A,B,C], moving A finds idx 0, removing it gives [B,C], and inserting at
            // 1 gives [B,A,C]. The last entry stays where it is.
            if (_idx < _EnergySourceList.Count-1)
            {
                _EnergySourceList.Remove(_source);
                _EnergySourceList.Insert(_idx + 1, _source);
            }
        }

        public void OnGridChanged()
        {
        }

        public string GetHelpTopic()
        {
            return "html/index.htm";
        }
        #endregion

        #region Drag and Drop

        /// <summary>
        /// CanDrop returns false for every destination, and the two drop handlers below do nothing.
        /// </summary>
        public bool CanDrop(DragDropDestination _destination, CHsBase _item, int _fieldID)
        {
            return false;
        }

        public void DropOverGrid(CHsBase _item, int _fieldID)
        {
        }

        public CPluginListItem DropOverList(CHsBase _item)
        {
            return null;
        }
        #endregion        
    }
}
