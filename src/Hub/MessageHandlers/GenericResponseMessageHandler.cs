/*
 * Base for hub response handlers that holds the hub communicator, the document storage and a
 * shared logger, leaving HandleMessage to subclasses.
 */
using System.Collections.Generic;
using Common.Logging;
using PenPusher.Hub.Messages;

namespace PenPusher.Hub.MessageHandlers
{
	abstract class GenericResponseMessageHandler : IResponseMessageHandler
	{
		private HubCommunicator hubCommunicator;
		private PenDocumentStorage penDocumentStorage;

		/// <summary>
		/// Both references are unset here and must be assigned before HandleMessage runs, because
		/// subclasses use them directly.
		/// </summary>
		public HubCommunicator HubCommunicator
		{
			get { return hubCommunicator; }
			set { hubCommunicator = value; }
		}

		public PenDocumentStorage PenDocumentStorage
		{
			get { return penDocumentStorage; }
			set { penDocumentStorage = value; }
		}

		public abstract void HandleMessage(
			ResponseMessage responseMessage, IList<RequestMessage> requestMessageList);

		protected ILog logger = PenPusherLogger.Logger;
	}
}
