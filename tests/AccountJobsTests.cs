/*
 * Xunit tests that drive the one shared VPNApp.AppState through login, account creation, password
 * change, logout, the scheduled refresh, favourites, website login, push refresh and update
 * checks. Each result is checked twice: on the service side through Service and Store, and on the
 * client side through the .jdat files written to AppInfo.DataDirectory. Most tests take a fresh
 * account from Service.NewAccount and then use LoggedOut or LoggedIn, which first end any session
 * an earlier test left behind. Background work is awaited with Service.WaitUntil, and each test
 * asserts that its result is true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ApiServer;
using Engine.Mac;
using Newtonsoft.Json.Linq;
using Utilizr.Info;
using VPNShared;
using VPNShared.SoftwareUpdate;
using VPNShared.Website;
using Xunit;

namespace Tests
{
	// The account jobs of AppState, each run from its start against the VPN service stand-in.
	public class AccountJobsTests
	{
		/// <summary>
		/// Lazy runs Service.Start once, on first use by any test, before VPNApp.AppState is read.
		/// Every test then works on that same AppState, so handlers a test attaches must be removed
		/// in a finally block or the next test still sees them.
		/// </summary>
		static readonly Lazy<AppState> Shared = new Lazy<AppState>(() =>
		{
			Service.Start();
			return VPNApp.AppState;
		});

		/// <summary>
		/// LogOut(true) is called only when a session is active, so this helper can be used from
		/// any starting state.
		/// </summary>
		static AppState LoggedOut()
		{
			var app = Shared.Value;
			if (app.IsLoggedIn)
				app.LogOut(true);
			return app;
		}

		static AppState LoggedIn(ServiceAccount account)
		{
			var app = LoggedOut();
			app.Login(account.Email, account.Password);
			// A trial account's push connection opens in the background; let it settle on this account's channel.
			Assert.True(Service.WaitUntil(() => app.RTMClient.IsConnected && Secure.Instance.PushChannel == account.PushChannel));
			return app;
		}

		static string DataFile(string name) => Path.Combine(AppInfo.DataDirectory, name);

		static JObject Saved(string name) => JObject.Parse(File.ReadAllText(DataFile(name)));

		/// <summary>
		/// The copy is taken under Store.Lock and sorted, so SequenceEqual checks do not depend on
		/// the order in which the adds reached the service.
		/// </summary>
		static string[] ServiceFavourites(ServiceAccount account)
		{
			lock (Store.Lock)
				return account.Favourites.OrderBy(i => i).ToArray();
		}

		[Fact]
		public void LogIn_RefusesAWrongPasswordWithTheServiceMessage_ThenLogsIn()
		{
			var account = Service.NewAccount();
			var app = LoggedOut();

			// The exception message must equal the service's own text, so the client passes the
			// service's message through instead of replacing it.
			var error = Assert.ThrowsAny<Exception>(() => app.Login(account.Email, "wrong-password"));
			Assert.Equal("The e-mail address or password is incorrect.", error.Message);
			Assert.False(app.IsLoggedIn);

			app.Login(account.Email, account.Password);
			Assert.True(app.IsLoggedIn);
			Assert.Equal(account.Username, (string)Saved("details.jdat")["Username"]);
			// secure.jdat must hold one of the tokens the service issued to this account.
			Assert.Contains((string)Saved("secure.jdat")["EncryptedToken"], Store.TokensOf(account));
		}

		[Fact]
		public void CreateAccount_MakesANewAccount_AndLogsInWhenTheEmailExists()
		{
			// Guid "N" format gives 32 hex digits with no dashes, which makes an e-mail address no
			// earlier run has registered.
			var email = Guid.NewGuid().ToString("N") + "@example.com";
			var app = LoggedOut();
			app.CreateAccount("New User", email, "new-password");
			Assert.True(app.IsLoggedIn);
			Assert.Equal(Store.FindAccount(null, email).Username, (string)Saved("details.jdat")["Username"]);

			var existing = Service.NewAccount();
			app = LoggedOut();
			// CreateAccount with an e-mail that already exists and its correct password must still
			// end logged in, as that existing account.
			app.CreateAccount("Someone", existing.Email, existing.Password);
			Assert.True(app.IsLoggedIn);
			Assert.Equal(existing.Username, (string)Saved("details.jdat")["Username"]);
		}

		[Fact]
		public void ChangePassword_NotifiesSuccess_AndKeepsTheNewPassword()
		{
			var account = Service.NewAccount();
			var app = LoggedIn(account);
			string shown = null;
			// Only the last message shown is kept. The handler is detached in the finally block
			// because the AppState is shared.
			Action<string, IconHint> show = (message, hint) => shown = message;
			app.NotificationManager.ShowNotification += show;
			try
			{
				app.ChangePassword("changed-password");
			}
			finally
			{
				app.NotificationManager.ShowNotification -= show;
			}
			Assert.Equal("Your password has been updated successfully.", shown);
			// account.Password shows the change reached the service, and PasswordSecure shows it
			// was also saved locally.
			Assert.Equal("changed-password", account.Password);
			Assert.Equal("changed-password", (string)Saved("secure.jdat")["PasswordSecure"]);
		}

		[Fact]
		public void LogOut_ByTheUser_AndForcedWhenTheServiceAnswers401()
		{
			var account = Service.NewAccount();
			var app = LoggedIn(account);
			var logouts = new List<LogoutEventArgs>();
			// The list is locked because the second logout comes from the request started by
			// BeginExecuteRequest, not from the test's own call.
			EventHandler<LogoutEventArgs> loggedOut = (sender, args) => { lock (logouts) logouts.Add(args); };
			app.LoggedOut += loggedOut;
			try
			{
				app.LogOut(true);
				Assert.False(app.IsLoggedIn);
				Assert.Null((string)Saved("secure.jdat")["EncryptedToken"]);

				app.Login(account.Email, account.Password);
				// After its tokens are revoked, the service rejects the session, so the next
				// account request should force a logout with reason APIError.
				Store.RevokeTokens(account);
				app.APIClient.BeginExecuteRequest(new GetAccountRequest());
				Assert.True(Service.WaitUntil(() => { lock (logouts) return logouts.Count == 2; }));
			}
			finally
			{
				app.LoggedOut -= loggedOut;
			}
			Assert.Equal(LogoutReason.UserAction, logouts[0].Reason);
			Assert.Equal(LogoutReason.APIError, logouts[1].Reason);
			Assert.Equal("Your session is not valid. Please log in again.", logouts[1].Message);
			Assert.False(app.IsLoggedIn);
		}

		[Fact]
		public void ScheduledRefresh_PutsServersFavouritesQuickConnectsKeysAndAccountInTheirFiles()
		{
			var account = Service.NewAccount();
			var app = LoggedIn(account);
			// The files are deleted first, so their reappearance can only come from the refresh.
			var files = new[] { "servers.jdat", "favs.jdat", "quickconnects.jdat", "keys.jdat", "account.jdat", "details.jdat" };
			foreach (var file in files)
				File.Delete(DataFile(file));
			lock (Store.Lock)
			{
				account.Favourites.Add("Tokyo");
				account.Name = "Renamed User";
			}

			// The hourly timer fires now.
			var timer = (Timer)typeof(AppState).GetField("_apiTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app);
			// Reflection reads the private _apiTimer field, so renaming it breaks this test.
			// Change(0, 3600000) fires the callback at once and keeps the one-hour period
			// (3,600,000 ms).
			timer.Change(0, 3600000);
			Assert.True(Service.WaitUntil(() => files.All(file => File.Exists(DataFile(file)))
				&& Secure.Instance.SSOExpiryTimestamp > DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
			// Files may exist before all of them are fully written; the short pause comes before
			// their contents are parsed.
			Thread.Sleep(200);

			// For each seeded server, in seed order, this is true when its plans include "trial".
			// account.jdat must show PlanCode "trial", so CanUseWithPlan must match this list.
			var trial = Store.Seed["servers"].Select(server => server["plans"].Values<string>().Contains("trial"));
			Assert.Equal(trial, Saved("servers.jdat")["Servers"].Select(server => (bool)server["CanUseWithPlan"]));
			Assert.Equal(new[] { "Tokyo" }, Saved("favs.jdat")["CityNames"].Values<string>());
			Assert.Equal(Store.Seed["quickConnect"].Values<string>(), Saved("quickconnects.jdat")["CityNames"].Values<string>());
			Assert.Equal(Store.Secret, (string)Saved("keys.jdat")["CiscoPresharedKey"]);
			Assert.Equal(Store.Certificate, File.ReadAllText(Keys.Instance.CertificateFilePath));
			Assert.Equal("trial", (string)Saved("account.jdat")["PlanCode"]);
			Assert.Equal("Renamed User", (string)Saved("details.jdat")["Name"]);
		}

		[Fact]
		public void Favourites_AddAndRemoveReachTheService_AndTheServiceListComesBack()
		{
			var account = Service.NewAccount();
			var app = LoggedIn(account);
			var cities = ServerList.Instance.Cities.ToList();
			var london = cities.First(city => city.City == "London");
			var newYork = cities.First(city => city.City == "New York");

			// Setting IsFavourite sends the change to the service in the background, which is why
			// the service list is polled.
			london.IsFavourite = true;
			newYork.IsFavourite = true;
			Assert.True(Service.WaitUntil(() => ServiceFavourites(account).SequenceEqual(new[] { "London", "New York" })));
			newYork.IsFavourite = false;
			Assert.True(Service.WaitUntil(() => ServiceFavourites(account).SequenceEqual(new[] { "London" })));

			lock (Store.Lock)
				account.Favourites.Add("Tokyo");
			// Tokyo was added only on the service. The synchronous GetFavouriteRequest must
			// replace the local list with the service's list: London and Tokyo.
			app.APIClient.ExecuteRequest(new GetFavouriteRequest());
			Assert.Equal(new[] { "London", "Tokyo" }, Favourites.Instance.CityNames);
		}

		[Fact]
		public void LoginToWebsite_OpensThePageWithTheSSOToken_AndAsksForANewTokenWhenExpired()
		{
			var account = Service.NewAccount();
			var app = LoggedIn(account);
			var bin = Directory.CreateTempSubdirectory().FullName;
			var opened = Path.Combine(bin, "opened.txt");
			var opener = Path.Combine(bin, "xdg-open");
			// A fake xdg-open, placed first on PATH, appends each URL it receives to opened.txt.
			// This shows what the app tried to open without starting a browser. The original PATH
			// is restored in finally.
			File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" >> '" + opened + "'\n");
			File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
			var path = Environment.GetEnvironmentVariable("PATH");
			Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
			try
			{
				// An expiry of 0 makes the SSO token count as expired. The first call then opens
				// the plain account URL and asks for a new token, as the check of the first two
				// lines shows.
				Secure.Instance.SSOExpiryTimestamp = 0;
				app.WebsiteLinks.LoginToWebsite(VPN_URL.ACCOUNT);
				Assert.True(Service.WaitUntil(() => Secure.Instance.SSOExpiryTimestamp > DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
				app.WebsiteLinks.LoginToWebsite(VPN_URL.ACCOUNT);
				Assert.True(Service.WaitUntil(() => File.Exists(opened) && File.ReadAllLines(opened).Length == 2));
				app.WebsiteLinks.LoginToWebsite(VPN_URL.HELP);
				app.WebsiteLinks.LoginToWebsite(VPN_URL.HOME);
				Assert.True(Service.WaitUntil(() => File.ReadAllLines(opened).Length == 4));
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
			}
			var token = Secure.Instance.EncryptedSSOToken;
			// The token kept in Secure must be registered at the service to this same account
			// object.
			lock (Store.Lock)
				Assert.Same(account, Store.SsoTokens[token]);
			var lines = File.ReadAllLines(opened);
			Assert.Equal(new[] { app.WebsiteLinks.AccountUrl, app.WebsiteLinks.AccountUrl + "?loginToken=" + token }, lines.Take(2));
			// the login token goes over https to every page
			Assert.All(lines.Skip(1), url => Assert.True(url.StartsWith("https://") && url.EndsWith("?loginToken=" + token), url));
		}

		[Fact]
		public void PushRefresh_ForATrialAccount_FetchesTheServerListAgain()
		{
			var account = Service.NewAccount();
			LoggedIn(account);
			File.Delete(DataFile("servers.jdat"));
			var message = "{\"messageType\":\"refreshServers\",\"data\":{}}";
			// Publish is retried until it returns more than 0, since the client's subscription to
			// the channel may still be opening.
			Assert.True(Service.WaitUntil(() => Push.Publish(account.PushChannel, message) > 0));
			Assert.True(Service.WaitUntil(() => File.Exists(DataFile("servers.jdat"))));
		}

		[Fact]
		public void UpdateCheck_NoUpdateForTheSameVersion_NewerVersionGoesToTheHandler()
		{
			var handler = new RecordingUpdates();
			var updates = new UpdateManager(Shared.Value, handler);
			var noUpdate = false;
			updates.NoUpdateRequired += (sender, isUserAction) => noUpdate = true;

			// RELEASE_LIVE must raise NoUpdateRequired without calling the handler. RELEASE_BETA
			// must hand version 1.2.0 to the handler.
			updates.EndCheckForUpdates(updates.CheckForUpdatesAsync(UpdateManager.RELEASE_LIVE));
			Assert.True(noUpdate);
			Assert.Empty(handler.Versions);

			updates.EndCheckForUpdates(updates.CheckForUpdatesAsync(UpdateManager.RELEASE_BETA));
			var version = Assert.Single(handler.Versions);
			Assert.Equal("1.2.0", version.version);
			Assert.Equal(Service.Url + "/downloads/GUI.Mac-1.2.0.tar.gz", version.url);

			// a check that starts while another runs (held in the handler) is turned away
			handler.Gate.Reset();
			// With Gate reset, Update blocks, so this check stays running. Once a second version
			// has been recorded, the check is inside Update, and a new check returns null. After
			// the release, the count is still 2, so the refused check never reached the handler.
			var running = updates.CheckForUpdatesAsync(UpdateManager.RELEASE_BETA);
			Assert.True(Service.WaitUntil(() => handler.Versions.Count == 2));
			Assert.Null(updates.CheckForUpdatesAsync(UpdateManager.RELEASE_BETA, true));
			handler.Gate.Set();
			updates.EndCheckForUpdates(running);
			Assert.Equal(2, handler.Versions.Count);
		}

		/// <summary>
		/// Update records each version handed to it, then blocks while Gate is reset. BeginUpdate
		/// and EndUpdate throw, so any use of them fails the test.
		/// </summary>
		class RecordingUpdates : IUpdateHandler
		{
			public readonly List<VersionItem> Versions = new List<VersionItem>();
			public readonly ManualResetEventSlim Gate = new ManualResetEventSlim(true);
			public event EventHandler<UpdateStatusEventArgs> UpdateStatusChanged;
			public IAsyncResult BeginUpdate(VersionItem newVersion, AsyncCallback callback) => throw new NotSupportedException();
			public void EndUpdate(IAsyncResult result) => throw new NotSupportedException();
			public void Update(VersionItem newVersion)
			{
				Versions.Add(newVersion);
				Gate.Wait();
			}
		}
	}
}
