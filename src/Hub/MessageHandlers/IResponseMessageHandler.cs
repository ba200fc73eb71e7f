using System.Collections.Generic;
using PenPusher.Hub.Messages;

namespace PenPusher.Hub.MessageHandlers
{
	internal interface IResponseMessageHandler
	{
		HubCommunicator HubCommunicator { get; set; }

		PenDocumentStorage PenDocumentStorage { get; set; }

		/// <summary>
		/// The list holds the requests that the hub has not answered yet; lock it to change it.
		/// </summary>
		void HandleMessage(ResponseMessage responseMessage, IList<RequestMessage> requestMessageList);
	}
}
