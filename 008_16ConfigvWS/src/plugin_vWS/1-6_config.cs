/*
 * Holds a network login setting, an IP address plus a receive and a send port kept as strings, for
 * a configuration framework plugin. LoadFromArray fills the three properties from an XML byte
 * array, and SaveToArray writes them back as a project element wrapping one login element.
 * OnSelectNode exposes the same three properties as editable grid fields bound by property name.
 * The child-list, drag-and-drop and validation hooks do nothing or return empty, false or true
 * results, so the plugin shows no children.
 */
using System;
using System.Collections.Generic;
using System.IO;

using de.welvavia.config_framework;
using System.Xml;
using System.Xml.XPath;


namespace plugin_vWS
{
    /// <summary>
    /// The three private fields behind the properties are the plugin's entire state, shared by
    /// loading, saving and the grid.
    /// </summary>
    public class CConfigVWS : IPlugin
    {
       #region "IPlugin Functions"

        //wird vom hsConfigGui vor dem ersten Aufruf dieses Plugins aufgerufen
        public void Init(string _defaultLang, System.Xml.XmlReader _configXml, de.welvavia.config_framework.CPluginImageManager _pim)
        {
        }

        //aufgerufen, wenn Dialog geöffnet wird
        public void LoadFromArray(byte[] _data)
        {
            // With no data the fields keep their current values, which are the defaults on a fresh
            // instance.
            if (_data == null)
                return;

            try
            {

                XmlReader reader = XmlReader.Create(new System.IO.MemoryStream(_data));
                // MoveToContent places the reader on the root element, so an empty root such as a
                // self-closing project element skips the loop and leaves every field unchanged.
                reader.MoveToContent();

                // Parse the file and read the login node.
                if (!reader.IsEmptyElement)
                {
                    while (reader.Read())
                    {
                        // Only element nodes are examined, and a login element at any depth
                        // matches, so a later login element overwrites values from an earlier one.
                        if (reader.NodeType != XmlNodeType.Element)
                            continue;

                        switch (reader.Name)
                        {
                            case ("login"):
                                // GetAttribute yields null for a missing attribute and the address
                                // gets no fallback, so it can become null.
                                IPAddress = reader.GetAttribute("ipaddress");
                                ReceivePort = reader.GetAttribute("receive_port");
                                // int.Parse throws on null or non-numeric text, which swaps in the
                                // default, e.g. receive_port="abc" becomes "55554"; any value that
                                // parses as an int is kept as written.
                                try { int r = int.Parse(ReceivePort); }
                                catch { ReceivePort = "55554"; }
                                SendPort = reader.GetAttribute("send_port");
                                try { int r = int.Parse(SendPort); }
                                catch { SendPort = "55555"; }
                                break;

                        }

                    }

                }
                // Any exception from malformed XML reaches the empty catch, so values assigned
                // before the error stay and the rest keep their old values.
                reader.Close();
            }
            catch { }
         }

            //aufgerufen, wenn Dialog geschlossen wird und gespeichert werden soll
        public void SaveToArray(out byte[] _data)
        {
            System.IO.MemoryStream buffer = new System.IO.MemoryStream();
            XmlWriter writer = XmlWriter.Create(buffer);

            try
            {
                // Produces one project element containing one login element that carries the three
                // attributes LoadFromArray reads.
                writer.WriteStartElement("project");
                writer.WriteStartElement("login");
                writer.WriteAttributeString("ipaddress", IPAddress);
                writer.WriteAttributeString("receive_port", ReceivePort);
                writer.WriteAttributeString("send_port", SendPort);
                writer.WriteEndElement();           
                writer.WriteEndElement();
                
                // The writer buffers its output, so it must be flushed and closed before the
                // stream is copied; ToArray still works on the closed MemoryStream.
                writer.Flush();
                writer.Close();

                _data = buffer.ToArray();

            }

            catch (Exception ex)
            {
                Console.WriteLine("SaveToArray() " + ex.Message);
                // On failure the caller gets null instead of a partial array.
                _data = null;
            }
        }

        //in der Regel nicht notwendig;
        public void GetLinks(ref List<CPluginLink> _lst)
        {
        }

        //aufgerufen, wenn das List-Control (ganz links) befüllt wird
        public CPluginListItems GetChilds()
        {
            // Returning null leaves the list control without child entries.
            return null;
        }

        //aufgerufen, wenn ein Root Projektdaten eingelesen und der Dialog geöffnet wird. Die Einträge im Grid ersetzen dann die Standard Einträge.        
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

        //aufgerufen wenn ein Item ein "Store" gemeldet hat.
        public void OnItemChanged(CHsBase _item, ItemChangedTypes _type)
        {
        }

        //Hier kann geprüft werden, ob alle notwendige Parameter eingetragen sind. Sinnvoll dabei _lst neu zu initialisieren.
        public bool Validate(ref List<CPluginErrorItem> _lst)
        {
            // Reports success without adding anything to _lst.
            return true;
        }

        public void Free()
        {
        }

        //falls gewünscht, sonst leer lassen
        public void MoveChildUp(CPluginListItem _child)
        {
        }
        public void MoveChildDown(CPluginListItem _child)
        {
        }

        //liefert die Felder, die vom Dialog bearbeitet werden können.
        public void OnSelectNode(CGridFields _fields)
        {
            _fields.HelpTopic = "/html/index.html"; 
            // The last argument names the bound property, so renaming IPAddress, ReceivePort or
            // SendPort must be mirrored in these strings.
            _fields.Fields.Add(new CGridFieldStandard(603, CQConfig.FW.Translate("#1-6_ipaddress"), CQConfig.FW.Translate("#1-6_ipaddress_comment"), this, "IPAddress"));
            _fields.Fields.Add(new CGridFieldStandard(604, CQConfig.FW.Translate("#1-6_receiveport"), CQConfig.FW.Translate("#1-6_receiveport_comment"), this, "ReceivePort"));
            _fields.Fields.Add(new CGridFieldStandard(605, CQConfig.FW.Translate("#1-6_sendport"), CQConfig.FW.Translate("#1-6_sendport_comment"), this, "SendPort"));

        }

        public void OnGridChanged()
        {
        }


        //ggf. anpassen
        public bool CanAddChilds()
        {
            // Matches CreateChild and DeleteChild, which create and delete nothing.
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

        //falls gewünscht
        public bool CanDrop(DragDropDestination _destination, CHsBase _item, int _fieldID)
        {
            // Since no drop is accepted, DropOverGrid and DropOverList stay empty.
            return false;
        }
        public void DropOverGrid(CHsBase _item, int _fieldID)
        {                
        }
        public CPluginListItem DropOverList(CHsBase _item)
        {
            return null;
        }

        #endregion "IPlugin Functions"



        #region "interne Variablen"

        private string myIPAddress = "192.168.0.200";

        /// <summary>
        /// These port defaults equal the fallback strings in LoadFromArray and should be changed
        /// together with them.
        /// </summary>
        private string myReceivePort = "55554";

        private string mySendPort = "55555";

 
        #endregion "interne Variablen"

        #region Properties
        /// <summary>
        /// The setters store any string unchecked; ports are checked only while loading.
        /// </summary>
        public string IPAddress
        {
            get
            {
                return this.myIPAddress;
            }
            set
            {
                myIPAddress = value;
            }
        }

        public string ReceivePort
        {
            get
            {
                return this.myReceivePort;
            }
            set
            {
                myReceivePort = value;
            }
        }
        public string SendPort
        {
            get
            {
                return this.mySendPort;
            }
            set
            {
                mySendPort = value;
            }
        }
        #endregion Properties


    }

}
