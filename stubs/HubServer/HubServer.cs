// Stand-in for the hub server, which can't be had here. It listens on 127.0.0.1, answers logins
// (refused when the e-mail address or phone number is empty), splits page lists and pen data by
// its forms file ("<form name>: <page address> ..." per line), unscrambles pen files with the imei
// of the login, writes each pen file it receives to the output folder and answers PenFileInfo and
// Status OK. A console line "<TypeName> <field>\t<field>..." is sent to every client.
namespace HubServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    using PenPusher.Hub.Messages;

    public class Hub
    {
        private readonly TcpListener listener;
        private readonly List<KeyValuePair<string, string[]>> forms = new List<KeyValuePair<string, string[]>>();
        private readonly string outputFolder;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public Hub(int port, string formsFile, string outputFolder)
        {
            foreach (string line in File.ReadAllLines(formsFile).Where(line => line.Contains(":")))
            {
                string[] parts = line.Split(new[] { ':' }, 2);
                this.forms.Add(new KeyValuePair<string, string[]>(parts[0].Trim(), parts[1].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)));
            }
            this.outputFolder = outputFolder;
            Directory.CreateDirectory(outputFolder);
            this.listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get { return ((IPEndPoint)this.listener.LocalEndpoint).Port; }
        }

        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: HubServer.exe <port> <forms file> <output folder>");
                Environment.Exit(2);
            }
            Hub hub = new Hub(int.Parse(args[0]), args[1], args[2]);
            hub.Start();
            Console.WriteLine("Hub listening on 127.0.0.1:" + hub.Port);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    hub.Broadcast(line);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                }
            }
            hub.Stop();
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = this.listener.AcceptTcpClient();
                        lock (this.clients)
                        {
                            this.clients.Add(client);
                        }
                        new Thread(() => this.Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                    // Stopped.
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            this.listener.Stop();
            lock (this.clients)
            {
                this.clients.ForEach(client => client.Client.Shutdown(SocketShutdown.Both));
            }
        }

        /// <summary>
        /// Sends "<TypeName> <field>\t<field>..." to every client.
        /// </summary>
        public void Broadcast(string line)
        {
            string[] parts = line.Split(new[] { ' ' }, 2);
            ResponseMessage message = new ResponseMessage((Message.MessageType)Enum.Parse(typeof(Message.MessageType), parts[0]));
            foreach (string field in parts.Length > 1 ? parts[1].Split('\t') : new string[0])
            {
                message.AddField(field);
            }
            lock (this.clients)
            {
                foreach (TcpClient client in this.clients)
                {
                    Send(client.GetStream(), message);
                }
            }
            Console.WriteLine("Sent " + message.Type + " to " + this.clients.Count + " client(s)");
        }

        private void Serve(TcpClient client)
        {
            Stream stream = client.GetStream();
            string imei = null;
            try
            {
                Message.MessageType type;
                byte[] payload;
                while ((payload = ResponseMessage.ReadPayload(stream, out type)) != null)
                {
                    if (type == Message.MessageType.PenFile && imei != null)
                    {
                        payload = Scrambler.EncryptUsingImei(payload, imei);
                    }
                    Request request = new Request(type, payload, type == Message.MessageType.Login || type == Message.MessageType.PenFile || type == Message.MessageType.EncryptedPenFile ? 3 : 2);
                    Console.WriteLine("Received " + type);
                    if (type == Message.MessageType.Login)
                    {
                        imei = this.Login(stream, request);
                        if (imei == null)
                        {
                            break;
                        }
                    }
                    else if (imei == null)
                    {
                        Send(stream, Reply(Message.MessageType.Status, request.GetField(0), "ERROR", "Not logged in"));
                    }
                    else
                    {
                        this.Answer(stream, request);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Client dropped: " + e.Message);
            }
            lock (this.clients)
            {
                this.clients.Remove(client);
            }
            client.Close();
        }

        private string Login(Stream stream, Request login)
        {
            // An empty field leaves no separator behind, so a login that lacks one has fewer fields.
            if (login.FieldCount < 3)
            {
                Send(stream, Reply(Message.MessageType.Status, "login", "ERROR", "The hub needs an e-mail address and a phone number."));
                return null;
            }
            string email = login.GetField(0), imei = login.GetField(2);
            Console.WriteLine("Login: " + email + ", " + login.GetField(1) + ", " + imei);
            Send(stream, Reply(Message.MessageType.Status, "login", "OK", "Welcome " + email));
            return imei;
        }

        private void Answer(Stream stream, Request request)
        {
            switch (request.Type)
            {
                case Message.MessageType.SplitInfo:
                    Send(stream, Reply(request.Type, request.GetField(0), this.Split(request.GetField(1).Split('|'))));
                    break;
                case Message.MessageType.FileSplitInfo:
                case Message.MessageType.EncryptedFileSplitInfo:
                    string[] pages = Pages(request.GetFieldBytes(1));
                    Send(stream, pages.Length == 0
                        ? Reply(Message.MessageType.Status, request.GetField(0), "ERROR", "No pages found in the pen data")
                        : Reply(request.Type, request.GetField(0), this.Split(pages)));
                    break;
                case Message.MessageType.PenFile:
                    this.Store(stream, request.GetField(1), request.GetField(0), request.GetFieldBytes(2));
                    break;
                case Message.MessageType.EncryptedPenFile:
                    this.Store(stream, request.GetField(0), request.GetField(1), request.GetFieldBytes(2));
                    break;
            }
        }

        private void Store(Stream stream, string identifier, string pages, byte[] data)
        {
            string page = pages.Split('|')[0];
            string form = this.forms.Where(f => f.Value.Contains(page)).Select(f => f.Key).FirstOrDefault() ?? "unknown form";
            string file = Path.Combine(this.outputFolder, identifier + ".pgc");
            File.WriteAllBytes(file, data);
            Console.WriteLine("Stored " + file + " (" + form + ")");
            Send(stream, Reply(Message.MessageType.PenFileInfo, identifier, "Form " + form + ", pages " + pages));
            Send(stream, Reply(Message.MessageType.Status, identifier, "OK", "Stored by the hub as " + Path.GetFileName(file)));
        }

        /// <summary>
        /// The pages grouped by form, in the order of the forms file; pages of no form go last, after '?'.
        /// </summary>
        private string Split(string[] pages)
        {
            List<string> groups = this.forms
                .Select(form => string.Join("|", pages.Where(form.Value.Contains)))
                .Where(group => group != "").ToList();
            string[] unknown = pages.Where(page => !this.forms.Any(form => form.Value.Contains(page))).ToArray();
            if (unknown.Length > 0)
            {
                groups.Add("?" + string.Join("|", unknown));
            }
            return string.Join(";", groups);
        }

        /// <summary>
        /// The page addresses in pen data: per page its address line, its byte count line, its bytes.
        /// </summary>
        private static string[] Pages(byte[] data)
        {
            List<string> pages = new List<string>();
            int position = 0;
            while (position < data.Length)
            {
                string address = ReadLine(data, ref position);
                int count;
                if (address == null || !int.TryParse(ReadLine(data, ref position), out count) || count < 0 || position + count > data.Length)
                {
                    return new string[0];
                }
                pages.Add(address);
                position += count;
            }
            return pages.ToArray();
        }

        private static string ReadLine(byte[] data, ref int position)
        {
            int end = Array.IndexOf(data, (byte)'\n', position);
            if (end < 0)
            {
                return null;
            }
            string line = Encoding.UTF8.GetString(data, position, end - position);
            position = end + 1;
            return line;
        }

        private static ResponseMessage Reply(Message.MessageType type, params string[] fields)
        {
            ResponseMessage reply = new ResponseMessage(type);
            foreach (string field in fields)
            {
                reply.AddField(field);
            }
            return reply;
        }

        private static void Send(Stream stream, ResponseMessage message)
        {
            byte[] bytes = message.ToBytes();
            lock (stream)
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }
    }

    /// <summary>
    /// A request read by the hub, whose pen data fields are taken as bytes.
    /// </summary>
    internal class Request : ResponseMessage
    {
        public Request(MessageType messageType, byte[] payload, int maxFields) : base(messageType, payload, maxFields)
        {
        }

        public int FieldCount
        {
            get { return this.fields.Count; }
        }

        public byte[] GetFieldBytes(int index)
        {
            return this.fields[index];
        }
    }
}
