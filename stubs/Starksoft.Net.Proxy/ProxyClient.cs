// Stand-in for the Starksoft SOCKS client library, which no registry here serves: the members
// that PenPusherPC calls, with real SOCKS4, SOCKS4a and SOCKS5 (username/password) handshakes.
namespace Starksoft.Net.Proxy
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;

    /// <summary>
    /// Only the SOCKS types exist in this stub; the library's ProxyType also has None and Http.
    /// </summary>
    public enum ProxyType
    {
        Socks4,
        Socks4a,
        Socks5
    }

    public interface IProxyClient
    {
        /// <summary>
        /// Connects to the proxy and through it to the destination.
        /// </summary>
        TcpClient CreateConnection(string destinationHost, int destinationPort);
    }

    public class ProxyException : Exception
    {
        public ProxyException(string message) : base(message)
        {
        }
    }

    public class ProxyClientFactory
    {
        public IProxyClient CreateProxyClient(ProxyType type, string proxyHost, int proxyPort, string proxyUsername, string proxyPassword)
        {
            return new SocksProxyClient(type, proxyHost, proxyPort, proxyUsername ?? "", proxyPassword ?? "");
        }
    }

    internal class SocksProxyClient : IProxyClient
    {
        private readonly ProxyType type;
        private readonly string host;
        private readonly int port;
        private readonly string username;
        private readonly string password;

        public SocksProxyClient(ProxyType type, string host, int port, string username, string password)
        {
            this.type = type;
            this.host = host;
            this.port = port;
            this.username = username;
            this.password = password;
        }

        public TcpClient CreateConnection(string destinationHost, int destinationPort)
        {
            TcpClient client = new TcpClient(this.host, this.port);
            try
            {
                NetworkStream stream = client.GetStream();
                if (this.type == ProxyType.Socks5)
                {
                    this.Socks5(stream, destinationHost, destinationPort);
                }
                else
                {
                    this.Socks4(stream, destinationHost, destinationPort);
                }
                return client;
            }
            catch
            {
                client.Close();
                throw;
            }
        }

        private void Socks4(Stream stream, string destinationHost, int destinationPort)
        {
            // SOCKS4 sends the IPv4 address; SOCKS4a sends 0.0.0.1 and the host name after the user id.
            byte[] address = this.type == ProxyType.Socks4a
                ? new byte[] { 0, 0, 0, 1 }
                : Dns.GetHostAddresses(destinationHost).First(a => a.AddressFamily == AddressFamily.InterNetwork).GetAddressBytes();
            MemoryStream request = new MemoryStream();
            request.WriteByte(4);
            request.WriteByte(1);
            request.Write(Port(destinationPort), 0, 2);
            request.Write(address, 0, 4);
            WriteString(request, this.username);
            request.WriteByte(0);
            if (this.type == ProxyType.Socks4a)
            {
                WriteString(request, destinationHost);
                request.WriteByte(0);
            }
            stream.Write(request.ToArray(), 0, (int)request.Length);
            byte[] reply = Read(stream, 8);
            if (reply[1] != 90)
            {
                throw new ProxyException("The SOCKS4 proxy refused the connection (code " + reply[1] + ")");
            }
        }

        private void Socks5(Stream stream, string destinationHost, int destinationPort)
        {
            bool withPassword = this.username != "";
            stream.Write(withPassword ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 }, 0, withPassword ? 4 : 3);
            byte[] method = Read(stream, 2);
            if (method[1] == 2 && withPassword)
            {
                MemoryStream auth = new MemoryStream();
                auth.WriteByte(1);
                WriteShortString(auth, this.username);
                WriteShortString(auth, this.password);
                stream.Write(auth.ToArray(), 0, (int)auth.Length);
                if (Read(stream, 2)[1] != 0)
                {
                    throw new ProxyException("The SOCKS5 proxy refused the username and password");
                }
            }
            else if (method[1] != 0)
            {
                throw new ProxyException("The SOCKS5 proxy accepts none of the offered authentication methods");
            }

            MemoryStream request = new MemoryStream();
            request.Write(new byte[] { 5, 1, 0, 3 }, 0, 4);
            WriteShortString(request, destinationHost);
            request.Write(Port(destinationPort), 0, 2);
            stream.Write(request.ToArray(), 0, (int)request.Length);
            byte[] reply = Read(stream, 4);
            if (reply[1] != 0)
            {
                throw new ProxyException("The SOCKS5 proxy refused the connection (code " + reply[1] + ")");
            }
            int addressLength = reply[3] == 1 ? 4 : reply[3] == 4 ? 16 : Read(stream, 1)[0];
            Read(stream, addressLength + 2);
        }

        private static byte[] Port(int port)
        {
            return new[] { (byte)(port >> 8), (byte)port };
        }

        private static void WriteString(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void WriteShortString(Stream stream, string text)
        {
            stream.WriteByte((byte)Encoding.ASCII.GetByteCount(text));
            WriteString(stream, text);
        }

        private static byte[] Read(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new ProxyException("The proxy closed the connection");
                }
            }
            return buffer;
        }
    }
}
