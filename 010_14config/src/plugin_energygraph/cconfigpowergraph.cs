/*
 * Keeps an ordered list of energy sources and exposes it to the host as child items of one plugin
 * node. Each source pairs a source type (gas, water or power) with a link to an archive object.
 * The host adds, deletes, reorders and selects children. Selecting a child adds two grid fields
 * that edit SourceType and Archive. The list is saved as XML "module" elements and read back from
 * them. Archive IDs that no longer resolve to an object, or whose object is deleted, are reset to
 * 0 with text "?".
 */
using System;
using System.IO;
using System.Xml;

using de.welvavia.config_framework;

namespace plugin_energygraph
{
  /// <summary>
  /// One energy source entry. A new entry starts with an unset archive link (ID 0, text "?", type
  /// LINK_ARCHIVE_LOG_EVENT), the same state an entry returns to when its archive object is missing
  /// or deleted.
  /// </summary>
  internal class CEnergieSource
  {

    /// <summary> Typ der Energiequelle, also Sprach-ID </summary>
    private CComboEnergySource _SourceType;
    /// <summary> Typ der Energiequelle, also Sprach-ID </summary>
    public CComboEnergySource SourceType
    {
      get { return _SourceType; }
      set { _SourceType = value; }
    }

    /// <summary> Archiv-Link;  </summary>
    public CPluginLinkArchive Archive
    {
      get { return _Archive; }
      set { _Archive = value; }
    }
    private CPluginLinkArchive _Archive = new CPluginLinkArchive();

    /// <summary>
    /// _source is a language ID string such as "#GAS", handed unchanged to CComboEnergySource.
    /// </summary>
    public CEnergieSource(string _source)
    {
      SourceType = new CComboEnergySource(_source);
      _Archive.ID = 0;
      _Archive.Text = "?";
      _Archive.ItemType = LinkTypes.LINK_ARCHIVE_LOG_EVENT;
    }

    /// <summary>
    /// Serves as the caption of the list item, because GetChilds and CreateChild put the entry
    /// object itself into each item.
    /// </summary>
    public override string ToString()
    {
      if(SourceType != null)
        return SourceType.ToString();
      else
        return "?";
    }
  }

  public class CConfigEnergyGraph : IPlugin
  {
    // lokale Parameter
    private CPluginImageManager _ImageManager;

    // Projektdaten!
    private System.Collections.Generic.List<CEnergieSource> _EnergySourceList = new System.Collections.Generic.List<CEnergieSource>();

    #region IPlugin Member

    public void Init(string _defaultLang, XmlReader _configXml, CPluginImageManager _images)
    {
      
      try
      {
        _ImageManager = _images;

      }
      catch (Exception)
      {

      }
    }

    public void OnSelectNode(CGridFields _fields)
    {

    }

    /// <summary>
    /// When any object is deleted, every source whose archive ID equals that object's ID is reset
    /// to the unset state. Other change types, and a null item, are ignored.
    /// </summary>
    public void OnItemChanged(CHsBase _item, ItemChangedTypes _type)
    {
      // Item wurde gelöscht!
      if(_item != null && _type == ItemChangedTypes.TypeDeletedObject)
      {
        // suche und setze ID's auf 0
        foreach(CEnergieSource _d in _EnergySourceList)
        {
          if(_d.Archive.ID == _item.ID)
          {
            _d.Archive.ID = 0;
            _d.Archive.Text = "?";
          }

        } // foreach

      } // if
    }


    /// <summary>
    /// Builds one item per source, in list order, keyed by its index. Sort is false so the order
    /// set by MoveChildUp and MoveChildDown is shown as is.
    /// </summary>
    public CPluginListItems GetChilds()
    {
      CPluginListItems _nodes = new CPluginListItems();
      _nodes.Sort = false;
      
      for(int _i = 0; _i < _EnergySourceList.Count; _i++)
      {
        _nodes.Items.Add(new CPluginListItem(_i, _EnergySourceList[_i]));
      }

      return _nodes;
    }

