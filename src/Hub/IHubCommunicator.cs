/*
 * What callers see of the hub link: three notification events, the connection state, and calls to
 * connect and to send a document.
 */
namespace PenPusher.Hub
{
    using System;

    public interface IHubCommunicator
    {
        event EventHandler<HubEvent> StatusChanged;

        event EventHandler<HubEvent> PopupMessageReceived;

        event EventHandler<SplitResultReceivedEvent> SplitResultReceived;

        bool Connected { get; }

        /// <summary>
        /// True while a network is up.
        /// </summary>
        bool ConnectionAvailable { get; }

        void Connect();

        void SendDocument(PenDocument document);
    }
}
