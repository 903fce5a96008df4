/*
 * Finds this machine's own IP addresses and checks whether a host answers an ICMP echo. The
 * lookups resolve the machine's host name through DNS and keep only the non-loopback addresses of
 * one family. The single-address and list lookups use the same filter but differ when nothing
 * matches: the single lookup falls back to a loopback address, while the list lookup returns an
 * empty array. All members are static and share only the fixed ping settings.
 */
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Collections.Generic;

namespace Selsatia.QuadClient.Framework.Net
{
    public static class NetUtils
    {
        /// <summary>
        /// Every ping sent here uses a TTL of 128 with the don't-fragment flag set.
        /// </summary>
        private static readonly PingOptions defaultPingOptions = new PingOptions(128, true);
        /// <summary>
        /// Fixed 32-byte ASCII payload sent as the echo body.
        /// </summary>
        private static readonly byte[] defaultPingData = Encoding.ASCII.GetBytes("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa");
        /// <summary>
        /// Milliseconds to wait for an echo reply when the caller gives no timeout.
        /// </summary>
        private const int defaultPingTimeout = 250;

        public static IPAddress GetLocalIPv4Address()
        {
            return NetUtils.GetLocalIPAddress(AddressFamily.InterNetwork);
        }
        public static IPAddress GetLocalIPv6Address()
        {
            return NetUtils.GetLocalIPAddress(AddressFamily.InterNetworkV6);
        }
        public static IPAddress GetLocalIPAddress(AddressFamily addressFamily)
        {
            string hostname = Dns.GetHostName();
            IPHostEntry host = Dns.GetHostEntry(hostname);

            // The order of the host entry decides which address is returned when the machine has
            // several of the requested family.
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == addressFamily &&
                    !IPAddress.IsLoopback(ip))
                {
                    return ip;
                }
            }

            // Any family other than InterNetworkV6 falls back to the IPv4 loopback, so this method
            // never returns null.
            return addressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Loopback : IPAddress.Loopback;
        }

        public static IPAddress[] GetLocalIPv4Addresses()
        {
            return GetLocalIPAddresses(AddressFamily.InterNetwork);
        }
        public static IPAddress[] GetLocalIPv6Addresses()
        {
            return GetLocalIPAddresses(AddressFamily.InterNetworkV6);
        }
        public static IPAddress[] GetLocalIPAddresses(AddressFamily addressFamily)
        {
            List<IPAddress> addresses = new List<IPAddress>(2);

            string hostname = Dns.GetHostName();
            IPHostEntry host = Dns.GetHostEntry(hostname);

            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == addressFamily &&
                    !IPAddress.IsLoopback(ip))
                {
                    addresses.Add(ip);
                }
            }

            // Empty array when the host entry has no matching non-loopback address.
            return addresses.ToArray();
        }

        public static bool Ping(string ip)
        {
            return NetUtils.Ping(ip, defaultPingTimeout);
        }
        public static bool Ping(string ip, int timeout)
        {
            Ping pingSender = new Ping();

            // Exceptions raised by Send, such as one for an unresolvable host name, are not caught
            // and reach the caller. A reply with any status other than Success, including a
            // timeout, yields false.
            PingReply reply = pingSender.Send(ip, timeout, defaultPingData, defaultPingOptions);
            return reply.Status == IPStatus.Success;
        }
    }
}
