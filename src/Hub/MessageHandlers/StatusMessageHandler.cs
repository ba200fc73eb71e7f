using System.Collections.Generic;
using System.Linq;
using PenPusher.Hub.Messages;

namespace PenPusher.Hub.MessageHandlers
{
	/// <summary>
	/// Field 0 names what the status answers (a document identifier or "login"), field 1 is OK or
	/// ERROR and field 2 the hub's text.
	/// </summary>
	class StatusMessageHandler : GenericResponseMessageHandler
	{
		public override void HandleMessage(ResponseMessage responseMessage, IList<RequestMessage> requestMessageList)
		{
			string answered = responseMessage.GetField(0);
			bool ok = responseMessage.GetField(1) == "OK";
			string text = responseMessage.GetField(2);

			if (answered == "login")
			{
				logger.Info("Login answered: " + responseMessage.GetField(1) + " " + text);
				if (!ok)
				{
					HubCommunicator.Disconnect(false);
					HubCommunicator.DispatchPopupMessageReceived("Login failed", text);
				}
				return;
			}

			lock (requestMessageList)
			{
				foreach (RequestMessage request in requestMessageList.Where(request => Identifier(request) == answered).ToList())
				{
					requestMessageList.Remove(request);
				}
			}

			PenDocument document = PenDocumentStorage.GetPenDocument(answered);
			if (document == null)
			{
				logger.Error("Status for a document that is not stored: " + answered);
				return;
			}
			document.Status = ok ? PenDocument.DocumentStatus.OK : PenDocument.DocumentStatus.Failed;
			document.Message = text;
		}

		/// <summary>
		/// A pen file carries the identifier in field 1, every other request in field 0.
		/// </summary>
		private static string Identifier(RequestMessage request)
		{
			return request.GetField(request.Type == Message.MessageType.PenFile ? 1 : 0);
		}
	}
}
