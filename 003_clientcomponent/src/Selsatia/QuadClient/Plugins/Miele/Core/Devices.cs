/*
 * Keeps the list of devices reported by the gateway at one URI. Load empties the list, requests
 * the URI through GatewayClient.CreateRequest and builds one Device from each child element of the
 * reply's root. The reader and response are closed even when a request or parse step throws.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Selsatia.QuadClient.Plugins.Miele.Core
{
   public sealed class Devices : List<Device>
   {
      public const byte DefaultInitialCapacity = 8;

      private Uri uri;

      public Devices(Uri uri) : this(uri, DefaultInitialCapacity)
      {
 
      }

      public Devices(Uri uri, int capacity) : base(capacity)
      {
         this.uri = uri;
      }

      public void Load()
      {
         System.Net.WebRequest gatewayRequest = null;
         System.Net.WebResponse gatewayResponse = null;
         XmlReader reader = null;

         // Cleared before the request, so a failed load leaves the list empty or partly filled.
         Clear();

         try
         {
            gatewayRequest = GatewayClient.CreateRequest(uri);
            gatewayResponse = gatewayRequest.GetResponse();
            reader = XmlReader.Create(gatewayResponse.GetResponseStream());

            if (reader != null && !reader.IsEmptyElement)
            {
               reader.MoveToContent();

               // Stops at the first node that is not a start element.
               while (reader.Read() && reader.IsStartElement())
                  Add(new Device(reader));
            }
         }
         finally
         {
            if (reader != null)
               reader.Close();

            if (gatewayResponse != null)
               gatewayResponse.Close();
         }
      }
   }
}