    public void OnSelectChild(CPluginListItem _child, CGridFields _fields)
    {

      
      // The tag is the CEnergieSource put there by GetChilds or CreateChild. Any other tag adds no
      // fields.
      CEnergieSource _Source = _child.Tag as CEnergieSource;
      if(_Source != null)
      {
        // planned Source Types
        object[] _types = {
          new CComboEnergySource( "#GAS"),
          new CComboEnergySource("#WATER"),
          new CComboEnergySource("#POWER"),

        };

        // ... weitere Einstellungen
        CGridFieldList _fl = new CGridFieldList(100, CQConfig.FW.Translate("#1-4.energy.type"), CQConfig.FW.Translate("#1-4.energy.type.comment"), _types, _Source, "SourceType");

        _fields.Fields.Add(_fl);

        // Field IDs 100 and 140 tell the two fields apart. The final string argument of each field
        // matches a property name on _Source, so renaming SourceType or Archive must change these
        // strings too.
        CGridFieldArchive _ga = new CGridFieldArchive(
          140,
          CQConfig.FW.Translate("#archive"),
          CQConfig.FW.Translate("#info_archive"),
          _Source,
          "Archive");
        _fields.Fields.Add(_ga);

      }

    }


    /// <summary> Wird bei button.add aufgerufen </summary>
    /// <returns></returns>
    public CPluginListItem CreateChild()
    {
      // New sources default to gas. The returned key is the new last index, matching the keys
      // GetChilds assigns.
      CEnergieSource _Source = new CEnergieSource("#GAS");
      _EnergySourceList.Add(_Source);

      return new CPluginListItem(_EnergySourceList.Count - 1, _Source);
    }

    /// <summary>
    /// Wird bei button.sub = delete aufgerufen
    /// </summary>
    /// <param name="_child"></param>
    public bool DeleteChild(CPluginListItem _child)
    {
      // Remove returns false when the entry is not in the list, or when the tag is not a
      // CEnergieSource (the "as" cast then yields null).
      if(_child != null && _child.Tag != null)
      {
        CEnergieSource _Source = _child.Tag as CEnergieSource;

        return _EnergySourceList.Remove(_Source);
      }
      return false;
    }

    /// <summary>
    /// Reports one link per source, including unset ones with ID 0.
    /// </summary>
    public void GetLinks(ref System.Collections.Generic.List<CPluginLink> _lst)
    {

      foreach(CEnergieSource _Source in _EnergySourceList)
      {
        CPluginLink _pl = new CPluginLink();
        _pl.ID = _Source.Archive.ID;
        _pl.ItemType = LinkTypes.LINK_ARCHIVE_LOG_EVENT;
        _lst.Add(_pl);

      }
    }

    /// <summary> Projektdatei wird gespeichert </summary>
    /// <param name="_data"></param>
    public void SaveToArray(out byte[] _data)
    {
      MemoryStream _ms = new MemoryStream();
      XmlWriter _writer = System.Xml.XmlWriter.Create(_ms);

      try
      {
        _writer.WriteStartElement("project");

        int _idx = 0;

        foreach(CEnergieSource _Source in _EnergySourceList)
        {

          _writer.WriteStartElement("module");
          _writer.WriteAttributeString("idx", _idx.ToString());
          
          // The stored type is the ID string from GetID, which LoadFromArray passes back into the
          // CEnergieSource constructor.
          _writer.WriteAttributeString("type", _Source.SourceType.GetID());
          _writer.WriteAttributeString("archive", _Source.Archive.ID.ToString());

          _writer.WriteEndElement();

          _idx++;
        }

        _writer.WriteEndElement();
        _writer.Flush();
        _writer.Close();

        // The bytes are copied only after Close has flushed the writer. If any step throws, _data
        // is null instead.
        _data = _ms.ToArray();
      }
      catch(Exception)
      {
        _data = null;
      }
    }

