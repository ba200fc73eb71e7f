/*
 * Runs Poll on a thread-pool timer that compares the pen IDs the device library reports with the
 * pens dictionary, drops pens that are gone and adds new Pen objects. Poll raises PensChanged when
 * anything changed and then checks each newly docked pen, raising PagesAvailable when the library
 * returns OK and at least one page address. Events raised from Poll run on the timer's thread, so
 * handlers that touch controls must marshal to their own thread. The dictionary is locked for
 * every read and write.
 */
namespace PenPusher
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Apc;

    using PenPusher.ApcAPI;
    using PenPusher.PGCProvider;

    /// <summary>
    /// Polls the pen library for docked pens and tells when a newly docked pen holds pages.
    /// </summary>
    public class PenProvider
    {
        private readonly Dictionary<string, Pen> pens = new Dictionary<string, Pen>();
        /// <summary>
        /// Kept in a field so the timer stays referenced and keeps firing.
        /// </summary>
        private Timer pollTimer;

        public event Action PenActivityBegan;

        public event Action PenActivityEnded;

        public event Action<string, string[]> PagesAvailable;

        public event Action PensChanged;

        public Pen[] AttachedPens
        {
            get
            {
                lock (this.pens)
                {
                    return this.pens.Values.ToArray();
                }
            }
        }

        /// <summary>
        /// Looks for docked pens every 2 seconds.
        /// </summary>
        public void Start()
        {
            this.pollTimer = new Timer(state => this.Poll(), null, 2000, 2000);
        }

        public Pen GetAttachedPen(string id)
        {
            // Asks the library directly rather than the dictionary, so a pen docked since the last
            // poll is still accepted.
            if (!ApcDevice.GetAttachedPens().Contains(id))
            {
                throw new NoSuchPenException("Pen " + id + " is not attached");
            }
            lock (this.pens)
            {
                Pen pen;
                // A pen not yet seen by Poll gets a new Pen that is not stored, so the next poll
                // creates a separate instance for the same ID.
                return this.pens.TryGetValue(id, out pen) ? pen : new Pen(id, this);
            }
        }

        public void CheckForPages(Pen pen)
        {
            string[] pageAddresses;
            // A return other than OK, or an empty address list, raises nothing and reports no
            // error.
            if ((APC_Retval)ApcDevice.GetPageAddresses(pen.Id, out pageAddresses) == APC_Retval.OK && pageAddresses.Length > 0)
            {
                Action<string, string[]> handler = this.PagesAvailable;
                if (handler != null)
                {
                    handler(pen.Id, pageAddresses);
                }
            }
        }

        internal void OnPenActivityBegan()
        {
            Raise(this.PenActivityBegan);
        }

        internal void OnPenActivityEnded()
        {
            Raise(this.PenActivityEnded);
        }

        /// <summary>
        /// Follows pens being docked and removed; a newly docked pen is checked for pages at once.
        /// </summary>
        internal void Poll()
        {
            try
            {
                string[] attached = ApcDevice.GetAttachedPens();
                List<Pen> docked = new List<Pen>();
                List<string> removed;
                lock (this.pens)
                {
                    // With known pens {A, B} and attached {B, C}, removed becomes [A] and docked
                    // becomes [C].
                    removed = this.pens.Keys.Except(attached).ToList();
                    // ToList is needed first because Except enumerates pens.Keys lazily, and
                    // removing keys during that enumeration would throw.
                    removed.ForEach(id => this.pens.Remove(id));
                    // ContainsKey is checked as the loop adds entries, so an ID reported twice is
                    // added only once.
                    foreach (string id in attached.Where(id => !this.pens.ContainsKey(id)))
                    {
                        this.pens[id] = new Pen(id, this);
                        docked.Add(this.pens[id]);
                    }
                }
                // Events are raised after the lock is released, so handlers do not run while
                // holding it.
                if (removed.Count > 0 || docked.Count > 0)
                {
                    Raise(this.PensChanged);
                }
                foreach (Pen pen in docked)
                {
                    this.CheckForPages(pen);
                }
            }
            catch (Exception e)
            {
                // Any exception, including one thrown by an event handler, is logged, and the
                // timer still fires on the next tick.
                PenPusherLogger.Logger.Error("Looking for pens failed", e);
            }
        }

        private static void Raise(Action handler)
        {
            if (handler != null)
            {
                handler();
            }
        }
    }
}
