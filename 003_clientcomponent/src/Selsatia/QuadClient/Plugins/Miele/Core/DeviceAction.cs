/*
 * Runs one named gateway action by URL and records the outcome. Execute builds its request through
 * the shared GatewayClient, which applies the credentials and timeout. It parses the XML reply
 * into an ExecutionState, stores that in State and returns its Result. The reader and the response
 * are closed in the finally block whatever happens, and exceptions reach the caller.
 */
using System;
using System.Net;
using System.Xml;

namespace Selsatia.QuadClient.Plugins.Miele.Core
{
   public sealed class DeviceAction
   {
      #region Initialization

      private GatewayClient client;

      internal DeviceAction(string name, string url, GatewayClient client)
      {
         Name = name;
         Url = url;
         this.client = client;
      }

      #endregion


      #region Public instance method(s)

      /// <summary>
      /// Errors from parsing the URL or from the network are not caught, so State keeps its earlier
      /// value. A root element other than ok or error makes the result false.
      /// </summary>
      public bool Execute()
      {
         Uri requestUri = null;
         WebRequest gatewayRequest = null;
         WebResponse gatewayResponse = null;
         XmlReader reader = null;
         bool result = false;

         try
         {
            requestUri = new Uri(Url);

            gatewayRequest = client.CreateRequest(requestUri);
            gatewayResponse = gatewayRequest.GetResponse();
            reader = XmlReader.Create(gatewayResponse.GetResponseStream());

            State = new ExecutionState(reader);

            result = State.Result;
         }
         finally
         {
            if (reader != null)
               reader.Close();

            if (gatewayResponse != null)
               gatewayResponse.Close();
         }

         return result;
      }

      #endregion
      #region Instance propert(y/ies)

      public string Name
      {
         get;
         private set;
      }

      public string Url
      {
         get;
         private set;
      }

      public ExecutionState State
      {
         get;
         private set;
      }

      #endregion


      #region ExecutionState class

      public sealed class ExecutionState
      {
         public ExecutionState(XmlReader xml)
         {
            Load(xml);
         }


         private void Load(XmlReader xml)
         {
            if (xml != null && !xml.IsEmptyElement)
            {
               // MoveToContent skips the XML declaration and whitespace, so Name below is the root
               // element's name.
               xml.MoveToContent();

               // Any other root name leaves Result false and Message null.
               switch (xml.Name)
               {
                   case "ok":
                      {
                         Result = true;
                         break;
                      }
                   case "error":
                      {
                         Result = false;
                         // ReadStartElement steps inside the error element. The four optional
                         // children are skipped only when they appear in this order. Message is
                         // then the text of the next element, so an error element whose last child
                         // holds "Busy" gives "Busy".
                         xml.ReadStartElement();

                         if (xml.Name == "error-type")
                            xml.Skip();

                         if (xml.Name == "cu-type")
                            xml.Skip();

                         if (xml.Name == "cu-id")
                            xml.Skip();

                         if (xml.Name == "action-id")
                            xml.Skip();

                         Message = xml.ReadElementContentAsString();

                         break;
                      }
               }
            }
         }


         public bool Result
         {
            get;
            private set;
         }

         public string Message
         {
            get;
            private set;
         }
      }

      #endregion
   }
}
