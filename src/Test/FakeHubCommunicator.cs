/*
 * Test substitute for HubCommunicator that sends nothing over the wire. For an
 * EncryptedFileSplitInfo request, it builds a matching reply that echoes the document ID with
 * split position "4". It then hands that reply straight to the factory's handler, so split
 * handling runs locally.
 */
using System;
using Common.Logging;
using PenPusher.Hub;
using PenPusher.Hub.Messages;
using PenPusher.Hub.MessageHandlers;

namespace PenPusher.Test
{
    class FakeHubCommunicator : HubCommunicator
    {
        protected override void SendMessage(RequestMessage rm)
        {
            // Every other request type is silently ignored.
            if (rm.Type == Message.MessageType.EncryptedFileSplitInfo)
            {
                string documentID = rm.GetField(0);
                ResponseMessage response = new ResponseMessage(Message.MessageType.EncryptedFileSplitInfo);
                response.AddField(documentID);
                response.AddField("4");
                IResponseMessageHandler responseMessageHandler = this.responseMessageHandlerFactory.GetResponseMessageHandler(response.Type);
                responseMessageHandler.HubCommunicator = this;
                responseMessageHandler.PenDocumentStorage = PenDocumentStorage.Instance;
                responseMessageHandler.HandleMessage(response, new System.Collections.Generic.List<RequestMessage>());
            }
        }
    }
}
