using System.Collections.Generic;
using PenPusher.Hub.Messages;

namespace PenPusher.Hub.MessageHandlers
{
	/// <summary>
	/// Field 0 holds the document identifier and field 1 the name of the file the hub attached.
	/// </summary>
	class PenFileAttachmentMessageHandler : GenericResponseMessageHandler
	{
		public override void HandleMessage(ResponseMessage responseMessage, IList<RequestMessage> requestMessageList)
		{
			PenDocument document = PenDocumentStorage.GetPenDocument(responseMessage.GetField(0));
			if (document != null)
			{
				document.Message = "Attachment: " + responseMessage.GetField(1);
			}
		}
	}
}
