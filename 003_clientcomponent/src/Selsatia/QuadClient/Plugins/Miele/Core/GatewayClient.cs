/*
 * Holds the gateway address, the credentials and the request timeout. CreateRequest applies the
 * credentials and timeout to every request that Devices and DeviceAction send. The constructor
 * builds a Devices list tied to the same root URI and to this client. Two shorter timeouts are
 * derived for the checks: the availability check is a ping, and the accessibility check is that
 * ping followed by an HTTP request.
 */
using System;
using System.Net;
using Selsatia.QuadClient.Framework.Net;

namespace Selsatia.QuadClient.Plugins.Miele.Core
{
	public sealed class GatewayClient
   {
      #region Constant field(s)

      private const int minAccessibilityTimeout = 2500;
      private const int minAvailabilityTimeout = 250;

      #endregion


      #region Request field(s)

      private NetworkCredential credential;
      private int timeout;

      #endregion


      #region Instance field(s)

      private int accessibilityTimeout;
      private int availabilityTimeout;

      #endregion


      #region Initialization

      public GatewayClient(Uri uri, NetworkCredential credential, int timeout)
      {
         Uri = uri;
         // Passing this is safe before the fields are set, because Devices only stores the client
         // and sends requests later, from Load.
         Devices = new Devices(uri, this);

         this.credential = credential;
         this.timeout = timeout;

         // Integer division applies, with a floor. A timeout of 30000 gives 3000 here and 300
         // below, while 10000 gives the minimums of 2500 and 250.
         this.accessibilityTimeout = Math.Max(minAccessibilityTimeout, timeout / 10);
         this.availabilityTimeout = Math.Max(minAvailabilityTimeout, timeout / 100);
      }

      #endregion


      #region Internal instance method(s)

      internal WebRequest CreateRequest(Uri uri)
      {
         WebRequest request = WebRequest.Create(uri);

         request.Credentials = credential;
         request.Timeout = timeout;

         return request;
      }

      #endregion


      #region Public instance method(s)

      public bool CheckGatewayAvailability()
      {
         // Passes the host and the short availability timeout to NetUtils.Ping and returns its
         // result.
         return NetUtils.Ping(Uri.Host, availabilityTimeout);
      }

      /// <summary>
      /// Returns true once a response arrives, and reports every failure as a WebException. A
      /// failed ping becomes status Timeout. ConnectFailure is rewrapped with a message naming the
      /// URI, keeping the inner exception and the response. It builds its own request so that it
      /// can use accessibilityTimeout instead of the full timeout.
      /// </summary>
      public bool CheckGatewayAccessibility()
      {
         WebRequest request = null;
         WebResponse response = null;
         bool result = false;

         try
         {
            if (!CheckGatewayAvailability())
               throw new WebException(string.Format("Remote host [{0}] unavailable!", Uri.Host), WebExceptionStatus.Timeout);

            request = WebRequest.Create(Uri);
            request.Credentials = credential;
            request.Timeout = accessibilityTimeout;

            response = request.GetResponse();
            result = response != null;
         }
         catch (WebException e)
         {
            switch (e.Status)
            {
               case WebExceptionStatus.ConnectFailure:
                  {
                     throw new WebException(string.Format("Remote server [{0}] unaccessible!", Uri), e, e.Status, e.Response);
                  }
               case WebExceptionStatus.Timeout:
               default:
                  {
                     // Timeout and every other status are rethrown unchanged.
                     throw e;
                  }
            }
         }
         finally
         {
            if (response != null)
               response.Close();
         }

         return result;
      }

      #endregion


      #region Instance propert(y/ies)

      internal Uri Uri
      {
         get;
         private set;
      }

      public Devices Devices
      {
         get;
         private set;
      }

      #endregion
   }
}
