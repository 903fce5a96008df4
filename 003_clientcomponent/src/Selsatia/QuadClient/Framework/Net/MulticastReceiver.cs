/*
 * Parses each raw multicast text into a typed event argument using the subclass's Parse, then
 * raises MulticastReceived with it.
 */
using System;

using dalnetix;

namespace Selsatia.QuadClient.Framework.Net
{
    using System.Net.Sockets;

    public abstract class MulticastReceiver<T> where T : EventArgs
    {
        public event EventHandler<T> MulticastReceived;

        public MulticastReceiver() { }

        public void ProcessMessage(string message)
        {
            T e = Parse(message);
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave it null.
            var received = MulticastReceived;
            if (received != null)
            {
                received(this, e);
            }
        }

        public abstract T Parse(string message);
    }
}
