/*
 * Holds the actions of one device, filled from XML. Load clears the list, then adds one
 * DeviceAction for each following start element, using its name and URL attributes and the given
 * client. It stops at the first node read that is not a start element.
 */
using System.Collections.Generic;
using System.Xml;

namespace Selsatia.QuadClient.Plugins.Miele.Core
{
   public sealed class DeviceActions : List<DeviceAction>
    {
       private const byte defaultInitialCapacity = 3;

       public DeviceActions() : this(defaultInitialCapacity)
       {
       }

       public DeviceActions(int capacity) : base(capacity)
       {
       }

       internal void Load(XmlReader xml, GatewayClient client)
       {
          Clear();

          while (xml.Read() && xml.IsStartElement())
             Add(new DeviceAction(xml.GetAttribute("name"), xml.GetAttribute("URL"), client));
       }
	}
}
