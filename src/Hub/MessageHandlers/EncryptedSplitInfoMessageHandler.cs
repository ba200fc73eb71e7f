/*
 * Handles the hub's reply describing how an uploaded pen document was split. The first field names
 * the stored document, and the second is parsed into a SplitResult. Each locator in that result
 * becomes a new PenDocument that reuses the parent's PGC data and pen ID and is added to
 * PenDocumentStorage. Afterwards the parent is marked Failed with a message if any pages went
 * unrecognized; otherwise it is marked OK and removed from storage.
 */
using System;
using System.Collections.Generic;
using PenPusher.Hub.Messages;
using PenPusher.PGCProvider;

namespace PenPusher.Hub.MessageHandlers
{
    class EncryptedSplitInfoMessageHandler : GenericResponseMessageHandler
    {
        public override void HandleMessage(ResponseMessage responseMessage, IList<RequestMessage> requestMessageList)
        {
            string documentID = responseMessage.GetField(0);
            string splitPosition = responseMessage.GetField(1);
            SplitResult splitResult = new SplitResult(splitPosition);

            PenDocumentStorage penDocumentStorage = PenDocumentStorage.Instance;
            PenDocument penDocument = penDocumentStorage.GetPenDocument(documentID);
            foreach (string[] locator in splitResult)
            {
                PGC subPGC;
                // The sub-document keeps the parent's PGC kind, so an encrypted parent yields
                // encrypted parts.
                if (penDocument.PGC is EncryptedPGC)
                {
                    subPGC = new EncryptedPGC(penDocument.PGC.Data, locator, penDocument.PGC.PenID);
                }
                else
                {
                    subPGC = new PGC(penDocument.PGC.Data, locator, penDocument.PGC.PenID);
                }
                PenDocument subPenDocument = new PenDocument(subPGC);
                // The locator parts are joined onto the parent's name, so a parent named "Scan"
                // with locator {"a","b"} becomes "Scan a, b".
                subPenDocument.Name = penDocument.Name + " " + String.Join(", ", locator);
                penDocumentStorage.AddPenDocument(subPenDocument);
            }

            if (splitResult.Unknown.Length > 0)
            {
                penDocument.Status = PenDocument.DocumentStatus.Failed;
                String message = "";
                if (splitResult.Count > 0)
                {
                    // The success count is added only when at least one form was split out.
                    message = splitResult.Count + " forms submitted successfully. ";
                }
                message += splitResult.Unknown.Length + " pages were not recognized by this Formidable system. Please check your server settings and try resending.";
                penDocument.Message = message;
            }
            else
            {
                penDocument.Status = PenDocument.DocumentStatus.OK;
                penDocumentStorage.Remove(penDocument);
            }
        }

    }
}
