/*
 * Drives the main window's side menu, toolbar and settings through StandInConsole, using one
 * account that is made once and reused by every test. MainWindow logs that account in again and
 * shows a new MainWindowController, so each test starts from a freshly shown main window. Rows
 * parses the "show" text of one table into header and city rows, and Section slices one headed
 * group out of serverTable. Alerts and Await turn asynchronous results, an alert line on standard
 * output or a Connected or Disconnected event, into waits bounded by Service.WaitUntil. Tests that
 * change the connection, protocol or the service's version seed undo it in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using AppKit;
using ApiServer;
using Engine.Mac;
using GUI.Mac;
using Newtonsoft.Json.Linq;
using VPNShared;
using Xunit;

namespace Tests
{
	// The side menu, toolbar and settings jobs, used through the main window as the stand-in's console user does.
	public class SideMenuTests
	{
		/// <summary>
		/// Made by the first MainWindow call. Login always uses its current Password, which the
		/// change-password test updates on the service.
		/// </summary>
		static ServiceAccount _account;

		static string AppDirectory
		{
			get
			{
				var dir = new DirectoryInfo(AppContext.BaseDirectory);
				while (!File.Exists(Path.Combine(dir.FullName, "VPN.sln")))
					dir = dir.Parent;
				// Ends in "/" so file names can be appended to it directly.
				return Path.Combine(dir.FullName, "GUI.Mac", "bin", "GUI.Mac.app", "Contents", "MacOS") + "/";
			}
		}

		// logged in afresh, with a new main window as the key window
		static AppState MainWindow()
		{
			// Left alone if already set, for example by GuiStartTests' launch, so both test
			// classes agree on the bundle.
			if (Environment.GetEnvironmentVariable("APP_DIRECTORY") == null)
				Environment.SetEnvironmentVariable("APP_DIRECTORY", AppDirectory);
			_account = _account ?? Service.NewAccount();
			var app = VPNApp.AppState;
			if (app.IsLoggedIn)
				app.LogOut(true);
			app.Login(_account.Email, _account.Password);
			// A new controller each time, so no selection or search from an earlier test remains
			// on screen.
			new MainWindowController().ShowWindow(null);
			return app;
		}

		static string Do(string command)
		{
			var output = StandInConsole.Execute(command);
			Assert.DoesNotContain("error:", output);
			return output;
		}

		// a table's rows as shown: "# Title" for a header, else the city
		static List<string> Rows(string table)
		{
			var lines = Do("show").Split('\n');
			// Table rows are the lines after the table's line that are indented deeper than it.
			// The first line at its depth or shallower ends the table.
			var start = Array.FindIndex(lines, l => l.Contains("NSTableView " + table));
			var indent = lines[start].Length - lines[start].TrimStart().Length;
			var rows = new List<string>();
			for (int i = start + 1; i < lines.Length && lines[i].Length - lines[i].TrimStart().Length > indent; i++)
			{
				// Lower-case "title" marks a header and "Title" a city row: `NSTextField title
				// "Recent"` gives "# Recent", and `NSTextField Title "London"` gives "London".
				var match = Regex.Match(lines[i], "NSTextField (title|Title) \"(.*)\"");
				if (match.Success)
					rows.Add(match.Groups[1].Value == "title" ? "# " + match.Groups[2].Value : match.Groups[2].Value);
			}
			return rows;
		}

		/// <summary>
		/// For ["# Favourites", "# Recent", "London"], Section("Favourites") skips to the header
		/// and stops at "# Recent", giving an empty list.
		/// </summary>
		static List<string> Section(string title) =>
			Rows("serverTable").SkipWhile(r => r != "# " + title).Skip(1).TakeWhile(r => !r.StartsWith("# ")).ToList();

		// runs the action and waits for the alert it leads to
		static bool Alerts(string message, Action action)
		{
			var writer = new StringWriter();
			var console = Console.Out;
			// Standard output is captured only while this runs and is restored in finally, even on
			// timeout.
			Console.SetOut(TextWriter.Synchronized(writer));
			try
			{
				action();
				return Service.WaitUntil(() => writer.ToString().Contains("alert: " + message));
			}
			finally
			{
				Console.SetOut(console);
			}
		}

		// waits for the event itself: with no main loop in tests its handlers (the side menu's refresh among them)
		// run on the helper's thread, and handlers added before this one have finished when it runs
		static void Await(AppState app, bool connect, Action action)
		{
			var done = false;
			// Subscribed to one event only, but both are removed in finally, since removing a
			// handler that was never added does nothing.
			ConnectionStateHandler handler = (sender, server, error) => done = true;
			if (connect)
				app.VPNController.Connected += handler;
			else
				app.VPNController.Disconnected += handler;
			try
			{
				action();
				Assert.True(Service.WaitUntil(() => done));
			}
			finally
			{
				app.VPNController.Connected -= handler;
				app.VPNController.Disconnected -= handler;
			}
		}

		static void ConnectTo(AppState app, string city)
		{
			// Double-clicking a city row connects to it, and the VPN controller's current server
			// must then be in that city.
			Await(app, true, () => Do("doubleclick " + city));
			Assert.Equal(city, app.VPNController.CurrentServer().City);
		}

		static void Disconnect(AppState app) => Await(app, false, app.VPNController.DisconnectAsync);

		[Fact]
		public void Browse_TheListAndPickACity()
		{
			MainWindow();
			var all = Section("All locations");
			// The "All locations" group lists every city in ServerList's order.
			Assert.Equal(ServerList.Instance.Cities.Select(i => i.City), all);
			Assert.Contains("London", all);

			Do("click London");
			Assert.Equal("London", MainWindowController.Instance.SelectedCity.City);
			Assert.Contains("titleLabel \"London\"", Do("show"));
		}

		[Fact]
		public void Search_ByPartOfACityOrCountryName()
		{
			MainWindow();
			Do("type searchField york");
			Assert.Equal(new[] { "New York" }, Rows("searchTable"));
			// While a search is typed, the search table replaces the server list, which shows no
			// rows.
			Assert.Empty(Rows("serverTable"));

			Do("type searchField KINGDOM");
			Assert.Equal(new[] { "London", "Manchester" }, Rows("searchTable"));

			Do("type searchField nowhere");
			Assert.Empty(Rows("searchTable"));
		}

		[Fact]
		public void Favourite_ACityAndRemoveIt_InTheSideMenuAndOnTheService()
		{
			MainWindow();
			// Reads the service's copy of the account's favourites under Store.Lock, since service
			// threads change them.
			Func<string[]> onService = () => { lock (Store.Lock) return _account.Favourites.ToArray(); };
			// The first city row of the list, which the assertions below expect FavouriteButton to
			// act on.
			var city = Rows("serverTable").First(r => !r.StartsWith("# "));
			Assert.Empty(Section("Favourites"));

			Do("click FavouriteButton");
			Assert.Equal(new[] { city }, Section("Favourites"));
			Assert.True(Service.WaitUntil(() => onService().SequenceEqual(new[] { city })));

			Do("click FavouriteButton");
			Assert.Empty(Section("Favourites"));
			Assert.True(Service.WaitUntil(() => onService().Length == 0));
		}

		[Fact]
		public void Recents_AfterTwoConnects_NewestFirst()
		{
			var app = MainWindow();
			// Cleared so only this test's two connects can appear under "Recent".
			Recents.Instance.Clear();
			try
			{
				ConnectTo(app, "London");
				ConnectTo(app, "Frankfurt");
				Assert.True(Service.WaitUntil(() => Section("Recent").SequenceEqual(new[] { "Frankfurt", "London" })));
			}
			finally
			{
				// Disconnects even if an assertion failed, so later tests start disconnected.
				Disconnect(app);
			}
		}

		[Fact]
		public void Settings_ChooseOpenVPN_AndConnectWithIt()
		{
			var app = MainWindow();
			try
			{
				Do("click settingsButton");
				Do("type protocolPopUp OpenVPN");
				Assert.Equal(ConnectionType.OPEN_VPN, Settings.Instance.Protocol);

				ConnectTo(app, "Los Angeles");
				Assert.Equal(ConnectionType.OPEN_VPN, app.VPNController.CurrentConnectionType);
			}
			finally
			{
				Disconnect(app);
				// The protocol is set back to L2TP/IPsec and saved, the protocol the connection
				// screen in GuiStartTests expects.
				Settings.Instance.Protocol = ConnectionType.L2TP_IPSEC;
				Settings.SaveInstance();
			}
		}

		[Fact]
		public void Settings_ChangePassword_AndAnEmptyOneRefused()
		{
			MainWindow();
			var old = _account.Password;
			Do("click settingsButton");
			// Clicking with the password field empty only raises this alert. The account keeps its
			// old password.
			Assert.True(Alerts("Please enter a new password", () => Do("click changePasswordButton")));
			Assert.Equal(old, _account.Password);

			Do("type passwordField side-menu-password");
			Do("click changePasswordButton");
			Assert.True(Service.WaitUntil(() => _account.Password == "side-menu-password"));
		}

		[Fact]
		public void Toolbar_CheckForUpdates_UpToDate_ThenANewerVersionInstalledAndRelaunched()
		{
			MainWindow();
			var brand = Config.Instance.BrandName;
			// Before the live version is changed, the service's seed reports nothing newer.
			Assert.True(Alerts(brand + " is up to date", () => Do("click updateButton")));

			// a newer version on the service: Contents/ whose executable notes how it was started
			var root = Path.Combine(Path.GetTempPath(), "side-menu-" + Guid.NewGuid().ToString("N"));
			var contents = Path.Combine(root, "Old.app", "Contents");
			var staging = Path.Combine(root, "staging", "Contents");
			var marker = Path.Combine(root, "relaunched.txt");
			Directory.CreateDirectory(Path.Combine(contents, "MacOS"));
			Directory.CreateDirectory(Path.Combine(staging, "MacOS"));
			var exe = Path.Combine(staging, "MacOS", "GUI.Mac");
			// The executable in the new version only writes the arguments it was started with to
			// the marker file.
			File.WriteAllText(exe, $"#!/bin/sh\necho \"$@\" > \"{marker}\"\n");
			File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
			var tar = Path.Combine(root, "update.tar.gz");
			// The archive holds a top-level Contents folder, taken from the staging folder, and
			// the wait makes sure it exists before the service offers it.
			System.Diagnostics.Process.Start("tar", new[] { "-czf", tar, "-C", Path.Combine(root, "staging"), "Contents" }).WaitForExit();

			JToken live;
			lock (Store.Lock)
			{
				// The seeded live version is saved, and replaced by 9.9.9 at the archive's file
				// URI. The finally block puts the saved one back.
				live = Store.Seed["versions"]["live"];
				Store.Seed["versions"]["live"] = new JObject { ["version"] = "9.9.9", ["url"] = new Uri(tar).AbsoluteUri };
			}
			var appDirectory = Environment.GetEnvironmentVariable("APP_DIRECTORY");
			var terminated = false;
			try
			{
				// the installed bundle is a scratch one; the relaunch script kills this process first: note the signal
				Environment.SetEnvironmentVariable("APP_DIRECTORY", Path.Combine(contents, "MacOS") + "/");
				// Cancelling SIGTERM keeps the test process alive and records that the signal
				// came.
				using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; terminated = true; }))
				{
					Assert.True(Alerts(brand + " was updated successfully", () => Do("click updateButton")));
					Assert.True(Service.WaitUntil(() => File.Exists(marker) && terminated));
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("APP_DIRECTORY", appDirectory);
				lock (Store.Lock)
					Store.Seed["versions"]["live"] = live;
			}
			// The new executable was started with only "--relaunch".
			Assert.Equal("--relaunch", File.ReadAllText(marker).Trim());
			// The update replaced the scratch bundle's MacOS folder with the archive's executable.
			Assert.True(File.Exists(Path.Combine(contents, "MacOS", "GUI.Mac")));
		}

		[Fact]
		public void Settings_LogOut_ReturnsToTheLoginWindow()
		{
			var app = MainWindow();
			var directory = Directory.GetCurrentDirectory();
			try
			{
				// A second AppDelegate is launched here. The working directory is restored
				// afterwards, as GuiStartTests does around its own launch.
				NSApplication.Init();
				new AppDelegate().DidFinishLaunching(null);
			}
			finally
			{
				Directory.SetCurrentDirectory(directory);
			}
			Assert.Contains("(MainWindow)", Do("show"));

			Do("click settingsButton");
			Do("click logOutButton");
			// Logging out from settings clears the logged-in state at once, with no wait needed.
			Assert.False(app.IsLoggedIn);
			Assert.StartsWith("window: " + Config.Instance.BrandName + " (LoginWindow)", Do("show"));
		}
	}
}
