/*
 * Drives the macOS app through StandInConsole text commands aimed at its key window, and checks
 * the printed screen, the app state and the service's Store. One AppDelegate is launched lazily on
 * first use, after Service.Start has pointed Config at this run's service, with the working
 * directory switched to the bundle's MacOS folder only while it launches. Tests start from
 * LoggedOut or LogIn, which return the app to the login window and, for LogIn, sign in a fresh
 * trial account. Login, connection and update work finish on other threads, so helpers poll the
 * "show" text with Service.WaitUntil. Opened and Output capture URLs handed to xdg-open and alert
 * lines written to standard output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using ApiServer;
using Engine.Mac;
using GUI.Mac;
using GUI.Mac.View;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utilizr.Info;
using VPNShared;
using Xunit;

namespace Tests
{
	// The app's start, login window and main screens, used the way a person at the console uses them
	// (the stand-in's show/click/type commands on the key window), with the built bundle's nibs and images.
	public class GuiStartTests
	{
		/// <summary>
		/// Built on the first App.Value. Lazy's default mode runs the factory once, and if
		/// launching throws, the same exception is rethrown on every later access.
		/// </summary>
		static readonly Lazy<AppDelegate> App = new Lazy<AppDelegate>(() =>
		{
			var root = new DirectoryInfo(AppContext.BaseDirectory);
			// Walks up from the test binaries to the first ancestor holding VPN.sln. With none
			// above, Parent becomes null and the loop throws.
			while (!File.Exists(Path.Combine(root.FullName, "VPN.sln")))
				root = root.Parent;
			var macOS = Path.Combine(root.FullName, "GUI.Mac/bin/GUI.Mac.app/Contents/MacOS/");
			// Exported before the AppDelegate is made, so the app launched in this process
			// resolves its bundle from the built MacOS folder.
			Environment.SetEnvironmentVariable("APP_DIRECTORY", macOS);
			// Fills Config from Contents/Resources. Service.Start runs after this, so the
			// ApiServiceUrl it writes replaces whatever the shipped file set.
			JsonConvert.PopulateObject(File.ReadAllText(macOS + "../Resources/config.jdat"), Config.Instance);
			Service.Start();
			// the start command runs in Contents/MacOS, where NativeLibLoader finds ../Resources
			var working = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(macOS);
			try
			{
				var app = new AppDelegate();
				// The launch handler is called directly with no notification, because no
				// NSApplication run loop delivers one here.
				app.DidFinishLaunching(null);
				return app;
			}
			finally
			{
				// Restored even if launching throws, so later relative paths in the run are
				// unaffected.
				Directory.SetCurrentDirectory(working);
			}
		});

		/// <summary>
		/// The key window's whole screen as StandInConsole prints it. Its first line names the
		/// window, and later lines list views with their text and a "hidden" flag.
		/// </summary>
		static string Show() => StandInConsole.Execute("show");

		/// <summary>
		/// Any command whose output contains "error:" fails the test at that step.
		/// </summary>
		static void Do(string command) => Assert.DoesNotContain("error:", StandInConsole.Execute(command));

		/// <summary>
		/// Polls every 50 ms for up to 15 seconds, the defaults of Service.WaitUntil, and returns
		/// false on timeout rather than throwing.
		/// </summary>
		static bool WaitFor(string text) => Service.WaitUntil(() => Show().Contains(text));

		/// <summary>
		/// Matches only the first line of the screen, e.g. "window: &lt;BrandName&gt;
		/// (MainWindow)", so the named window must be the key window.
		/// </summary>
		static bool WaitForWindow(string name) => Service.WaitUntil(() => Show().StartsWith("window: " + Config.Instance.BrandName + " (" + name + ")"));

		/// <summary>
		/// Lazy pre-order walk from the key window's content view: a view is yielded before its
		/// subviews, and its subviews in their array order.
		/// </summary>
		static IEnumerable<T> Views<T>(NSView view = null) where T : NSView
		{
			view = view ?? NSApplication.SharedApplication.KeyWindow.ContentView;
			if (view is T found)
				yield return found;
			foreach (var sub in view.Subviews)
				foreach (var inner in Views<T>(sub))
					yield return inner;
		}

		/// <summary>
		/// Logged in means log out. Otherwise the login window is reset, clearing any earlier
		/// message or mode. Both paths then wait for the VPN to report Disconnected and for the
		/// login window to become key.
		/// </summary>
		static void LoggedOut()
		{
			var app = App.Value;
			if (VPNApp.AppState.IsLoggedIn)
				VPNApp.AppState.LogOut(true);
			else
				app.LoginWindowController.Reset(null);
			Assert.True(Service.WaitUntil(() => VPNApp.AppState.VPNController.ConnectionState == ConnectionState.Disconnected));
			Assert.True(WaitForWindow("LoginWindow"));
		}

		/// <summary>
		/// Each call signs in a new trial account, so nothing from an earlier test's account
		/// carries over.
		/// </summary>
		static ServiceAccount LogIn(bool welcomeTips = false)
		{
			var account = Service.NewAccount();
			LoggedOut();
			Settings.Instance.ShowWelcomeTips = welcomeTips;
			// Without the helper the login window offers INSTALL first, as the first-start test
			// shows, so one click installs it before the credentials are typed.
			if (VPNApp.HelperClient.HelperToolVersion <= 0)
				Do("click connectButton");
			Do("type emailField " + account.Email);
			Do("type passwordField " + account.Password);
			Do("click connectButton");
			Assert.True(WaitForWindow("MainWindow"));
			// the main window is the one of the last session: close its last speed warning
			if (Show().Contains("SpeedWarningFreeUser view"))
				Do("click CloseButton");
			return account;
		}

		// What the app asked the desktop to open (a stand-in xdg-open on PATH records it).
		static string Opened(Action action)
		{
			// A fresh temporary folder holds a script named xdg-open that appends its first
			// argument to opened.txt.
			var bin = Directory.CreateTempSubdirectory().FullName;
			var opened = Path.Combine(bin, "opened.txt");
			File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> '" + opened + "'\n");
			// Read and execute for the owner only, which is enough for /bin/sh to run it through
			// PATH.
			File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
			var path = Environment.GetEnvironmentVariable("PATH");
			// Prepended, so this script is found before any other xdg-open on PATH.
			Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
			try
			{
				action();
				// Waits only for the file to appear. If the action opened several pages, the
				// trimmed result holds one per line.
				Assert.True(Service.WaitUntil(() => File.Exists(opened)));
				return File.ReadAllText(opened).Trim();
			}
			finally
			{
				// PATH is restored even when the action or the wait fails. The temporary folder is
				// left in place.
				Environment.SetEnvironmentVariable("PATH", path);
			}
		}

		// Standard output, where the stand-in prints each alert.
		sealed class Output : IDisposable
		{
			/// <summary>
			/// Kept so Dispose can restore the writer that was current when the capture began.
			/// </summary>
			readonly TextWriter _console = Console.Out;
			readonly StringWriter _text = new StringWriter();

			/// <summary>
			/// Synchronized serialises writes that alerts make from other threads, while WaitFor
			/// polls the accumulated text.
			/// </summary>
			public Output() => Console.SetOut(TextWriter.Synchronized(_text));

			public bool WaitFor(string line) => Service.WaitUntil(() => _text.ToString().Contains(line));

			public void Dispose() => Console.SetOut(_console);
		}

		[Fact]
		public void FirstStart_InstallsTheHelper_RefusesBadLogins_LogsIn_AndCreatesAnAccount()
		{
			var account = Service.NewAccount();
			// The helper's saved state lives under HOME. Setting HelperToolVersion to 0 makes the
			// login window offer INSTALL again even if an earlier test installed the helper.
			var helperState = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Library/Application Support/libVPNNative/helper.json");
			if (File.Exists(helperState))
			{
				var state = JObject.Parse(File.ReadAllText(helperState));
				state["HelperToolVersion"] = 0;
				File.WriteAllText(helperState, state.ToString());
			}
			LoggedOut();
			Assert.Contains("title \"INSTALL\"", Show());
			Do("click connectButton");
			Assert.True(VPNApp.HelperClient.HelperToolVersion > 0);
			Assert.Contains("title \"LOGIN\"", Show());

			Do("type emailField " + account.Email);
			// Typing with no text empties the field. That message is checked at once, whereas the
			// wrong-password message waits for the service's answer.
			Do("type passwordField");
			Do("click connectButton");
			Assert.Contains("messageLabel \"Please enter your e-mail address and password.\"", Show());
			Do("type passwordField wrong-password");
			Do("click connectButton");
			Assert.True(WaitFor("messageLabel \"The e-mail address or password is incorrect.\""));
			Do("type passwordField " + account.Password);
			Do("click connectButton");
			Assert.True(WaitForWindow("MainWindow"));
			Assert.Equal(account.Username, Details.Instance.Username);

			LoggedOut();
			// A random address, so the sign-up never collides with an account the Store already
			// holds.
			var email = Guid.NewGuid().ToString("N") + "@example.com";
			Do("click switchModeButton");
			Assert.Contains("title \"SIGN UP\"", Show());
			Do("type nameField New Person");
			Do("type emailField " + email);
			Do("type passwordField new-password");
			Do("click connectButton");
			Assert.True(WaitForWindow("MainWindow"));
			// Store.Lock guards the service's account data, which its request threads also change.
			lock (Store.Lock)
				Assert.Equal("New Person", Store.FindAccount(null, email).Name);
		}

		[Fact]
		public void QuickConnect_ConnectsTheSelectedFlagsCity_ShowsTheConnection_AndDisconnects()
		{
			LogIn();
			// The flag buttons, in view-tree order, carry these cities, so flagTwo is New York.
			Assert.Equal(new[] { "London", "New York", "Frankfurt" }, Views<global::View.FlagButton>().Select(f => f.City.City));
			Do("click flagTwo");
			Do("click connectButton");
			Assert.True(WaitFor("title \"DISCONNECT\""));

			var screen = Show();
			Assert.Contains("titleLabel \"New York\"", screen);
			Assert.Contains("subtitleLabel \"United States\"", screen);
			Assert.Contains("serverLabel \"US-NYC-02.VPN.LOCALHOST\"", screen);
			Assert.Contains("protocolLabel \"L2TP/IPsec\"", screen);
			// Accepts 00:00:00 through 00:00:09, so the screen must be read within ten seconds of
			// connecting.
			Assert.Matches("durationLabel \"00:00:0\\d\"", screen);
			// the pin moves from where the nib puts it to New York, on the map's left half
			var mapImage = Views<NSImageView>().Single(v => v.Image?.Name == "map").Frame;
			var pin = Views<NSImageView>().Single(v => v.Image?.Name == "pin").Frame;
			Assert.NotEqual(300, (double)pin.X);
			// New York's pin must lie within the left half of the map image's frame, and within
			// its full height.
			Assert.InRange((double)pin.X, (double)mapImage.X, (double)(mapImage.X + mapImage.Width / 2));
			Assert.InRange((double)pin.Y, (double)mapImage.Y, (double)(mapImage.Y + mapImage.Height));

			Do("click connectButton");
			Assert.True(WaitFor("title \"CONNECT\""));
			Assert.Equal(ConnectionState.Disconnected, VPNApp.AppState.VPNController.ConnectionState);
		}

		[Fact]
		public void ACityOutsideTheTrialPlan_ShowsUpgrade_AndAsksForTheUpgradePage()
		{
			LogIn();
			// The first city the trial plan cannot use, so its screen offers UPGRADE instead of
			// CONNECT.
			var city = ServerList.Instance.Cities.First(c => !c.CanUseWithPlan);
			MainWindowController.Instance.ShowCity(city);
			var screen = Show();
			Assert.Contains("titleLabel \"" + city.City + "\"", screen);
			Assert.Contains("title \"UPGRADE\"", screen);
			// The upgrade message must be shown, that is, not listed with the hidden flag.
			Assert.DoesNotContain("upgradeMessageLbl \"To connect to this server location, you need to upgrade your Example VPN account.\" hidden", screen);

			// On an UPGRADE screen the button opens a page rather than connecting, which the
			// Disconnected check below confirms.
			var page = Opened(() => Do("click connectButton"));
			Assert.StartsWith("https://secure." + Config.Instance.BrandUrl, page);
			Assert.Equal(ConnectionState.Disconnected, VPNApp.AppState.VPNController.ConnectionState);
		}

		[Fact]
		public void ATrialAccountAfterConnecting_SeesTheSpeedWarning_NoThanksCloses_UpgradeOpensThePage()
		{
			LogIn();
			Do("click connectButton");
			Assert.True(WaitFor("title \"DISCONNECT\""));
			// Trial accounts get the speed warning after connecting. NoThanks only hides the light
			// box, and the VPN stays connected.
			Assert.True(WaitFor("SpeedWarningFreeUser view"));
			Do("click NoThanksButton");
			Assert.Contains("AppLightBox lightBox hidden", Show());
			Assert.True(VPNApp.AppState.VPNController.IsConnected);

			// Disconnecting and connecting again brings the warning back, this time to try the
			// Upgrade button.
			Do("click connectButton");
			Assert.True(WaitFor("title \"CONNECT\""));
			Do("click connectButton");
			Assert.True(WaitFor("title \"DISCONNECT\""));
			Assert.True(WaitFor("SpeedWarningFreeUser view"));
			var page = Opened(() => Do("click UpgradeButton"));
			Assert.StartsWith("https://secure." + Config.Instance.BrandUrl, page);
			Assert.Contains("AppLightBox lightBox hidden", Show());
			// the upgrade page is opened without the VPN
			Assert.True(WaitFor("title \"CONNECT\""));
		}

		[Fact]
		public void WelcomeTips_OnTheFirstLogin_NextShowsTheNextTip_CloseHidesThem()
		{
			// LogIn sets ShowWelcomeTips after logging out and before signing in, so the tips come
			// up on this login.
			LogIn(welcomeTips: true);
			Assert.True(WaitFor("TipsHeader \"Online Banking\""));
			Do("click TipsNext");
			Assert.Contains("TipsHeader \"Sensitive Data\"", Show());
			Assert.Contains("TipsIcon \"tips_email\"", Show());
			Do("click TipsClose");
			Assert.Contains("AppLightBox lightBox hidden", Show());
			// Closing the tips also clears the setting, so they aren't shown on the next login.
			Assert.False(Settings.Instance.ShowWelcomeTips);
		}

		[Fact]
		public void UpdaterOverlay_ShowsTheProgress_ThenTheUpToDateAlert()
		{
			LogIn();
			var updates = VPNApp.AppState.UpdateManager;
			var screens = new List<string>();
			// The largest progress seen, from either the event or the on-screen ProgressBarView.
			// Events can arrive out of order.
			float fullest = 0;
			EventHandler<UpdateStatusEventArgs> seen = (sender, e) =>
			{
				var screen = Show();
				lock (screens)
				{
					// download events come from several threads: a late one may already show on the screen
					screens.Add(e.Status + "\n" + screen);
					// Single also asserts that the window holds exactly one progress bar.
					fullest = Math.Max(fullest, Math.Max((float)e.Progress, Views<ProgressBarView>().Single().Progress));
				}
			};
			// an update that downloads (1 MB, in steps) and then fails to unpack
			var download = Path.GetTempFileName();
			// 1 << 20 = 1,048,576 'x' characters, enough to download in several progress steps. It
			// is no archive, so extraction fails.
			File.WriteAllText(download, new string('x', 1 << 20));
			var overrideFile = Path.Combine(AppInfo.DataDirectory, "update.override.txt");
			// The file URI written here points the check at the local download. It is deleted in
			// the finally block so the second check finds no update.
			File.WriteAllText(overrideFile, new Uri(download).AbsoluteUri);
			updates.UpdateStatusChanged += seen;
			using (var output = new Output())
			{
				try
				{
					MainWindowController.Instance.ShowUpdater();
					Assert.Contains("updateTitle \"Checking for updates...\"", Show());
					updates.CheckForUpdatesAsync(UpdateManager.RELEASE_LIVE, true);
					Assert.True(output.WaitFor("alert: Update failed. Please try again later."));
				}
				finally
				{
					updates.UpdateStatusChanged -= seen;
					File.Delete(overrideFile);
				}
				// Progress must have reached full, 1, at some point in the download.
				Assert.Equal(1, fullest);
				// At least one recorded screen shows the downloading subtitle with the overlay
				// visible, and one taken on the "Extracting updates" status shows the update box
				// visible.
				Assert.Contains(screens, p => p.Contains("updateSubtitle \"Downloading updates..\"") && !p.Contains("updateOverlay hidden"));
				Assert.Contains(screens, p => p.StartsWith("Extracting updates\n") && !p.Contains("updateBox hidden"));
				Assert.Contains("updateOverlay hidden", Show());

				// The failed check must be over before a new one is started.
				Assert.True(Service.WaitUntil(() => !updates.IsBusy));
				MainWindowController.Instance.ShowUpdater();
				updates.CheckForUpdatesAsync(UpdateManager.RELEASE_LIVE, true);
				Assert.True(output.WaitFor("alert: " + Config.Instance.BrandName + " is up to date"));
			}
			Assert.Contains("updateBox hidden", Show());
		}

		[Fact]
		public void ForcedLogout_WhenTheServiceAnswers401_ReturnsToTheLoginWindowWithTheReason()
		{
			var account = LogIn();
			// Revoking the account's tokens makes the service refuse them, so the next API
			// request, any request, triggers the forced logout.
			Store.RevokeTokens(account);
			VPNApp.AppState.APIClient.BeginExecuteRequest(new GetAccountRequest());
			Assert.True(WaitForWindow("LoginWindow"));
			Assert.Contains("messageLabel \"Your session is not valid. Please log in again.\"", Show());
			// The main window is hidden, not just replaced as key window.
			Assert.False(MainWindowController.Instance.Window.IsVisible);
		}
	}
}
