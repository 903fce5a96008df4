/*
 * Stores and restores this node's settings as XML held in a byte array. SaveToArray writes a root
 * element named "project" with no content. LoadFromArray parses such a document but changes no
 * state for any element it finds. The node has no child items, supports no drag and drop, and
 * validation always passes. Selecting the node only sets a help topic.
 */
using System;
using System.IO;
using System.Xml;
using System.Net.Sockets;
using System.Collections.Generic;

using de.welvavia.config_framework;


namespace plugin_mediaserver
{
    public class CConfigUPnPMediaServer : IPlugin
    {
        public void Init(string _defaultLang, XmlReader _configXml, CPluginImageManager _pim)
        {
        }

        /// <summary>
        /// Null input is ignored. Parse errors are caught and discarded, so malformed bytes leave
        /// the object as it was.
        /// </summary>
        public void LoadFromArray(byte[] _data)
        {
            if (_data != null)
            {
                try
                {
                    XmlReader xr = XmlReader.Create(new MemoryStream(_data));
                    // MoveToContent positions the reader on the root element, so the empty-element
                    // check below tests the root itself.
                    xr.MoveToContent();

                    // An empty root such as <project/> skips the read loop entirely.
                    if(!xr.IsEmptyElement)
                    {
                        while(xr.Read())
                        {
                            // The switch has no cases, so every element is read past without
                            // effect.
                            if(xr.NodeType == XmlNodeType.Element)
                            switch(xr.Name)
                            {

                            }
                        }
                    }
                        
                    xr.Close();
                }
                catch
                {

                }
            }
        }
        
        /// <summary>
        /// On any writer exception, the message is printed to the console and _data is set to null.
        /// </summary>
        public void SaveToArray(out byte[] _data)
        {
            byte[] data;

            MemoryStream stream = new MemoryStream();
            XmlWriter xw = XmlWriter.Create(stream);
            try
            {
                xw.WriteStartElement("project");

                xw.WriteEndElement();
                // Flushing and closing before ToArray pushes buffered output into the stream;
                // without this the array could come back incomplete.
                xw.Flush(); xw.Close();
                data = stream.ToArray();
            }
            catch (Exception e)
            {
                Console.WriteLine("SaveToArray() " + e.Message);
                data = null;
            }
            _data = data;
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

        /// <summary>
        /// No error items are added to the list, so validation always succeeds.
        /// </summary>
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
        }

        public void OnGridChanged()
        {
        }

        /// <summary>
        /// This and the next two methods return false, so add, delete and move actions on children
        /// stay unavailable.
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
    }
}
