/*
 * Wraps one pen by its id. The constructor reads four revision strings and the encryption flag
 * from the pen library. GetPGCs reads page sets on a background thread and reports each one
 * through the callback, and RemovePages deletes pages on the caller's thread.
 */
namespace PenPusher.PGCProvider
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    using Apc;

    using PenPusher.ApcAPI;

    /// <summary>
    /// A docked pen, read through the pen library.
    /// </summary>
    public class Pen
    {
        public delegate void PGCReceived(PGC pgc, Exception exception);

        private readonly PenProvider penProvider;
        private readonly bool encrypted;

        internal Pen(string id, PenProvider penProvider)
        {
            this.Id = id;
            this.penProvider = penProvider;
            string[] revisions;
            ApcDevice.GetRevisions(id, out revisions);
            // Uses the first four revision strings in the order the library returns them.
            this.Revisions = new PenRevisions(revisions[0], revisions[1], revisions[2], revisions[3]);
            ApcDevice.IsEncrypted(id, out this.encrypted);
        }

        public string Id { get; private set; }

        public PenRevisions Revisions { get; private set; }

        /// <summary>
        /// Reads each set of pages on a worker thread, inside the pen's page transaction, and
        /// calls back once per set with its PGC or the exception that stopped it.
        /// </summary>
        public void GetPGCs(List<string[]> pageSets, PGCReceived callback)
        {
            new Thread(() =>
            {
                this.penProvider.OnPenActivityBegan();
                // Starts as NOSUCHPEN so that, if StartPageTransaction throws, the finally block
                // does not end a transaction that never began.
                APC_Retval started = APC_Retval.NOSUCHPEN;
                try
                {
                    started = (APC_Retval)ApcDevice.StartPageTransaction(this.Id);
                    foreach (string[] pages in pageSets)
                    {
                        // When the pen is already in a transaction, every set still gets a
                        // callback with the busy exception, and no pages are read.
                        if (started == APC_Retval.PAGETRANSACTIONALREADYSTARTED)
                        {
                            callback(null, new PageTransactionAlreadyStartedException(this.Id, "Pen " + this.Id + " is busy", pages));
                            continue;
                        }
                        byte[] data = null;
                        // Any other failed start code becomes the result for every set; for
                        // example, NOSUCHPEN gives each set an APCException.
                        APC_Retval result = started == APC_Retval.OK ? (APC_Retval)ApcDevice.GetPages(this.Id, pages, out data) : started;
                        if (result != APC_Retval.OK)
                        {
                            callback(null, new APCException(result, "Could not read pages from pen " + this.Id));
                        }
                        else
                        {
                            // The encryption flag, read once in the constructor, decides which PGC
                            // type is created.
                            callback(this.encrypted ? new EncryptedPGC(data, pages, this.Id) : new PGC(data, pages, this.Id), null);
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception thrown while reading, including one from the callback, is
                    // logged, and the remaining sets get no callback.
                    PenPusherLogger.Logger.Error("Reading pen " + this.Id + " failed", e);
                }
                finally
                {
                    // Ends the transaction only if this call started it; the provider's end notice
                    // runs even after a failure, pairing the begin notice.
                    if (started == APC_Retval.OK)
                    {
                        ApcDevice.EndPageTransaction(this.Id);
                    }
                    this.penProvider.OnPenActivityEnded();
                }
            }) { IsBackground = true }.Start();
        }

        public void RemovePages(string[] pages)
        {
            APC_Retval result = (APC_Retval)ApcDevice.RemovePages(this.Id, pages);
            // Failure is reported by throwing: NoSuchPenException when the pen is missing,
            // APCException for any other code that is not OK.
            if (result == APC_Retval.NOSUCHPEN)
            {
                throw new NoSuchPenException("Pen " + this.Id + " is not attached");
            }
            if (result != APC_Retval.OK)
            {
                throw new APCException(result, "Could not remove pages from pen " + this.Id);
            }
        }
    }
}
