/*
 * Stores a single linked object reference for the media renderer plugin and saves or restores its
 * ID as a small XML document. LoadFromArray and SaveToArray share the _KO object through the KO
 * property. LoadFromArray reads the ID from a ko element's id attribute, and SaveToArray writes it
 * back in the same form. OnSelectNode shows that same property as one editable grid field. The
 * other interface members are empty or report that this node has no children and accepts no drops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using de.welvavia.config_framework;


namespace plugin_mediarenderer
{
    public class CConfigMediaRenderer : IPlugin
    {
        /// <summary>
        /// Shared state: LoadFromArray sets its ID, SaveToArray reads it, and the grid field edits
        /// it through the property name "KO".
        /// </summary>
        private CPluginLinkCObject _KO = new CPluginLinkCObject();
        #region Umsetzung des Interfaces IPlugin

        public CPluginLinkCObject KO
        {
            get { return _KO; }
            set { _KO = value; }
        }
        
        public void Init(string _defaultLang, XmlReader _configXml, CPluginImageManager _pim)
        {            
        }

        /// <summary>
        /// Null input leaves KO unchanged, and so does any parse exception, because the catch
        /// returns silently after any ID was already set.
        /// </summary>
        public void LoadFromArray(byte[] _data)
        {
            if (_data != null)
            {
                try
                {
                    XmlReader configXml = XmlReader.Create(new MemoryStream(_data));
                    configXml.MoveToContent();
                    // A self-closing root such as <project/> skips the loop, so KO keeps its
                    // current ID.
                    if (!configXml.IsEmptyElement)
                    {
                        while (configXml.Read())
                        {
                            if (configXml.NodeType == XmlNodeType.Element)
                            {
                                // Every ko element at any depth sets the ID, so with several of
                                // them the last one wins.
                                switch (configXml.Name)
                                {
                                    case "ko":
                                        int id = 0;
                                        // TryParse yields 0 on failure, so id="12" sets 12, while
                                        // a missing or non-numeric attribute such as id="abc" sets
                                        // 0.
                                        Int32.TryParse(configXml.GetAttribute("id"), out id);
                                        KO.SetID(id);
                                        break;
                                }
                            }
                        }
                    }
                    configXml.Close();
                }
                catch
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Writes a project root holding one ko element, the format LoadFromArray reads; for
        /// example, ID 7 gives an element ko with id="7".
        /// </summary>
        public void SaveToArray(out byte[] _data)
        {
            MemoryStream stream = new MemoryStream();
            XmlWriter configXml = XmlWriter.Create(stream);
            try
            {
                configXml.WriteStartElement("project");
                configXml.WriteStartElement("ko");
                configXml.WriteAttributeString("id", KO.ID.ToString());
                configXml.WriteEndElement();
                configXml.WriteEndElement();
                // Flush and Close must come before ToArray so the buffered writer output is in the
                // stream.
                configXml.Flush();
                configXml.Close();
                _data = stream.ToArray();
            }
            catch (Exception ex)
            {
                Console.WriteLine("SaveToArray() " + ex.Message);
                // Assigning null here meets the out-parameter rule on the failure path, so callers
                // must check for null.
                _data = null;
            }
        }

        public void GetLinks(ref List<CPluginLink> _lst)
        {

        }

        public CPluginListItems GetChilds()
        {            
            return null;
        }

        public void OnSelectChild(CPluginListItem _child, CGridFields cfg)
        {            
        }

        public CPluginListItem CreateChild()
        {
            return null;
        }

        public bool DeleteChild(CPluginListItem _child)
        {
            return false;
        }

        public void OnItemChanged(CHsBase _item, ItemChangedTypes _type)
        {            
        }

        public bool Validate(ref List<CPluginErrorItem> _lst)
        {
            return true;
        }

        public void Free()
        {         
        }

        public void MoveChildUp(CPluginListItem _child)
        {           
        }

        public void MoveChildDown(CPluginListItem _child)
        {
        }

        public void OnSelectNode(CGridFields _fields)
        {
            _fields.HelpTopic = "/html/index.html";
            // Adds one field with ID 0 that is bound to this object's KO property by name, with a
            // translated label and description.
            _fields.Fields.Add(new CGridFieldCobject(0, CQConfig.FW.Translate("#1-9_ko"), CQConfig.FW.Translate("#1-9_ko_comment"), this, "KO"));            
        }

        public void OnGridChanged()
        {            
        }

        /// <summary>
        /// Together with CanDeleteChilds, CanMoveChilds and GetChilds returning null, this makes
        /// the node a leaf with no child list.
        /// </summary>
        public bool CanAddChilds()
        {
            return false;
        }

        public bool CanDeleteChilds()
        {
            return false;
        }

        public bool CanMoveChilds()
        {
            return false;
        }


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
