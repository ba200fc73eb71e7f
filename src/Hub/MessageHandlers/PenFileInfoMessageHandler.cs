using System.Collections.Generic;
using PenPusher.Hub.Messages;

namespace PenPusher.Hub.MessageHandlers
{
	/// <summary>
	/// Field 0 holds the document identifier and field 1 what the hub says of the document.
	/// </summary>
	class PenFileInfoMessageHandler : GenericResponseMessageHandler
	{
		public override void HandleMessage(ResponseMessage responseMessage, IList<RequestMessage> requestMessageList)
		{
			PenDocument document = PenDocumentStorage.GetPenDocument(responseMessage.GetField(0));
			if (document != null)
			{
				document.Message = responseMessage.GetField(1);
			}
		}
	}
}
