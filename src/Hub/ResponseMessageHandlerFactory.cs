namespace PenPusher.Hub
{
    using PenPusher.Hub.MessageHandlers;
    using PenPusher.Hub.Messages;

    /// <summary>
    /// Maps a server reply type to the handler that processes it; every call returns a new handler
    /// instance, so handlers keep no state between replies.
    /// </summary>
    internal class ResponseMessageHandlerFactory
    {
        public IResponseMessageHandler GetResponseMessageHandler(Message.MessageType messageType)
        {
            switch (messageType)
            {
                case Message.MessageType.Status:
                    return new StatusMessageHandler();
                // Plain and encrypted file split info share one handler.
                case Message.MessageType.FileSplitInfo:
                case Message.MessageType.EncryptedFileSplitInfo:
                    return new EncryptedSplitInfoMessageHandler();
                case Message.MessageType.SplitInfo:
                    return new SplitResultMessageHandler();
                case Message.MessageType.PenFileInfo:
                    return new PenFileInfoMessageHandler();
                case Message.MessageType.PenFileAttachment:
                    return new PenFileAttachmentMessageHandler();
                case Message.MessageType.PopupMessage:
                    return new PopupMessageMessageHandler();
                // Unlisted reply types are not an error; they get a handler that ignores them.
                default:
                    return new IgnoreMessageHandler();
            }
        }
    }
}
