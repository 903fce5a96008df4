/*
 * Holds the Miele gateway connection settings as strings (address, port, account, password,
 * timeout, multicast address and port) and turns them into and out of a small XML byte array.
 * LoadFromArray reads the attributes of a "settings" element into the properties, and SaveToArray
 * writes them back under a "project" root, so the two make a round trip. OnSelectNode shows the
 * same seven properties as editable grid fields with translated labels. The remaining interface
 * members report no children, no links, no drag-and-drop and no validation errors.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Xml;
using System.Xml.Serialization;

using de.welvavia.config_framework;

namespace plugin_miele
{
    /// <summary>
    /// A flat settings item. Child, link and drop members return null, false or do nothing, so the
    /// framework sees a leaf node with only grid-editable properties.
    /// </summary>
    public class CConfigMiele : IPlugin
    {

        #region  IP Property

        /// <summary>
        /// Each backing field starts with a default and keeps it until LoadFromArray or a grid edit
        /// replaces it. No property setter parses or checks its value, so ports and the timeout
        /// stay plain text.
        /// </summary>
        private String ip = "192.168.0.10";

        public String IP
        {
            get { return ip; }
            set { ip = value; }
        }

        #endregion

        #region  Port Property

        private String port = "80";

        public String Port
        {
            get { return port; }
            set { port = value; }
        }

        #endregion

        #region  Account Property

        private String account = "xgw2000";

        public String Account
        {
            get { return account; }
            set { account = value; }
        }

        #endregion

        #region  Password Property

        private String password = "xgw2000";

        public String Password
        {
            get { return password; }
            set { password = value; }
        }

        #endregion

        #region  Timeout Property

        private String timeout = "60";

        public String Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                timeout = value;
            }
        }
        #endregion

        #region  MulticastIP Property

        private String multicastIP = "239.255.68.139";

        public String MulticastIP
        {
            get { return multicastIP; }
            set { multicastIP = value; }
        }

        #endregion

        #region  MulticastPort Property

        private String multicastPort = "2810";

        public String MulticastPort
        {
            get { return multicastPort; }
            set { multicastPort = value; }
        }

        #endregion

        #region IPlugin Members

        //
        // Called after loading plugin, for pre-init
        //
        public void Init(String _defaultLang, XmlReader _configXml, CPluginImageManager _pim)
        {
        }

        //
        // Loads Config-Data from ConfigFile
        //
        public void LoadFromArray(Byte[] _data)
        {
            // A null array leaves every property at its current value and does not throw.
            if (_data != null)
            {
                try
                {
                    // Any exception while parsing is swallowed by the empty catch below.
                    // Properties assigned before the failure keep their new values, and the rest
                    // keep their old ones.
                    XmlReader reader = XmlReader.Create(new MemoryStream(_data));
                    // MoveToContent skips the XML declaration and whitespace, so the loop below
                    // starts on the root element itself.
                    reader.MoveToContent();
                    // An empty root such as <project/> has no children, so nothing is read. An
                    // empty <settings .../> as the root is also skipped, even though it carries
                    // attributes.
                    if (!reader.IsEmptyElement)
                    {
                        // The do/while checks the current node before the first Read, so the root
                        // element is examined too, and every later element is visited in document
                        // order.
                        do
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.Name)
                                {
                                    case "settings":
                                        // GetAttribute returns null for a missing attribute, so an
                                        // absent key overwrites the default with null instead of
                                        // keeping it. If several "settings" elements appear, the
                                        // last one wins.
                                        IP = reader.GetAttribute("ip");
                                        Port = reader.GetAttribute("port");
                                        Account = reader.GetAttribute("account");
                                        Password = reader.GetAttribute("password");
                                        Timeout = reader.GetAttribute("timeout");
                                        MulticastIP = reader.GetAttribute("multicastIP");
                                        MulticastPort = reader.GetAttribute("multicastPort");
                                        break;
                                }
                            }
                        }
                        while (reader.Read());
                    }
                    // Closing the reader here is skipped when an exception jumps to the catch.
                    reader.Close();
                }
                catch
                {
                }
            }
        }

        //
        // Stores Config-Data into ConfigFile
        //
        public void SaveToArray(out Byte[] _data)
        {
            // Store
            MemoryStream m1 = new MemoryStream();
            // Writer settings are the XmlWriter.Create defaults. The output is <project><settings
            // ip=... port=... .../></project>, which is the shape LoadFromArray expects.
            XmlWriter writer = XmlWriter.Create(m1);
            try
            {
                writer.WriteStartElement("project");

                writer.WriteStartElement("settings");
                writer.WriteAttributeString("ip", IP);
                writer.WriteAttributeString("port", Port);
                writer.WriteAttributeString("account", Account);
                writer.WriteAttributeString("password", Password);
                writer.WriteAttributeString("timeout", Timeout);
                writer.WriteAttributeString("multicastIP", MulticastIP);
                writer.WriteAttributeString("multicastPort", MulticastPort);
                writer.WriteEndElement();


                writer.WriteEndElement();

                // The writer must be flushed and closed before ToArray, or buffered output would
                // be missing from the returned bytes.
                writer.Flush();
                writer.Close();
                _data = m1.ToArray();

            }
            catch (Exception e)
            {
                Console.WriteLine("SaveToArray() " + e.Message);
                // The out parameter has to be set on every path, so a failed write yields null
                // rather than partial XML.
                _data = null;
            }
        }

        
        //
        // Returns list of Links to other Items (if any)
        //      e.g. Trigger->Scenario
        //
        public void GetLinks(ref List<CPluginLink> _lst)
        {
        }
        
        //
        // Returns List of available sub-items (if any)
        //      e.g. Scenario->Steps
        //
        public CPluginListItems GetChilds()
        {
            // Null means no sub-item list, which matches CanAddChilds returning false.
            return null;
        }
        //
        // Called when user selected a child-item from list
        //
        public void OnSelectChild(CPluginListItem _child, CGridFields cfg)
        {
        }
        //
        // Triggers Creation of a new sub-item
        //
        public CPluginListItem CreateChild()
        {
            return null;
        }
        //
        // Deletes a particular sub-item
        //
        public bool DeleteChild(CPluginListItem _child)
        {
            // Nothing is deleted because this item has no children.
            return false;
        }
        //
        // Called by framework if item was updated externally
        //
        public void OnItemChanged(CHsBase _item, ItemChangedTypes _type)
        {
        }
        //
        // Check Current configuration for Errors
        //
        public bool Validate(ref List<CPluginErrorItem> _lst)
        {
            // Reports no errors whatever the property values, so empty or null settings pass.
            return true;
        }
        //
        // Called when configuration gets discarded
        //
        public void Free()
        {
        }
        //
        // Moves a Child-Item upwards
        //
        public void MoveChildUp(CPluginListItem _child)
        {
        }
        //
        // Moves a Child-Item downwards
        //
        public void MoveChildDown(CPluginListItem _child)
        {
        }
        //
        // Called when current Item gets selected
        //
        public void OnSelectNode(CGridFields _fields)
        {
            // This help topic is shared by all seven fields added below.
            _fields.HelpTopic = "/html/index.html";

            CQConfig cq = CQConfig.FW;

            // Fields 1001 to 1007 each take a translated label and help text plus this object and
            // a property name string. Those strings must match the property names above, so change
            // them together when renaming a property.
            _fields.Fields.Add(new CGridFieldStandard(1001, cq.Translate("#miele.gateway.ip"), cq.Translate("#miele.gateway.ip_info"), this, "IP"));
            _fields.Fields.Add(new CGridFieldStandard(1002, cq.Translate("#miele.gateway.port"), cq.Translate("#miele.gateway.port_info"), this, "Port"));
            _fields.Fields.Add(new CGridFieldStandard(1003, cq.Translate("#miele.gateway.account"), cq.Translate("#miele.gateway.account_info"), this, "Account"));
            _fields.Fields.Add(new CGridFieldStandard(1004, cq.Translate("#miele.gateway.password"), cq.Translate("#miele.gateway.password_info"), this, "Password"));
            _fields.Fields.Add(new CGridFieldStandard(1005, cq.Translate("#miele.gateway.timeout"), cq.Translate("#miele.gateway.timeout_info"), this, "Timeout"));
            _fields.Fields.Add(new CGridFieldStandard(1006, cq.Translate("#miele.gateway.multicastIP"), cq.Translate("#miele.gateway.multicastIP_info"), this, "MulticastIP"));
            _fields.Fields.Add(new CGridFieldStandard(1007, cq.Translate("#miele.gateway.multicastPort"), cq.Translate("#miele.gateway.multicastPort_info"), this, "MulticastPort"));
        }
        //
        // Called when a GridField has changed (to update gui if set)
        //
        public void OnGridChanged()
        {
        }
        //
        // Defines whether WItems can get added as Child-Items
        //
        public bool CanAddChilds()
        {
            // Together with CanDeleteChilds and CanMoveChilds, this disables every child-list
            // operation for this item.
            return false;
        }
        //
        // Defines whether WItems can get deleted as Child-Items
        //
        public bool CanDeleteChilds()
        {
            return false;
        }
        //
        // Defines whether WItems can get moved within Child-Items
        //
        public bool CanMoveChilds()
        {
            return false;
        }
        //
        // Defines whether WItems can get drag&dropped onto a particular Area
        //
        public bool CanDrop(DragDropDestination _destination, CHsBase _item, int _fieldID)
        {
            // Refuses every drop target, so DropOverGrid and DropOverList are not expected to
            // receive items.
            return false;
        }
        //
        // Performs Drag&Drop Action of a WItem onto a particular Grid-Field
        //
        public void DropOverGrid(CHsBase _item, int _fieldID)
        {
        }
        //
        // Performs Drag&Drop Action of a WItem onto the Child-Items list
        //
        public CPluginListItem DropOverList(CHsBase _item)
        {
            return null;
        }
        #endregion
    }

}
