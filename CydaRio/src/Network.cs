/*
 * Reports this machine's host name and one of its addresses, as resolved through DNS for that
 * name.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CydaRio
{
    public static class Network
    {
        public static string GetMashineName()
        {
            return Dns.GetHostName();
        }

        /// <summary>
        /// Prefers the first IPv4 address in the resolved list and falls back to the first IPv6
        /// one, so a dual-stack host yields its IPv4 address. With neither family present it
        /// throws.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }

            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    return ip.ToString();
                }
            }

            throw new Exception("No network adapters with an IPv4/IPv6 address in the system!");
        }
    }
}
