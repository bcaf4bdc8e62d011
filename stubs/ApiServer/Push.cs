// Stands in for the VPN service's realtime push service: clients connect with a push token from /v1/push,
// subscribe to their channel and long-poll for messages; /ortc/publish sends a message to a channel.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public static class Push
    {
        class Connection
        {
            public string Channel;
            public readonly HashSet<string> Subscribed = new HashSet<string>();
            public readonly ConcurrentQueue<JObject> Messages = new ConcurrentQueue<JObject>();
            public readonly SemaphoreSlim Signal = new SemaphoreSlim(0);
        }

        static readonly ConcurrentDictionary<string, Connection> Connections = new ConcurrentDictionary<string, Connection>();

        /// <summary>Sends a message to every connection subscribed to the channel; returns how many got it.</summary>
        public static int Publish(string channel, string message)
        {
            var count = 0;
            foreach (var connection in Connections.Values)
            {
                lock (connection.Subscribed)
                    if (!connection.Subscribed.Contains(channel))
                        continue;
                connection.Messages.Enqueue(new JObject { ["channel"] = channel, ["message"] = message });
                connection.Signal.Release();
                count++;
            }
            return count;
        }

        public static async Task Handle(HttpContext context, string action)
        {
            var body = JObject.Parse(await new System.IO.StreamReader(context.Request.Body).ReadToEndAsync() is var text && text.Length > 0 ? text : "{}");
            Connection connection = null;
            if (action != "connect" && action != "publish" && !Connections.TryGetValue((string)body["connectionId"] ?? "", out connection))
            {
                await Reply(context, 404, new { error = "Unknown connection" });
                return;
            }
            switch (action)
            {
                case "connect":
                    (ServiceAccount Account, DateTime Expiry) token;
                    bool valid;
                    lock (Store.Lock)
                        valid = Store.PushTokens.TryGetValue((string)body["authenticationToken"] ?? "", out token) && token.Expiry > DateTime.UtcNow;
                    if (!valid)
                    {
                        await Reply(context, 401, new { error = "Invalid authentication token" });
                        return;
                    }
                    var id = Store.NewId();
                    Connections[id] = new Connection { Channel = token.Account.PushChannel };
                    await Reply(context, 200, new { connectionId = id });
                    return;
                case "subscribe":
                    var channel = (string)body["channel"];
                    if (channel != connection.Channel)
                    {
                        await Reply(context, 403, new { error = "Channel not permitted for this token" });
                        return;
                    }
                    lock (connection.Subscribed)
                        connection.Subscribed.Add(channel);
                    await Reply(context, 200, new { channel });
                    return;
                case "poll":
                    try
                    {
                        await connection.Signal.WaitAsync(TimeSpan.FromSeconds(20), context.RequestAborted);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                    var messages = new List<JObject>();
                    while (connection.Messages.TryDequeue(out var message))
                        messages.Add(message);
                    while (connection.Signal.CurrentCount > 0)
                        connection.Signal.Wait(0);
                    await Reply(context, 200, new { messages });
                    return;
                case "disconnect":
                    Connections.TryRemove((string)body["connectionId"], out _);
                    await Reply(context, 200, new { });
                    return;
                case "publish":
                    var target = (string)body["channel"] ?? Store.FindAccount(null, (string)body["email"])?.PushChannel;
                    var content = body["message"];
                    if (target == null || content == null)
                    {
                        await Reply(context, 400, new { error = "Give a channel (or an account's email) and a message" });
                        return;
                    }
                    var delivered = Publish(target, content.Type == JTokenType.String ? (string)content : content.ToString(Formatting.None));
                    await Reply(context, 200, new { channel = target, delivered });
                    return;
            }
            await Reply(context, 404, new { error = "Unknown action" });
        }

        static Task Reply(HttpContext context, int status, object body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(JsonConvert.SerializeObject(body));
        }
    }
}
