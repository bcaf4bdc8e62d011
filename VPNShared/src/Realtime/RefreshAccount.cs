/*
 * Keeps a push connection open for logged-in trial accounts and turns channel messages into typed
 * events. StartConnectionIfValid checks login and trial status. StartConnection then drops any
 * live session, checks the push token on a background thread and connects with the app key and
 * decrypted token. When the client reports it is connected, the handler subscribes to the channel
 * held in Secure. Each message is decoded by MessageFactory and passed by reflection to the public
 * event whose handler takes that exact message type. Secure.Instance holds the token, channel and
 * expiry that these steps share.
 */
using System;
using System.Linq;
using System.Reflection;
using Ibt.Ortc.Api;
using Ibt.Ortc.Api.Extensibility;
using Utilizr;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.Logable;
using Utilizr.Logging;

namespace VPNShared.Realtime
{
    /// <summary>
    /// Message handler delegate for the realtime.co messages
    /// </summary>
    /// <typeparam name="TMessage">Message argument type for the handler</typeparam>
    /// <param name="message">Message contents</param>
    public delegate void MessageHandler<TMessage>(TMessage message);

    /// <summary>
    /// Client for connecting to realtime.co to pickup push notifications from the VPN service
    /// </summary>
    public class RTMClient
    {
        /// <summary>
        /// Supplies login state and the API client used to request a new push token.
        /// </summary>
        private AppState _appState;
        private readonly string app_key = "YOUR_APP_KEY";
        /// <summary>
        /// Used only in the constructor, to load the client factory.
        /// </summary>
        private Ortc _api;
        /// <summary>
        /// Created once in the constructor and never replaced, so the methods below use it without
        /// null checks.
        /// </summary>
        private OrtcClient _client;

        /// <summary>
        /// Construct a new client instance
        /// </summary>
        /// <param name="appState">Reference to the app state instance</param>
        public RTMClient(AppState appState)
        {
            _appState = appState;

            _api = new Ortc();
            var factory = _api.LoadOrtcFactory(string.Empty);

            _client = factory.CreateClient();
            _client.ClusterUrl = "https://ortc-developers.realtime.co/server/ssl/2.1/";
            _client.OnConnected += ClientOnOnConnected;
            _client.OnDisconnected += ClientOnOnDisconnected;

            // Errors raised by the client are only logged here; nothing in this handler reconnects
            // or retries.
            _client.OnException += (sender, exception) =>
            {
                Log.Exception("PUSH", exception);
                Log.Error("PUSH", exception.Message);
            };
        }

        private void ClientOnOnDisconnected(object sender)
        {
            "PUSH".Info("Client disconnected");
        }

        private void ClientOnOnConnected(object sender)
        {
            // The channel is read from Secure, so it must be stored before connecting;
            // CheckAndRefreshAuthToken requests a token when the channel is empty.
            var channel = Secure.Instance.PushChannel;

            "PUSH".Info("Subscribing {0}", channel);

            // Prevents a second subscription to a channel this client already holds.
            if (_client.IsSubscribed(channel))
            {
                "PUSH".Info("Already subscribed");
                return;
            }
                
            // The true argument asks ORTC to subscribe again after a reconnect; each message on
            // the channel arrives here as a raw JSON string.
            _client.Subscribe(channel, true, (o, ch, msg) =>
            {
                try
                {
                    "PUSH".Info("Message recieved: {0}", msg);

                    //Parse the incoming message for whatever type it is, then check our exposed events for a event listener expecting that message type as its parameter
                    var obj = MessageFactory.DeserialiseMessage(msg);
                    // MessageFactory returns null for message types it does not know and has
                    // already logged them, so they are dropped.
                    if (obj == null)
                        return;

                    // Matching uses the exact runtime type: a FavouriteRemoved object selects only
                    // an event whose handler takes one FavouriteRemoved parameter, so other
                    // signatures never match.
                    var handlers = GetType().GetEvents().Where((e) => e.EventHandlerType.GetMethod("Invoke").GetParameters().Length == 1 &&
                                                                      e.EventHandlerType.GetMethod("Invoke").GetParameters()[0].ParameterType == obj.GetType());

                    //There's a match here. Fire all the handlers this message is destined for
                    foreach (var evt in handlers)
                    {
                        try
                        {
                            //Pulls the event handler by name from this class's backing field for the event itself
                            var backingField = GetType().GetField(evt.Name, BindingFlags.NonPublic | BindingFlags.Instance);
                            var field = backingField.GetValue(this);
                            // The field is null while an event has no subscribers, so the message
                            // is skipped for that event.
                            if (field == null)
                                continue;

                            // Invoking the stored delegate runs the subscribers it holds, with the
                            // decoded message as the only argument.
                            evt.EventHandlerType.GetMethod("Invoke").Invoke(field, new[] { obj });
                        } catch (Exception ex) {
                            // A failure while firing one event is logged without stopping the
                            // other matched events.
                            Log.Exception("PUSH", ex);
                        }
                    }

                } catch (Exception ex) {
                    // Catches decoding errors such as malformed JSON, so no exception leaves the
                    // subscription callback.
                    Log.Exception("PUSH", ex);
                }
            });
        }

