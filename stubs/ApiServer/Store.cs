// Stands in for the VPN service: its in-memory store of accounts, sessions, favourites and push channels,
// seeded from seed.json beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public class ServiceAccount
    {
        public string Id, Name, Email, Username, Password, PlanCode, PushChannel;
        public DateTime PlanExpiry;
        public List<string> Favourites = new List<string>();
    }

    public static class Store
    {
        public static readonly object Lock = new object();
        public static JObject Seed;
        public static string TrialPlan;
        public static string Secret;
        public static string Certificate;
        public static readonly List<ServiceAccount> Accounts = new List<ServiceAccount>();
        public static readonly Dictionary<string, ServiceAccount> Tokens = new Dictionary<string, ServiceAccount>();
        public static readonly Dictionary<string, ServiceAccount> SsoTokens = new Dictionary<string, ServiceAccount>();
        public static readonly Dictionary<string, (ServiceAccount Account, DateTime Expiry)> PushTokens = new Dictionary<string, (ServiceAccount, DateTime)>();
        public static readonly HashSet<string> Challenges = new HashSet<string>();

        public static void Load(string seedPath)
        {
            lock (Lock)
            {
                Seed = JObject.Parse(File.ReadAllText(seedPath));
                TrialPlan = (string)Seed["trialPlan"];
                Accounts.Clear();
                Tokens.Clear();
                SsoTokens.Clear();
                PushTokens.Clear();
                Challenges.Clear();
                foreach (var account in Seed["accounts"])
                    AddAccount((string)account["name"], (string)account["email"], (string)account["password"], (string)account["username"]);
                Secret = NewId(24);
                using (var key = RSA.Create(2048))
                {
                    var request = new CertificateRequest("CN=VPN service stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    Certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)).ExportCertificatePem();
                }
            }
        }

        public static string NewId(int length = 32) => Convert.ToHexString(RandomNumberGenerator.GetBytes(length / 2)).ToLowerInvariant();

        public static ServiceAccount AddAccount(string name, string email, string password, string username = null)
        {
            lock (Lock)
            {
                var id = (Accounts.Count + 1000).ToString();
                var account = new ServiceAccount
                {
                    Id = id, Name = name, Email = email, Password = password, Username = username ?? "user" + id,
                    PushChannel = "account-" + NewId(16)
                };
                SetPlan(account, TrialPlan);
                Accounts.Add(account);
                return account;
            }
        }

        public static ServiceAccount FindAccount(string username, string email)
        {
            lock (Lock)
                return Accounts.FirstOrDefault(a => !string.IsNullOrEmpty(username) && a.Username == username)
                    ?? Accounts.FirstOrDefault(a => !string.IsNullOrEmpty(email) && string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        public static JObject Plan(string planCode) => (JObject)Seed["plans"][planCode];

        /// <summary>Moves an account to another plan; the service itself only ever uses the trial plan, tests call this.</summary>
        public static void SetPlan(ServiceAccount account, string planCode)
        {
            lock (Lock)
            {
                account.PlanCode = Plan(planCode) == null ? throw new ArgumentException("Unknown plan " + planCode) : planCode;
                account.PlanExpiry = DateTime.UtcNow.Date.AddDays((int)Plan(planCode)["days"]);
            }
        }

        public static string NewToken(Dictionary<string, ServiceAccount> tokens, ServiceAccount account)
        {
            lock (Lock)
            {
                var token = NewId();
                tokens[token] = account;
                return token;
            }
        }

        public static string[] TokensOf(ServiceAccount account)
        {
            lock (Lock)
                return Tokens.Where(t => t.Value == account).Select(t => t.Key).ToArray();
        }

        /// <summary>Ends every session of an account, so its next request is answered with 401.</summary>
        public static void RevokeTokens(ServiceAccount account)
        {
            lock (Lock)
                foreach (var token in TokensOf(account))
                    Tokens.Remove(token);
        }

        public static IEnumerable<JObject> Servers(ServiceAccount account) =>
            Seed["servers"].Select(s =>
            {
                var server = (JObject)s.DeepClone();
                server["canUseWithPlan"] = account != null && server["plans"].Values<string>().Contains(account.PlanCode);
                server.Remove("plans");
                return server;
            });
    }
}
