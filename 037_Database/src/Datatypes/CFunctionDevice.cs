/*
 * Device entry of a function. deviceid is the ID as read in, device is the object the validator
 * resolves from it, and WriteToXML writes one device element.
 */
using System.Xml;
using Quadconverter;

namespace Quadconverter.Datatypes {
    public class CFunctionDevice {

        #region Constructors (1) 

        public CFunctionDevice() {
        }

        #endregion Constructors 

        public long id;
        public long deviceid;
        public ulong usergrps;
        public CDevice device;

        public string caption = "";
        public bool visibleInQC = true;
        public bool visibleInIPhone = false;
        public bool visibleInAndroid = false;

        #region Methods (1) 

        // Public Methods (1) 

        public void WriteToXML(XmlWriter _xml) {
            _xml.WriteStartElement("device");
            _xml.WriteAttributeString("id", device.id.ToString());

            _xml.WriteAttributeString("text", caption);
            _xml.WriteAttributeString("group", usergrps.ToString());
            _xml.WriteAttributeString("visibleiniphone", ((visibleInIPhone) ? "1" : "0"));
            _xml.WriteAttributeString("visibleinqc", ((visibleInQC) ? "1" : "0"));
            _xml.WriteAttributeString("visibleinandroid", ((visibleInAndroid) ? "1" : "0"));
            _xml.WriteEndElement();

        }

        #endregion Methods 
    }
}
