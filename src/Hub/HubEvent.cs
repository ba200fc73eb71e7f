/*
 * Event arguments for the hub link: one type carries a notice as a title and a message, the other
 * carries a split result together with the identifier it belongs to, as public fields set by the
 * constructor.
 */
namespace PenPusher.Hub
{
    using System;

    public class HubEvent : EventArgs
    {
        public HubEvent(string title, string message)
        {
            this.Title = title;
            this.Message = message;
        }

        public string Title { get; private set; }

        public string Message { get; private set; }
    }

    public class SplitResultReceivedEvent : EventArgs
    {
        public string identifier;
        public SplitResult splitResult;

        public SplitResultReceivedEvent(string identifier, SplitResult splitResult)
        {
            this.identifier = identifier;
            this.splitResult = splitResult;
        }
    }
}
