// Stands in for the realtime push client (Ibt.Ortc.Api): talks HTTP long-polling to the push part of the
// VPN service stand-in (stubs/ApiServer), found through env ORTC_URL in place of the cluster URL.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Ibt.Ortc.Api.Extensibility;

namespace Ibt.Ortc.Api
{
    public class Ortc
    {
        /// <summary>
        /// The ortcType argument is ignored, so this stub always returns its HTTP long-polling
        /// factory; the ORTC library instead loads the factory plugin named by ortcType.
        /// </summary>
        public IOrtcFactory LoadOrtcFactory(string ortcType) => new HttpOrtcFactory();
    }

    class HttpOrtcFactory : IOrtcFactory
    {
        public OrtcClient CreateClient() => new OrtcClient();
    }
}

namespace Ibt.Ortc.Api.Extensibility
{
    public delegate void OnConnectedDelegate(object sender);
    public delegate void OnDisconnectedDelegate(object sender);
    public delegate void OnExceptionDelegate(object sender, Exception ex);
    public delegate void OnMessageDelegate(object sender, string channel, string message);

    public interface IOrtcFactory
    {
        OrtcClient CreateClient();
    }

    public class OrtcClient
    {
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        readonly ConcurrentDictionary<string, OnMessageDelegate> _subscriptions = new ConcurrentDictionary<string, OnMessageDelegate>();
        CancellationTokenSource _cancel;
        string _connectionId;
        int _connecting;

        public string ClusterUrl { get; set; }
        public bool IsConnected => _connectionId != null;

        public event OnConnectedDelegate OnConnected;
        public event OnDisconnectedDelegate OnDisconnected;
        public event OnExceptionDelegate OnException;

        string BaseUrl => (Environment.GetEnvironmentVariable("ORTC_URL") ?? ClusterUrl ?? "").TrimEnd('/');

        JsonElement Post(string path, object body, CancellationToken cancel = default)
        {
            var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            var response = Http.PostAsync(BaseUrl + path, content, cancel).GetAwaiter().GetResult();
            var text = response.Content.ReadAsStringAsync(cancel).GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"Push {path} failed: {(int)response.StatusCode} {text}");
            return JsonDocument.Parse(string.IsNullOrEmpty(text) ? "{}" : text).RootElement.Clone();
        }

        void RaiseException(Exception ex) => OnException?.Invoke(this, ex);

        public void Connect(string applicationKey, string authenticationToken)
        {
            if (IsConnected || Interlocked.Exchange(ref _connecting, 1) == 1)
            {
                RaiseException(new InvalidOperationException("Already connected"));
                return;
            }
            Task.Run(() =>
            {
                try
                {
                    var reply = Post("/connect", new { applicationKey, authenticationToken });
                    _cancel = new CancellationTokenSource();
                    _connectionId = reply.GetProperty("connectionId").GetString();
                }
                catch (Exception ex)
                {
                    RaiseException(ex);
                    return;
                }
                finally
                {
                    _connecting = 0;
                }
                var cancel = _cancel.Token;
                var connectionId = _connectionId;
                Task.Run(() => Poll(connectionId, cancel));
                OnConnected?.Invoke(this);
            });
        }

        void Poll(string connectionId, CancellationToken cancel)
        {
            while (!cancel.IsCancellationRequested)
            {
                try
                {
                    var reply = Post("/poll", new { connectionId }, cancel);
                    foreach (var item in reply.GetProperty("messages").EnumerateArray())
                    {
                        var channel = item.GetProperty("channel").GetString();
                        if (_subscriptions.TryGetValue(channel, out var handler))
                            handler(this, channel, item.GetProperty("message").GetString());
                    }
                }
                catch (Exception ex)
                {
                    if (cancel.IsCancellationRequested)
                        return;
                    RaiseException(ex);
                    if (ex is HttpRequestException)
                    {
                        Drop();
                        return;
                    }
                }
            }
        }

        public bool IsSubscribed(string channel) => channel != null && _subscriptions.ContainsKey(channel);

        /// <summary>
        /// This stub ignores subscribeOnReconnected and never reconnects. A poll that fails with an
        /// HTTP error drops the connection and clears every subscription, so the caller must
        /// connect and subscribe again. The ORTC client, by contrast, reconnects by itself and
        /// resubscribes the channels that were flagged with subscribeOnReconnected.
        /// </summary>
        public void Subscribe(string channel, bool subscribeOnReconnected, OnMessageDelegate onMessage)
        {
            try
            {
                if (!IsConnected)
                    throw new InvalidOperationException("Not connected");
                Post("/subscribe", new { connectionId = _connectionId, channel });
                _subscriptions[channel] = onMessage;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        public void Disconnect()
        {
            var connectionId = _connectionId;
            if (connectionId == null)
                return;
            try { Post("/disconnect", new { connectionId }); }
            catch (Exception ex) { RaiseException(ex); }
            Drop();
        }

        void Drop()
        {
            if (_connectionId == null)
                return;
            _cancel?.Cancel();
            _connectionId = null;
            _subscriptions.Clear();
            OnDisconnected?.Invoke(this);
        }
    }
}
