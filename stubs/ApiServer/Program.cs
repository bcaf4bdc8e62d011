// Stands in for the VPN service's web API: the /v1/... endpoints the app's request classes name, in the
// meta/messages/data envelope, with the X-Token MAC check; the push part is in Push.cs.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public class Program
    {
        public static void Main(string[] args) => Build(args).Run();

        /// <summary>Starts the service on the given URL in this process; stop it with StopAsync.</summary>
        public static WebApplication Start(string url)
        {
            var app = Build(new[] { "--urls", url });
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            Store.Load(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "seed.json"));
            app.Map("/v1/{**endpoint}", Handle);
            app.MapPost("/ortc/{action}", Push.Handle);
            return app;
        }

        static string Mac(string token, string path, string body, string time) =>
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{token}:{path}:{body}:{time}"))).ToLowerInvariant();

        static async Task Handle(HttpContext context)
        {
            var request = context.Request;
            var body = await new StreamReader(request.Body).ReadToEndAsync();
            var path = context.Features.Get<IHttpRequestFeature>().RawTarget.Split('?')[0];
            var endpoint = path.Substring("/v1/".Length);
            var headers = request.Headers;

            // The MAC is made with the session token, or with an empty one before login.
            var account = Store.FindAccount(headers["X-Username"], headers["X-Email"]);
            var time = (string)headers["X-Time"];
            var given = ((string)headers["X-Token"] ?? "").ToLowerInvariant();
            if (!long.TryParse(time, out var seconds) || Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - seconds) > 300)
            {
                await Reply(context, 401, "The request time is out of range.", null, null);
                return;
            }
            var tokens = account == null ? new string[0] : Store.TokensOf(account);
            var token = new[] { "" }.Concat(tokens).FirstOrDefault(t => Mac(t, path, body, time) == given);
            if (token == null)
            {
                await Reply(context, 401, "Your session is not valid. Please log in again.", null, null);
                return;
            }
            var user = token == "" ? null : account;
            JObject json;
            try
            {
                json = body.Length == 0 ? new JObject() : JObject.Parse(body);
            }
            catch (JsonException)
            {
                await Reply(context, 400, "The request body is not valid JSON.", null, null);
                return;
            }

            var route = request.Method + " " + (endpoint.StartsWith("favourite/") ? "favourite/{name}" : endpoint);
            switch (route)
            {
                case "POST auth":
                    var login = Store.FindAccount(null, headers["X-Email"]);
                    if (login == null || login.Password != (string)json["password"])
                        await Reply(context, 401, "The e-mail address or password is incorrect.", null, null);
                    else
                        await Reply(context, 200, null, login, new { token = Store.NewToken(Store.Tokens, login) });
                    return;
                case "GET account/challenge":
                    var challenge = Store.NewId();
                    lock (Store.Lock)
                        Store.Challenges.Add(challenge);
                    await Reply(context, 200, null, user, new { challengeToken = challenge });
                    return;
                case "PUT account":
                    await CreateAccount(context, json);
                    return;
                case "GET version":
                    var versions = (JObject)Store.Seed["versions"].DeepClone();
                    foreach (var item in versions.Properties().Select(p => p.Value).Where(v => ((string)v["url"]).StartsWith("/")))
                        item["url"] = $"{request.Scheme}://{request.Host}{item["url"]}";
                    await Reply(context, 200, null, user, versions);
                    return;
            }

            if (user == null)
            {
                await Reply(context, 401, "Your session is not valid. Please log in again.", null, null);
                return;
            }
            switch (route)
            {
                case "GET account":
                    await Reply(context, 200, null, user, AccountJson(user));
                    return;
                case "POST account":
                    var password = (string)json["password"];
                    if (string.IsNullOrEmpty(password))
                    {
                        await Reply(context, 400, "A new password is required.", user, null);
                        return;
                    }
                    user.Password = password;
                    await Reply(context, 200, "Your password has been changed.", user, new { result = "ok", message = "Your password has been changed." });
                    return;
                case "GET account/sso":
                    await Reply(context, 200, null, user, new { token = Store.NewToken(Store.SsoTokens, user), ttl = 86400, urlQuery = "?loginToken=" });
                    return;
                case "GET server":
                    await Reply(context, 200, null, user, Store.Servers(user));
                    return;
                case "GET quickconnect":
                    var servers = Store.Servers(user).ToList();
                    var quick = Store.Seed["quickConnect"].Values<string>().Select(city => servers.FirstOrDefault(s => (string)s["city"] == city)).Where(s => s != null);
                    await Reply(context, 200, null, user, quick);
                    return;
                case "GET favourite":
                    lock (Store.Lock)
                        json = JObject.FromObject(new { cities = user.Favourites.ToList() });
                    await Reply(context, 200, null, user, json);
                    return;
                case "PUT favourite":
                case "DELETE favourite/{name}":
                    var city = request.Method == "PUT" ? (string)json["name"] : Uri.UnescapeDataString(endpoint.Substring("favourite/".Length));
                    if (!Store.Servers(user).Any(s => (string)s["city"] == city))
                    {
                        await Reply(context, 404, "There is no city named " + city + ".", user, null);
                        return;
                    }
                    lock (Store.Lock)
                    {
                        user.Favourites.Remove(city);
                        if (request.Method == "PUT")
                            user.Favourites.Add(city);
                    }
                    await Reply(context, 200, null, user, new { result = "ok" });
                    return;
                case "GET config":
                    await Reply(context, 200, null, user, new { secret = Store.Secret, cert = Store.Certificate });
                    return;
                case "GET push":
                    const int ttl = 7 * 24 * 3600;
                    var pushToken = Store.NewId();
                    lock (Store.Lock)
                        Store.PushTokens[pushToken] = (user, DateTime.UtcNow.AddSeconds(ttl));
                    await Reply(context, 200, null, user, new { authToken = pushToken, ttl, remainingTtl = ttl, channelName = user.PushChannel });
                    return;
                case "GET plan":
                    await Reply(context, 200, null, user, PlanJson(user));
                    return;
            }
            await Reply(context, 404, "Unknown endpoint " + route + ".", user, null);
        }

        static async Task CreateAccount(HttpContext context, JObject json)
        {
            bool challenged;
            lock (Store.Lock)
                challenged = Store.Challenges.Remove((string)json["challengeToken"] ?? "");
            var email = (string)json["email"];
            var password = (string)json["password"];
            if (!challenged)
                await Reply(context, 400, "The challenge token is invalid.", null, null);
            else if (string.IsNullOrEmpty(email) || !email.Contains('@') || string.IsNullOrEmpty(password))
                await Reply(context, 400, "An e-mail address and a password are required.", null, null);
            else if (Store.FindAccount(null, email) != null)
                await Reply(context, 409, "An account with this e-mail address already exists.", null, null);
            else
            {
                var account = Store.AddAccount((string)json["name"], email, password);
                await Reply(context, 200, null, account, new { result = "ok", username = account.Username, authToken = Store.NewToken(Store.Tokens, account) });
            }
        }

        static object AccountJson(ServiceAccount account) => new
        {
            id = account.Id, name = account.Name, email = account.Email, username = account.Username,
            throughput = (string)Store.Plan(account.PlanCode)["throughput"], status = "active"
        };

        static object PlanJson(ServiceAccount account) => new
        {
            name = (string)Store.Plan(account.PlanCode)["name"], planCode = account.PlanCode, expiry = account.PlanExpiry,
            discountPercentage = (int)Store.Plan(account.PlanCode)["discountPercentage"]
        };

        static Task Reply(HttpContext context, int status, string message, ServiceAccount account, object response)
        {
            var envelope = new JObject
            {
                ["meta"] = new JObject { ["statusCode"] = status, ["statusMessage"] = message ?? (status == 200 ? "OK" : "Error") },
                ["messages"] = message == null ? new JArray() : new JArray(new JObject { ["text"] = message, ["type"] = status < 400 ? "info" : "error" }),
                ["data"] = status >= 400 ? null : new JObject
                {
                    ["account"] = account == null ? null : JObject.FromObject(AccountJson(account)),
                    ["plan"] = account == null ? null : JObject.FromObject(PlanJson(account)),
                    ["response"] = response == null ? null : JToken.FromObject(response)
                }
            };
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(envelope.ToString(Formatting.None));
        }
    }
}
