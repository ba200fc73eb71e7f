namespace PenPusher.Hub.MessageHandlers
{
    using System.Collections.Generic;

    using PenPusher.Hub.Messages;

    internal class SplitResultMessageHandler : GenericResponseMessageHandler
    {
        /// <summary>
        /// Field 0 holds the document identifier and field 1 the split result; the request list is
        /// not used.
        /// </summary>
        public override void HandleMessage(ResponseMessage responseMessage, IList<RequestMessage> requestMessageList)
        {
            SplitResult result = new SplitResult(responseMessage.GetField(1));
            string identifier = responseMessage.GetField(0);
            this.HubCommunicator.DispatchSplitResultsReceived(identifier, result);
        }
    }
}
