/*
 * Builds one device's detail from an XML element: the constructor creates empty information and
 * action holders, then fills them from the reader, information first and actions second, with the
 * actions also getting the gateway client.
 */
using System.Xml;

namespace Selsatia.QuadClient.Plugins.Miele.Core
{
    public sealed class DeviceDetail
    {
        #region Properties
        public DeviceInformations Informations { get; private set; }
        public DeviceActions Actions { get; private set; }
        #endregion

        #region Constructors
        public DeviceDetail(XmlReader xml, GatewayClient client)
        {
            this.Actions = new DeviceActions();
            this.Informations = new DeviceInformations();
            this.LoadXmlData(xml, client);
        }
        #endregion

        #region Utilities
        void LoadXmlData(XmlReader xml, GatewayClient client)
        {
            xml.ReadStartElement();
            this.Informations.Load(xml);

            // Moves the reader one node forward before the actions are loaded; the reader is
            // shared, so each load starts wherever the previous step stopped.
            xml.Read();
            this.Actions.Load(xml, client);
            xml.ReadEndElement();


        }
        #endregion
    }
}