        /// <summary>
        /// Requests a new push token when the stored token or channel is empty, or when the token
        /// expires within 48 hours; otherwise it does nothing.
        /// </summary>
        private void CheckAndRefreshAuthToken()
        {
            bool getNewToken = false;

            if(string.IsNullOrEmpty(Secure.Instance.EncryptedPushToken))
            {
                getNewToken = true;
            }

            if (string.IsNullOrEmpty(Secure.Instance.PushChannel))
            {
                getNewToken = true;
            }

            if (!getNewToken)
            {
                // Expiry is a Unix timestamp in seconds: with expiry 1,000,000 and now 900,000 the
                // gap is 100,000 s, about 27.8 hours, which is under 48 and triggers a refresh; a
                // token that has already expired gives a negative gap and also refreshes.
                int diffInSecs = Secure.Instance.PushTokenExpiryTimestamp - DateTime.UtcNow.ToUnixTimestamp(DateTimeKind.Utc);
                var expiresIn = TimeSpan.FromSeconds(diffInSecs);
                if (expiresIn < TimeSpan.FromHours(48))
                {
                    getNewToken = true;
                }
            }
            
            if(getNewToken)
            {
                // Runs on the background thread started by StartConnection, before Connect reads
                // the token from Secure.
                _appState.APIClient.ExecuteRequest(new GetPushTokenRequest());
            }
        }
        
        /// <summary>
        /// Notify listeners of an account refresh which is due
        /// </summary>
        public event MessageHandler<RefreshAccountMessage> RefreshAccount;

        /// <summary>
        /// Notify listeners of a server list refresh which is due
        /// </summary>
        public event MessageHandler<RefreshServerList> RefreshServerList;

        /// <summary>
        /// Notify listeners a favourite has been added
        /// </summary>
        public event MessageHandler<FavouriteAdded> FavouriteAdded;
        
        /// <summary>
        /// Notify listeners a favourite has been removed
        /// </summary>
        public event MessageHandler<FavouriteRemoved> FavouriteRemoved;

        /// <summary>
        /// Gets whether the realtime.co client is connected or not
        /// </summary>
        public bool IsConnected => (_client?.IsConnected) ?? false;

        /// <summary>
        /// Stop the realtime.co connection if it's open
        /// </summary>
        public void StopConnection()
        {
            // Disconnects without first checking IsConnected, unlike StartConnection.
            _client.Disconnect();
        }

        /// <summary>
        /// Start the realtime.co connection or reconnect if already connected
        /// </summary>
        private void StartConnection()
        {
            // Dropping a live session first makes a call on a connected client a reconnect with
            // the current token.
            if (_client.IsConnected)
            {
                _client.Disconnect();
            }

            // The token check runs off the calling thread, and the completion callback below
            // connects.
            AsyncHelper.BeginExecute(() =>
            {
                CheckAndRefreshAuthToken();
            }, (ar) =>
            {
                 try
                 {
                     // EndExecute and Connect share one try, so an exception from either is logged
                     // and no connection is made.
                     AsyncHelper.EndExecute(ar);
                     // ToUnsecureString turns the stored token into a plain string for the client;
                     // once connected, ClientOnOnConnected subscribes to the channel.
                     _client.Connect(app_key, Secure.Instance.PushToken().ToUnsecureString());
                 }
                 catch (Exception ex)
                 {
                     Log.Exception("PUSH", ex);
                     "PUSH".Info("Not starting realtime connection due to error retrieving auth token");
                 }

            }, true, null);
        }

        /// <summary>
        /// Start the connection if the device is 
        /// a) logged in and
        /// b) on trial
        /// Events are invoked when the APs publish messages
        /// </summary>
        public void StartConnectionIfValid()
        {
            // Both checks must pass, so a logged-out user or a non-trial account never gets a push
            // connection from this method.
            if (!_appState.IsLoggedIn)
                return;

            if (!Account.Instance.IsTrial)
                return;

            StartConnection();
        }
    }
}