    /// <summary> Projektdatei wird geladen </summary>
    /// <param name="_data"></param>
    public void LoadFromArray(byte[] _data)
    {
      if(_data != null)
      {

        XmlReader _reader = System.Xml.XmlReader.Create(new MemoryStream(_data));
        try
        {
          _reader.MoveToContent();
          if(!(_reader.IsEmptyElement))
          {
            string _str = null;

            while(_reader.Read())
            {
              if(_reader.NodeType == XmlNodeType.Element)
              {
                switch(_reader.Name)
                {
                  case "module":
                    {
                      // Only "module" elements are read, and their idx attribute is ignored, so
                      // the order comes from document order. Each module is appended to the
                      // current list. Example: archive="17" with no object 17 known to the
                      // framework ends as ID 0 and text "?".
                      CEnergieSource _Source = new CEnergieSource(_reader.GetAttribute("type"));
                      _str = _reader.GetAttribute("archive");

                      if(_str != null)
                        _Source.Archive.ID = int.Parse(_str);

                      CHsBase _link = CQConfig.FW.GetObject(_Source.Archive.ID);
                      if(_link != null)
                      {
                        // A null caption is stored as an empty string, so Text is never null for a
                        // resolved link.
                        _Source.Archive.Text = _link.GetCaption() ?? "";
                      }
                      else
                      {
                        _Source.Archive.ID = 0;
                        _Source.Archive.Text = "?";
                      }

                      _EnergySourceList.Add(_Source);
                    }
                    break;
                } // switch
              } // if
            } // while

          }
        }
        catch
        {
          CQConfig.FW.LogError("Energie-Graph-Projektdaten ungültig");
        }
        // Runs after both normal completion and a logged failure, because the catch does not
        // rethrow.
        _reader.Close();
      }
    }


    public bool Validate(ref System.Collections.Generic.List<CPluginErrorItem> _lst)
    {
      // No checks are made, so the list is never reported as invalid.
      return true; // gibt an, dass die prüfung abgeschlossen wurde
    }

    public void Free()
    {
    }


    /// <summary>
    /// At most three sources can be added. Deleting needs at least one, and moving needs at least
    /// two.
    /// </summary>
    public bool CanAddChilds() { return _EnergySourceList.Count < 3; }
    public bool CanDeleteChilds() { return _EnergySourceList.Count >= 1; }
    public bool CanMoveChilds() { return _EnergySourceList.Count > 1; }


    /// <summary> Selektierte Energiequelle um eine Position nach oben verschieben</summary>
    /// <param name="_child"></param>
    public void MoveChildUp(CPluginListItem _child)
    {
      if(_child.Tag == null || !(_child.Tag is CEnergieSource))
        return;

      CEnergieSource _current = _child.Tag as CEnergieSource;
      
      // Position feststellen
      int _newpos = _EnergySourceList.IndexOf(_current);

      // An entry at index 0 stays where it is. Example: an entry at index 2 is removed, then
      // inserted at index 1, so it swaps places with its predecessor.
      if(_newpos > 0)
      {
        _EnergySourceList.Remove(_current);
        _EnergySourceList.Insert(_newpos - 1, _current);
      }

    }

    public void MoveChildDown(CPluginListItem _child)
    {
      if(_child.Tag == null || !(_child.Tag is CEnergieSource))
        return;

      CEnergieSource _current = _child.Tag as CEnergieSource;
      
      // Position feststellen
      int _newpos = _EnergySourceList.IndexOf(_current);

      // An entry at the last index stays where it is. Example: with three entries, the one at
      // index 0 is removed and reinserted at index 1.
      if(_newpos < _EnergySourceList.Count - 1)
      {
        _EnergySourceList.Remove(_current);
        _EnergySourceList.Insert(_newpos + 1, _current);

      }
    }


    /// <summary>
    /// Chance to update screen or value after changes.. or online data
    /// </summary>
    public void OnGridChanged()
    { }

    public string GetHelpTopic()
    {
      return "html/index.htm";
    }

    /// <summary>
    /// Drag and drop is not supported: CanDrop returns false, DropOverGrid does nothing, and
    /// DropOverList returns null.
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
