/*
 * Holds the gateway's device list, loaded from its root URI. Load clears the list, fetches the XML
 * through the client and moves to the root element. It then builds a Device from each following
 * start element, passing it the reader and the client. The reader and the response are closed in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Selsatia.QuadClient.Plugins.Miele.Core
{
   public sealed class Devices : List<Device>
   {
      /// <summary>
      /// This is only the starting capacity, and the list grows past it as needed.
      /// </summary>
      public const byte DefaultInitialCapacity = 8;

      private Uri uri;
      private GatewayClient client;

      public Devices(Uri uri, GatewayClient client) : this(uri, client, DefaultInitialCapacity)
      {
 
      }

      public Devices(Uri uri, GatewayClient client, int capacity) : base(capacity)
      {
         this.uri = uri;
         this.client = client;
      }

      public void Load()
      {
         System.Net.WebRequest gatewayRequest = null;
         System.Net.WebResponse gatewayResponse = null;
         XmlReader reader = null;

         // The list is cleared before the request, so if the request fails it is left empty.
         Clear();

         try
         {
            gatewayRequest = client.CreateRequest(uri);
            gatewayResponse = gatewayRequest.GetResponse();
            reader = XmlReader.Create(gatewayResponse.GetResponseStream());

            if (reader != null && !reader.IsEmptyElement)
            {
               reader.MoveToContent();

               // The loop ends at the first node read that is not a start element, such as the
               // root's end tag.
               while (reader.Read() && reader.IsStartElement())
                  Add(new Device(reader, client));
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
