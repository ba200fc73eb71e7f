/*
 * Reads a popup's title from field 0 and its text from field 1, logs the text, and passes both to
 * the hub communicator for dispatch.
 */
using System.Collections.Generic;
using PenPusher.Hub.Messages;

namespace PenPusher.Hub.MessageHandlers
{
	class PopupMessageMessageHandler : GenericResponseMessageHandler
	{
		public override void HandleMessage(ResponseMessage responseMessage, IList<RequestMessage> requestMessageList)
		{
			string popupTitle = responseMessage.GetField(0);
			string popupText = responseMessage.GetField(1);

			logger.Debug("Popup message received: " + popupText);
			HubCommunicator.DispatchPopupMessageReceived(popupTitle, popupText);
		}
	}
}
