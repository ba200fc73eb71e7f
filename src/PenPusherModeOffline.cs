/*
 * Handles pen data in offline mode by storing each batch of pages as a document before it is sent
 * anywhere. PagesAvailable asks the attached pen for a PGC covering the given pages and passes
 * PGCReceived as the callback. That callback saves the document and then removes the pages from
 * the pen, dropping the stored document again if removal throws. SplitResultReceived later takes a
 * split of a stored document and adds one new document per group of page addresses. It then either
 * removes the original or marks it failed with a message when some pages were unknown.
 */
using System;
using System.Collections.Generic;

using PenPusher.ApcAPI;
using PenPusher.Hub;
using PenPusher.PGCProvider;

namespace PenPusher
{
    class PenPusherModeOffline : PenPusherMode
    { 
        public PenPusherModeOffline(PenProvider penProvider, IHubCommunicator hubCommunicator, PenPusherGUI guiForm, PenDocumentStorage penDocumentStorage)
            : base(penProvider, hubCommunicator, guiForm, penDocumentStorage)
        {
        }

        public override void SplitResultReceived(object sender, SplitResultReceivedEvent e)
        {
            string lastDocumentIdentifier = e.identifier;
            SplitResult splitResult = e.splitResult;

            PenDocument lastDocument = penDocumentStorage.GetPenDocument(lastDocumentIdentifier);
            // A split result for an identifier no longer in storage is logged and dropped, and no
            // documents are added.
            if (lastDocument == null)
            {
                logger.Error("PenPusherModeOffline::SplitResultReceivedHandler, received split result for non-existing PenDocument (id " + lastDocumentIdentifier + "). Ignoring.");
                return;
            }

            foreach (string[] pageAddresses in splitResult)
            {
                // Each new document reuses the original PGC data and pen ID, limited to one group
                // of pages; for example, "Doc" with pages a and b becomes "Doc a, b".
                PenDocument newDocument = new PenDocument(new PGC(lastDocument.PGC.Data, pageAddresses, lastDocument.PGC.PenID));
                newDocument.Name = lastDocument.Name + " " + string.Join(", ", pageAddresses);
                penDocumentStorage.AddPenDocument(newDocument);
            }

            // Any unknown page keeps the original in storage as Failed, even though the recognized
            // groups were already added as new documents above.
            if (splitResult.Unknown.Length > 0)
            {
                lastDocument.Status = PenDocument.DocumentStatus.Failed;

                // Report success and failure
                string submitResult = "";
                if (splitResult.Count > 0)
                    submitResult = string.Format("{0} forms submitted successfully. ", splitResult.Count);
                submitResult += string.Format("{0} pages were not recognized by this Formidable system. Please check your server settings and try resending.", splitResult.Unknown.Length);
                
                lastDocument.Message = submitResult;  
            }
            else
            {
                // everything ok, so delete document from storage - frees up space!
                lastDocument.Status = PenDocument.DocumentStatus.OK;
                penDocumentStorage.Remove(lastDocument);
            }
        }

        public override void PagesAvailable(string penId, string[] pageAddresses)
        {
            List<string[]> dataToSave = new List<string[]>();
            dataToSave.Add(pageAddresses);
            // A single set of page addresses is requested; the result arrives through PGCReceived.
            penProvider.GetAttachedPen(penId).GetPGCs(dataToSave, new Pen.PGCReceived(PGCReceived));
        }

        // PGC received callback
        public override void PGCReceived(PGC pgc, Exception exception)
        {
            if (exception != null)
            {
                // On error nothing is stored and no pages are removed from the pen.
                HandlePGCReceivedException(exception);
                return;
            }
            
            // Save PGC received from the pen
            PenDocument lastDocument = new PenDocument(pgc, true);
            // The document is stored before the pages are removed from the pen; if removal throws,
            // it is marked Deleted and taken out of storage, so the pages stay only on the pen.
            penDocumentStorage.AddPenDocument(lastDocument);

            // Remove pages from pen
            try
            {
                Pen pen = penProvider.GetAttachedPen(pgc.PenID);
                pen.RemovePages(pgc.PageIDs);
                logger.Info("PenPusherModeOffline::PGCReceived, removed pages " + string.Join(", ", pgc.PageIDs) + " from pen");
            }
            catch (NoSuchPenException pe)
            {
                logger.Error("PenPusherModeOffline::PGCReceived, received PGC from detached pen! Will remove document from queue to avoid duplicates", pe);
                lastDocument.Status = PenDocument.DocumentStatus.Deleted;
                penDocumentStorage.Remove(lastDocument);
            }
            catch (Exception ex)
            {
                logger.Error("PenPusherModeOffline::PGCReceived, caught exception! Will remove document from queue to avoid duplicates", ex);
                lastDocument.Status = PenDocument.DocumentStatus.Deleted;
                penDocumentStorage.Remove(lastDocument);
            }
        }    

    }
}
