/*
 * Holds SOCKS proxy connection settings and converts the proxy type text into the matching
 * Starksoft ProxyType value. The constructor rejects unknown type names, so every constructed
 * value carries both the text and a matching enum.
 */
using System;
using Starksoft.Net.Proxy;

namespace PenPusher.Hub
{
    public struct ProxySettings
    {
        public bool Enabled;
        public int Port;
        public string SocksType;
        public ProxyType StarksoftSocksType;
        public string Host;
        public string Username;
        public string Password;

        /// <summary>
        /// Uses empty strings, not null, for the username and password when no credentials are
        /// given.
        /// </summary>
        public ProxySettings(bool enabled, string type, string hostname, int port)
            : this(enabled, type, hostname, port, string.Empty, string.Empty)
        {
        }

        public ProxySettings(bool enabled, string type, string hostname, int port, string username, string password)
        {
            // The match is exact and case-sensitive: "socks5" or "SOCKS 5" falls through to the
            // ArgumentException, and the exception is thrown before any field is assigned.
            if (type == "SOCKS5")
            {
                StarksoftSocksType = ProxyType.Socks5;
            }
            else if (type == "SOCKS4a")
            {
                StarksoftSocksType = ProxyType.Socks4a;
            }
            else if (type == "SOCKS4")
            {
                StarksoftSocksType = ProxyType.Socks4;
            }
            else
            {
                throw new ArgumentException("Invalid proxy type", "type");
            }

            Enabled = enabled;
            SocksType = type;
            Host = hostname;
            Port = port;
            Username = username;
            Password = password;
        }
    }
}
