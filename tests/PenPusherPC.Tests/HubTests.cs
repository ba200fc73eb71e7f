/*
 * Starts a real hub on a loopback port with a two-form definition file, points the client settings
 * at it and drives a HubCommunicator against it, alongside unit tests for message framing,
 * pen-file scrambling and split-result parsing. The constructor routes the communicator's split
 * results into an offline mode so split forms land in the shared storage, and it gathers popup
 * events into a list the tests inspect. Hub replies arrive asynchronously, so those tests poll
 * with WaitFor. Dispose disconnects the client before stopping the hub.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using HubServer;
using PenPusher;
using PenPusher.Hub;
using PenPusher.Hub.Messages;
using PenPusher.PGCProvider;
using PenPusher.Properties;
using PenPusher.Test;
using Xunit;

namespace PenPusherPC.Tests
{
    public class HubTests : TestEnvironment, IDisposable
    {
        private static readonly byte[] PenData = Encoding.UTF8.GetBytes("1.1.1.1\n3\na\tb1.1.1.2\n1\nc2.2.2.2\n2\nde");

        private readonly string output = NewFolder();
        private readonly Hub hub;
        private readonly HubCommunicator communicator = new HubCommunicator();
        /// <summary>
        /// Every PopupMessageReceived event in arrival order; tests index into it only after
        /// waiting for its count.
        /// </summary>
        private readonly List<HubEvent> popups = new List<HubEvent>();

        public HubTests()
        {
            string forms = Path.Combine(this.output, "forms.txt");
            File.WriteAllLines(forms, new[] { "Order: 1.1.1.1 1.1.1.2", "Survey: 3.3.3.3" });
            // Port 0 is passed and the port actually used is read back from hub.Port, so the
            // settings below must be written after Start.
            this.hub = new Hub(0, forms, Path.Combine(this.output, "out"));
            this.hub.Start();
            // Settings.Default is process-wide, so every field the client reads is reset here; a
            // proxy or blank phone number set by an earlier test would otherwise carry over.
            Settings.Default.HubAddress = "127.0.0.1";
            Settings.Default.HubPort = this.hub.Port;
            Settings.Default.EmailAddress = "user@example.org";
            Settings.Default.PhoneNumber = "5550100";
            Settings.Default.ProxyEnabled = false;
            PenPusherModeOffline mode = new PenPusherModeOffline(null, this.communicator, null, Storage);
            // Without this handler, split results from the hub would add no form documents to
            // Storage.
            this.communicator.SplitResultReceived += mode.SplitResultReceived;
            this.communicator.PopupMessageReceived += (sender, e) => this.popups.Add(e);
        }

        public void Dispose()
        {
            this.communicator.Disconnect(false);
            this.hub.Stop();
        }

        [Fact]
        public void PenDocumentIsSplitAndEachFormStoredByTheHub()
        {
            this.communicator.Connect();
            Assert.True(this.communicator.Connected);
            PenDocument read = new PenDocument(new PGC(PenData, new[] { "1.1.1.1", "1.1.1.2", "2.2.2.2" }, "pen1"), true);
            Storage.AddPenDocument(read);

            this.communicator.SendDocument(read);
            WaitFor(() => read.Status == PenDocument.DocumentStatus.Failed);

            Assert.Equal("1 forms submitted successfully. 1 pages were not recognized by this Formidable system. Please check your server settings and try resending.", read.Message);
            // The split form is the only other document, because the base constructor emptied
            // storage.
            PenDocument form = Storage.Single(doc => doc != read);
            Assert.Equal(new[] { "1.1.1.1", "1.1.1.2" }, form.PGC.PageIDs);

            // Sending the split form stores it: its payload is written to out/<identifier>.pgc and
            // its history names form Order.
            this.communicator.SendDocument(form);
            WaitFor(() => form.Status == PenDocument.DocumentStatus.OK);
            Assert.Equal(PenData, File.ReadAllBytes(Path.Combine(this.output, "out", form.Identifier + ".pgc")));
            Assert.Contains(form.History, line => line.Contains("Form Order"));
        }

        [Fact]
        public void FileAndEncryptedDocumentsAreSplitByTheirData()
        {
            this.communicator.Connect();
            // Built from the forms text file's path, which holds no pen data, so its split ends
            // Failed.
            PenDocument file = new PenDocument(new PGC(Path.Combine(this.output, "forms.txt")), true);
            PenDocument encrypted = new PenDocument(new EncryptedPGC(PenData, new[] { "1.1.1.1" }, "pen2"), true);
            Storage.AddPenDocument(file);
            Storage.AddPenDocument(encrypted);

            this.communicator.SendDocument(file);
            this.communicator.SendDocument(encrypted);
            // Two EncryptedPGC documents means the encrypted original plus one split form; both
            // conditions are checked because the two replies arrive independently.
            WaitFor(() => Storage.Count(doc => doc.PGC is EncryptedPGC) == 2 && file.Status == PenDocument.DocumentStatus.Failed);

            PenDocument form = Storage.Single(doc => doc.PGC is EncryptedPGC && doc != encrypted);
            this.communicator.SendDocument(form);
            WaitFor(() => form.Status == PenDocument.DocumentStatus.OK);
            Assert.Equal(PenData, File.ReadAllBytes(Path.Combine(this.output, "out", form.Identifier + ".pgc")));
        }

        [Fact]
        public void HubConsoleLinesReachTheClient()
        {
            this.communicator.Connect();
            PenDocument doc = new PenDocument(new PGC(PenData, new[] { "1.1.1.1" }, "pen1"));
            Storage.AddPenDocument(doc);

            // The hub may not have taken the connection yet, so the lines are sent until one arrives.
            WaitFor(() =>
            {
                // The GPS line changes nothing checked here, but the final Connected assertion
                // shows it did not drop the connection.
                this.hub.Broadcast("GPS 1\t2");
                this.hub.Broadcast("PenFileAttachment " + doc.Identifier + "\tphoto.jpg");
                this.hub.Broadcast("PopupMessage Hello\tHub speaking");
                // Stopping at the first popup is enough: on the same connection the attachment
                // line of that round precedes the popup, so doc.Message is already set.
                return this.popups.Count > 0;
            });
            Assert.Equal("Hello", this.popups[0].Title);
            Assert.Equal("Hub speaking", this.popups[0].Message);
            Assert.Equal("Attachment: photo.jpg", doc.Message);
            Assert.True(this.communicator.Connected);
        }

        [Fact]
        public void LoginWithoutPhoneNumberIsRefused()
        {
            // Only the phone number is blanked and the e-mail stays set, so the refusal comes from
            // the missing phone number alone.
            Settings.Default.PhoneNumber = "";
            this.communicator.Connect();

            WaitFor(() => this.popups.Count == 1);
            Assert.Equal("The hub needs an e-mail address and a phone number.", this.popups[0].Message);
            Assert.False(this.communicator.Connected);
        }

        [Fact]
        public void LostConnectionPutsTheSendingDocumentBackInTheQueue()
        {
            // Created before the hub stops; the test relies on it to move the Sending document
            // back to Waiting after the connection is lost.
            PenDocumentQueueManager queue = new PenDocumentQueueManager(this.communicator, Storage);
            this.communicator.Connect();
            PenDocument doc = new PenDocument(new PGC(PenData, new[] { "1.1.1.1" }, "pen1"));
            // Marked Sending by hand, as if a send were in flight, since no send is actually
            // started.
            doc.Status = PenDocument.DocumentStatus.Sending;
            Storage.AddPenDocument(doc);

            this.hub.Stop();

            WaitFor(() => doc.Status == PenDocument.DocumentStatus.Waiting);
            Assert.False(this.communicator.Connected);
            Assert.False(doc.IsReadyToSend());
        }

        [Fact]
        public void ConnectsThroughASocksProxyWithItsPassword()
        {
            // Binding port 0 and then stopping the listener gives a port that was free a moment
            // earlier, which the proxy then takes.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Settings.Default.ProxyEnabled = true;
            Settings.Default.ProxyType = "SOCKS5";
            Settings.Default.ProxyHost = "127.0.0.1";
            Settings.Default.ProxyPort = port;
            Settings.Default.ProxyUsername = "penuser";
            Settings.Default.ProxyPassword = "secret";
            // Starts an external SOCKS5 proxy that demands the same username and password as the
            // settings; UseShellExecute false runs the executable directly.
            using (Process proxy = Process.Start(new ProcessStartInfo("microsocks", "-i 127.0.0.1 -p " + port + " -u penuser -P secret") { UseShellExecute = false }))
            {
                try
                {
                    // Connect is retried on each poll because the freshly started proxy may not be
                    // listening yet.
                    WaitFor(() => { this.communicator.Connect(); return this.communicator.Connected; });
                    // A popup arriving shows hub lines reach the client through the proxy.
                    WaitFor(() => { this.hub.Broadcast("PopupMessage Proxy\tthrough"); return this.popups.Count > 0; });

                    this.communicator.Disconnect(false);
                    // Only the password changes, so the refused connection comes from the
                    // credential check alone.
                    Settings.Default.ProxyPassword = "wrong";
                    this.communicator.Connect();
                    Assert.False(this.communicator.Connected);
                }
                finally
                {
                    // Killed in finally so a failed assertion does not leave the proxy running on
                    // the port.
                    proxy.Kill();
                }
            }
        }

        [Fact]
        public void FakeHubSplitsAnEncryptedPenDocument()
        {
            PenDocument doc = new PenDocument(new EncryptedPGC(PenData, new[] { "4" }, "pen3"), true);
            Storage.AddPenDocument(doc);

            // The fake communicator splits without a network round trip, so storage is read
            // straight after the call with no WaitFor.
            new FakeHubCommunicator().SendDocument(doc);

            // Single() passes only if storage holds exactly one document, the form, so the
            // original is no longer in it.
            PenDocument form = Storage.Single();
            Assert.IsType<EncryptedPGC>(form.PGC);
            Assert.Equal(new[] { "4" }, form.PGC.PageIDs);
            // The form name is the original name plus a space and its page ID, here 4.
            Assert.Equal(doc.Name + " 4", form.Name);
        }

        [Fact]
        public void MessageFramingBothWays()
        {
            // A header is two type letters and a zero-padded length counting the whole message;
            // Status uses four digits, so 2 + 4 + 3 bytes for a, tab, b = 9.
            Assert.Equal("ST0009a\tb", Encoding.UTF8.GetString(Reply(Message.MessageType.Status, "a", "b").ToBytes()));
            // PopupMessage uses six length digits: 2 + 6 + 3 = 11.
            Assert.Equal("PM000011a\tb", Encoding.UTF8.GetString(Reply(Message.MessageType.PopupMessage, "a", "b").ToBytes()));
            RequestMessage split = new RequestMessage(Message.MessageType.FileSplitInfo);
            split.AddField("id");
            split.AddField(PenData);
            byte[] bytes = split.ToBytes();
            // FileSplitInfo uses ten digits, making a 12-byte header; the payload is "id", one
            // separator and the pen data, so the length is 12 + 3 + PenData.Length.
            Assert.Equal("FS" + (12 + 3 + PenData.Length).ToString("0000000000"), Encoding.UTF8.GetString(bytes, 0, 12));

            Message.MessageType type;
            // ReadPayload consumes the header, returns its type through out and hands back the
            // payload, which the constructor splits into the expected 2 fields.
            ResponseMessage read = new ResponseMessage(Message.MessageType.FileSplitInfo, ResponseMessage.ReadPayload(new MemoryStream(bytes), out type), 2);
            Assert.Equal(Message.MessageType.FileSplitInfo, type);
            Assert.Equal("id", read.GetField(0));
            Assert.Equal(Encoding.UTF8.GetString(PenData), read.GetField(1));
            // An empty stream yields null instead of throwing, while a header with type letters XX
            // throws MessageException.
            Assert.Null(ResponseMessage.ReadPayload(new MemoryStream(), out type));
            Assert.Throws<MessageException>(() => ResponseMessage.ReadPayload(new MemoryStream(Encoding.UTF8.GetBytes("XX0006")), out type));
        }

        [Fact]
        public void PenFileIsScrambledWithTheMacAddress()
        {
            PenDocument doc = new PenDocument(new PGC(PenData, new[] { "1.1.1.1" }, "pen1"));
            byte[] bytes = RequestMessage.CreateMessage(doc).ToBytes();
            // The first 12 bytes are the type letters and ten-digit length; the rest is the
            // payload.
            byte[] payload = bytes.Skip(12).ToArray();
            Assert.Equal("PF", Encoding.UTF8.GetString(bytes, 0, 2));

            // Running EncryptUsingImei with the MAC address over the sent payload gives bytes this
            // ResponseMessage parses into 3 fields: field 1 the identifier and field 2 the pen
            // data.
            ResponseMessage read = new ResponseMessage(Message.MessageType.PenFile, Scrambler.EncryptUsingImei(payload, RequestMessage.MacAddress), 3);

            // Output differs from input, so the transformation actually alters this payload.
            Assert.NotEqual(payload, Scrambler.EncryptUsingImei(payload, RequestMessage.MacAddress));
            Assert.Equal(doc.Identifier, read.GetField(1));
            Assert.Equal(Encoding.UTF8.GetString(PenData), read.GetField(2));
        }

        [Fact]
        public void SplitTextGivesFormsAndUnknownPages()
        {
            // Semicolons separate groups and bars separate pages, and a leading ? marks the
            // unrecognized group: "1|2;3;?4|5" gives forms [1,2] and [3] with unknown pages [4,5].
            SplitResult result = new SplitResult("1|2;3;?4|5");
            Assert.Equal(new[] { new[] { "1", "2" }, new[] { "3" } }, result.ToArray());
            Assert.Equal(new[] { "4", "5" }, result.Unknown);
            Assert.Equal(new[] { "4" }, new SplitResult("4").Single());
            // A lone ? group yields no forms, and an empty string yields neither forms nor unknown
            // pages.
            Assert.Empty(new SplitResult("?7").ToArray());
            Assert.Equal(0, new SplitResult("").Count);
            Assert.Empty(new SplitResult("").Unknown);
        }

        /// <summary>
        /// Adds the fields in the given order, so ToBytes output can be compared with the expected
        /// wire text.
        /// </summary>
        private static ResponseMessage Reply(Message.MessageType type, params string[] fields)
        {
            ResponseMessage message = new ResponseMessage(type);
            foreach (string field in fields)
            {
                message.AddField(field);
            }
            return message;
        }
    }
}
