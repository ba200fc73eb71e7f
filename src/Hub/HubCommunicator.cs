/*
 * Holds one TCP connection to the hub, opened from the saved settings either directly or through a
 * SOCKS proxy. Connect opens it, sends a login and starts a background reader thread that hands
 * each decoded response to the handler the factory picks for its type. Connect and Disconnect
 * change the client, the stream and the connected flag under connectionLock, and a one-shot timer
 * calls Connect again after a failure. Status changes, popups and split results reach listeners
 * only through the three events.
 */
namespace PenPusher.Hub
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Threading;

    using Common.Logging;

    using PenPusher.Hub.MessageHandlers;
    using PenPusher.Hub.Messages;
    using PenPusher.Properties;

    using Starksoft.Net.Proxy;

    /// <summary>
    /// Keeps the connection to the hub: logs in, sends requests and hands each reply to its
    /// handler. A failed or lost connection is tried again every 30 seconds.
    /// </summary>
    internal class HubCommunicator : IHubCommunicator
    {
        /// <summary>
        /// Delay before the retry timer runs Connect again: 30 * 1000 = 30000 ms.
        /// </summary>
        private const int RETRY_SECONDS = 30;

        protected ResponseMessageHandlerFactory responseMessageHandlerFactory = new ResponseMessageHandlerFactory();

        private readonly ILog logger = PenPusherLogger.Logger;
        /// <summary>
        /// Document requests that have been sent but not yet answered; code that adds or removes
        /// entries locks the list itself, as the status handler does.
        /// </summary>
        private readonly List<RequestMessage> requestMessages = new List<RequestMessage>();
        /// <summary>
        /// Serializes Connect and Disconnect, so the client, the stream and the connected flag
        /// change together.
        /// </summary>
        private readonly object connectionLock = new object();
        private readonly Timer retryTimer;
        private TcpClient client;
        private Stream stream;
        private bool connected;

        public HubCommunicator()
        {
            // Created stopped, with an infinite due time; each Change call arms it for a single
            // run of Connect on a thread-pool thread.
            this.retryTimer = new Timer(state => this.Connect(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public event EventHandler<HubEvent> StatusChanged;

        public event EventHandler<HubEvent> PopupMessageReceived;

        public event EventHandler<SplitResultReceivedEvent> SplitResultReceived;

        public bool Connected
        {
            get { return this.connected; }
        }

        public bool ConnectionAvailable
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }

        /// <summary>
        /// Connects with the saved settings, through the SOCKS proxy when it is enabled, and logs in.
        /// </summary>
        public void Connect()
        {
            lock (this.connectionLock)
            {
                // An established connection is kept as it is; this return also skips the
                // StatusChanged event.
                if (this.connected)
                {
                    return;
                }
                Settings settings = Settings.Default;
                try
                {
                    logger.Info("Connecting to the hub at " + settings.HubAddress + ":" + settings.HubPort);
                    if (settings.ProxyEnabled)
                    {
                        ProxySettings proxy = new ProxySettings(true, settings.ProxyType, settings.ProxyHost, settings.ProxyPort, settings.ProxyUsername, settings.ProxyPassword);
                        this.client = new ProxyClientFactory().CreateProxyClient(proxy.StarksoftSocksType, proxy.Host, proxy.Port, proxy.Username, proxy.Password)
                            .CreateConnection(settings.HubAddress, settings.HubPort);
                    }
                    else
                    {
                        this.client = new TcpClient(settings.HubAddress, settings.HubPort);
                    }
                    this.stream = this.client.GetStream();

                    RequestMessage login = new RequestMessage(Message.MessageType.Login);
                    login.AddField(settings.EmailAddress);
                    login.AddField(settings.PhoneNumber);
                    // The login carries the e-mail address, the phone number and the MAC address
                    // as fields, in that order.
                    login.AddField(RequestMessage.MacAddress);
                    this.SendMessage(login);
                    // Set only after the login has been written, so a failed write reaches the
                    // catch block with connected still false.
                    this.connected = true;
                    // The reader receives this stream as its state, which lets it later check
                    // whether the connection it reads from is still the current one.
                    new Thread(this.ReadMessages) { IsBackground = true, Name = "Hub reader" }.Start(this.stream);
                }
                catch (Exception e)
                {
                    logger.Error("Could not connect to the hub: " + e.Message + ". Trying again in " + RETRY_SECONDS + " seconds.");
                    this.Close();
                    this.retryTimer.Change(RETRY_SECONDS * 1000, Timeout.Infinite);
                }
            }
            // Raised after the lock is released and reports the final state; it runs on whichever
            // thread called Connect, including the timer's thread.
            this.DispatchStatusChanged();
        }

        /// <summary>
        /// Drops the connection; with retry it is tried again in 30 seconds.
        /// </summary>
        public void Disconnect(bool retry)
        {
            lock (this.connectionLock)
            {
                this.Close();
                if (retry)
                {
                    this.retryTimer.Change(RETRY_SECONDS * 1000, Timeout.Infinite);
                }
            }
            this.DispatchStatusChanged();
        }

        public void SendDocument(PenDocument document)
        {
            // The document is marked Sending and its request queued before the write, so a reply
            // that arrives quickly still finds the request in the list.
            document.Status = PenDocument.DocumentStatus.Sending;
            RequestMessage request = RequestMessage.CreateMessage(document);
            lock (this.requestMessages)
            {
                this.requestMessages.Add(request);
            }
            try
            {
                this.SendMessage(request);
            }
            catch (Exception e)
            {
                logger.Error("Could not send " + document, e);
                // A failed write drops the connection and schedules a reconnect, and the request
                // stays in the pending list.
                this.Disconnect(true);
            }
        }

        public void DispatchPopupMessageReceived(string title, string text)
        {
            EventHandler<HubEvent> handler = this.PopupMessageReceived;
            if (handler != null)
            {
                handler(this, new HubEvent(title, text));
            }
        }

        public void DispatchSplitResultsReceived(string identifier, SplitResult splitResult)
        {
            EventHandler<SplitResultReceivedEvent> handler = this.SplitResultReceived;
            if (handler != null)
            {
                handler(this, new SplitResultReceivedEvent(identifier, splitResult));
            }
        }

        protected virtual void SendMessage(RequestMessage rm)
        {
            byte[] bytes = rm.ToBytes();
            // Locking the stream stops concurrent senders from interleaving the bytes of two
            // messages. While disconnected the stream is null and the lock throws
            // ArgumentNullException, which SendDocument treats as a send failure.
            lock (this.stream)
            {
                this.stream.Write(bytes, 0, bytes.Length);
                this.stream.Flush();
            }
        }

        private void ReadMessages(object state)
        {
            Stream input = (Stream)state;
            try
            {
                Message.MessageType type;
                byte[] payload;
                // ReadPayload returns null only when the stream ends cleanly between messages; a
                // partial or malformed message throws instead.
                while ((payload = ResponseMessage.ReadPayload(input, out type)) != null)
                {
                    this.HandleResponse(new ResponseMessage(type, payload));
                }
                logger.Info("The hub closed the connection");
            }
            catch (Exception e)
            {
                logger.Error("Lost the connection to the hub", e);
            }
            // A connection that was already dropped or replaced is left alone.
            if (input == this.stream)
            {
                this.Disconnect(true);
            }
        }

        private void HandleResponse(ResponseMessage response)
        {
            logger.Debug("Received " + response.Type + " from the hub");
            try
            {
                // Each handler receives this communicator and the storage instance just before
                // use; if a handler fails, the error is logged and the reader keeps reading.
                IResponseMessageHandler handler = this.responseMessageHandlerFactory.GetResponseMessageHandler(response.Type);
                handler.HubCommunicator = this;
                handler.PenDocumentStorage = PenDocumentStorage.Instance;
                handler.HandleMessage(response, this.requestMessages);
            }
            catch (Exception e)
            {
                logger.Error("Could not handle " + response.Type + " from the hub", e);
            }
        }

        private void Close()
        {
            // Runs with connectionLock held, and clears the flag first so Connected reports false
            // at once.
            this.connected = false;
            this.stream = null;
            if (this.client != null)
            {
                this.client.Close();
                this.client = null;
            }
        }

        private void DispatchStatusChanged()
        {
            EventHandler<HubEvent> handler = this.StatusChanged;
            if (handler != null)
            {
                // The event always carries the title "Hub" and the text "Connected" or
                // "Disconnected".
                handler(this, new HubEvent("Hub", this.connected ? "Connected" : "Disconnected"));
            }
        }
    }
}
