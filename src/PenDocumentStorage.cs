namespace PenPusher
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Formatters.Binary;

    using PenPusher.PGCProvider;

    /// <summary>
    /// The documents of the queue, saved to documents.dat after each change. The pen, hub and
    /// queue threads change it while they hold its lock; the list box hears of a change on its
    /// own thread.
    /// </summary>
    public class PenDocumentStorage : BindingList<PenDocument>
    {
        private static readonly object instanceLock = new object();
        private static PenDocumentStorage instance;

        private bool loading;

        public static PenDocumentStorage Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = Load();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// The control whose thread hears of changes; set when the list box binds to the storage.
        /// </summary>
        public ISynchronizeInvoke SynchronizingObject { get; set; }

        internal static string StorageFile
        {
            get { return Path.Combine(Path.GetDirectoryName(PGC.GetPGCStorageDir()), "documents.dat"); }
        }

        /// <summary>
        /// Reads the saved documents; one saved while it was being sent goes back to the queue.
        /// </summary>
        internal static PenDocumentStorage Load()
        {
            PenDocumentStorage storage = new PenDocumentStorage();
            if (File.Exists(StorageFile))
            {
                try
                {
                    List<PenDocument> documents;
                    using (FileStream stream = File.OpenRead(StorageFile))
                    {
                        documents = (List<PenDocument>)new BinaryFormatter().Deserialize(stream);
                    }
                    storage.loading = true;
                    foreach (PenDocument doc in documents)
                    {
                        if (doc.IsSending)
                        {
                            doc.Resend();
                        }
                        storage.Add(doc);
                    }
                }
                catch (Exception e)
                {
                    PenPusherLogger.Logger.Error("Could not load the saved documents from " + StorageFile, e);
                }
                storage.loading = false;
            }
            return storage;
        }

        public void AddPenDocument(PenDocument doc)
        {
            this.Add(doc);
        }

        /// <summary>
        /// Null when no document has the identifier.
        /// </summary>
        public PenDocument GetPenDocument(string identifier)
        {
            lock (this)
            {
                return this.FirstOrDefault(doc => doc.Identifier == identifier);
            }
        }

        public bool HasSendingDocuments()
        {
            lock (this)
            {
                return this.Any(doc => doc.IsSending);
            }
        }

        protected override void InsertItem(int index, PenDocument item)
        {
            lock (this)
            {
                base.InsertItem(index, item);
            }
        }

        /// <summary>
        /// Deletes the document's .pgc file with it.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            lock (this)
            {
                string pgcFile = Path.Combine(PGC.GetPGCStorageDir(), this[index].Identifier + ".pgc");
                base.RemoveItem(index);
                File.Delete(pgcFile);
            }
        }

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            if (!this.loading)
            {
                this.Save();
            }
            ISynchronizeInvoke ui = this.SynchronizingObject;
            if (ui != null && ui.InvokeRequired)
            {
                // The list box rereads the whole list on its own thread; nothing waits for it.
                ui.BeginInvoke(new Action(() =>
                {
                    lock (this)
                    {
                        base.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
                    }
                }), null);
            }
            else
            {
                base.OnListChanged(e);
            }
        }

        private void Save()
        {
            lock (this)
            {
                try
                {
                    Directory.CreateDirectory(PGC.GetPGCStorageDir());
                    using (FileStream stream = File.Create(StorageFile))
                    {
                        new BinaryFormatter().Serialize(stream, this.ToList());
                    }
                }
                catch (Exception e)
                {
                    PenPusherLogger.Logger.Error("Could not save the documents to " + StorageFile, e);
                }
            }
        }
    }
}
