/*
 * Tests pen documents, the storage that saves them, the GUI's delete command and the send queue,
 * using the Storage and NewFolder members inherited from TestEnvironment. Each test builds
 * documents, adds them to Storage, then checks them after a reload from disk, a change on another
 * thread, a delete or an expiry pass. PenPusherGUI.DeleteDocuments and
 * PenDocumentQueueManager.DeleteExpiredDocuments are private and are found by name through
 * reflection. Renaming either makes GetMethod return null, so Invoke fails. FakeHub supplies the
 * hub that the queue manager's constructor needs.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PenPusher;
using PenPusher.Hub;
using PenPusher.PGCProvider;
using Xunit;

namespace PenPusherPC.Tests
{
    public class DocumentTests : TestEnvironment
    {
        private static PenDocument NewDocument(string status)
        {
            PenDocument doc = new PenDocument(new PGC(new byte[] { 1, 2, 3 }, new[] { "1.2.3.4" }, "pen1"));
            doc.Status = (PenDocument.DocumentStatus)Enum.Parse(typeof(PenDocument.DocumentStatus), status);
            return doc;
        }

        [Fact]
        public void FileOnTheCommandLineWaitsToBeSplit()
        {
            string file = Path.Combine(NewFolder(), "a.pgc");
            File.WriteAllBytes(file, new byte[] { 9, 8, 7 });
            // With true as the second argument, the document must be found by its Identifier and
            // flagged for splitting, yet still count as ready to send.
            PenDocument doc = new PenDocument(new PGC(file), true);
            Storage.AddPenDocument(doc);

            Assert.Same(doc, Storage.GetPenDocument(doc.Identifier));
            Assert.True(doc.NeedsSplitting);
            Assert.Equal(PGC.SourceDevice.File, doc.PGC.Source);
            Assert.True(doc.IsReadyToSend());
        }

        [Fact]
        public void DocumentsSurviveARestartAndSendingComesBackWaiting()
        {
            PenDocument waiting = NewDocument("Waiting");
            PenDocument sending = NewDocument("Sending");
            Storage.AddPenDocument(waiting);
            Storage.AddPenDocument(sending);
            // Only the waiting document loses its data file, named Identifier plus .pgc in the PGC
            // storage folder. The reload must still keep that document: its pen and pages survive,
            // and its PGC text reports Size: 0 bytes.
            File.Delete(Path.Combine(PGC.GetPGCStorageDir(), waiting.Identifier + ".pgc"));

            PenDocumentStorage reloaded = PenDocumentStorage.Load();

            Assert.Equal(2, reloaded.Count);
            PenDocument again = reloaded.GetPenDocument(sending.Identifier);
            // A document saved while Sending must come back Waiting, and its history must still
            // record the Sending status.
            Assert.Equal(PenDocument.DocumentStatus.Waiting, again.Status);
            Assert.Equal(new byte[] { 1, 2, 3 }, again.PGC.Data);
            Assert.Equal(sending.Name, again.Name);
            Assert.Contains(again.History, line => line.EndsWith("Status: Sending"));
            Assert.Equal("Pen: pen1, Pages: 1.2.3.4, Size: 0 bytes", reloaded.GetPenDocument(waiting.Identifier).PGC.ToString());
        }

        [Fact]
        public void RemovingADocumentDeletesItsPgcFile()
        {
            PenDocument doc = NewDocument("Waiting");
            Storage.AddPenDocument(doc);
            string file = Path.Combine(PGC.GetPGCStorageDir(), doc.Identifier + ".pgc");
            Assert.True(File.Exists(file));

            Storage.Remove(doc);

            Assert.False(File.Exists(file));
            // A count of zero after Load shows that the removal reached the saved storage, not
            // only the list in memory.
            Assert.Equal(0, PenDocumentStorage.Load().Count);
        }

        [Fact]
        public void ListHearsOfAChangeOnItsOwnThread()
        {
            PenDocument doc = NewDocument("Waiting");
            Storage.AddPenDocument(doc);
            using (ImageListBox listBox = new ImageListBox())
            {
                // CreateControl makes the window handle, which a control needs before calls can be
                // marshalled onto its thread.
                listBox.CreateControl();
                listBox.DataSource = Storage;
                // The test expects binding Storage to the list box to deliver ListChanged on this
                // thread. heardOn stays -1 until the handler runs.
                int uiThread = Thread.CurrentThread.ManagedThreadId;
                int heardOn = -1;
                ListChangedEventHandler handler = (sender, e) => heardOn = Thread.CurrentThread.ManagedThreadId;
                Storage.ListChanged += handler;
                try
                {
                    Thread other = new Thread(() => doc.Status = PenDocument.DocumentStatus.OK);
                    other.Start();
                    other.Join();
                    // Messages are pumped at most 50 times with 20 ms pauses, about one second. If
                    // the handler ran on the other thread instead, heardOn would hold that
                    // thread's id and the assertion fails.
                    for (int i = 0; i < 50 && heardOn == -1; i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                }
                finally
                {
                    Storage.ListChanged -= handler;
                    // Clearing SynchronizingObject drops Storage's link to the list box, which is
                    // disposed when the using block ends.
                    Storage.SynchronizingObject = null;
                }
                Assert.Equal(uiThread, heardOn);
            }
        }

        [Fact]
        public void DeleteFromTheListKeepsASendingDocument()
        {
            PenDocument sending = NewDocument("Sending");
            PenDocument failed = NewDocument("Failed");
            Storage.AddPenDocument(sending);
            Storage.AddPenDocument(failed);
            using (PenPusherGUI gui = new PenPusherGUI())
            {
                gui.PenDocumentStorage = Storage;
                // Each document is deleted in its own call. This way, keeping the sending one
                // can't depend on the failed one sharing its batch.
                MethodInfo delete = typeof(PenPusherGUI).GetMethod("DeleteDocuments", BindingFlags.NonPublic | BindingFlags.Instance);
                delete.Invoke(gui, new object[] { new[] { failed } });
                delete.Invoke(gui, new object[] { new[] { sending } });
                Storage.SynchronizingObject = null;
            }
            Assert.Equal(new[] { sending }, Storage);
        }

        [Fact]
        public void QueueRemovesOnlyExpiredOkDocuments()
        {
            PenDocument ok = NewDocument("OK");
            PenDocument failed = NewDocument("Failed");
            Storage.AddPenDocument(ok);
            Storage.AddPenDocument(failed);
            int keep = PenPusher.Properties.Settings.Default.RemoveAfterSeconds;
            // With a zero-second limit and a 20 ms pause, both documents are old enough, so only
            // their status decides which one is removed. The shared setting is restored in
            // finally.
            PenPusher.Properties.Settings.Default.RemoveAfterSeconds = 0;
            try
            {
                Thread.Sleep(20);
                PenDocumentQueueManager queue = new PenDocumentQueueManager(new FakeHub(), Storage);
                // The private expiry pass is called directly rather than waiting for the queue
                // manager to run it.
                typeof(PenDocumentQueueManager).GetMethod("DeleteExpiredDocuments", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(queue, null);
            }
            finally
            {
                PenPusher.Properties.Settings.Default.RemoveAfterSeconds = keep;
            }
            Assert.Equal(new[] { failed }, Storage);
        }

        [Fact]
        public void QueueRules()
        {
            PenDocument doc = NewDocument("Failed");
            Assert.True(doc.CanBeResent);
            Assert.True(doc.CanBeDeleted);
            Assert.False(doc.IsReadyToSend());
            Assert.False(doc.IsOlderThan(60));

            // A resend time 60 seconds ahead leaves the document neither ready nor resendable.
            // Resend with no time makes it ready at once.
            doc.Resend(DateTime.Now.AddSeconds(60));
            Assert.False(doc.IsReadyToSend());
            Assert.False(doc.CanBeResent);
            doc.Resend();
            Assert.True(doc.IsReadyToSend());

            // A Sending document can't be deleted, which is why
            // DeleteFromTheListKeepsASendingDocument expects it to stay.
            doc.Status = PenDocument.DocumentStatus.Sending;
            Assert.False(doc.CanBeDeleted);
            Assert.False(doc.CanBeResent);
            Assert.False(doc.IsReadyToSend());
        }

        /// <summary>
        /// A hub that is never connected.
        /// </summary>
        internal class FakeHub : IHubCommunicator
        {
            /// <summary>
            /// None of the three events is ever raised, and Connect and SendDocument do nothing.
            /// Code given this hub therefore never sees a connection, a status change, a popup or a
            /// split result.
            /// </summary>
            public event EventHandler<HubEvent> StatusChanged;
            public event EventHandler<HubEvent> PopupMessageReceived;
            public event EventHandler<SplitResultReceivedEvent> SplitResultReceived;

            public bool Connected
            {
                get { return false; }
            }

            public bool ConnectionAvailable
            {
                get { return false; }
            }

            public void Connect()
            {
            }

            public void SendDocument(PenDocument document)
            {
            }
        }
    }
}
