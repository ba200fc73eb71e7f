/*
 * Tracks one queued document: its PGC, a status moving among Waiting, Sending, OK, Failed and
 * Deleted, a message, and a timestamped history. Setting Status or Message adds a history line and
 * raises PropertyChanged, and Status also resets the time that IsOlderThan measures. Resend sets a
 * not-before time and returns the status to Waiting, and IsReadyToSend holds the document back
 * until both conditions are met. The history list is locked on every add and copy because several
 * threads may touch one document.
 */
namespace PenPusher
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    using PenPusher.PGCProvider;

    /// <summary>
    /// One read of pages, waiting in the queue to be sent to the hub. Its PGC data is kept in
    /// the file named after its Identifier.
    /// </summary>
    [Serializable]
    public class PenDocument : INotifyPropertyChanged
    {
        public enum DocumentStatus
        {
            Waiting,
            Sending,
            OK,
            Failed,
            Deleted
        }

        /// <summary>
        /// The attribute targets the event's backing delegate field, so subscribers are not written
        /// out when the document is binary-serialized, and a loaded document starts with no
        /// handlers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Binary deserialization restores the saved value without running this initializer, so the
        /// identifier stays the same across a save and load.
        /// </summary>
        private readonly string identifier = Guid.NewGuid().ToString();
        private readonly PGC pgc;
        private readonly bool needsSplitting;
        private readonly List<string> history = new List<string>();
        private string name;
        private DocumentStatus status = DocumentStatus.Waiting;
        private string message = "";
        private DateTime statusChangedTime = DateTime.Now;
        private DateTime notBefore = DateTime.MinValue;

        public PenDocument(PGC pgc) : this(pgc, false)
        {
        }

        public PenDocument(PGC pgc, bool needsSplitting)
        {
            this.pgc = pgc;
            this.needsSplitting = needsSplitting;
            // Gives the PGC the document's identifier, so both carry the same ID.
            this.pgc.SerializationID = this.identifier;
            // The pen ID is followed by local time to the second, so two reads from one pen in the
            // same second share a name while their Identifier still differs.
            this.name = pgc.PenID + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Written through the field, so the first history line reads "Created: Waiting" and no
            // PropertyChanged is raised.
            this.AddHistory("Created: " + this.status);
        }

        public string Identifier
        {
            get { return this.identifier; }
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public PGC PGC
        {
            get { return this.pgc; }
        }

        public bool NeedsSplitting
        {
            get { return this.needsSplitting; }
        }

        public DocumentStatus Status
        {
            get { return this.status; }
            set
            {
                this.status = value;
                // Every status change, including setting the same status again, restarts the age
                // that IsOlderThan checks.
                this.statusChangedTime = DateTime.Now;
                this.AddHistory("Status: " + value);
                this.OnPropertyChanged("Status");
            }
        }

        public string Message
        {
            get { return this.message; }
            set
            {
                this.message = value;
                this.AddHistory("Message: " + value);
                this.OnPropertyChanged("Message");
            }
        }

        public bool IsSending
        {
            get { return this.status == DocumentStatus.Sending; }
        }

        /// <summary>
        /// Only Sending blocks deletion; Waiting, OK, Failed and Deleted documents can all be
        /// deleted.
        /// </summary>
        public bool CanBeDeleted
        {
            get { return !this.IsSending; }
        }

        public bool CanBeResent
        {
            // Waiting, Sending and Deleted documents cannot be resent.
            get { return this.status == DocumentStatus.OK || this.status == DocumentStatus.Failed; }
        }

        public string[] History
        {
            get
            {
                lock (this.history)
                {
                    // Returns a copy taken under the lock, so a caller can enumerate it while
                    // other threads keep adding lines.
                    return this.history.ToArray();
                }
            }
        }

        public void Resend()
        {
            // Passing the current time makes the document ready at once.
            this.Resend(DateTime.Now);
        }

        /// <summary>
        /// Puts the document back in the queue, to be sent not before the given time.
        /// </summary>
        public void Resend(DateTime notBefore)
        {
            this.notBefore = notBefore;
            // notBefore is set before Status, so a PropertyChanged handler that calls
            // IsReadyToSend already sees the new time.
            this.Status = DocumentStatus.Waiting;
        }

        public bool IsReadyToSend()
        {
            // Resend(DateTime.Now.AddSeconds(30)) makes the document Waiting but not ready for 30
            // seconds; the initial DateTime.MinValue makes a new document ready at once.
            return this.status == DocumentStatus.Waiting && DateTime.Now >= this.notBefore;
        }

        /// <summary>
        /// True when the last status change was more than the given seconds ago.
        /// </summary>
        public bool IsOlderThan(int seconds)
        {
            // The comparison is strict: with seconds = 3600, a change exactly 3600 seconds ago is
            // not yet older.
            return DateTime.Now - this.statusChangedTime > TimeSpan.FromSeconds(seconds);
        }

        public override string ToString()
        {
            // Gives "name, Failed, reason" when a message is set, and "name, Waiting" when the
            // message is empty.
            return this.name + ", " + this.status + (this.message == "" ? "" : ", " + this.message);
        }

        private void AddHistory(string line)
        {
            lock (this.history)
            {
                this.history.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + line);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot leave a null delegate.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
