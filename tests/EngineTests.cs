/*
 * Xunit tests that drive the VPN controller of the shared VPNApp.AppState. They cover L2TP/IPSec,
 * IKEv2 and OpenVPN connects, disconnects, city switches, failure reports and taking over a
 * connection the helper already holds, plus helper installation, native library loading and an
 * update that replaces a bundle and relaunches it. Controller logs one new account in once per
 * run, so every test uses that session's servers and keys. Recorder turns controller events into
 * "Event:City" strings, and tests compare whole sequences, so an extra, missing or reordered event
 * fails them. Keys or certificates a test blanks are restored in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Engine.Mac;
using Utilizr.Info;
using VPNShared;
using Xunit;

namespace Tests
{
	// The engine's jobs, run through VPNApp.AppState.VPNController against the native helper and OVPN stand-ins.
	public class EngineTests
	{
		/// <summary>
		/// Gate and _loggedIn make the one-time start and login run once, even when Controller is
		/// called from several threads.
		/// </summary>
		static readonly object Gate = new object();
		static bool _loggedIn;

		// One logged-in account for the run: its servers, keys and password are what the engine connects with.
		static IVPNController Controller()
		{
			lock (Gate)
			{
				if (!_loggedIn)
				{
					Service.Start();
					// BrandName is also the name the helper connection is created under, as the
					// restore test shows, so it must not stay null.
					if (Config.Instance.BrandName == null)
						Config.Instance.BrandName = "Test VPN";
					var account = Service.NewAccount();
					VPNApp.AppState.Login(account.Email, account.Password);
					_loggedIn = true;
				}
			}
			return VPNApp.AppState.VPNController;
		}

		static VPNServer Server(string city)
		{
			// First throws InvalidOperationException when no server has that city.
			return ServerList.Instance.Servers.First(s => s.City == city);
		}

		// Records the controller's events as "Event:City" in the order they come.
		sealed class Recorder : IDisposable
		{
			readonly IVPNController _controller;
			readonly List<string> _events = new List<string>();
			/// <summary>
			/// Error keeps the last non-null exception passed with any event, because Add never
			/// overwrites it with null.
			/// </summary>
			public Exception Error;

			public Recorder(IVPNController controller)
			{
				_controller = controller;
				controller.Connecting += OnConnecting;
				controller.Connected += OnConnected;
				controller.Disconnecting += OnDisconnecting;
				controller.Disconnected += OnDisconnected;
				controller.ConnectError += OnConnectError;
			}

			void OnConnecting(object s, VPNServer server, Exception e) => Add("Connecting", server, e);
			void OnConnected(object s, VPNServer server, Exception e) => Add("Connected", server, e);
			void OnDisconnecting(object s, VPNServer server, Exception e) => Add("Disconnecting", server, e);
			void OnDisconnected(object s, VPNServer server, Exception e) => Add("Disconnected", server, e);
			void OnConnectError(object s, VPNServer server, Exception e) => Add("ConnectError", server, e);

			void Add(string name, VPNServer server, Exception error)
			{
				lock (_events)
				{
					// A null server gives the name followed by an empty city, for example
					// "Disconnected:".
					_events.Add(name + ":" + server?.City);
					Error = error ?? Error;
				}
			}

			public string[] Events
			{
				get { lock (_events) return _events.ToArray(); }
			}

			/// <summary>
			/// On timeout, the assertion message lists the events seen so far. The method returns
			/// true so calls can sit inside Assert.True.
			/// </summary>
			public bool WaitFor(string name)
			{
				Assert.True(Service.WaitUntil(() => Events.Contains(name)), string.Join(", ", Events));
				return true;
			}

			/// <summary>
			/// Unsubscribing matters because the controller is shared, and an old recorder would
			/// otherwise keep collecting events from later tests.
			/// </summary>
			public void Dispose()
			{
				_controller.Connecting -= OnConnecting;
				_controller.Connected -= OnConnected;
				_controller.Disconnecting -= OnDisconnecting;
				_controller.Disconnected -= OnDisconnected;
				_controller.ConnectError -= OnConnectError;
			}
		}

		[Fact]
		public void ConnectsWithL2tpAndIkev2AndReportsAFailedConnect()
		{
			var controller = Controller();
			// Recents is cleared so the recent-cities check sees only London.
			Recents.Instance.Clear();
			foreach (var type in new[] { ConnectionType.L2TP_IPSEC, ConnectionType.IKEV2 })
			{
				using (var recorder = new Recorder(controller))
				{
					controller.ConnectAsync(Server("London"), type);
					Assert.True(recorder.WaitFor("Connected:London"));
					Assert.Equal(new[] { "Connecting:London", "Connected:London" }, recorder.Events);
					Assert.Equal(type, controller.CurrentConnectionType);
					Assert.Equal(new[] { "London" }, Recents.Instance.RecentCities.Select(c => c.City));
					// After 1.1 s, ConnectedDuration must lie between 1 and 5 seconds, so it
					// counts from the moment of connecting.
					Thread.Sleep(1100);
					Assert.InRange(controller.ConnectedDuration.TotalSeconds, 1, 5);

					controller.DisconnectAsync();
					Assert.True(recorder.WaitFor("Disconnected:London"));
				}
			}

			var secret = Keys.Instance.CiscoPresharedKey;
			// With an empty preshared key, IKEv2 must fail with ConnectError, then Disconnected,
			// with no Connected, and an error mentioning the shared secret.
			Keys.Instance.CiscoPresharedKey = "";
			try
			{
				using (var recorder = new Recorder(controller))
				{
					controller.ConnectAsync(Server("Frankfurt"), ConnectionType.IKEV2);
					Assert.True(recorder.WaitFor("Disconnected:Frankfurt"));
					Assert.Equal(new[] { "Connecting:Frankfurt", "ConnectError:Frankfurt", "Disconnected:Frankfurt" }, recorder.Events);
					Assert.Contains("shared secret", recorder.Error.Message);
					Assert.False(controller.IsConnected);
				}
			}
			finally
			{
				Keys.Instance.CiscoPresharedKey = secret;
			}

			// the helper reasserts the connection after a network blip, then drops it; next time it fails without details
			foreach (var status in new[] { libVPNNative.VPNConnectionStatus.Disonnected, libVPNNative.VPNConnectionStatus.Error })
			{
				using (var recorder = new Recorder(controller))
				{
					controller.ConnectAsync(Server("London"), ConnectionType.L2TP_IPSEC);
					Assert.True(recorder.WaitFor("Connected:London"));
					// StatusChanged sends a status to every registered callback. Reconnecting
					// followed by Connected must add no events. A final Disonnected adds only
					// Disconnected, while Error adds ConnectError before Disconnected.
					VPNApp.HelperClient.StatusChanged(libVPNNative.VPNConnectionStatus.Reconnecting);
					VPNApp.HelperClient.StatusChanged(libVPNNative.VPNConnectionStatus.Connected);
					VPNApp.HelperClient.StatusChanged(status);
					Assert.True(recorder.WaitFor("Disconnected:London"));
					var error = status == libVPNNative.VPNConnectionStatus.Error ? new[] { "ConnectError:London" } : new string[0];
					Assert.Equal(new[] { "Connecting:London", "Connected:London" }.Concat(error).Append("Disconnected:London"), recorder.Events);
				}
			}
		}

		[Fact]
		public void DisconnectsAndSwitchesCityWhileConnected()
		{
			var controller = Controller();
			using (var recorder = new Recorder(controller))
			{
				controller.ConnectAsync(Server("London"), ConnectionType.L2TP_IPSEC);
				Assert.True(recorder.WaitFor("Connected:London"));
				// Switching cities while connected yields Disconnected:London without
				// Disconnecting:London. In these sequences, Disconnecting appears only after
				// DisconnectAsync.
				controller.ConnectAsync(Server("New York"), ConnectionType.L2TP_IPSEC);
				Assert.True(recorder.WaitFor("Connected:New York"));
				Assert.Equal("New York", controller.CurrentServer().City);
				controller.DisconnectAsync();
				Assert.True(recorder.WaitFor("Disconnected:New York"));
				Assert.Equal(new[] { "Connecting:London", "Connected:London", "Disconnected:London", "Connecting:New York",
					"Connected:New York", "Disconnecting:New York", "Disconnected:New York" }, recorder.Events);
			}
		}

		[Fact]
		public void ConnectsThroughOpenVpnAndReportsAMissingCertificate()
		{
			var controller = Controller();
			using (var recorder = new Recorder(controller))
			{
				controller.ConnectAsync(Server("Tokyo"), ConnectionType.OPEN_VPN);
				Assert.True(recorder.WaitFor("Connected:Tokyo"));
				controller.DisconnectAsync();
				Assert.True(recorder.WaitFor("Disconnected:Tokyo"));
				Assert.Equal(new[] { "Connecting:Tokyo", "Connected:Tokyo", "Disconnecting:Tokyo", "Disconnected:Tokyo" }, recorder.Events);
			}

			var certificate = Keys.Instance.Certificate;
			// Without a certificate, the OpenVPN connect must fail with an OpenVPNException whose
			// message mentions the certificate.
			Keys.Instance.Certificate = null;
			try
			{
				using (var recorder = new Recorder(controller))
				{
					controller.ConnectAsync(Server("Tokyo"), ConnectionType.OPEN_VPN);
					Assert.True(recorder.WaitFor("Disconnected:Tokyo"));
					Assert.Equal(new[] { "Connecting:Tokyo", "ConnectError:Tokyo", "Disconnected:Tokyo" }, recorder.Events);
					Assert.IsType<OpenVPNException>(recorder.Error);
					Assert.Contains("certificate", recorder.Error.Message);
				}
			}
			finally
			{
				Keys.Instance.Certificate = certificate;
			}
		}

		[Fact]
		public void ANewControllerRestoresTheHelpersLiveConnection()
		{
			Controller();
			// the connection an earlier run of the app left with the helper
			var london = Server("London");
			var helper = VPNApp.HelperClient;
			// The connection is made directly on the helper, under the brand name, and connected
			// from inside the create callback. The 2.5 s sleep lets it stay connected for over 2 s
			// before the new controller reads it.
			helper.CreateConnectionWithHost(london.ServerName, "user", "password", libVPNNative.VPNConnectionType.Ikev2, true, "secret", Config.Instance.BrandName, e =>
				helper.ConnectServiceWithName(Config.Instance.BrandName, _ => { }));
			Thread.Sleep(2500);

			var restored = new MacVPNController();
			// A duration of at least 2 s shows the new controller takes the start time from the
			// helper, not from its own creation.
			Assert.True(Service.WaitUntil(() => restored.IsConnected && restored.ConnectedDuration.TotalSeconds >= 2, 1));
			Assert.Equal(london.ServerName, restored.CurrentServer().ServerName);

			restored.DisconnectAsync();
			Assert.True(Service.WaitUntil(() => restored.ConnectionState == ConnectionState.Disconnected));
		}

		[Fact]
		public void InstallsTheHelperAndLoadsTheNativeLibraryFromTheBundle()
		{
			// After installation, the helper must report a version above 0.
			Assert.True(Setup.InstallVPNHelperTool());
			Assert.True(VPNApp.HelperClient.HelperToolVersion > 0);

			var contents = Path.Combine(Path.GetTempPath(), "engine-" + Guid.NewGuid().ToString("N"), "Lib.app", "Contents");
			Directory.CreateDirectory(Path.Combine(contents, "MacOS"));
			Directory.CreateDirectory(Path.Combine(contents, "Resources"));
			var workingDirectory = Directory.GetCurrentDirectory();
			try
			{
				// LoadLibs is run from a fake bundle's MacOS folder. It must throw
				// DllNotFoundException while Resources lacks libVPNNative.dylib, and succeed once
				// a four-byte file of that name exists there.
				Directory.SetCurrentDirectory(Path.Combine(contents, "MacOS"));
				Assert.Throws<DllNotFoundException>(() => NativeLibLoader.LoadLibs());
				File.WriteAllBytes(Path.Combine(contents, "Resources", "libVPNNative.dylib"), new byte[] { 0xcf, 0xfa, 0xed, 0xfe });
				NativeLibLoader.LoadLibs();
			}
			finally
			{
				// The working directory belongs to the whole process, so it is always restored.
				Directory.SetCurrentDirectory(workingDirectory);
			}
		}

		[Fact]
		public void InstallsAnUpdateIntoTheBundleAndRelaunchesIt()
		{
			Controller();
			var root = Path.Combine(Path.GetTempPath(), "engine-" + Guid.NewGuid().ToString("N"));
			var contents = Path.Combine(root, "Old.app", "Contents");
			Directory.CreateDirectory(Path.Combine(contents, "MacOS"));
			File.WriteAllText(Path.Combine(contents, "MacOS", "old.txt"), "old");

			// the new version: Contents/ with an executable that notes how it was started
			var marker = Path.Combine(root, "relaunched.txt");
			var staging = Path.Combine(root, "staging", "Contents");
			Directory.CreateDirectory(Path.Combine(staging, "MacOS"));
			Directory.CreateDirectory(Path.Combine(staging, "Resources"));
			File.WriteAllText(Path.Combine(staging, "Resources", "new.txt"), "new");
			var exe = Path.Combine(staging, "MacOS", "GUI.Mac");
			// The new executable writes the arguments it was started with into the marker file.
			File.WriteAllText(exe, $"#!/bin/sh\necho \"$@\" > \"{marker}\"\n");
			File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
			var tarFile = Path.Combine(root, "update.tar.gz");
			// The archive has Contents at its top level.
			System.Diagnostics.Process.Start("tar", new[] { "-czf", tarFile, "-C", Path.Combine(root, "staging"), "Contents" }).WaitForExit();

			var overrideFile = Path.Combine(AppInfo.DataDirectory, "update.override.txt");
			// The override file holds the archive's file URI, and the update is expected to come
			// from it.
			File.WriteAllText(overrideFile, new Uri(tarFile).AbsoluteUri);
			var appDirectory = Environment.GetEnvironmentVariable("APP_DIRECTORY");
			var progress = new List<double>();
			var terminated = false;
			EventHandler<UpdateStatusEventArgs> onStatus = (s, e) => { lock (progress) progress.Add(e.Progress); };
			var updates = VPNApp.AppState.UpdateManager;
			updates.UpdateStatusChanged += onStatus;
			try
			{
				// APP_DIRECTORY points at Old.app/Contents/MacOS/, ending in a slash, so the
				// install targets that bundle.
				Environment.SetEnvironmentVariable("APP_DIRECTORY", Path.Combine(contents, "MacOS") + "/");
				// the relaunch script kills this process first: keep it alive and note the signal
				using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; terminated = true; }))
				{
					// The true argument is passed with RELEASE_LIVE here, and the update is still
					// expected to install and relaunch.
					updates.EndCheckForUpdates(updates.CheckForUpdatesAsync(UpdateManager.RELEASE_LIVE, true));
					Assert.True(Service.WaitUntil(() => File.Exists(marker) && terminated));
				}
			}
			finally
			{
				updates.UpdateStatusChanged -= onStatus;
				Environment.SetEnvironmentVariable("APP_DIRECTORY", appDirectory);
				File.Delete(overrideFile);
			}

			// The relaunch must pass --relaunch. new.txt must now exist and old.txt be gone, so
			// Contents is replaced rather than merged. The extracted copy stays under
			// UpdatesDirectory.
			Assert.Equal("--relaunch", File.ReadAllText(marker).Trim());
			Assert.Equal("new", File.ReadAllText(Path.Combine(contents, "Resources", "new.txt")));
			Assert.False(File.Exists(Path.Combine(contents, "MacOS", "old.txt")));
			Assert.True(Directory.Exists(Path.Combine(AppInfo.UpdatesDirectory, "extracted", "Contents")));
			lock (progress)
			{
				// Progress must reach 1 at some point, yet the last value reported is 0.9.
				Assert.Equal(1, progress.Max());
				Assert.Equal(0.9, progress.Last());
			}
		}
	}
}
