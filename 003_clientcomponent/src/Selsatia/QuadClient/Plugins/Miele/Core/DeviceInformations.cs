/*
 * List of device information entries read from sibling XML elements, one entry per start element.
 */
using System.Xml;
using System.Collections.Generic;

namespace Selsatia.QuadClient.Plugins.Miele.Core
{
    public sealed class DeviceInformations : List<DeviceInformation>
    {
        const byte defaultInitialCapacity = 5;

        public DeviceInformations()
            : this(defaultInitialCapacity)
        { }
        public DeviceInformations(int capacity)
            : base(capacity)
        {}

        internal void Load(XmlReader xml)
        {
            // Clearing first means a repeated Load replaces the earlier entries instead of
            // appending to them.
            this.Clear();

            // Each Read moves to the next node, and IsStartElement skips whitespace and comments
            // before testing it. The loop ends at the first end tag or other content and leaves
            // the reader there. A missing attribute reaches the constructor as null.
            while (xml.Read() == true &&
                   xml.IsStartElement() == true)
            {
                this.Add(new DeviceInformation(xml.GetAttribute("name"),
                                               xml.GetAttribute("value"),
                                               xml.GetAttribute("type"),
                                               xml.GetAttribute("group")));
            }
        }
    }
}
