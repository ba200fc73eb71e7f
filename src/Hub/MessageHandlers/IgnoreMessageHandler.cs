/*
 * A response handler that only logs the message type at debug level and leaves documents and the
 * pending request list untouched.
 */
using System.Collections.Generic;
using PenPusher.Hub.Messages;

namespace PenPusher.Hub.MessageHandlers
{
	class IgnoreMessageHandler : GenericResponseMessageHandler
	{
		public override void HandleMessage(ResponseMessage responseMessage, IList<RequestMessage> requestMessageList)
		{
			logger.Debug("Ignoring message of type " + responseMessage.Type);
		}
	}
}
